/*
 * Places the starting enemy fleets on the star map. For each enemy of the local player's faction,
 * populateEnemies rolls over the candidate systems from getUsableLocations. Both the chance of a
 * fleet and its budget grow with a system's distance from the starting system. Each fleet is
 * filled with random affordable non-mining ships and named through getTranslatedText. A
 * fleetLocations dictionary, shared across the enemy loop, limits each system to one fleet and
 * drives the final arrival processing. The systems that received a fleet are returned.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using UnityEngine;

namespace JALNERO.Core.Starmap
{
    public class FleetPopulator
    {
        //used for strings
        private static UnityEngine.Localization.LocalizedStringTable strategicStrings;
        /// <summary>
        /// Optional; only the Campaign branch of getUsableLocations reads it, to keep enemy fleets
        /// out of the player's start system.
        /// </summary>
        private StarSystem playerStart;

        private State state;

        public FleetPopulator(State state, StarSystem playerStart = null)
        {
            this.state = state;
            this.playerStart = playerStart;
        }

        /// <summary>
        /// Returns an empty array when enemyStartingValue is zero or below, because the whole
        /// placement block is then skipped.
        /// </summary>
        public StarSystem[] populateEnemies()
        {
            //Find enemy faction
            var fleetLocations = new Dictionary<StarSystem, StarFleet>();
            if (state.gameOptions.enemyStartingValue > 0)
            {
                var enemies = state.factionStates.factionDataCollection.getEnemies(state.factionStates.localPlayerFaction);
                var homeworld = state.starMap.startingSystem;
                for (var e = 0; e < enemies.Count; e++)
                {
                    var enemy = enemies[e]; //setup enemy faction

                    var enemyShips = new List<ShipData>(enemy.getPreferredShips());
                    // Mining ships are dropped (from a copy) so generated fleets hold only non-mining ships.
                    enemyShips.RemoveAll(item => item.canMine); //remove all mining ships
                    // Called once per enemy, so every enemy rolls over the same candidate systems;
                    // a system already in fleetLocations is skipped for later enemies.
                    var locations = getUsableLocations();

                    if (locations.Count > 0)
                    {
                        // Create distribution curve where outer systems more likely to spawn bases.
                        var spawnWeightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.05f, 0), new Keyframe(0.2f, 0.4f),
                            new Keyframe(0.5f, 0.7f),
                            new Keyframe(1, 1));
                        // Budget fraction by distance: at distCoef 0.2 it is 0.05 and at 0.7 it is
                        // 0.8; keyframes built from time and value only have flat tangents, so
                        // values between keys follow a smooth curve rather than straight lines.
                        var fleetSizeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 0.05f),
                            new Keyframe(0.7f, 0.8f), new Keyframe(1, 1));
                        // Largest distance from the starting system to any system; dividing by it
                        // below turns each distance into a 0..1 coefficient, 0 at the start and 1
                        // at the farthest system.
                        var distToStart = Vector2.Distance(homeworld.coords, state.starMap.getMostDistantSystemFrom(homeworld).coords);
                        // Each enemy gets an equal share of the starting value, scaled by
                        // difficulty; e.g. value 100, two enemies and difficulty 1.5 give
                        // RoundToInt(50 * 1.5) = 75.
                        var totalForces = Mathf.RoundToInt((state.gameOptions.enemyStartingValue / (float)enemies.Count) * state.gameOptions.difficulty);
                        foreach (var location in locations)
                        {
                            var distCoef = Vector2.Distance(location.coords, homeworld.coords) / distToStart;
                            var spawnWeight = spawnWeightCurve.Evaluate(distCoef);
                            var fleetSize = fleetSizeCurve.Evaluate(distCoef);
                            // Trade-cost budget for this fleet; e.g. with totalForces 75, distCoef
                            // 0.7 gives fleetSize 0.8 and gridSize 60, while distCoef 0.2 gives
                            // 0.05 and RoundToInt(3.75) = 4.
                            var gridSize = Mathf.RoundToInt(fleetSize * totalForces);
                            // The ContainsKey check keeps an earlier enemy's fleet as the only one
                            // in a system; otherwise a roll against the distance weight decides,
                            // so systems within 0.05 of the start (weight 0) never get a fleet.
                            if (!fleetLocations.ContainsKey(location) && Random.Range(0f, 1f) < spawnWeight)
                            {
                                var fleet = new StarFleet(location, enemy);
                                // Name tier follows the budget fraction: below 0.1 scout, below
                                // 0.3 patrol, below 0.6 strike, below 0.8 sector defence,
                                // otherwise fleet of the line; only the last two tiers are set as
                                // station guards, e.g. fleetSize 0.8 lands in the last branch.
                                if (fleetSize < 0.1f)
                                {
                                    fleet.SetName(getTranslatedText("fleetScout", "Scout fleet"));
                                }
                                else if (fleetSize < 0.3f)
                                {
                                    fleet.SetName(getTranslatedText("fleetPatrol", "PAtrol fleet"));
                                }
                                else if (fleetSize < 0.6f)
                                {
                                    fleet.SetName(getTranslatedText("fleetStrike", "Strike fleet"));
                                }
                                else if (fleetSize < 0.8f)
                                {
                                    fleet.SetName(getTranslatedText("fleetSectorDefence", "Sector defence fleet"));
                                    fleet.SetStationGuard(true);
                                }
                                else
                                {
                                    fleet.SetName(getTranslatedText("fleetOfTheLine", "Fleet of the line"));
                                    fleet.SetStationGuard(true);
                                }

                                // Working copy per fleet, pruned as the budget shrinks, so
                                // enemyShips stays intact for the next fleet.
                                var available = new List<ShipData>(enemyShips);
                                // Each pass drops ships costing more than the remaining budget,
                                // then adds one random survivor and subtracts its cost; e.g.
                                // budget 4 with costs 3 and 5: the 5 is dropped, a 3 is added
                                // leaving 1, then the 3 is dropped and the empty list ends the
                                // loop.
                                while (gridSize > 0 && available.Count > 0)
                                {
                                    var toRemove = new List<ShipData>();
                                    for (var i = 0; i < available.Count; ++i)
                                        if (available[i].tradeCost > gridSize)
                                            toRemove.Add(available[i]);
                                    for (var i = 0; i < toRemove.Count; ++i) available.Remove(toRemove[i]);
                                    if (available.Count > 0)
                                    {
                                        //add ship to fleet
                                        var newStock = new ShipStock(
                                            state.loadoutManager.GetDefaultLoadout(available[Random.Range(0, available.Count)].getPrefabName(), enemy),
                                            enemy, location, state);
                                        fleet.Add(
                                            newStock,
                                            true);

                                        // Subtracts the cost read back from the built stock's own
                                        // data.
                                        gridSize -= newStock.getGameData<ShipData>().tradeCost;
                                    }
                                    else
                                    {
                                        // Nothing left is affordable, so the budget is cleared to
                                        // end the loop.
                                        gridSize = 0;
                                    }
                                }

                                // A fleet whose budget rounded to zero, or was smaller than every
                                // ship, ends up empty and is disbanded instead of recorded.
                                if (fleet.ShipCount() > 0)
                                {
                                    // Recording the fleet also blocks later enemies from this
                                    // system and queues it for the arrival processing that runs
                                    // after the enemy loop.
                                    fleetLocations.Add(location, fleet);
                                }
                                else
                                {
                                    fleet.Disband();
                                }
                            }
                        }

                    }
                }

                //perform arrival processing for starting hub
                foreach (var fl in fleetLocations) fl.Key.ProcessArrival(fl.Value);
            }

            return fleetLocations.Keys.ToArray();
        }

        /// <summary>
        ///     Returns a list of system suitable for placing enemy stuff
        /// </summary>
        private List<StarSystem> getUsableLocations()
        {
            // ScenarioTest, the unit-test and title-screen types, and any game type not listed all
            // yield an empty list, so no fleets are placed for them.
            var result = new List<StarSystem>();
            switch (state.gameOptions.gameType)
            {
                case GameType.Campaign:
                    //pull in list of all available systems
                    result = new List<StarSystem>(state.starMap.starSystems);

                    //remove player 
                    if (result.Contains(playerStart)) result.Remove(playerStart);
                    //remove systems that have missions in them. toRemove list is needed because you cannot remove from list while iterating on list.
                    var toRemove = new List<StarSystem>();
                    // A system is excluded if it has mission data or already holds ships of the
                    // world faction.
                    for (var i = 0; i < result.Count; ++i)
                        if (result[i].missionData != null) //no enemy ships on mission hubs
                            toRemove.Add(result[i]);
                        else if (result[i].GetAllShips(state.factionStates.worldFaction).Count > 0)
                            toRemove.Add(result[i]);
                    for (var i = 0; i < toRemove.Count; ++i) result.Remove(toRemove[i]);

                    break;
                case GameType.Skirmish:
                    //pull in list of all available systems
                    result = new List<StarSystem>();

                    // Skirmish gets exactly one candidate: a random system with a station, chosen
                    // with the enemy factions passed in.
                    result.Add(state.starMap.getRandomSystemWithStation(state.factionStates.factionDataCollection.getEnemies(state.factionStates.localPlayerFaction)));

                    break;
                case GameType.ScenarioTest:
                    //pull in list of all available systems
                    result = new List<StarSystem>();

                    break;
                case GameType.UnitTestRandomMap:
                case GameType.UnitTestHub:
                case GameType.TitleScreen:
                    result = new List<StarSystem>();

                    break;
            }

            return result;
        }

        /// <summary>
        /// While localization is still initializing, this returns the key itself, not
        /// ifUnavailable; after that, ifUnavailable is passed on as the fallback to
        /// Localize.GetTranslatedText.
        /// </summary>
        public string getTranslatedText(string key, string ifUnavailable)
        {
            if (!UnityEngine.Localization.Settings.LocalizationSettings.InitializationOperation.IsDone)
            {
                Debug.Log("Localization not initialized yet");
                return key;
            }

            // The table is static and is created once, on the first call after initialization,
            // then shared by all instances.
            if (strategicStrings == null)
                strategicStrings = new UnityEngine.Localization.LocalizedStringTable("Strategic");
            return Localize.GetTranslatedText(key, strategicStrings, ifUnavailable);
        }
    }
}
