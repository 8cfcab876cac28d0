/*
 * Drives one faction's turn and supplies the queries its step objects use. The constructor sorts
 * the faction's preferred ships and all station modules into resourcing, power and combat
 * candidate lists, then creates the step objects, each given this instance. Solve runs assessment,
 * task creation, the build steps in assessmentInfo.stepOrder, movement and spawning, sharing one
 * AssessmentInfo and one TurnState among them, then drops completed fleet tasks. The other methods
 * value fleets, compare local strength, and find low-power networks and free neighbouring systems.
 */
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Stock;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using static JALNERO.Core.Starmap.NetworkManager;
using JALNERO.Console;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using JALNERO.Core.Database.Localization;
using System.Linq;
using JALNERO.Core.Campaign.AI.Steps;

namespace JALNERO.Core.Campaign.AI {
    /// <summary>
    /// Strategic AI for a faction: each turn it assesses the situation, creates fleet tasks,
    /// spends the budget on stations, station modules and ships in the assessed order,
    /// then moves and spawns ships and cleans up completed tasks.
    /// </summary>
    public class StrategicAI {
        public Database.Stock.Manager.Transactions transactions;
        public float maxFrameWait = 0.014f;
        public int emergencyStipend = 1000;
        // minimum mining ship proportion - divided by tech level in each system for a stronger economy.
        public float miningShipRequiredProportion = 0.1f;
        public int minimumFleetSizeBeforeBuildingMiningShip = 5000;
        public float targetResourceProductionVsEnemies = 1.2f;
        // level of resource production to maintain
        public float resourceThresholdForShipbuilding = 10000f;
        // disparity for low resource or high resource priority
        public float disparityThreshold;
        /// <summary>
        /// One instance lives for the whole AI and is passed to every step in Solve, so whatever
        /// one step writes into it is seen by the steps after it and by the budget carry-over.
        /// </summary>
        public AssessmentInfo assessmentInfo;
        public TurnSummary turnSummary;
        public AnimationCurve moveLikelihood;
        /// <summary>
        /// These nine lists are filled once in the constructor, and a hull can land in several, for
        /// example a station with Technology and Shipyard slots.
        /// </summary>
        public List<ShipData> resourcingUnits = new List<ShipData>();
        public List<ShipData> resourcingStations = new List<ShipData>();
        public List<ModuleData> resourcingModules = new List<ModuleData>();
        public List<ShipData> powerStations = new List<ShipData>();
        public List<ShipData> powerUnits = new List<ShipData>();
        public List<ModuleData> powerModules = new List<ModuleData>();
        public List<ShipData> combatStations = new List<ShipData>();
        public List<ShipData> combatUnits = new List<ShipData>();
        public List<ModuleData> combatModules = new List<ModuleData>();

        public List<StarFleet> stationBuildRequests = new List<StarFleet>();

        public Faction f;
        public GameState.State state;
        /// <summary>
        /// Tasks persist from turn to turn. Solve itself removes only those whose TaskComplete is
        /// true, in FleetTaskCleanup.
        /// </summary>
        public List<FleetTask> fleetTasks = new List<FleetTask>();

        /// <summary>
        /// Static, so the table is created on the first lookup after localization has initialised
        /// and is then shared by every StrategicAI.
        /// </summary>
        private static LocalizedStringTable strategicStrings;

        public enum BuildSteps {
            BuildStations,
            BuildModules,
            BuildShips
        };

        public Steps.Assess assess;
        public Steps.CreateFleetTasks createFleetTasks;
        public Steps.BuildStations buildStations;
        public Steps.BuildStationModules buildStationModules;
        public Steps.BuildShips buildShips;
        public Steps.MoveShips moveShips;
        public Steps.SpawnShips spawnShips;

        /// <summary>
        /// Maps each BuildSteps value to its step object so Solve can run the build steps in
        /// whatever order stepOrder gives. All three values have an entry.
        /// </summary>
        public Dictionary<BuildSteps, Steps.BaseStep> buildStepObjects;

