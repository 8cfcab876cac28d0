/*
 * Models one star system on the campaign map and the scene built for it when the player enters.
 * Each system keeps its position, its links to other systems, the fleets present, its mission and
 * per-faction explored and sensor flags. It can be saved to a StarSystemData record and rebuilt
 * from one. Ownership, conflict and station claims are all worked out from the fleets and ships
 * present, mostly the ones not travelling. Every constructor goes through CommonInit, which
 * registers the system with its map, creates its shipyard and builds the cached ship searches.
 * Unpack must create the hub before any wormhole is created, because CreateWormhole aims each
 * wormhole at the hub.
 */
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.GameState.Stock.Shipyards;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Starmap
{
    /// <summary>
    /// A node in the star map graph. It supplies pathfinding neighbours and costs through
    /// getLinkedNodesAndCosts and its identity through GetIdentifier.
    /// </summary>
    public class StarSystem : IPathNode
    {
        // Legacy data
        public string name;                     // Display name of the system
        public Vector2 coords;                  // Coordinates of the system
        public StarMap starMap;                 // The map that owns the system
        /// <summary>
        /// Scene setup for the system. The generating constructor picks it at random, the loading
        /// constructor looks it up by prefab name, and GetData saves that prefab name, or an empty
        /// string when it is null.
        /// </summary>
        public SpaceData spaceData;

        public Texture2D img;                   // The star's image texture
        /// <summary>
        /// Set only by the generating constructor, to a random value from 0.25 to 0.45. GetData
        /// does not save it.
        /// </summary>
        public float size;

        public int stationCount = 0;            // Campaign record of the number of stations ever created here
        public bool usedAsHub = false;
        public int neighboursCreated = 0;

        /// <summary>
        /// Set on the destination system by another system's CreateWormhole during a match. It
        /// therefore holds the wormhole object in the currently unpacked scene that jumps to this
        /// system, not a wormhole placed in this system.
        /// </summary>
        public GameObject localWormhole;        // The wormhole generated in the scene
        /// <summary>
        /// The wormhole's OperationsControl, set together with localWormhole. Its jumpsTo already
        /// points at this system.
        /// </summary>
        public OperationsControl localWormholeOps;

        /// <summary>
        /// Created by Unpack. CreateWormhole calls LookAt on its transform, so it must exist before
        /// any wormhole is created.
        /// </summary>
        public GameObject hub;                  // If the system is unpacked, the objects are stored here

        // Used as a cache when fetching ships
        public ShipStockSearch activePlayerShips;
        /// <summary>
        /// Built from the local player's enemy list as it stood when CreateIndexes last ran. Later
        /// changes to alliances are not picked up until the indexes are rebuilt.
        /// </summary>
        public ShipStockSearch activeEnemyShips;
        public ShipStockSearch hyperspacePlayerShips;
        public ShipStockSearch hyperspaceEnemyShips;
        public ShipStockSearch activeShips;
        public ShipStockSearch hyperspaceShips;
        /// <summary>
        /// Covers the local player's ships in both Hyperspace and Active status, so ships can be
        /// fitted whether or not they have fully entered the system.
        /// </summary>
        public ShipStockSearch fittablePlayerShips;         // Friendly in hyperspace or normal space.
        public ShipStockSearch anyShips;                    // All ships in the system, regardless of faction
        /// <summary>
        /// A LocationShipyard created in CommonInit. GetData, SuitableForStationBuilding and the
        /// loading constructor use it without a null check.
        /// </summary>
        public IShipyard shipyard;

        // Tactical etc
        public string refName = "";    // Technical reference to s single system
        /// <summary>
        /// A faction with no entry counts as unexplored. SetExplored adds the entry the first time
        /// it is set.
        /// </summary>
        public Dictionary<Faction, bool> exploredByFaction;
        /// <summary>
        /// A faction with no entry counts as having no coverage, unless DevTools.mapReveal is on.
        /// </summary>
        public Dictionary<Faction, bool> hasSensorCoverageByFaction;
        /// <summary>
        /// AddLink and RemoveLink keep both ends in step. SetLinks rewrites only this list, so
        /// links made that way are one-way until the other system adds its own.
        /// </summary>
        public List<StarSystem> links = new List<StarSystem>();
        /// <summary>
        /// Changed only through AddFleet and RemoveFleet here. Most queries split it into
        /// travelling fleets (distanceToNextNode greater than 0) and arrived fleets (0 or less).
        /// </summary>
        public List<StarFleet> fleets;
        public VictoryConditionInfo.VictoryCondition victoryCondition;

        // The scenario to play out if a player arrives to this system
        public MissionData missionData;
        /// <summary>
        /// The mission tied to the system, set by SetMission and cleared by ClearMission.
        /// GetPlayableMission returns it when there is no conflict or it is active.
        /// </summary>
        public Mission mission;
        /// <summary>
        /// A kill-all mission created lazily by GetPlayableMission when the system is contested and
        /// mission is not active. It is reused until the conflict ends or ClearMission removes it.
        /// </summary>
        public Mission contestedMission;
        /// <summary>
        /// Filled by the loading constructor only when the saved generator data is marked
        /// initialised.
        /// </summary>
        public StarmapData.StarSystemData.ShipGeneratorData loadedShipGeneratorData;
        /// <summary>
        /// Created by SetMission when the mission data has generateShipsActive. Saved through
        /// getData and cleared with the mission.
        /// </summary>
        public ShipGenerator shipGenerator;

        // Systems with stations that can be jumped to but not entered
        public bool shipsCanSpawnHere;

        /// <summary>
        /// Applied as the local scale of every wormhole object CreateWormhole spawns.
        /// </summary>
        public Vector3 wormholeScale = new Vector3(4.0f, 4.0f, 4.0f);

        public bool isVisibleOnStarmap = true;  // If the player can see this system on the map
        /// <summary>
        /// CanUseLinkFromHereTo lets AI factions ignore this flag, but not the player or a null
        /// faction. SuitableForStationBuilding rejects the system when it is false.
        /// </summary>
        public bool isUsable = true;            // If the player can, regardless of alignments, jump to, away from, or build a station in this system
        /// <summary>
        /// Converts map-coordinate offsets into scene units for wormhole placement. For example, a
        /// neighbour 1 unit away on the map appears 25 units from the origin at the default value.
        /// </summary>
        public float mapSize = 25f;
        public bool canBuildStationHere = true;

        public List<ShipPresetData> populateItems = new List<ShipPresetData>();
        /// <summary>
        /// Saved and loaded together with populateItems.
        /// </summary>
        public int populateItemsOwnerId;        // Items exist then for this faction

        public List<LocationEffect> locationEffects = new List<LocationEffect>();

        private int _networkPowerReceived;

        /// <summary>
        /// Scratch list, overwritten on each call to SuitableForStationBuilding.
        /// </summary>
        private List<Faction> suitableForStationBuildingOwners;

        static public float jumpMaxOffset = 1000f;

        /// <summary>
        /// Shared by all systems. 0 means not yet computed, so GetMaxScanRange scans all ship and
        /// module data again on each call while the result stays 0.
        /// </summary>
        static public float maxScanRange = 0;

        /// <summary>
        /// Filled on the first SystemsInRange call. Later calls return the same dictionary whatever
        /// range they pass, and systems added to the map afterwards are not in it.
        /// </summary>
        private Dictionary<StarSystem, float> _cachedSystemsInRange = null;

        /// <summary>
        /// Scratch list, reassigned on each GetOwners call.
        /// </summary>
        List<ShipStock> getOwnersShips;

        public override string ToString()
        {
            // For example, "Alpha (3 , -2)".
            return name + " (" + coords.x + " , " + coords.y + ")";
        }

        public int NetworkPowerReceived()
        {
            return _networkPowerReceived;
        }

        /// <summary>
        /// Decides whether forFaction may jump from this system to target. getLinkedNodesAndCosts
        /// calls it on the neighbour with this system as target, so the checks are made from the
        /// neighbour's side.
        /// </summary>
        public bool CanUseLinkFromHereTo(
            StarSystem target,
            Faction forFaction
        )
        {
            // If the link is supposed to be secret
            if (
                forFaction != null && 
                GetPlayableMission() != null && 
                FleetsArrivedFrom(forFaction).Contains(target) == false
            )
            {
                return false;
            }

            // Are you allowed to jump there
            if (
                !target.isUsable &&
                (forFaction == null || !forFaction.isAi)
            )
            {
                return false;
            }

            // A-OK
            return true;
        }

        /// <summary>
        /// Returns the distinct previous locations of the faction's fleets that GetShowInList
        /// allows. A fleet with no previous location adds null to the list.
        /// </summary>
        public List<StarSystem> FleetsArrivedFrom(Faction f)
        {
            List<StarFleet> fleets = GetFleets(f, false);
            List<StarSystem> toReturn = new List<StarSystem>();

            for (int i = 0; i < fleets.Count; i++)
            {
                if (toReturn.Contains(fleets[i].previousLocation) == false)
                {
                    toReturn.Add(fleets[i].previousLocation);
                }
            }

            return toReturn;
        }


        /// <summary>
        /// Builds the save record for this system. Links are stored by refName, so whatever
        /// rebuilds them has to resolve those names against the other systems.
        /// </summary>
        public StarmapData.StarSystemData GetData()
        {
            StarmapData.StarSystemData oldSystemData = new StarmapData.StarSystemData();

            oldSystemData.displayName = name;
            oldSystemData.refName = refName;
            oldSystemData.x = coords.x;
            oldSystemData.y = coords.y;
            // Marks the start system by reference comparison with the map's startingSystem.
            oldSystemData.isStartLocation = this == starMap.startingSystem;

            oldSystemData.links = new List<string>();
            for (int i = 0; i < links.Count; i++) oldSystemData.links.Add(links[i].refName);
            if (spaceData != null)
            {
                oldSystemData.spaceData = spaceData.prefabName;
            }
            else
            {
                oldSystemData.spaceData = "";
            }

            if (missionData != null)
            {
                oldSystemData.missionData = missionData.refName;
            }
            else
            {
                oldSystemData.missionData = "";
            }

            if (shipGenerator != null)
            {
                oldSystemData.shipGeneratorData = shipGenerator.getData();
            }

            oldSystemData.isUsable = isUsable;
            oldSystemData.isVisibleOnStarmap = isVisibleOnStarmap;
            oldSystemData.shipsCanSpawnHere = shipsCanSpawnHere;
            oldSystemData.canBuildStationHere = canBuildStationHere;

            oldSystemData.mapSize = mapSize;

            // Includes every fleet of every faction, travelling or not. Ships are ordered by
            // creationIndex so they are saved in creation order.
            List<ShipStock> shipsToSave = GetAllShips(null).OrderBy(x => x.creationIndex).ToList();

            for (int i = 0; i < shipsToSave.Count; i++)
            {
                // Jump-gate ships are left out of the saved ship list.
                if (shipsToSave[i].getGameData<ShipData>().isJumpGate == false)
                {
                    oldSystemData.ships.Add(shipsToSave[i].getData());
                }
            }



            oldSystemData.populateItemsOwnerId = populateItemsOwnerId;
            // Assigns the same list object, so the record and this system share populateItems
            // rather than holding separate copies.
            oldSystemData.populateItems = populateItems;

            oldSystemData.locationEffects = new List<string>();
            for (int i = 0; i < locationEffects.Count; i++)
            {
                oldSystemData.locationEffects.Add(locationEffects[i].prefabName);
            }

            // Saved after the ships. The loading constructor hands it back through
            // configureFromState.
            oldSystemData.shipyardStateData = shipyard.getData();

            return oldSystemData;
        }

        /// <summary>
        /// Adopts an existing mission and copies its missionData across. A new ShipGenerator
        /// replaces the old one only when the mission generates ships; otherwise any previous
        /// generator is kept.
        /// </summary>
        public void SetMission(Mission mission)
        {
            this.mission = mission;
            if (this.missionData != mission.missionData) this.missionData = mission.missionData;
            if (mission.missionData.generateShipsActive == true)
            {
                this.shipGenerator = new ShipGenerator(mission.missionData, this);
            }
        }

        /// <summary>
        /// Builds a new Mission for this system from the data and the map's game state, then
        /// follows the same generator rule as the other overload.
        /// </summary>
        public void SetMission(MissionData missionData)
        {
            this.mission = new Mission(missionData, this, starMap.state);
            if (this.missionData != missionData) this.missionData = missionData;
            if (mission.missionData.generateShipsActive == true)
            {
                this.shipGenerator = new ShipGenerator(mission.missionData, this);
            }
        }

        public void SetAccessible(bool usable)
        {
            this.isUsable = usable;
        }

        public void SetVisible(bool visible)
        {
            this.isVisibleOnStarmap = visible;
        }

        /// <summary>
        /// Decides which mission the local player meets here. With no conflict, or with the
        /// system's own mission active, it returns mission, which may be null, and drops any
        /// contested mission. Otherwise it returns a shared kill-all mission.
        /// </summary>
        public Mission GetPlayableMission()
        {
            // There is no confict or the local player is our here.
            if (IsContested() == false || mission != null && mission.active == true)
            {
                contestedMission = null;
                return mission;
            }

            if (contestedMission == null)
            {
                // Built once from the campaign package's kill-all mission and kept, so repeated
                // calls during the same conflict return the same object.
                contestedMission = new Mission(CampaignPackage.getKillAllMission(starMap.state.campaignPackage), this, starMap.state);
            }

            // The local player must play out a conflict as well
            return contestedMission;
        }

        /// <summary>
        /// Unlinks the system from each neighbour on both sides. It does not remove the system from
        /// starMap.starSystems.
        /// </summary>
        public void Destroy()
        {
            // Disconnect all
            List<StarSystem> scratchLinks = new List<StarSystem>(this.links);
            for (int i = 0; i < scratchLinks.Count; i++)
            {
                RemoveLink(scratchLinks[i]);
            }
        }

        public void SetExplored(Faction f, bool newExplored)
        {
            if (!exploredByFaction.ContainsKey(f))
            {
                exploredByFaction.Add(f, newExplored);
            }
            else
            {
                exploredByFaction[f] = newExplored;
            }
        }

        public bool IsExplored(Faction f)
        {
            if (!exploredByFaction.ContainsKey(f)) return false;
            else return exploredByFaction[f];
        }

        /// <summary>
        /// A system hidden on the starmap stays hidden even with DevTools.mapReveal on. Otherwise
        /// the reveal shows everything, and without it only explored systems are visible.
        /// </summary>
        public bool IsVisible(Faction f)
        {

            if (isVisibleOnStarmap == false) return false;
            if (DevTools.mapReveal == true)
            {
                return true;
            }

            if (IsExplored(f)) return true;

            return false;
        }

        public void SetSensorCoverage(Faction f, bool sensorCoverage)
        {
            if (!hasSensorCoverageByFaction.ContainsKey(f))
            {
                hasSensorCoverageByFaction.Add(f, sensorCoverage);
            }
            else
            {
                hasSensorCoverageByFaction[f] = sensorCoverage;
            }
        }

        /// <summary>
        /// Unlike IsVisible, the dev reveal grants coverage here even for systems hidden on the
        /// starmap.
        /// </summary>
        public bool HasSensorCoverage(Faction f)
        {
            if (DevTools.mapReveal == true)
            {
                return true;
            }

            if (!hasSensorCoverageByFaction.ContainsKey(f)) return false;
            else return hasSensorCoverageByFaction[f];
        }

        /// <summary>
        /// Sums the ore held by world-faction ship stock at this location. The search is given null
        /// as its status, and the same query is repeated in TakeUnminedValue.
        /// </summary>
        public float GetUnminedValue()
        {
            ShipStockSearch search = new ShipStockSearch();
            search.setFaction(starMap.state.factionStates.worldFaction);
            search.setLocation(this);
            search.setStatus(null);
            search.make();

            IList<ShipStock> stock = ShipStock.getStock(search);

            float value = 0;
            for (int i = 0; i < stock.Count; i++)
            {
                value += stock[i].getOre();
            }

            return value;

        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns false. The system must allow
        /// stations, be usable, have no station yet, be held by no faction or only by f, have no
        /// mission unless allowMissionOverride is set, and have no station build order pending.
        /// </summary>
        public bool SuitableForStationBuilding(Faction f, bool allowMissionOverride = false)
        {
            // Stations may not be built here
            if (canBuildStationHere == false)
            {
                return false;
            }
            

            // We cannot build in systems the player cannot access
            if (isUsable == false)
            {
                return false;
            }

            // No stations yet
            if (HasStation())
            {
                return false;
            }

            // Not in conflict with other factions
            suitableForStationBuildingOwners = GetOwners();
            if (suitableForStationBuildingOwners.Count > 1)
            {
                return false;
            }

            if (suitableForStationBuildingOwners.Count > 0)
            {
                if (suitableForStationBuildingOwners[0] != f)
                {
                    return false;
                }
            }

            // There is a mission that renders the station useless
            if (mission != null && allowMissionOverride == false)
            {
                return false;
            }

            // A Station is already being built here
            if (shipyard.getBuildOrder() != null)
            {
                return false;
            }

            // We're all good!
            return true;
        }

        /// <summary>
        /// Credits f with the total ore rounded up, then zeroes the ore on the same world-faction
        /// stock. For example, ores of 12.3 and 4.5 credit 17 funds. The funds are added before the
        /// ore is cleared because GetUnminedValue reads the current ore.
        /// </summary>
        public void TakeUnminedValue(Faction f)
        {
            starMap.state.factionStates.addToFunds(f.factionId, Mathf.CeilToInt(GetUnminedValue()), false);

            ShipStockSearch search = new ShipStockSearch();
            search.setFaction(starMap.state.factionStates.worldFaction);
            search.setLocation(this);
            search.setStatus(null);
            search.make();

            IList<ShipStock> stock = ShipStock.getStock(search);

            for (int i = 0; i < stock.Count; i++)
            {
                stock[i].setOre(0);
            }
        }

        // Returns true if sensor coverage changed
        public bool UpdateSensorCoverage(Faction f)
        {
            bool returnVal = false;

            if (isVisibleOnStarmap == false)
            {
                SetSensorCoverage(f, false);
            }
            else
            {
                // StarFleet.SortByFaction groups this system's fleets by faction. Any group for f
                // means f has a presence here.
                Dictionary<Faction, List<StarFleet>> byFaction = StarFleet.SortByFaction(fleets, true);

                // Player has fleets here
                if (byFaction.ContainsKey(f))
                {
                    SetSensorCoverage(f, true);
                }
                else
                {
                    // Systems in range
                    float maxRange = GetMaxScanRange();

                    Dictionary<StarSystem, float> inRange = SystemsInRange(maxRange);

                    bool noBreaks = false;

                    // Are there any systems in range that the player's sensors reach
                    foreach (KeyValuePair<StarSystem, float> entry in inRange)
                    {
                        // distance
                        float distance = entry.Value;

                        // Coverage comes from any one system whose best sensor for f reaches this
                        // far. For example, a system 30 units away where f's best sensor is 35
                        // gives coverage. This system is not in the list, since SystemsInRange
                        // skips itself.
                        if (entry.Key.GetSensorRange(f) >= distance)
                        {
                            noBreaks = true;
                        }
                    }

                    if (HasSensorCoverage(f) != noBreaks)
                    {
                        SetSensorCoverage(f, noBreaks);

                        // Set sensors triggers explored status too. 
                        if (noBreaks == true && IsExplored(f) == false)
                        {
                            SetExplored(f, true);
                        }

                        returnVal = true;
                    }

                }

            }



            return returnVal;
        }

        // Returns the largest scan range of the faction's ships and powered modules
        public float GetSensorRange(Faction f)
        {
            float finalScanRange = 0f;

            // Get all ships and their base module sensor powers

            List<ShipStock>  allShips = GetAllShips(f);

            for (int i = 0; i < allShips.Count; i++)
            {
                if (allShips[i].getGameData<ShipData>().starmapScanRange > finalScanRange)
                {
                    finalScanRange = allShips[i].getGameData<ShipData>().starmapScanRange;
                }

                foreach (KeyValuePair<int, ModuleStock> entry in allShips[i].getAllAttached<ModuleStock>())
                {
                    if (
                        entry.Value.isPowered == true &&
                        entry.Value.getGameData<ModuleData>().ability.strategicEffect.starmapScanRange > finalScanRange
                    )  
                    {
                        finalScanRange = entry.Value.getGameData<ModuleData>().ability.strategicEffect.starmapScanRange;
                    }
                }

            }

            return finalScanRange;
        }


        /// <summary>
        /// Collects systems reachable through links, bucketed by hop count starting at 1 for direct
        /// links. The same dictionary is passed down the recursion. Only the system just visited is
        /// excluded at each step, so a system can appear at several depths, including this one. In
        /// a triangle A-B-C, A comes back at depth 3.
        /// </summary>
        public Dictionary<int, List<StarSystem>> RecursiveLinkFind(
            int maxDepthCount,
            Dictionary<int, List<StarSystem>> foundSystems = null,
            StarSystem fromSystem = null,
            int depthCount = 1
        )
        {
            if (foundSystems == null)
            {
                foundSystems = new Dictionary<int, List<StarSystem>>();
            }

            // Each depth's list is created on first use and kept free of duplicates within that
            // depth.
            if (!foundSystems.ContainsKey(depthCount))
            {
                foundSystems.Add(depthCount, new List<StarSystem>());
            }

            for (int i = 0; i < links.Count; i++)
            {
                if (
                    links[i] != fromSystem &&
                    !foundSystems[depthCount].Contains(links[i])
                )
                {
                    foundSystems[depthCount].Add(links[i]);
                }
            }

            // Depth 1 is always filled, even when maxDepthCount is below 1; this check only limits
            // further recursion. The work grows with the number of links raised to the depth.
            if (depthCount + 1 <= maxDepthCount)
            {
                for (int i = 0; i < links.Count; i++)
                {
                    if (links[i] != fromSystem)
                    {
                        links[i].RecursiveLinkFind(maxDepthCount, foundSystems, this, depthCount + 1);
                    }
                }
            }

            return foundSystems;
        }

        /// <summary>
        /// Returns every other system within range of this one, with its straight-line map
        /// distance. The result comes from the cache described on _cachedSystemsInRange.
        /// </summary>
        public Dictionary<StarSystem, float> SystemsInRange(float range)
        {
            if (_cachedSystemsInRange == null)
            {
                _cachedSystemsInRange = new Dictionary<StarSystem, float>();

                float distance;

                for (int i = 0; i < starMap.starSystems.Count; i++)
                {
                    distance = Vector2.Distance(coords, starMap.starSystems[i].coords);

                    if (this != starMap.starSystems[i] && distance <= range)
                    {
                        _cachedSystemsInRange.Add(starMap.starSystems[i], distance);
                    }
                }
            }

            return _cachedSystemsInRange;
        }


        /// <summary>
        /// Finds the largest starmapScanRange across all module data and all ship data, then stores
        /// it in the shared static so the scan runs once.
        /// </summary>
        public float GetMaxScanRange()
        {
            if (StarSystem.maxScanRange == 0)
            {
                foreach (KeyValuePair<string, ModuleData> entry in ModuleData.list)
                {
                    if (entry.Value.ability.strategicEffect.starmapScanRange > StarSystem.maxScanRange)
                    {
                        StarSystem.maxScanRange = entry.Value.ability.strategicEffect.starmapScanRange;
                    }
                }

                foreach (KeyValuePair<string, ShipData>  entry in ShipData.list)
                {
                    if (entry.Value.starmapScanRange > StarSystem.maxScanRange)
                    {
                        StarSystem.maxScanRange = entry.Value.starmapScanRange;
                    }
                }
            }


            return StarSystem.maxScanRange;
        }

        /// <summary>
        /// Pathfinding cost for each neighbour is its straight-line map distance. Neighbours whose
        /// link back to this system fails CanUseLinkFromHereTo for the faction are left out.
        /// </summary>
        public Dictionary<IPathNode, float>  getLinkedNodesAndCosts(
            Faction forFaction = null
        )
        {
            Dictionary<IPathNode, float> toReturn = new Dictionary<IPathNode, float>();

            for (int i = 0; i < links.Count; i++)
            {
                if (links[i].CanUseLinkFromHereTo(this, forFaction))
                {
                    toReturn.Add(links[i], Vector2.Distance(coords, links[i].coords));
                }
            }

            return toReturn;
        }

        /* Starts - Fleet management */
        public StarFleet GetFleet(Faction f, StockItemStatus status = StockItemStatus.Null)
        {
            // includeHidden is false, so only fleets that GetShowInList allows are considered,
            // from any faction.
            List<StarFleet> fleets = GetFleets(null, false);

            // Without a status, the first visible non-station fleet of f is returned.
            if (status == StockItemStatus.Null)
            {
                for (int i = 0; i < fleets.Count; i++)
                {
                    // If the fleet don't exist, or is an ALLY
                    if (fleets[i].faction == f && fleets[i].IsMainStationFleet() == false)
                    {
                        return fleets[i];
                    }
                }

            }
            else
            {
                List<StockItemStatus> fleetStatus = null;

                // We want a fleet with only 'status' (like hyperspace) to do stuff with
                for (int i = 0; i < fleets.Count; i++)
                {
                    fleetStatus = fleets[i].GetStatus();

                    // With a status, a fleet qualifies only if that is its one and only status. A
                    // fleet mixing Hyperspace and Active does not match either.
                    if (
                        fleetStatus.Count == 1 &&
                        fleetStatus.Contains(status) &&
                        fleets[i].faction == f && fleets[i].IsMainStationFleet() == false
                    )
                    {
                        return fleets[i];
                    }
                }                
            }



            // When nothing matches, a new StarFleet for this system and faction is returned
            // instead of null.
            return new StarFleet(this, f);
        }
        /* Ends - Fleet management */

        public void RerollVictoryCondition(bool safe = false)
        {
            victoryCondition = VictoryConditionInfo.getRandomVictoryCondition(safe);
        }

        public void ChooseMission(bool isMainMission)
        {


            missionData = null;
        }

        /// <summary>
        /// Matches by missionData, not by object, and requires missionToClear to be non-null.
        /// Clearing the main mission also drops its data and ship generator; the contested mission
        /// is checked separately.
        /// </summary>
        public void ClearMission(Mission missionToClear)
        {
            if (mission != null && missionToClear.missionData == mission.missionData)
            {
                mission = null;
                missionData = null;
                shipGenerator = null;
            }

            if (contestedMission != null && missionToClear.missionData == contestedMission.missionData)
            {
                contestedMission = null;
            }
        }

        /// <summary>
        /// Generates a new random system. Coordinates are not set here, so they stay at (0, 0)
        /// until SetCoords is called.
        /// </summary>
        public StarSystem(StarMap nStarMap)
        {
            CommonInit(nStarMap);

            /* Data Init */
            List<SpaceData> spaceDataList = SpaceData.list.Values.ToList();

            // The int overload of Random.Range excludes its upper bound, so every index is valid
            // for the list.
            this.spaceData = spaceDataList[UnityEngine.Random.Range(0, SpaceData.list.Count)];
            this.size = UnityEngine.Random.Range(0.25f, 0.45f);

            // A placeholder name from "X-0" to "X-999999". SetName also rebuilds the ship searches
            // that CommonInit just built.
            this.SetName("X-" + UnityEngine.Random.Range(0, 1000000));

            // The GUID gives the system a unique refName, which saves, links and wormhole
            // identifiers use.
            this.refName = Guid.NewGuid().ToString();
            /* Data Init */
        }

        /// <summary>
        /// Rebuilds a system from its save record. Links, fleets and ships are not restored here.
        /// </summary>
        public StarSystem(StarMap nStarMap, StarmapData.StarSystemData starSystemData)
        {
            CommonInit(nStarMap);

            /* Data Init */
            SetCoords(starSystemData.x, starSystemData.y);
            SetName(starSystemData.displayName);
            this.refName = starSystemData.refName;
            this.isUsable = starSystemData.isUsable;
            this.isVisibleOnStarmap = starSystemData.isVisibleOnStarmap;
            this.mapSize = starSystemData.mapSize;

            if (starSystemData.shipGeneratorData.initialised)
            {
                this.loadedShipGeneratorData = starSystemData.shipGeneratorData;
            }
            
            this.shipsCanSpawnHere = starSystemData.shipsCanSpawnHere;
            this.canBuildStationHere = starSystemData.canBuildStationHere;
            
            // An empty spaceData name leaves spaceData null, which GetData saves back as an empty
            // string.
            if (starSystemData.spaceData != "")
            {
                this.spaceData = GameDataGlobal.find<SpaceData>(starSystemData.spaceData);
            }

            // Takes the record's list object itself, so the system and the record share it.
            this.populateItems = starSystemData.populateItems;
            this.populateItemsOwnerId = starSystemData.populateItemsOwnerId;

            this.locationEffects = new List<LocationEffect>();
            for (int i = 0; i < starSystemData.locationEffects.Count; i++)
            {
                // Each saved location-effect name is looked up in LocationEffect.list.
                this.locationEffects.Add(LocationEffect.list[starSystemData.locationEffects[i]]);
            }

            // Works only because CommonInit has already created the shipyard.
            shipyard.configureFromState(
                starSystemData.shipyardStateData
            );
            /* Data Init */
        }

        /// <summary>
        /// Shared setup for both constructors. The starMap must be assigned before CreateIndexes,
        /// because the searches read the local player and the enemy list from starMap.state.
        /// </summary>
        private void CommonInit(StarMap nStarMap)
        {
            this.exploredByFaction = new Dictionary<Faction, bool>();
            this.hasSensorCoverageByFaction = new Dictionary<Faction, bool>();
            this.fleets = new List<StarFleet>();

            starMap = nStarMap;
            // The system adds itself to the map's list during construction. Callers must not add
            // it again.
            starMap.starSystems.Add(this);

            shipyard = new LocationShipyard(
                this,
                starMap.state    
            );

            CreateIndexes();
        }

        public void SetName(string newName)
        {
            name = newName;
            CreateIndexes();

        }

        public void SetName(NameGenerator hubNames)
        {
            name = hubNames.generate();
            CreateIndexes();
        }
        
        /// <summary>
        /// Rebuilds each cached search with this system as location. activeEnemyShips and
        /// hyperspaceEnemyShips use the local player's enemy list as it is now, so they go stale if
        /// alliances change before the next rebuild.
        /// </summary>
        public void CreateIndexes()
        {
            activePlayerShips = new ShipStockSearch();
            activePlayerShips.setFaction(starMap.state.factionStates.localPlayerFaction);
            activePlayerShips.setLocation(this);
            activePlayerShips.setStatus(StockItemStatus.Active);
            activePlayerShips.make();

            activeEnemyShips = new ShipStockSearch();
            activeEnemyShips.setFaction(starMap.state.factionStates.factionDataCollection.getEnemies(starMap.state.factionStates.localPlayerFaction));
            activeEnemyShips.setLocation(this);
            activeEnemyShips.setStatus(StockItemStatus.Active);
            activeEnemyShips.make();

            hyperspacePlayerShips = new ShipStockSearch();
            hyperspacePlayerShips.setFaction(starMap.state.factionStates.localPlayerFaction);
            hyperspacePlayerShips.setLocation(this);
            hyperspacePlayerShips.setStatus(StockItemStatus.Hyperspace);
            hyperspacePlayerShips.make();

            hyperspaceEnemyShips = new ShipStockSearch();
            hyperspaceEnemyShips.setFaction(starMap.state.factionStates.factionDataCollection.getEnemies(starMap.state.factionStates.localPlayerFaction));
            hyperspaceEnemyShips.setLocation(this);
            // Passing a one-item list appears to mean the same as the single Hyperspace status
            // used for hyperspacePlayerShips.
            hyperspaceEnemyShips.setStatus(new List<StockItemStatus> { StockItemStatus.Hyperspace });
            hyperspaceEnemyShips.make();

            activeShips = new ShipStockSearch();
            activeShips.setLocation(this);
            activeShips.setStatus(StockItemStatus.Active);
            activeShips.make();

            hyperspaceShips = new ShipStockSearch();
            hyperspaceShips.setLocation(this);
            hyperspaceShips.setStatus(StockItemStatus.Hyperspace);
            hyperspaceShips.make();

            fittablePlayerShips = new ShipStockSearch();
            fittablePlayerShips.setFaction(starMap.state.factionStates.localPlayerFaction);
            fittablePlayerShips.setLocation(this);
            fittablePlayerShips.setStatus(new List<StockItemStatus> { StockItemStatus.Hyperspace, StockItemStatus.Active });
            fittablePlayerShips.make();

            anyShips = new ShipStockSearch();
            anyShips.setLocation(this);
            anyShips.setStatus(new List<StockItemStatus> { StockItemStatus.Hyperspace, StockItemStatus.Active });
            anyShips.make();
        }

        /// <summary>
        /// With f null, the first station of any faction among arrived ships is returned. Otherwise
        /// f's own station wins, and allied stations are checked only after f has none and
        /// allowAllies is set.
        /// </summary>
        public ShipStock GetStation(Faction f = null, bool allowAllies = false)
        {
            // Owned by local player
            List<ShipStock> ships = GetNonTravellingShips(f);
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].getFaction() == f || f == null)
                {
                    if (ships[i].getGameData<ShipData>().isStation)
                    {
                        return ships[i];
                    }
                }
            }

            // Allies available
            if (allowAllies == true && f != null)
            {
                ships = GetNonTravellingShips(null);

                // Allies come from the faction data collection's view of f.
                List<Faction> allies = starMap.state.factionStates.factionDataCollection.getAllies(f);
                for (int i = 0; i < ships.Count; i++)
                {
                    if (allies.Contains(ships[i].getFaction()))
                    {
                        if (ships[i].getGameData<ShipData>().isStation)
                        {
                            return ships[i];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first arrived ship of f, or of any faction when f is null, whose data has
        /// hasFitting.
        /// </summary>
        public ShipStock GetOutfittingStation(Faction f = null)
        {
            List<ShipStock> ships = GetNonTravellingShips(f);
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].getFaction() == f || f == null)
                {
                    if (ships[i].getGameData<ShipData>().hasFitting)
                    {
                        return ships[i];
                    }
                }
            }

            return null;
        }

        public void SetCoords(float x, float y)
        {
            this.coords.x = x;
            this.coords.y = y;
        }

        /// <summary>
        /// Replaces links with every system within range. The equal-coordinates test also skips
        /// this system itself, but it skips any other system at the very same point too. Only this
        /// side's list is written.
        /// </summary>
        public void SetLinks(StarMap starMap, int range)
        {
            links = new List<StarSystem>();
            foreach (StarSystem otherStar in starMap.starSystems)
            {
                if (Vector2.Distance(otherStar.coords, coords) <= range && otherStar.coords != coords)
                {
                    links.Add(otherStar);
                }
            }
        }

        /// <summary>
        /// Adds the link on both sides and skips any side that already has it, so repeated calls do
        /// nothing.
        /// </summary>
        public void AddLink(StarSystem otherSystem)
        {
            if (!links.Contains(otherSystem)) links.Add(otherSystem);
            if (!otherSystem.links.Contains(this)) otherSystem.links.Add(this);

        }

        /// <summary>
        /// Removes the link on both sides. Calling it for systems that are not linked does nothing.
        /// </summary>
        public void RemoveLink(StarSystem otherSystem)
        {
            if (links.Contains(otherSystem)) links.Remove(otherSystem);
            if (otherSystem.links.Contains(this)) otherSystem.links.Remove(this);
        }

        // Create the hub, create the wormholes, if a wormhole is jumped to, create a new hub at that location
        // Basically, we're creating chunks of the game, adjacent systems will be created as needed,
        // some systems will remain neighbourless for the whole game (like side dead ends?)
        public List<GameObject> Unpack()
        {
            // Made first because CreateWormhole aims each wormhole at this hub.
            hub = new GameObject();
            hub.name = "Hub: " + name;

            List<GameObject> wormholes = new List<GameObject>();

            // One wormhole per link, each named after its destination system.
            foreach (StarSystem link in links)
            {
                GameObject newWormhole = CreateWormhole(link);
                newWormhole.name = link.name;
                wormholes.Add(newWormhole);

                
            }

            return wormholes;
        }

        /// <summary>
        /// Scene distance to the nearest wormhole, equal to the map distance times mapSize. Returns
        /// -1 when the system has no links.
        /// </summary>
        public float SmallestWormholeDistance()
        {
            float val = -1;

            foreach (StarSystem link in links)
            {
                float newDistance = (GetWormholeCoords(link)).magnitude;
                if (val == -1 || newDistance < val) val = newDistance;
            }

            return val;
        }

        // Calculate where the each wormhole should go
        public Vector3 GetWormholeCoords(StarSystem destination)
        {
            Vector2 delta = destination.coords - coords;
            Vector3 coords3d = new Vector3(delta.x * mapSize, 0, delta.y * mapSize);

            return coords3d;
        }

        // Create a wormhole that goes to 'destination'
        public GameObject CreateWormhole(StarSystem destination)
        {
            Vector3 coords3d = GetWormholeCoords(destination);

            // The wormhole is ship stock owned by the world faction, with the identifier "this
            // refName->destination refName".
            ShipStock wormholeStock = new ShipStock("Prefabs/Units/Wormhole", starMap.state.factionStates.worldFaction, this, starMap.state, refName + "->" + destination.refName, false);
            wormholeStock.setPosition(coords3d, Quaternion.identity);
            // The object is placed first and then turned to face the hub. The new rotation is
            // written back into the stock so stock and scene agree.
            GameObject wormholeObj = wormholeStock.addToScene(SceneAddMethod.AtPosition);
            wormholeObj.transform.LookAt(hub.transform.position);
            wormholeStock.setPosition(coords3d, wormholeObj.transform.rotation);
            wormholeObj.transform.localScale = wormholeScale;


            // If we are in game, not starman, set up jumping
            if (
                Application.isPlaying &&
                Service<SupervisorService>.GetInstance().match != null
            )
            {
                OperationsControl wormholeOps = wormholeStock.ops;
                wormholeOps.jumpsTo = destination;
                destination.localWormhole = wormholeObj;
                destination.localWormholeOps = wormholeOps;
                wormholeOps.wormholeTraffic.init();
            }

            return wormholeObj;

            
        }

        /// <summary>
        /// True only when the local player has a non-retreating fleet here and at least one present
        /// faction is its enemy. Conflicts between other factions do not count.
        /// </summary>
        public bool IsContested()
        {
            List<Faction> presentFactions = GetFactionsAny(false);
            if (presentFactions.Contains(starMap.state.factionStates.localPlayerFaction))
            {
                for (int i = 0; i < presentFactions.Count; i++)
                {
                    if (starMap.state.factionStates.localPlayerFaction.hasEnemy(presentFactions[i].factionId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool HasLowPower()
        {
            // GetStation with no faction takes the first station of any faction.
            ShipStock station = GetStation();
            if (station != null && station.hasEnoughPower() == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True if any arrived ship has ownership priority and its fleet has reached the node.
        /// </summary>
        public bool HasStation()
        {
            List<ShipStock> ships = GetNonTravellingShips(null);

            for (int i = 0; i < ships.Count; i++)
            {
                if (
                    ships[i].getGameData<ShipData>().hasOwnershipPriority == true &&
                    ships[i].fleet.distanceToNextNode == 0
                )
                {
                    return true;
                }
            }

            return false;
        }

        // Not enemies. Own/Allied/Empty
        public bool IsFriendlyOrNeutral(Faction forFaction)
        {
            // Returns true when no owner is an enemy of forFaction, which includes a system with
            // no owners.
            List<Faction> owners = GetOwners();
            for (int i = 0; i < owners.Count; i++)
            {
                if (forFaction.hasEnemy(owners[i].factionId))
                {
                    return false;
                }
            }

            return true;
        }

        // Is it empty, or explicit ally/owner
        public bool IsOwnedOrAllied(Faction forFaction)
        {
            // forFaction passes if it owns the system or if any owner names it as an ally. Despite
            // the comment above, a system with no owners returns false.
            List<Faction> owners = GetOwners();
            if (owners.Contains(forFaction))
            {
                return true;
            }
            else
            {
                for (int i = 0; i < owners.Count; i++)
                {
                    if (owners[i].hasAlly(forFaction.factionId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Returns the faction which has a priority-like ship in the system first
        public List<Faction> GetOwners()
        {
            // Works out control from arrived ships in two passes. The first pass keeps ships with
            // ownership priority. Only when that finds nothing does the second pass accept any
            // ship. Ships must not be retreating, must have reached the node, and their faction
            // must count for control.
            getOwnersShips = GetNonTravellingShips(null);

            // The order follows the fleet and ship order, and callers such as UpdateStationClaim
            // treat the first entry as the owner.
            List<Faction> toReturn = getOwnersShips.Where(
                ship =>
                    (
                        (ship.fleet != null && !ship.fleet.IsRetreating()) || ship.fleet == null
                    ) &&
                    ship.getGameData<ShipData>().hasOwnershipPriority == true &&
                    ship.fleet.distanceToNextNode == 0 &&
                    ship.getFaction().countForControl
            ).Select(ship => ship.getFaction()).Distinct().ToList();

            // Try to examine the shipyards
            if (toReturn.Count == 0)
            {
                // Fallback pass: the same conditions without the ownership-priority requirement,
                // so a plain fleet can hold an otherwise empty system.
                toReturn = getOwnersShips.Where(
                    ship =>
                    (
                        (ship.fleet != null && !ship.fleet.IsRetreating()) || ship.fleet == null
                    ) &&
                    ship.fleet.distanceToNextNode == 0 &&
                    ship.getFaction().countForControl
                ).Select(ship =>
                    ship.getFaction()
                ).Distinct().ToList();
            }

            return toReturn.ToList();
        }

        /// <summary>
        /// Returns the first neighbour, in link order, whose owners include f, or null when none
        /// does.
        /// </summary>
        public StarSystem GetLinkWithOwner(Faction f)
        {
            for (int i = 0; i < links.Count; i++)
            {
                if (links[i].GetOwners().Contains(f))
                {
                    return links[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Distinct factions among active ships here, read through the cached activeShips search.
        /// </summary>
        public List<Faction> GetFactionsActive()
        {
            return StockItem.getFactions(
                ShipStock.getStock(activeShips).Cast<StockItem>().ToList()
            );
        }

        /// <summary>
        /// Built from fleets rather than ships, so travelling fleets count too. Retreating fleets
        /// are dropped only when includeRetreating is false.
        /// </summary>
        public List<Faction> GetFactionsAny(bool includeRetreating = true)
        {
            if (includeRetreating == true)
            {
                return fleets.Select(x => x.GetFaction()).Distinct().ToList();
            }
            else
            {
                return fleets.Where(x => x.IsRetreating() == false).Select(x => x.GetFaction()).Distinct().ToList();
            }
        }

        /// <summary>
        /// A faction in hyperspace here is an attacker when any owner treats it as an enemy. It is
        /// added once per such owner, so it can appear more than once.
        /// </summary>
        public List<Faction> GetAttackers()
        {
            IList<ShipStock> inHyperspace = ShipStock.getStock(hyperspaceShips);
            List<Faction> attackers = new List<Faction>();
            List<Faction> inHyperspaceFactions = StockItem.getFactions(inHyperspace.Cast<StockItem>().ToList());
            List<Faction> owners = GetOwners();

            for (int i = 0; i < inHyperspaceFactions.Count; i++)
            {
                for (int j = 0; j < owners.Count; j++)
                {
                    if (owners[j].hasEnemy(inHyperspaceFactions[i].factionId))
                    {
                        attackers.Add(inHyperspaceFactions[i]);
                    }
                }
            }

            return attackers;
        }

        /// <summary>
        /// Returns "friendly" and "enemy" lists built from the perspective of the local player.
        /// Friendly means the local player's own ships. Enemy means ships of factions the local
        /// player treats as enemies, and it stays empty unless the local player has a ship here.
        /// </summary>
        public Dictionary<string, List<ShipStock>>  GetFriendlyAndEnemyShips()
        {
            IList<ShipStock> ships = ShipStock.getStock(anyShips);
            Dictionary<string, List<ShipStock>>  returnDict = new Dictionary<string, List<ShipStock>>();
            returnDict.Add("friendly", new List<ShipStock>());
            returnDict.Add("enemy", new List<ShipStock>());

            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].getFaction() == starMap.state.factionStates.localPlayerFaction)
                {
                    for (int j = 0; j < ships.Count; j++)
                    {
                        if (
                            ships[i].getFaction().hasEnemy(ships[j].getFaction().factionId) &&
                            !returnDict["enemy"].Contains(ships[j])
                            )
                        {
                            returnDict["enemy"].Add(ships[j]);
                        }
                    }

                    returnDict["friendly"].Add(ships[i]);
                }
            }

            return returnDict;
        }

        /// <summary>
        /// Chooses the notification for a fleet arriving here. Each branch sets a type, so a
        /// notification is raised for every arrival; notify only controls the station-claim
        /// messages.
        /// </summary>
        public void ProcessArrival(StarFleet fleet, bool notify = true)
        {
            NotificationController.NotificationType type = NotificationController.NotificationType.None;
            Faction notificationFaction = fleet.faction;

            // Conflict with fleets
            if (IsContested())
            {
                // In a conflict, the local player's own arrival is an Attack. Any other faction's
                // arrival is a Defend, addressed to the local player instead of the arriving
                // faction.
                if (fleet.faction == starMap.state.factionStates.localPlayerFaction)
                {
                    type = NotificationController.NotificationType.Attack;
                }
                else
                {
                    type = NotificationController.NotificationType.Defend;
                    notificationFaction = starMap.state.factionStates.localPlayerFaction;
                }
            }
            else if (mission != null && fleet.faction == starMap.state.factionStates.localPlayerFaction)
            {
                type = NotificationController.NotificationType.MissionArrival;
            }
            else
            {
                // Station stuff
                UpdateStationClaim(fleet.faction, notify);

                type = NotificationController.NotificationType.UncontestedArrival;
            }


            // Will complain if mission is mix of conflict and ally
            if (type != NotificationController.NotificationType.None)
            {
                new Notification(notificationFaction,
                    fleet.location,
                    type,
                    starMap.state
                );
            }
        }

        // When arriving at camera focus, show the name of the station and alert if a station is captured
        public void UpdateStationClaim(Faction arrivedFaction = null, bool notify = true)
        {
            IList<ShipStock> ships = ShipStock.getStock(activeShips);

            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].getGameData<ShipData>().hasOwnershipPriority)
                {
                    if (arrivedFaction != null)
                    {
                        // Only a change of faction triggers the StationJoin message, and only when
                        // the new owner is the local player.
                        if (ships[i].getFaction() != arrivedFaction)
                        {
                            ships[i].setFaction(arrivedFaction);

                            if (arrivedFaction == starMap.state.factionStates.localPlayerFaction && notify)
                            {
                                // Message to local player
                                new Notification
                                (
                                    Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction,
                                    this,
                                    NotificationController.NotificationType.StationJoin,
                                    starMap.state
                                );
                            }
                        }
                    }
                    else
                    {
                        List<Faction> faction = GetOwners();

                        // Fleet left. Remaining fleet get station
                        if (faction.Count > 0 && faction[0] != ships[i].getFaction())
                        {
                            ships[i].setFaction(faction[0]);

                            // This message goes to the local player even when the new owner is
                            // another faction.
                            if (notify)
                            {
                                // Message to local player
                                new Notification
                                (
                                    Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction,
                                    this,
                                    NotificationController.NotificationType.StationJoin,
                                    starMap.state
                                );
                            }
                        }
                    }

                    Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(this);
                }
            }
        }

        // Fleets the current faction can see
        public List<StarFleet> GetFleets(Faction f = null, bool includeHidden = true, bool includeAggressive = true)
        {
            if (
                includeHidden == true &&
                f == null
            )
            {
                return new List<StarFleet>(fleets);
            }

            List<StarFleet> returnFleets = new List<StarFleet>();

            for (int i = 0; i < fleets.Count; i++)
            {
                if (fleets[i].GetShowInList() || includeHidden == true)
                {
                    if (fleets[i].faction == f || f == null)
                    {
                        if (includeAggressive == true || fleets[i].IsAggressive() == false)
                        {
                            returnFleets.Add(fleets[i]);
                        }
                    }
                }
            }

            return returnFleets;
        }

        public List<StarFleet> getAggressiveFleets(Faction f = null, bool includeHidden = true)
        {
            List<StarFleet> all = GetFleets(f, includeHidden);
            List<StarFleet> aggressive = new List<StarFleet>();
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].IsAggressive())
                {
                    aggressive.Add(all[i]);
                }
            }

            return aggressive;
        }


        /// <summary>
        /// The first station fleet of any faction is returned. The argument is used only when no
        /// station fleet exists and a new one has to be created.
        /// </summary>
        public StarFleet GetMainStationFleet(Faction createForFactionIfNotExist)
        {
            for (int i = 0; i < fleets.Count; i++)
            {
                if (fleets[i].IsMainStationFleet())
                {
                    return fleets[i];
                }
            }

            return CreateMainStationFleet(createForFactionIfNotExist);
        }

        public StarFleet CreateMainStationFleet(Faction forFaction)
        {
            StarFleet mainStationFleet = new StarFleet(this, forFaction);
            mainStationFleet.SetAsStationFleet();
            return mainStationFleet;
        }

        /// <summary>
        /// Groups fleets by each status they report, so a fleet with two statuses appears in both
        /// groups. A key is created for every status seen, even when that fleet is filtered out by
        /// faction, so some lists can be empty.
        /// </summary>
        public Dictionary<StockItemStatus, List<StarFleet>>  GetFleetStatusByLocation(
            Faction f
        )
        {
            Dictionary<StockItemStatus, List<StarFleet>>  toReturn = new Dictionary<StockItemStatus, List<StarFleet>> ();

            for (int i = 0; i < fleets.Count; i++)
            {
                List<StockItemStatus> statusList = fleets[i].GetStatus();

                for (int j = 0; j < statusList.Count; j++)
                {
                    if (!toReturn.ContainsKey(statusList[j]))
                    {
                        toReturn.Add(statusList[j], new List<StarFleet>());
                    }

                        if (f == null || fleets[i].faction == f)
                        {
                            toReturn[statusList[j]].Add(fleets[i]);
                        }

                }
            }

            return toReturn;
        }

        /// <summary>
        /// Keeps, per status, the first fleet found plus any fleet still travelling. Extra arrived
        /// fleets are dropped. For example, arrived fleets A and B and travelling fleet C under
        /// Active give [A, C].
        /// </summary>
        public Dictionary<StockItemStatus, List<StarFleet>> GetSingleStatusByLocation(Faction f, bool includeStations = true)
        {
            // If a fleet has Hyperspace and Normal - it will go into both arrays
            Dictionary<StockItemStatus, List<StarFleet>> ofFaction = GetFleetStatusByLocation(f);

            // Now we've removed the dual fleets
            Dictionary<StockItemStatus, List<StarFleet>> single = new Dictionary<StockItemStatus, List<StarFleet>>();

            // Loop over the two fleets to reorganise
            foreach (KeyValuePair<StockItemStatus, List<StarFleet>> fleetArray in ofFaction)
            {
                for (int i = 0; i < fleetArray.Value.Count; i++)
                {
                    if (
                        includeStations == true ||
                        (includeStations == false && fleetArray.Value[i].IsMainStationFleet() == false)
                        )
                    {
                        if (!single.ContainsKey(fleetArray.Key))
                        {
                            single.Add(fleetArray.Key, new List<StarFleet>());
                        }

                        // If only one fleet, or, the ships are travelling
                        if (single[fleetArray.Key].Count == 0 || fleetArray.Value[i].distanceToNextNode > 0)
                        {
                            single[fleetArray.Key].Add(fleetArray.Value[i]);
                        }
                    }
                }

            }

            return single;
        }

        /// <summary>
        /// include true keeps fleets of f, and false keeps every other faction's fleets. A null f
        /// returns all. Travelling fleets are included either way.
        /// </summary>
        public List<ShipStock> GetAllShips(Faction f
        , bool include = true)
        {
            return GetAllFleets(f, include).SelectMany(x => x.ships).ToList();
        }

        public List<ShipStock> GetAllArrivedShipsInHyperspace(Faction f)
        {
            return GetNonTravellingFleets(f).SelectMany(x => x.ships).Where(x => x.getStatus() == StockItemStatus.Hyperspace).ToList();
        }

        public List<ShipStock> GetAllActiveShips(Faction f)
        {
            return GetNonTravellingFleets(f).SelectMany(x => x.ships).Where(x => x.getStatus() == StockItemStatus.Active).ToList();
        }

        public List<ShipStock> GetNonTravellingShips(Faction f)
        {
            return GetNonTravellingFleets(f).SelectMany(x => x.ships).ToList();
        }

        /// <summary>
        /// Arrived means distanceToNextNode of 0 or less. The station-fleet filter applies only
        /// when a faction is given.
        /// </summary>
        public int GetNonTravellingFleetsCount(Faction f, bool includeStations = true)
        {
            if (f != null)
            {
                return fleets.Where(x => x.GetFaction() == f && (x.distanceToNextNode <= 0 && (includeStations || !x.IsMainStationFleet()))).Count();
            }
            else
            {
                return fleets.Where(x => x.distanceToNextNode <= 0).Count();
            }
        }

        public List<StarFleet> GetNonTravellingFleets(Faction f)
        {
            if (f != null)
            {
                return fleets.Where(x => x.GetFaction() == f && x.distanceToNextNode <= 0).ToList();
            }
            else
            {
                return fleets.Where(x => x.distanceToNextNode <= 0).ToList();
            }
        }

        /// <summary>
        /// As with GetAllFleets, include picks f's fleets or everyone else's, here limited to
        /// fleets still travelling.
        /// </summary>
        public List<StarFleet> GetTravellingFleets(Faction f, bool include = true)
        {
            if (include)
            {
                return fleets.Where(x => (x.GetFaction() == f || f == null) && x.distanceToNextNode > 0).ToList();
            }
            else
            {
                return fleets.Where(x => (x.GetFaction() != f || f == null) && x.distanceToNextNode > 0).ToList();
            }
        }


        public List<StarFleet> GetAllFleets(Faction f, bool include = true)
        {
            if (include)
            {
                return fleets.Where(x => x.GetFaction() == f || f == null).ToList();
            }
            else
            {
                return fleets.Where(x => x.GetFaction() != f || f == null).ToList();
            }
        }

        public void RemoveFleet(StarFleet fleet)
        {
            fleets.Remove(fleet);
        }

        public void AddFleet(StarFleet fleet)
        {
            fleets.Add(fleet);
        }

        public string GetIdentifier()
        {
            return refName;
        }
                
        // UI GUI USE
        // Can an economical weapon reach the furthest target?
        public float GetBiggestDistanceToNeighbour()
        {
            float dist = 0;
            float neighbourDist = 0;

            for (int i = 0; i < links.Count; i++)
            {
                neighbourDist = Vector2.Distance(coords, links[i].coords);

                if (neighbourDist > dist)
                {
                    dist = neighbourDist;
                }
            }

            return dist;
        }

        /// <summary>
        /// Drains value units of ore from the mineable objects in the order
        /// GetMineableItemsWithResources returns them. An object with less ore than what remains is
        /// emptied, and the remainder drops by its ore rounded to the nearest whole number. For
        /// example, 10 against 3.4 and then 20 empties the first and leaves 13 in the second. Any
        /// value left after every object is empty is discarded.
        /// </summary>
        public void ExtractResources(int value)
        {
            List<ShipStock> minable = GetMineableItemsWithResources();

            for (int i = 0; i < minable.Count; i++)
            {
                if (value > 0)
                {
                    if (minable[i].getOre() < value)
                    {
                        value = value - Mathf.RoundToInt(minable[i].getOre());
                        minable[i].setOre(0);
                    }
                    else
                    {
                        minable[i].setOre(minable[i].getOre() - value);
                        value = 0;
                    }

                }
            }
        }

        public List<ShipStock> GetMineableItemsWithResources()
        {
            // Candidates are active, arrived world-faction ships that can be mined and still hold
            // ore.
            List<ShipStock> objects = GetAllActiveShips(starMap.state.factionStates.worldFaction);
            List<ShipStock> onlyMinable = new List<ShipStock>();

            for (int i = 0; i < objects.Count; i++)
            {
                if (
                    objects[i].getGameData<ShipData>().canBeMined == true &&
                    objects[i].getOre() > 0
                    )
                {
                    onlyMinable.Add(objects[i]);
                }
            }

            // Get rid of asteroids with 0 ore left first - thinning the field over time
            return onlyMinable.OrderBy(x => x.getOre() - x.getGameData<ShipData>().ore).ToList();
        }

        /// <summary>
        /// True when no owner of this system is in the faction data collection's enemy list for f.
        /// A system with no owners counts as having no enemies.
        /// </summary>
        public bool HasNoEnemies(Faction f)
        {
            List<Faction> factions = GetOwners();
            List<Faction> allEnemies = starMap.state.factionStates.factionDataCollection.getEnemies(f);

            for (int i = 0; i < factions.Count; i++)
            {
                // Enemies
                if (allEnemies.Contains(factions[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

}
