/*
 * Groups each faction's stations into power networks and decides which station modules are
 * powered. UpdateCaches rebuilds four caches: one item per station with its summed supply and use,
 * connected groups of station systems found through star links, and each consumer's step distance
 * to the nearest supplier. UpdateNetwork calls it first. It then powers everything when a
 * network's supply covers its use, or otherwise hands out supply greedily, nearest consumers
 * first. It returns, per faction, the items whose power state changed. GetLocationNetwork reads
 * the cache, so it needs an earlier update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Starmap
{
    public class NetworkManager
    {
        /// <summary>
        /// Rebuilt from scratch by UpdateCaches, with one list of networks per faction present at
        /// the last update.
        /// </summary>
        public Dictionary<Faction, List<Network>> cachedNetworks = new Dictionary<Faction, List<Network>>();
        /// <summary>
        /// Per faction, the network item for each system holding one of that faction's stations.
        /// </summary>
        private Dictionary<Faction, Dictionary<StarSystem, NetworkItem>> cachedItemsByFaction = new Dictionary<Faction, Dictionary<StarSystem, NetworkItem>>();
        /// <summary>
        /// Items with at least one supplying module; an item can also be in cachedUsingPower.
        /// </summary>
        private Dictionary<Faction, List<NetworkItem>> cachedSupplyingPower = new Dictionary<Faction, List<NetworkItem>>();
        private Dictionary<Faction, List<NetworkItem>> cachedUsingPower = new Dictionary<Faction, List<NetworkItem>>();

        private State state;

        private StarMap starmap;

        public NetworkManager(StarMap starmap, State state)
        {
            this.starmap = starmap;
            this.state = state;
        }

        /// <summary>
        /// Linear scan over the faction's networks; returns null when no network has an item at
        /// location, and throws KeyNotFoundException if f has no cache entry yet.
        /// </summary>
        public Network GetLocationNetwork(Faction f, StarSystem location)
        {
            var temp = cachedNetworks[f];
            for (var i = 0; i < temp.Count; i++)
            {
                for (var j = 0; j < temp[i].allItems.Count; j++)
                {
                    if (temp[i].allItems[j].location == location)
                    {
                        return temp[i];
                    }
                }
            }

            return null;
        }

        public Dictionary<Faction, List<NetworkItem>> UpdateNetwork()
        {
            Debug.Log("Updating network cache...");
            UpdateCaches();
            Debug.Log("Updating network supply...");
            // Per faction, the items whose modules changed power state; an item is added once for
            // each changed module, so it can appear more than once.
            var toUpdate = new Dictionary<Faction, List<NetworkItem>>();
            foreach (var faction in state.factionStates.factionDataCollection.factions)
            {
                toUpdate.Add(faction, new List<NetworkItem>());
                for (var i = 0; i < cachedNetworks[faction].Count; i++)
                {
                    var net = cachedNetworks[faction][i];
                    var supply = net.GetTotalSupply();
                    // Shortfall: consumers are walked from nearest to farthest from a supplier, so
                    // distant stations lose power first.
                    if (supply < net.GetTotalUsage())
                    {
                        var allConsumers = net.GetConsumersByDistanceFromPower();
                        for (var j = 0; j < allConsumers.Count; j++)
                        {
                            // Modules sorted by powerNetwork descending: suppliers, then zero-cost
                            // modules, then consumers from cheapest to dearest, so cheap modules
                            // claim supply before costly ones.
                            var modules = allConsumers[j].station.getAllAttached<ModuleStock>().Values.OrderByDescending(x => GameDataGlobal.find<ModuleData>(x.getPrefabName()).ability.strategicEffect.powerNetwork).ToList();
                            for (var k = 0; k < modules.Count; k++)
                            {
                                // Consumption as a positive number; supplying modules (positive
                                // values) count as 0 here, since their output is already in
                                // supply.
                                var powerUse = Mathf.Abs(Mathf.Min(0, GameDataGlobal.find<ModuleData>(modules[k].getPrefabName()).ability.strategicEffect.powerNetwork));
                                // Zero-cost and supplying modules are always powered; others need the power
                                // still left. For example, 5 supply with modules using 3 and 4:
                                // the first is powered, leaving 2, and the second goes unpowered.
                                if (powerUse == 0 || supply >= powerUse)
                                {
                                    // Only a module that actually draws power and was off counts
                                    // as powered up.
                                    if (!modules[k].isPowered && powerUse > 0)
                                    {
                                        net.itemsWerePoweredUp = true;
                                        toUpdate[faction].Add(allConsumers[j]);
                                    }

                                    modules[k].isPowered = true;
                                    supply -= powerUse;
                                }
                                else
                                {
                                    if (modules[k].isPowered)
                                    {
                                        net.itemsWerePoweredDown = true;
                                        toUpdate[faction].Add(allConsumers[j]);
                                    }

                                    modules[k].isPowered = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Supply covers usage, so every module on every consumer is switched on,
                        // and any that was off flags the network and the item; items with no
                        // consuming module are not in powerConsumers and are left unchanged.
                        for (var j = 0; j < net.powerConsumers.Count; j++)
                        {
                            var modules = net.powerConsumers[j].station.getAllAttached<ModuleStock>().Values.ToList();
                            for (var k = 0; k < modules.Count; k++)
                            {
                                if (!modules[k].isPowered)
                                {
                                    net.itemsWerePoweredUp = true;
                                    toUpdate[faction].Add(net.powerConsumers[j]);
                                }

                                modules[k].isPowered = true;
                            }
                        }
                    }
                }
            }

            return toUpdate;
        }

        /// <summary>
        /// Depth-first walk from starSystem over links, entering only systems in searchWithin;
        /// foundSystems is one list shared through the recursion and is returned holding the whole
        /// connected group, starting system included.
        /// </summary>
        private List<StarSystem> getConnectedSystemsWithAlliedStations(StarSystem starSystem, List<StarSystem> searchWithin, List<StarSystem> foundSystems = null)
        {
            if (foundSystems == null)
            {
                foundSystems = new List<StarSystem>() {starSystem};
            }
            else
            {
                foundSystems.Add(starSystem);
            }

            for (var i = 0; i < starSystem.links.Count; i++)
            {
                if (!foundSystems.Contains(starSystem.links[i]) && searchWithin.Contains(starSystem.links[i]))
                {
                    getConnectedSystemsWithAlliedStations(starSystem.links[i], searchWithin, foundSystems);
                }
            }

            return foundSystems;
        }

        /// <summary>
        /// Clears and rebuilds every cache for all factions; the distance pass at the end of each
        /// faction's loop needs the networks built just before it, and the timings are only logged.
        /// </summary>
        public void UpdateCaches()
        {
            var totalDistanceSeconds = 0f;
            var totalCacheTime = Time.realtimeSinceStartup;
            cachedSupplyingPower.Clear();
            cachedUsingPower.Clear();
            cachedNetworks.Clear();
            cachedItemsByFaction.Clear();
            foreach (var currentFaction in state.factionStates.factionDataCollection.factions)
            {
                cachedSupplyingPower.Add(currentFaction, new List<NetworkItem>());
                cachedUsingPower.Add(currentFaction, new List<NetworkItem>());
                cachedItemsByFaction.Add(currentFaction, new Dictionary<StarSystem, NetworkItem>());

                // One station per system that the faction owns or is allied in and that holds its
                // station; modules are then split by the sign of their powerNetwork value.
                var allStations = starmap.starSystems.Where(x => x.IsOwnedOrAllied(currentFaction) && x.GetStation(currentFaction) != null).Select(x => x.GetStation(currentFaction, true)).ToList();
                for (var j = 0; j < allStations.Count; j++)
                {
                    var powerSuppliers = allStations[j].getAllAttached<ModuleStock>().Values.Where(x => GameDataGlobal.find<ModuleData>(x.getPrefabName()).ability.strategicEffect.powerNetwork > 0).ToList();
                    var powerConsumers = allStations[j].getAllAttached<ModuleStock>().Values.Where(x => GameDataGlobal.find<ModuleData>(x.getPrefabName()).ability.strategicEffect.powerNetwork < 0).ToList();

                    // powerUsed is stored positive: consumers with -2 and -3 give Abs(-5) = 5.
                    var newItem = new NetworkItem
                    {
                        location = allStations[j].getLocation(),
                        station = allStations[j],
                        powerSupplied = powerSuppliers.Sum(x => GameDataGlobal.find<ModuleData>(x.getPrefabName()).ability.strategicEffect.powerNetwork),
                        powerUsed = Mathf.Abs(
                            powerConsumers.Sum(x => GameDataGlobal.find<ModuleData>(x.getPrefabName()).ability.strategicEffect.powerNetwork)),
                    };
                    if (powerSuppliers.Count > 0) cachedSupplyingPower[currentFaction].Add(newItem);
                    if (powerConsumers.Count > 0) cachedUsingPower[currentFaction].Add(newItem);
                    // Keyed by location; Dictionary.Add throws if the same location is added twice
                    // for one faction.
                    cachedItemsByFaction[currentFaction].Add(newItem.location, newItem);
                }

                //OrganiseIntoNetworks
                var allFactionNetworks = OrganiseIntoNetworks(cachedItemsByFaction[currentFaction].Select(x => x.Value.location).ToList());

                // Turns each group of systems into a Network, using the items just cached.
                cachedNetworks.Add(currentFaction, NetworkLocationsToObjects(allFactionNetworks, cachedItemsByFaction[currentFaction], cachedUsingPower[currentFaction], cachedSupplyingPower[currentFaction]));

                var timer = Time.realtimeSinceStartup;
                for (var i = 0; i < cachedNetworks[currentFaction].Count; i++)
                {
                    var net = cachedNetworks[currentFaction][i];
                    Debug.Log("Suppliers: " + net.powerSuppliers.Count + " | Consumers: " + net.powerConsumers.Count);
                    for (var j = 0; j < net.powerConsumers.Count; j++)
                    {
                        // Items that supply any power count as distance 0; the others get a step
                        // count from FindSupplierDistance.
                        if (net.powerConsumers[j].powerSupplied == 0)
                        {
                            net.powerConsumers[j].distanceFromPower = net.FindSupplierDistance(net.powerConsumers[j].location);
                        }
                        else
                        {
                            net.powerConsumers[j].distanceFromPower = 0;
                        }
                    }

                    totalDistanceSeconds += Time.realtimeSinceStartup - timer;
                    timer = Time.realtimeSinceStartup;
                }
            }

            Debug.Log("Organise by distance total time: " + totalDistanceSeconds);
            Debug.Log("Cache update total time: " + (Time.realtimeSinceStartup - totalCacheTime));
        }

        public List<List<StarSystem>> OrganiseIntoNetworks(List<StarSystem> unNetworkedFactionSystems)
        {
            var result = new List<List<StarSystem>>();
            while (unNetworkedFactionSystems.Count > 0)
            {
                // Takes the connected group of the first remaining system within the remaining
                // set, then removes that group; e.g. A linked to B with C apart gives [[A, B],
                // [C]], and the passed list ends up empty.
                var foundSystems = getConnectedSystemsWithAlliedStations(unNetworkedFactionSystems[0], unNetworkedFactionSystems);

                for (var i = 0; i < foundSystems.Count; i++)
                {
                    if (unNetworkedFactionSystems.Contains(foundSystems[i]))
                    {
                        unNetworkedFactionSystems.Remove(foundSystems[i]);
                    }
                }

                result.Add(foundSystems);
            }

            return result;
        }

        public List<Network> NetworkLocationsToObjects(List<List<StarSystem>> networkLocations, Dictionary<StarSystem, NetworkItem> networkItemsBySystem, List<NetworkItem> powerConsumers, List<NetworkItem> powerSuppliers)
        {
            var result = new List<Network>();
            for (var i = 0; i < networkLocations.Count; i++)
            {
                var newNetwork = new Network();
                // Splits each group's items into consumer and supplier lists by membership in the
                // cached lists; an item with both kinds of module goes into both.
                for (var j = 0; j < networkLocations[i].Count; j++)
                {
                    var item = networkItemsBySystem[networkLocations[i][j]];
                    newNetwork.allItems.Add(item);
                    if (powerConsumers.Contains(item))
                    {
                        newNetwork.powerConsumers.Add(item);
                    }

                    if (powerSuppliers.Contains(item))
                    {
                        newNetwork.powerSuppliers.Add(item);
                    }
                }

                result.Add(newNetwork);
            }

            return result;
        }

        public class NetworkItem
        {
            /// <summary>
            /// Link steps to the nearest supplier, set by UpdateCaches; 0 for items that supply
            /// power themselves.
            /// </summary>
            public int distanceFromPower;

            public StarSystem location;
            /// <summary>
            /// Sum of the positive powerNetwork values of the station's modules; powerUsed holds
            /// the absolute sum of the negative ones.
            /// </summary>
            public int powerSupplied;
            public int powerUsed;
            public ShipStock station;
        }

        public class Network
        {
            public List<NetworkItem> allItems = new List<NetworkItem>();

            /// <summary>
            /// Set by UpdateNetwork; because UpdateNetwork rebuilds the networks first, these flags
            /// reflect only that run.
            /// </summary>
            public bool itemsWerePoweredDown;
            public bool itemsWerePoweredUp;
            public List<NetworkItem> powerConsumers = new List<NetworkItem>();
            public List<NetworkItem> powerSuppliers = new List<NetworkItem>();

            public List<NetworkItem> GetConsumersByDistanceFromPower()
            {
                // Ascending distance, so the shortage loop in UpdateNetwork serves the nearest
                // consumers first.
                var result = powerConsumers.OrderBy(x => x.distanceFromPower).ToList();
                return result;
            }

            /// <summary>
            /// Breadth-first count of link steps from startingSystem to the first system holding a
            /// supplier, or 0 if startingSystem itself supplies; e.g. consumer A linked to B linked
            /// to supplier C checks the B ring at step 1 with no hit, then returns 2 for C. The
            /// walk follows every link, not only systems in this network.
            /// </summary>
            public int FindSupplierDistance(StarSystem startingSystem)
            {
                GetLocations();
                var supplierLocations = GetSupplierLocations();
                if (supplierLocations.Contains(startingSystem)) return 0;
                var lastStepFound = new List<StarSystem>() {startingSystem};
                var allCheckedLocations = new List<StarSystem>();
                var leftToCheck = new List<StarSystem>(supplierLocations);
                var currentlyFound = new List<StarSystem>();
                var steps = 1;
                do
                {
                    currentlyFound.Clear();
                    for (var i = 0; i < lastStepFound.Count; i++)
                    for (var j = 0; j < lastStepFound[i].links.Count; j++)
                        if (!allCheckedLocations.Contains(lastStepFound[i].links[j]))
                            currentlyFound.Add(lastStepFound[i].links[j]);
                    for (var i = 0; i < currentlyFound.Count; i++)
                        if (supplierLocations.Contains(currentlyFound[i]))
                            return steps;

                    lastStepFound.Clear();
                    lastStepFound.AddRange(currentlyFound);
                    allCheckedLocations.AddRange(currentlyFound);
                    steps++;
                } while (leftToCheck.Count > 0 || steps > 999);

                return steps;
            }

            /// <summary>
            /// Totals over powerSuppliers and powerConsumers use the per-item values cached in
            /// UpdateCaches, not live module data.
            /// </summary>
            public int GetTotalSupply()
            {
                return powerSuppliers.Sum(x => x.powerSupplied);
            }

            public int GetTotalUsage()
            {
                return powerConsumers.Sum(x => x.powerUsed);
            }

            public List<StarSystem> GetLocations()
            {
                var result = new List<StarSystem>();
                for (var i = 0; i < allItems.Count; i++)
                {
                    result.Add(allItems[i].location);
                }

                return result;
            }

            public List<StarSystem> GetSupplierLocations()
            {
                var result = new List<StarSystem>();
                for (var i = 0; i < powerSuppliers.Count; i++)
                {
                    result.Add(powerSuppliers[i].location);
                }

                return result;
            }
        }
    }
}