        public StrategicAI(Faction f, State state) {
            this.f = f;
            this.state = state;
            transactions = new Database.Stock.Manager.Transactions(state);

            // Two keys: at 0 the curve gives 0 and at 100 it gives enemyMoveModifier. With a
            // modifier of 1.5, the value at 100 is 1.5. Between them, Unity interpolates along the
            // curve.
            moveLikelihood = new AnimationCurve(
                new Keyframe(0, 0 * state.gameOptions.enemyMoveModifier),
                new Keyframe(100, 1 * state.gameOptions.enemyMoveModifier)
            );

            foreach (ShipDataReference pss in f.preferredShipsAndStations) {
                ShipData s = GameDataGlobal.find<ShipData>(pss.shipDataPrefabName);
                // A hull counts as resourcing when it extracts resources, can mine, or has at
                // least one Industrial slot that is not also a Shipyard slot. A slot listing both
                // types does not count.
                if (s.strategicEffect.resourceExtract > 0 || s.canMine ||
                    s.slots.Count(x => x.portModuleType.Contains(PortModuleTypes.Industrial) && !x.portModuleType.Contains(PortModuleTypes.Shipyard)) > 0) {
                    if (s.isStation) {
                        resourcingStations.Add(s);
                    }
                    else {
                        resourcingUnits.Add(s);
                    }
                }
                if (s.slots.Count(x => x.portModuleType.Contains(PortModuleTypes.Technology)) > 0) {
                    if (s.isStation) {
                        powerStations.Add(s);
                    }
                    else {
                        powerUnits.Add(s);
                    }
                }
                // Combat units are non-station hulls with a turret slot. Hulls whose default
                // loadout can repair are left out.
                if (s.slots.Count(x => x.subsystemType == SubsystemTypes.Turret) > 0 && !s.isStation && !s.defaultLoadout.canRepair()) {
                    combatUnits.Add(s);
                }
                if (s.isStation) {
                    if (s.slots.Count(x => x.portModuleType.Contains(PortModuleTypes.Shipyard)) > 0) { combatStations.Add(s); }
                    
                }
            }

            // Every station module except the galacticPowerRelay prefab goes into at most one
            // list. The tests run in order: resource extraction or bonus first, then power
            // network, then any module with build data.
            foreach (var item in ModuleData.list) {
                if (item.Value.forStation() && item.Value.getPrefabName() != "Modules/galacticPowerRelay") {
                    if (item.Value.ability.strategicEffect.resourceExtract > 0 || item.Value.ability.strategicEffect.resourceBonus > 0) {
                        resourcingModules.Add(item.Value);
                    }
                    else if (item.Value.ability.strategicEffect.powerNetwork > 0) {
                        powerModules.Add(item.Value);
                    }
                    else if (item.Value.BuildData.Count > 0) {
                        combatModules.Add(item.Value);
                    }
                }
            }            

            assessmentInfo = new AssessmentInfo();
            assess = new Steps.Assess(this);
            createFleetTasks = new Steps.CreateFleetTasks(this);
            buildStations = new Steps.BuildStations(this);
            buildStationModules = new Steps.BuildStationModules(this);
            buildShips = new Steps.BuildShips(this);
            moveShips = new Steps.MoveShips(this);
            spawnShips = new Steps.SpawnShips(this);

            buildStepObjects = new Dictionary<BuildSteps, Steps.BaseStep>()
            {
                { BuildSteps.BuildShips, buildShips },
                { BuildSteps.BuildStations, buildStations },
                { BuildSteps.BuildModules, buildStationModules }
            };
        }

