using System;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// Builds the battle at the match's tactical system when the tactical scene starts: map clock,
    /// searches, camera and selection, space environment, the mission (MapController.currentMission),
    /// the battle report, the wormholes, one TacticalAI per AI faction, the ships already active
    /// there (built from their stock, parts through the Assembler), and then starts the mission
    /// script. A battle saved in tactical mode (TacticalPayload.loadedState) is rebuilt from the save
    /// instead. Ships waiting in hyperspace are not placed here: they come through their wormhole
    /// once queued (deploy orders, the AI's Summoner).
    /// </summary>
    public class MapSetup
    {
        private MapController mapController;
        private SupervisorService supervisor;

        private bool setUpDone = false;
        private StateData setUpResult = null;

        public MapSetup(MapController mapController, SupervisorService supervisor)
        {
            this.mapController = mapController;
            this.supervisor = supervisor;
        }

        /// <summary>
        /// Sets up the level once (a second call returns the first result). Returns the saved state
        /// the battle was rebuilt from, or null for a new battle.
        /// </summary>
        public StateData levelSetUp()
        {
            if (setUpDone)
            {
                return setUpResult;
            }
            setUpDone = true;

            // MapController updates and disposes this list every frame, so it exists even when no
            // battle can be built.
            mapController.tacticalAi = new List<TacticalAI.TacticalAI>();

            Match match = supervisor.match;
            if (match == null)
            {
                Debug.LogError("MapSetup: no match to set up a battle for");
                return null;
            }
            JALNERO.Core.GameState.State state = match.state;

            TacticalPayload payload = supervisor.getStartPayload() as TacticalPayload;
            StateData loaded = (payload != null) ? payload.loadedState : null;
            if (loaded != null && (loaded.tacticalStateData == null || string.IsNullOrEmpty(loaded.tacticalStateData.location)))
            {
                loaded = null;
            }
            setUpResult = loaded;

            StarSystem location = findLocation(state, payload, loaded);
            if (location == null)
            {
                Debug.LogError("MapSetup: the match has no tactical system");
                return loaded;
            }
            state.setTacticalSystem(location);

            // Per-battle services start afresh.
            Service<TacticalSceneService>.Init();
            MapController.wormholes.Clear();

            if (loaded != null)
            {
                Service<MapClockService>.GetInstance().startFromClockTime(loaded.tacticalStateData.mapTime);
            }
            else
            {
                Service<MapClockService>.GetInstance().start();
            }

            // The map-wide searches (hyperspace arrivals, active ships) cover the battle only.
            StockManager.mapInit(new List<StarSystem> { location });

            ShipSelection.init();

            Service<TacticalSceneService>.GetInstance().createSpace(location.spaceData);

            // Mission, then the report that snapshots the ships present at the start.
            applyMissionDataHolder(state, location);
            Mission mission = findMission(location, loaded);
            mapController.currentMission = mission;

            if (loaded == null && mission != null)
            {
                mission.hideUnpopulatedShips();
            }

            BattleReportService battleReportService = Service<BattleReportService>.GetInstance();
            battleReportService.init(mission, location);
            mapController.battleReportService = battleReportService;
            if (loaded != null)
            {
                battleReportService.getBattleReport().importStartingShips(loaded.tacticalStateData.startingShips);
            }

            createWormholes(location);

            // The AIs must exist before ships enter, as they learn of them from NewShip.
            List<Faction> factions = state.factionStates.factionDataCollection.getActiveFactions();
            for (int i = 0; i < factions.Count; i++)
            {
                if (factions[i].isAi && factions[i] != state.factionStates.localPlayerFaction && factions[i] != state.factionStates.worldFaction)
                {
                    mapController.tacticalAi.Add(new TacticalAI.TacticalAI(factions[i], state));
                }
            }

            List<OperationsControl> spawned = spawnActiveShips(location, loaded != null ? SceneAddMethod.AtPosition : SceneAddMethod.FindPosition, loaded != null);

            if (loaded != null)
            {
                restoreBattleState(loaded, location, spawned);
            }

            if (mission != null)
            {
                try
                {
                    bool resumeMission = loaded != null && loaded.tacticalStateData.missionId == mission.missionData.refName;
                    mission.startMission(resumeMission);
                    if (resumeMission)
                    {
                        mission.importStateData(loaded.tacticalStateData.missionStateData);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("MapSetup: starting mission " + mission.missionData.refName + " failed");
                    Debug.LogException(e);
                }
            }

            mapController.setSetupComplete(true);

            return loaded;
        }

        private StarSystem findLocation(JALNERO.Core.GameState.State state, TacticalPayload payload, StateData loaded)
        {
            StarSystem location = state.getTacticalSystem();
            if (location == null && loaded != null)
            {
                location = state.starMap.findByRefName(loaded.tacticalStateData.location);
            }
            if (location == null && payload != null && payload.locationRefName != null)
            {
                location = state.starMap.findByRefName(payload.locationRefName);
            }
            return location;
        }

        /// <summary>
        /// A battle started from the editor scene names the mission to run in its MissionDataHolder.
        /// </summary>
        private void applyMissionDataHolder(JALNERO.Core.GameState.State state, StarSystem location)
        {
            JALNERO.Editors.Unity.Mission.MissionDataHolder holder = UnityEngine.Object.FindObjectOfType<JALNERO.Editors.Unity.Mission.MissionDataHolder>();
            if (holder == null || !holder.runMission || string.IsNullOrEmpty(holder.missionData))
            {
                return;
            }

            MissionData missionData = state.campaignPackage.findMission(holder.missionData);
            if (missionData != null && (location.mission == null || location.mission.missionData != missionData))
            {
                location.SetMission(missionData);
            }
        }

        /// <summary>
        /// The mission the player plays here (the system's own, or the kill-all mission of a
        /// contest). A saved battle keeps the mission it was saved with.
        /// </summary>
        private Mission findMission(StarSystem location, StateData loaded)
        {
            if (loaded != null && !string.IsNullOrEmpty(loaded.tacticalStateData.missionId))
            {
                if (location.mission != null && location.mission.missionData.refName == loaded.tacticalStateData.missionId)
                {
                    return location.mission;
                }
            }
            return location.GetPlayableMission();
        }

        /// <summary>
        /// One wormhole per link of the system (StarSystem.Unpack), each registered in
        /// MapController.wormholes. Wormholes left from an earlier battle here are removed first.
        /// </summary>
        private void createWormholes(StarSystem location)
        {
            List<ShipStock> shipsHere = location.GetAllShips(null, true);
            for (int i = 0; i < shipsHere.Count; i++)
            {
                if (shipsHere[i].getGameData<ShipData>().isJumpGate && !shipsHere[i].isDestroyed() && shipsHere[i].ops == null)
                {
                    shipsHere[i].destroy();
                    shipsHere[i].erase();
                }
            }

            location.Unpack();

            for (int i = 0; i < location.links.Count; i++)
            {
                OperationsControl wormholeOps = location.links[i].localWormholeOps;
                if (wormholeOps != null && !MapController.wormholes.Contains(wormholeOps))
                {
                    MapController.wormholes.Add(wormholeOps);
                }
            }
        }

        /// <summary>
        /// Brings every ship that is active at the location into the scene (wormholes excepted).
        /// </summary>
        private List<OperationsControl> spawnActiveShips(StarSystem location, SceneAddMethod method, bool fromSavedGame)
        {
            List<OperationsControl> spawned = new List<OperationsControl>();

            // Copied, since placing ships purges the search cache.
            List<ShipStock> active = new List<ShipStock>(ShipStock.getStock(location.activeShips));
            for (int i = 0; i < active.Count; i++)
            {
                ShipStock ship = active[i];
                if (ship.isDestroyed() || ship.getGameData<ShipData>().isJumpGate || ship.ops != null)
                {
                    continue;
                }

                try
                {
                    GameObject created = ship.addToScene(method);
                    if (created != null && ship.ops != null)
                    {
                        if (fromSavedGame)
                        {
                            ship.ops.createdFromSavedGame = true;
                        }
                        spawned.Add(ship.ops);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("MapSetup: could not place " + ship.getPrefabName() + " (" + ship.refName + ")");
                    Debug.LogException(e);
                }
            }

            return spawned;
        }

        /// <summary>
        /// Puts back what a battle save holds beyond the stock: each placed ship's battle state,
        /// the standing orders, the camera and the restart state.
        /// </summary>
        private void restoreBattleState(StateData loaded, StarSystem location, List<OperationsControl> spawned)
        {
            Dictionary<string, ShipStateData> savedShips = new Dictionary<string, ShipStateData>();
            for (int i = 0; i < loaded.starmapData.starSystems.Count; i++)
            {
                if (loaded.starmapData.starSystems[i].refName == location.refName)
                {
                    List<ShipStateData> ships = loaded.starmapData.starSystems[i].ships;
                    for (int j = 0; j < ships.Count; j++)
                    {
                        savedShips[ships[j].refName] = ships[j];
                    }
                }
            }

            // Battle states refer to other ships by name, so every ship is placed before any is
            // restored.
            for (int i = 0; i < spawned.Count; i++)
            {
                ShipStateData saved;
                if (savedShips.TryGetValue(spawned[i].databaseShip.shipStock.refName, out saved) && saved.tacticalStateData != null)
                {
                    try
                    {
                        spawned[i].importStateData(saved.tacticalStateData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("MapSetup: could not restore the battle state of " + saved.refName);
                        Debug.LogException(e);
                    }
                }
            }

            try
            {
                mapController.ordersDirector.importStateData(loaded.tacticalStateData.ordersDirectorStateData);
            }
            catch (Exception e)
            {
                Debug.LogError("MapSetup: could not restore the standing orders");
                Debug.LogException(e);
            }

            if (mapController.cameraScript != null && loaded.tacticalStateData.cameraStateData != null)
            {
                mapController.cameraScript.importStateData(loaded.tacticalStateData.cameraStateData);
            }

            if (loaded.tacticalStateData.restartState != null)
            {
                supervisor.cachedRestartState = loaded.tacticalStateData.restartState;
            }
        }
    }
}
