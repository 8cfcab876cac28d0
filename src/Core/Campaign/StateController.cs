/*
 * Runs the campaign's turn processing as a coroutine. Start caches the match state and subscribes
 * to the Turn and TurnProcessingComplete events. Each Turn starts turnProcessor, which advances
 * the turn counter, resets per-turn moves, refreshes location effects and credits each active
 * faction's funds, research and protomatter. It then extracts resources, repairs ships at
 * stations, flags fleets for movement, advances shipyard build orders and runs the strategic AI,
 * ship generators and command scheduler. Last, it raises threat when enabled and fires
 * TurnProcessingComplete. yield return null between steps spreads the work over frames, so a turn
 * finishes several frames after its event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Shipyards;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Campaign;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GBInput;

namespace JALNERO.Core.Campaign
{
    /// <summary>
    /// Main state class throughout the campaign
    /// </summary>
	public class StateController : MonoBehaviour
    {
        State state;
        /// <summary>
        /// The Turn subscription is made in Start together with these assignments, so both fields
        /// are set before turnProcessor can run.
        /// </summary>
        FactionStates factionStates;
        // Start is called before the first frame update
        void Start()
        {
            // Subscriptions last from Start until OnDestroy, so they stay active while the
            // component is disabled.
            Service<SupervisorService>.GetInstance().events.Turn += turnHandler;
#pragma warning disable CS0618 // Type or member is obsolete
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
#pragma warning restore CS0618 // Type or member is obsolete
            state = Service<SupervisorService>.GetInstance().match.state;
            factionStates = state.factionStates;
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.Turn -= turnHandler;
#pragma warning disable CS0618 // Type or member is obsolete
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
#pragma warning restore CS0618 // Type or member is obsolete
        }

        void turnHandler(System.Object sender, GameEventArgs e)
        {
            // Each Turn event starts its own run of turnProcessor.
            StartCoroutine(turnProcessor());
        }

        void turnIncrementHandler(System.Object sender, GameEventArgs e)
        {
        }

        void resetTurnState()
        {
            // Only movesMade is cleared for the new turn.
            Service<SupervisorService>.GetInstance().match.state.turnState.movesMade = 0;
        }

        /// <summary>
        /// Fleets with a path are set to Hyperspace and allowed to advance to their next path node.
        /// Pathless fleets of any faction other than the local player and the world faction become
        /// Active, while pathless local-player and world fleets keep their status.
        /// </summary>
        public void flagFleetsForTurnUpdate()
        {
            StarMap sm = Service<SupervisorService>.GetInstance().match.state.starMap;
            for (int i = 0; i < sm.starSystems.Count; i++)
            {
                for (int i2 = 0; i2 < sm.starSystems[i].fleets.Count; i2++)
                {
                    if (sm.starSystems[i].fleets[i2].GetPath() != null)
                    {
                        sm.starSystems[i].fleets[i2].unlockNextPathNode = true;
                        sm.starSystems[i].fleets[i2].SetStatus(StockItemStatus.Hyperspace);
                    }
                    else
                    {
                        if (sm.starSystems[i].fleets[i2].GetFaction() != state.factionStates.localPlayerFaction
                            && sm.starSystems[i].fleets[i2].faction != state.factionStates.worldFaction)
                        {
                            sm.starSystems[i].fleets[i2].SetStatus(StockItemStatus.Active);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Frame budget in seconds (0.014), compared against Time.realtimeSinceStartup in
        /// repairShipsAtStations.
        /// </summary>
        float maxFrameWait = 14f / 1000f; // 14 milliseconds

        IEnumerator turnProcessor()
        {
            // elapsedTime is reset after each step, so each Debug.Log reports that step's own
            // duration in seconds.
            float elapsedTime = Time.realtimeSinceStartup;
            // The turn counter goes up first, so ShipBuilt notifications created later in this run
            // record the new turn in turnCreated.
            Service<SupervisorService>.GetInstance().match.state.turn++;
            resetTurnState();
            UnityEngine.Debug.Log("Reset turn state: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            // Each yield return null resumes on the next frame.
            yield return null;

            factionStates.updateLocationEffectsCache();
            UnityEngine.Debug.Log("Update location effects cache: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            List<Faction> factions = factionStates.factionDataCollection.getActiveFactions();
            for (int k = 0; k < factions.Count; k++)
            {
                // Only non-AI factions pay upkeep: income 50 with upkeep 20 adds 30, while an AI
                // faction adds the full 50. Protomatter is handled the same way with protomatter
                // upkeep; research has no upkeep.
                factionStates.addToFunds(factions[k].factionId, factionStates.getIncomingResources(factions[k]).total + (!factions[k].isAi ? 0 - factionStates.getUpkeepResourceCost(factions[k]).total : 0), false);
                // Each faction costs three frames, one per resource, so four active factions take
                // twelve frames in this loop.
                yield return null;
                factionStates.addToResearch(factions[k].factionId, factionStates.getIncomingResearch(factions[k]), false);
                yield return null;
                factionStates.addToProtomatter(factions[k].factionId, factionStates.getIncomingProtomatter(factions[k]) + (!factions[k].isAi ? 0 - factionStates.getUpkeepProtomatterCost(factions[k]) : 0), false);
                yield return null;
            }
            UnityEngine.Debug.Log("Update incomings/outgoings: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            for (int i = 0; i < factions.Count; i++)
            {
                // Resource extraction runs only after every faction has been credited its income.
                factionStates.ExtractResources(factions[i]);
                yield return null;
            }
            UnityEngine.Debug.Log("Update resource extract: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            // Yielding the nested IEnumerator makes Unity run it as a coroutine and resume here
            // only when it has finished.
            yield return repairShipsAtStations();
            UnityEngine.Debug.Log("Repairs: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            // Runs after repairs and before the shipyards are advanced.
            flagFleetsForTurnUpdate();
            UnityEngine.Debug.Log("Flag fleets for turn update: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            List<IShipyard> shipyards = state.campaignPackage.factionData.getShipyards(state.starMap.starSystems, null, true);
            UnityEngine.Debug.Log("Get shipyards: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            // Keyed by faction, then by system: only the first new local-player ship per system is
            // kept, so FireStarmapNewShip fires once per system even when several ships finish
            // there, while every built ship still gets its own ShipBuilt notification.
            Dictionary<Faction, Dictionary<StarSystem, ShipStock>> ss = new Dictionary<Faction, Dictionary<StarSystem, ShipStock>>();
            for (int i = 0; i < shipyards.Count; i++)
            {
                // A non-null result is treated as a newly built ship; only the local player's
                // ships are reported.
                ShipStock shipStock = shipyards[i].updateBuildOrder();
                if (shipStock != null && shipStock.getFaction() == state.factionStates.localPlayerFaction)
                {
                    new Notification(
                        shipStock.getFaction(),
                        shipStock.getLocation(),
                        NotificationController.NotificationType.ShipBuilt,
                        state,
                        null,
                        shipStock
                    );

                    if (!ss.ContainsKey(shipStock.getFaction()))
                    {
                        ss.Add(shipStock.getFaction(), new Dictionary<StarSystem, ShipStock>());
                    }
                    if (!ss[shipStock.getFaction()].ContainsKey(shipStock.getLocation()))
                    {
                        ss[shipStock.getFaction()].Add(shipStock.getLocation(), shipStock);
                    }
                }
            }
            foreach (var factionItem in ss)
            {
                foreach (var itemLocation in factionItem.Value)
                {
                    Service<SupervisorService>.GetInstance().events.FireStarmapNewShip(itemLocation.Value);
                }
            }
            UnityEngine.Debug.Log("Update shipyards: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            // The strategic AI solve is awaited the same way, so ship generators only run after it
            // completes.
            yield return Service<SupervisorService>.GetInstance().match.strategicAI.solveAll();
            UnityEngine.Debug.Log("Strategic AI solve: " + (Time.realtimeSinceStartup - elapsedTime));
            elapsedTime = Time.realtimeSinceStartup;
            yield return null;

            // Ship generators, the command scheduler and the threat change all run in one frame,
            // with no yields between them.
            for (int i = 0; i < state.starMap.starSystems.Count; i++)
            {
                if (state.starMap.starSystems[i].shipGenerator != null)
                {
                    state.starMap.starSystems[i].shipGenerator.update();
                }
            }
            UnityEngine.Debug.Log("Update ship generators: " + (Time.realtimeSinceStartup - elapsedTime));

            elapsedTime = Time.realtimeSinceStartup;
            state.campaign.commandScheduler.update();
            UnityEngine.Debug.Log("Update command queue: " + (Time.realtimeSinceStartup - elapsedTime));

            elapsedTime = Time.realtimeSinceStartup;
            if (state.campaignPackage.campaignData.threatMeter)
            {
                // Threat rises by 1 each turn when the campaign's threat meter is on.
                state.campaign.changeThreatLevel(1);
                UnityEngine.Debug.Log("Change threat level: " + (Time.realtimeSinceStartup - elapsedTime));
                elapsedTime = Time.realtimeSinceStartup;
            }
            // Fired last, after every step above has run.
            Service<SupervisorService>.GetInstance().events.FireTurnProcessingComplete();
        }

        private void updateLocationShipyardFactions()
        {
            // Only LocationShipyard entries are updated; other IShipyard kinds are skipped.
            List<IShipyard> shipyards = state.campaignPackage.factionData.getShipyards(state.starMap.starSystems,null,true);
            for (int s = 0; s < shipyards.Count; s++)
            {
                if (shipyards[s] is LocationShipyard)
                {
                    ((LocationShipyard)shipyards[s]).updateFaction();
                }
            }
        }

        /// <summary>
        /// Each station repairs every ship of its own faction at its location at the shipRepairRate
        /// of its strategic effects. The time check follows each station, so a frame ends once more
        /// than 14 ms have passed since the last yield; with stations taking 5 ms each, it yields
        /// after the third.
        /// </summary>
        public IEnumerator repairShipsAtStations()
        {
            List<ShipStock> stations = state.campaignPackage.factionData.getStations(state.starMap.starSystems);
            float elapsedTime = Time.realtimeSinceStartup;
            for (int i2 = 0; i2 < stations.Count; i2++)
            {
                StrategicEffect se = stations[i2].getStrategicEffects();
                List<ShipStock> ships = stations[i2].getLocation().GetAllShips(stations[i2].getFaction(), true);
                for (int i = 0; i < ships.Count; i++)
                {
                    ships[i].doRepairs(se.shipRepairRate);
                }
                if (Time.realtimeSinceStartup > elapsedTime + maxFrameWait)
                {
                    yield return null;
                    elapsedTime = Time.realtimeSinceStartup;
                }
            }
        }
    }
}