        /// <summary>
        /// Coroutine that runs one AI turn, yielding each step's StartSolve result in sequence.
        /// Assessment and task creation come first, so the build loop reads stepOrder and
        /// stepBudget as they stand after those two steps.
        /// </summary>
        public IEnumerator Solve() {
            turnSummary = new TurnSummary(assessmentInfo);
            if (DevTools.aiLog) {
                Service<ConsoleController>.GetInstance().appendLogLine("<br>");
                Service<ConsoleController>.GetInstance().appendLogLine("<color=yellow><b>AI log for " + f.name + "</b></color>");
            }
            // A fresh TurnState is made for each call, so nothing in it carries over between
            // turns. Every step in this call shares it.
            GameState.TurnState factionTurnState = new GameState.TurnState();

            // STEP ASSESS //
            yield return assess.StartSolve(f, assessmentInfo, factionTurnState);

            // STEP CREATE_FLEET_TASKS
            yield return createFleetTasks.StartSolve(f, assessmentInfo, factionTurnState);

            for (int i = 0; i < assessmentInfo.stepOrder.Count; i++) {
                // Captured before the step runs, so the log can show spent budget as this value
                // minus what remains in the step's entry afterwards.
                int startingBudget = assessmentInfo.stepBudget[assessmentInfo.stepOrder[i]];

                yield return buildStepObjects[assessmentInfo.stepOrder[i]].StartSolve(f, assessmentInfo, factionTurnState);

                if (DevTools.aiLog) {
                    Service<ConsoleController>.GetInstance().appendLogLine("Budget spent: "
                        + (startingBudget - assessmentInfo.stepBudget[assessmentInfo.stepOrder[i]]).ToString() + "/" + startingBudget.ToString());
                }

                // Pass excess budget on to the next build iteration
                if (i < assessmentInfo.stepOrder.Count - 1) {
                    // With order Stations, Modules, Ships and budgets 500, 300, 1000: if stations
                    // leave 100 unspent, modules gets 400, and whatever modules leaves is added to
                    // ships. The last step's remainder is not moved.
                    assessmentInfo.stepBudget[assessmentInfo.stepOrder[i + 1]] += assessmentInfo.stepBudget[assessmentInfo.stepOrder[i]];
                }
            }

            yield return moveShips.StartSolve(f, assessmentInfo, factionTurnState);
            yield return spawnShips.StartSolve(f, assessmentInfo, factionTurnState);

            // TASK COMPLETION AND CLEAN_UP //
            FleetTaskCleanup();

            turnSummary.endingResources = state.factionStates.getFunds(f.factionId);

            if (DevTools.aiLog) {
                Service<ConsoleController>.GetInstance().appendLogLine("<br>");
                Service<ConsoleController>.GetInstance().appendLogLine(turnSummary.ToString());
            }
        }

        void FleetTaskCleanup() {
            // ToList collects the completed tasks before any removal, so fleetTasks is not
            // modified while the Where query is still enumerating it.
            List<FleetTask> toDelete = fleetTasks.Where(x => x.TaskComplete()).ToList();
            Debug.Log("Tasks removed:" + toDelete.Count);
            for (int i = 0; i < toDelete.Count; i++) {
                fleetTasks.Remove(toDelete[i]);
            }
        }

        /// <summary>
        /// Returns StarSystems with a station owned by one of the given factions.
        /// </summary>
        /// <returns></returns>
        public List<StarSystem> GetStarSystemsOwnedBy(List<Faction> factions) {
            // Scans every system once, keeping those whose station belongs to one of the given
            // factions. Systems without a station are skipped, and an empty factions list returns
            // an empty list.
            List<StarSystem> l = new List<StarSystem>();
            ShipStock station = null;
            for (int i = 0; i < state.starMap.starSystems.Count; i++) {
                state.starMap.starSystems[i].GetOwners();
                station = state.starMap.starSystems[i].GetStation(null);
                if (station != null && factions.Contains(station.getFaction()) && !l.Contains(state.starMap.starSystems[i])) {
                    l.Add(state.starMap.starSystems[i]);
                }
            }
            return l;
        }

        /// <summary>
        /// Returns the credit difference between the faction and enemy fleets at the location and connected locations
        /// </summary>
        /// <returns></returns>
        public float GetConnectedEnemyCreditDifference(Faction f, StarSystem location) {
            // Sums credit values over the location and each directly linked system, counting only
            // ships not in transit. Own-faction ships add, ships of factions f treats as enemies
            // subtract, and mining-capable ships are ignored. For example, 1500 friendly against
            // 2000 enemy gives -500, so a negative result means the area is outmatched.
            IList<ShipStock> temp = new List<ShipStock>();
            List<ShipStock> enemyShips = new List<ShipStock>();
            List<ShipStock> friendlyShips = new List<ShipStock>();
            List<StarSystem> neighbours = new List<StarSystem>(location.links);
            neighbours.Add(location);

            float totalEnemyStrength = 0f;
            float totalFriendlyStrength = 0f;

            for (int i = 0; i < neighbours.Count; i++) {
                temp = neighbours[i].GetNonTravellingShips(null); // non transiting ships at each location
                enemyShips.Clear();
                friendlyShips.Clear();
                for (int j = 0; j < temp.Count; j++) {
                    if (!temp[j].getGameData<ShipData>().canMine) {
                        if (f.hasEnemy(temp[j].getFaction().factionId)) {
                            enemyShips.Add(temp[j]);
                        }
                        if (temp[j].getFaction() == f) {
                            friendlyShips.Add(temp[j]);
                        }
                    }
                }
                totalEnemyStrength += ShipStock.getCreditValue(enemyShips);
                totalFriendlyStrength += ShipStock.getCreditValue(friendlyShips);
            }
            return totalFriendlyStrength - totalEnemyStrength;
        }

        /// <summary>
        /// Returns the combined credit value of a set of StarFleets
        /// </summary>
        /// <returns></returns>
        public float GetFleetsValue(List<StarFleet> fleets) {
            // Flattens every fleet's ships into one list and values them in a single
            // getCreditValue call. GetFleetsDps does the same with DPS.
            List<ShipStock> shipList = new List<ShipStock>();
            for (int i = 0; i < fleets.Count; i++) {
                shipList.AddRange(fleets[i].GetList());
            }
            return ShipStock.getCreditValue(shipList);
        }

        /// <summary>
        /// Returns the combined damage per second of a set of StarFleets
        /// </summary>
        /// <returns></returns>
        public float GetFleetsDps(List<StarFleet> fleets) {
            List<ShipStock> shipList = new List<ShipStock>();
            for (int i = 0; i < fleets.Count; i++) {
                shipList.AddRange(fleets[i].GetList());
            }
            return ShipStock.GetDpsFromList(shipList);
        }

        /// <summary>
        /// Gets the combined strength of all enemy ships in systems
        /// </summary>
        /// <param name="inSystems">The systems, if not all in starmap.</param>
        /// <returns></returns>
        public float GetEnemyCreditValue(Faction f, List<StarSystem> inSystems = null) {
            // Totals the credit value of every enemy faction's fleets in each checked system.
            // Passing null checks the whole star map, while an empty list returns 0.
            StarMap starMap = state.starMap;
            float currentStrength = 0;

            List<StarSystem> systemsToCheck;

            if (inSystems != null) {
                systemsToCheck = inSystems;
            }
            else {
                systemsToCheck = starMap.starSystems;
            }

            for (int i = 0; i < systemsToCheck.Count; i++) {
                for (int j = 0; j < state.factionStates.factionDataCollection.getEnemies(f).Count; j++) {
                    List<StarFleet> fleets = systemsToCheck[i].GetFleets(state.factionStates.factionDataCollection.getEnemies(f)[j]);
                    currentStrength += GetFleetsValue(fleets);
                }
            }
            return currentStrength;
        }

        public float GetAggressiveFleetValue(Faction f) {
            // Only include fleets with high-aggression stance
            StarMap starMap = state.starMap;
            float currentStrength = 0;

            List<Faction> enemies = state.factionStates.factionDataCollection.getEnemies(f);
            for (int i = 0; i < starMap.starSystems.Count; i++) {
                for (int j = 0; j < enemies.Count; j++) {
                    List<StarFleet> fleets = starMap.starSystems[i].getAggressiveFleets(enemies[j], false);
                    currentStrength += GetFleetsValue(fleets);
                }
            }
            return currentStrength;
        }

        /// <summary>
        /// Returns if a location is close to an empire with insufficient power
        /// </summary>
        /// <returns></returns>
        public bool PowerRequiredAtNeighbouringSystems(StarSystem location, int threshHold = 3) {
            // Looks only at the linked systems, not location itself, and returns true on the first
            // link whose network for this AI's faction has spare power below threshHold. Links
            // with no such network are skipped.
            for (int i = 0; i < location.links.Count; i++) {
                Network n = location.starMap.networkManager.GetLocationNetwork(f, location.links[i]);
                if (n != null) {
                    // Spare power is supply minus usage. Supply 10 and usage 8 leave 2, which is
                    // below the default 3, so the result is true.
                    if ((n.GetTotalSupply() - n.GetTotalUsage()) < threshHold) {
                        return true;
                    }
                }
            }
            return false;
        }

        public List<Network> GetNetworksWithLowPower(int threshHold = 3) {
            // Indexes cachedNetworks by f directly, so the faction must already have an entry. The
            // filter uses the same spare-power test as PowerRequiredAtNeighbouringSystems.
            return state.starMap.networkManager.cachedNetworks[f].Where(x => (x.GetTotalSupply() - x.GetTotalUsage()) < threshHold).ToList();
        }

        public List<StarSystem> GetNetworkNeighbours(Network n) {
            // Returns systems linked to the network but not part of it, each once. If the network
            // covers A and B, A links to B and C, and B links to A, C and D, the result is C and
            // D.
            List<StarSystem> networkSystems = n.allItems.Select(x => x.location).ToList();
            List<StarSystem> connectedLinks = new List<StarSystem>();
            for (int i = 0; i < networkSystems.Count; i++) {
                for (int j = 0; j < networkSystems[i].links.Count; j++) {
                    if (!networkSystems.Contains(networkSystems[i].links[j]) && !connectedLinks.Contains(networkSystems[i].links[j])) {
                        connectedLinks.Add(networkSystems[i].links[j]);
                    }
                }
            }
            return connectedLinks;
        }

        /// <summary>
        /// Gets all unoccupied neighbouring planets for the provided faction.
        /// </summary>
        /// <returns></returns>
        public List<StarSystem> GetAllEmptyNeighbours(bool withMineableResources = false) {
            List<StarSystem> allNeighbours = new List<StarSystem>();
            // Only a faction with cached networks can have neighbours; otherwise the list is
            // empty. Results are not merged across networks, so a system bordering two of the
            // faction's networks appears twice.
            if (state.starMap.networkManager.cachedNetworks.ContainsKey(f)) {
                for (int i = 0; i < state.starMap.networkManager.cachedNetworks[f].Count; i++) {
                    Network n = state.starMap.networkManager.cachedNetworks[f][i];
                    List<StarSystem> list = GetNetworkNeighbours(n);
                    for (int j = 0; j < list.Count; j++) {
                        // A neighbour is kept if it is visible on the starmap and has no enemies
                        // of f. With withMineableResources true, it must also hold mineable items
                        // that still have resources.
                        if (list[j].isVisibleOnStarmap && list[j].HasNoEnemies(f)) {
                            if (list[j].GetMineableItemsWithResources().Count > 0 || !withMineableResources) {
                                allNeighbours.Add(list[j]);
                            }
                        }
                    }
                }
            }
            return allNeighbours;
        }

        bool TaskAlreadyExists(FleetTask newTask) {
            for (int i = 0; i < fleetTasks.Count; i++) {
                if (fleetTasks[i].Matches(newTask)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first task whose taskDestination equals location, or null. Tasks made from a
        /// candidate list keep a null destination until AssignToFleet, so passing null returns the
        /// first such task.
        /// </summary>
        public FleetTask GetTaskForLocation(StarSystem location) {
            for (int i = 0; i < fleetTasks.Count; i++) {
                Debug.Log("Match check: Task: " + fleetTasks[i].taskDestination?.ToString() + " Us:" + location?.ToString());
                if (fleetTasks[i].taskDestination == location) {
                    Debug.Log("So they match?");
                    return fleetTasks[i];
                }
            }
            return null;
        }

        public string getTranslatedText(string key, string ifUnavailable) {
            // Before the localization system has finished initialising, the key itself is
            // returned, not ifUnavailable.
            if (!LocalizationSettings.InitializationOperation.IsDone) {
                Debug.Log("Localization not initialized yet");
                return key;
            }
            if (strategicStrings == null) {
                strategicStrings = new LocalizedStringTable("Strategic");
            }
            return Localize.GetTranslatedText(key, strategicStrings, ifUnavailable);
        }

        /// <summary>
        /// Get all stations owned by the given faction
        /// </summary>
        /// <returns></returns>
        public List<ShipStock> GetAllStations(JALNERO.Core.Data.Faction f) {
            StarMap starMap = state.starMap;
            List<ShipStock> allStations = new List<ShipStock>();
            ShipStock temp = null;
            // Visits every system and keeps the station GetStation(f) returns only if its faction
            // is f, so there is at most one per system.
            for (int i = 0; i < starMap.starSystems.Count; i++) {
                temp = starMap.starSystems[i].GetStation(f);
                if (temp != null && temp.getFaction() == f) {
                    allStations.Add(temp);
                }
            }
            return allStations;
        }
    }
}
