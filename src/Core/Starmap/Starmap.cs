/*
 * Holds the star systems of one campaign map and builds them in one of three ways: by loading a
 * preset description, by growing a random sector outward from a centre star, or by placing a ring
 * of systems around a central hub. After loading, systems are first linked by reference name, then
 * given missions, ships and sensor coverage, and finally shifted so that every star sits inside a
 * fixed margin. Both generation and loading end with fixMargins, so stored coordinates are always
 * relative to a lowest star at (400, 400). Other helpers look systems up, pick random or
 * station-bearing systems, and delegate route finding to Path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Utility;
using UnityEngine;

namespace JALNERO.Core.Starmap
{
    /// <summary>
    /// Owns the system list and the map geometry; the State passed in supplies options, campaign
    /// data and factions to every builder here.
    /// </summary>
    public class StarMap
    {
        public enum StarNetworkCheck
        {
            NeedsRecheck,
            UpToDate
        }

        /// <summary>
        /// Display name; it is set only when loading from preset data and is written back out by
        /// getData.
        /// </summary>
        public string name = "";
        /// <summary>
        /// Starts as the configured size in generate, but fixMargins overwrites it with the star
        /// extent plus twice the margin.
        /// </summary>
        public Vector2 mapSize;
        public int systemsCount = 0;
        /// <summary>
        /// Distance limits for random sector growth, set to 400 and 200 in generate;
        /// createNeighbours also uses the minimum as the fixed neighbour distance, and
        /// checkMinimumProximity uses it as the spacing rule.
        /// </summary>
        public int systemsMaxRange = 0;
        public int systemsMinRange = 0;
        public List<StarSystem> starSystems = new List<StarSystem>();
        public float scale = 100;
        /// <summary>
        /// Replaced by (400, 400) whenever fixMargins runs.
        /// </summary>
        public Vector2 margin = new Vector2(960, 960);
        public State state;
        public StarSystem mainHub = null;
        public StarSystem startingSystem = null;
        public StarNetworkCheck starNetworkCheck = StarNetworkCheck.NeedsRecheck;
        public NetworkManager networkManager;
        public StarMap(State newState)
        {
            state = newState;
            networkManager = new NetworkManager(this, state);
        }

        /// <summary>
        /// Writes every system's data in list order and always tags the result as a preset map,
        /// whichever way the map was built, so a saved map reloads through createFromData.
        /// </summary>
        public StarmapData getData()
        {
            StarmapData data = new StarmapData();
            data.displayName = name;
            data.starmapType = StarmapType.Preset;
            data.starSystems = new List<StarmapData.StarSystemData>();
            for (int i = 0; i < starSystems.Count; i++)
            {
                data.starSystems.Add(starSystems[i].GetData());
            }

            return data;
        }

        /// <summary>
        /// Collects the game data of every fleet from every system into one flat save record.
        /// </summary>
        public StateData.StarFleetStateData getStarFleetData()
        {
            StateData.StarFleetStateData data = new StateData.StarFleetStateData();
            for (int i = 0; i < starSystems.Count; i++)
            {
                List<StarFleet> starSystemFleet = starSystems[i].GetFleets(null, true, true);
                for (int j = 0; j < starSystemFleet.Count; j++)
                {
                    data.starFleetData.Add(starSystemFleet[j].GetGameData());
                }
            }

            return data;
        }

        /// <summary>
        /// Linear search that returns the first system whose refName matches, or null when none
        /// does.
        /// </summary>
        public StarSystem findByRefName(string refName)
        {
            for (int i = 0; i < starSystems.Count; i++)
            {
                if (starSystems[i].refName == refName)
                    return starSystems[i];
            }

            return null;
        }

        /// <summary>
        /// Returns only the systems whose coverage for the faction changed, as reported by each
        /// system's UpdateSensorCoverage.
        /// </summary>
        public List<StarSystem> updateSensorCoverage(Faction f)
        {
            List<StarSystem> updated = new List<StarSystem>();
            for (int i = 0; i < this.starSystems.Count; i++)
            {
                if (this.starSystems[i].UpdateSensorCoverage(f))
                {
                    updated.Add(this.starSystems[i]);
                }
            }

            return updated;
        }

        /// <summary>
        /// Marks as explored, for the local player's faction, only the systems currently visible on
        /// the starmap.
        /// </summary>
        public void setExplored()
        {
            for (int i = 0; i < this.starSystems.Count; i++)
            {
                if (this.starSystems[i].isVisibleOnStarmap)
                {
                    this.starSystems[i].SetExplored(state.factionStates.localPlayerFaction, true);
                }
            }
        }

        /// <summary>
        /// Reads size and system count from the game options, then branches on the campaign's map
        /// type; an unknown type creates nothing.
        /// </summary>
        public void generate(NameGenerator hubNames)
        {
            mapSize = new Vector2(state.gameOptions.mapSizeX, state.gameOptions.mapSizeY);
            systemsCount = state.gameOptions.hubCount;
            systemsMaxRange = 400;
            systemsMinRange = 200;

            switch (state.campaignPackage.starmapData.starmapType)
            {
                case StarmapType.Preset:
                    createFromData(state.campaignPackage.starmapData);
                    break;
                case StarmapType.Sector:
                    StarSystem preset = new StarSystem(this);
                    preset.SetName(hubNames);
                    preset.SetCoords(mapSize.x / 2, mapSize.y / 2);
                    // The centre star counts as the first system; each pass adds the count
                    // returned by createNeighbours.
                    int systemsCreatedCount = 1;
                    StarSystem systemProcessed = null;
                    do
                    {
                        // Growth ends when no system is left with neighboursCreated at zero, or
                        // when the running count reaches hubCount.
                        systemProcessed = getNeighbourless();
                        if (systemProcessed != null)
                            systemsCreatedCount += createNeighbours(systemProcessed, hubNames);
                    } while (systemProcessed != null && systemsCreatedCount < systemsCount);

                    fixMargins();
                    break;
                case StarmapType.Hub:
                    StarSystem hubCenter = new StarSystem(this);
                    hubCenter.SetName(hubNames);
                    hubCenter.SetCoords(mapSize.x / 2, mapSize.y / 2);
                    hubCenter.usedAsHub = true;
                    mainHub = hubCenter;

                    // Asks for hubCount - 1 positions on a circle of radius 200 around the centre;
                    // the loop below stops one short of the returned list, so with 7 positions
                    // only 6 outer systems are placed, each linked only to the centre.
                    List<Vector2> possibleHubPositions =
                        FlatCircle.getCoords2d(hubCenter.coords, 200, Vector3.zero, (systemsCount - 1));
                    for (int i = 0; i < possibleHubPositions.Count - 1; i++)
                    {
                        StarSystem hub = new StarSystem(this);
                        hub.SetName(hubNames);
                        hub.SetCoords(possibleHubPositions[i].x, possibleHubPositions[i].y);
                        hub.AddLink(hubCenter);
                    }

                    break;
            }
        }

        public StarSystem addStarSystem(float x, float y)
        {
            StarSystem system = new StarSystem(this);
            system.SetCoords(x, y);
            return system;
        }

        /// <summary>
        /// Lets the system tear itself down before it is taken out of the list.
        /// </summary>
        public void removeStarSystem(StarSystem starSystem)
        {
            starSystem.Destroy();
            starSystems.Remove(starSystem);
        }

        /// <summary>
        /// The local starSystems list hides the field of the same name; everything here reads the
        /// preset data and fills starMapIndex.
        /// </summary>
        public void createFromData(StarmapData starmapData)
        {
            this.name = starmapData.displayName;
            List<StarmapData.StarSystemData> starSystems = starmapData.starSystems;
            Dictionary<string, StarSystem> starMapIndex = new Dictionary<string, StarSystem>();
            // First pass creates every system and indexes it by refName, so links in the next pass
            // can point at systems listed later; a repeated refName makes Dictionary.Add throw. If
            // several systems are flagged as start locations, the last one wins.
            for (int i = 0; i < starSystems.Count; i++)
            {
                StarSystem newStarSystem = new StarSystem(this, starSystems[i]);
                starMapIndex.Add(starSystems[i].refName, newStarSystem);
                if (starSystems[i].isStartLocation)
                {
                    startingSystem = newStarSystem;
                }
            }

            // Second pass resolves link names through the index; a link to a name not in the data
            // throws KeyNotFoundException.
            for (int i = 0; i < starSystems.Count; i++)
            {
                for (int j = 0; j < starSystems[i].links.Count; j++)
                {
                    starMapIndex[starSystems[i].refName].AddLink(starMapIndex[starSystems[i].links[j]]);
                }
            }

            // An empty mission name means no mission; otherwise the campaign package's lookup
            // result is stored.
            for (int i = 0; i < starSystems.Count; i++)
            {
                if (starSystems[i].missionData != "")
                {
                    starMapIndex[starSystems[i].refName].missionData =
                        state.campaignPackage.findMission(starSystems[i].missionData);
                }
            }

            fixMargins();
        }

        /// <summary>
        /// Rebuilds ships from saved state in two phases: every ship is created and indexed by its
        /// refName first, and only then hydrated with the whole index.
        /// </summary>
        public void populateShipsFromData(StarmapData starmapData)
        {
            // All ships we going to need
            List<StarmapData.StarSystemData> starSystems = starmapData.starSystems;
            Dictionary<string, ShipStock> shipIndex = new Dictionary<string, ShipStock>();
            for (int i = 0; i < starSystems.Count; i++)
            {
                // Return the star system...
                StarSystem starSystem = findByRefName(starSystems[i].refName);
                // Return the ship..
                for (int j = 0; j < starSystems[i].ships.Count; j++)
                {
                    // The system comes from findByRefName, so a save naming an unknown system
                    // passes null as the location.
                    ShipStock ss = populateShipFromState(starSystems[i].ships[j], starSystem);

                    // Ship refNames must be unique across the whole map, or Add throws.
                    shipIndex.Add(starSystems[i].ships[j].refName, ss);
                }
            }

            // Make all jump drives work and we are good to go.
            foreach (KeyValuePair<string, ShipStock> ship in shipIndex)
            {
                // Hydration runs after all ships exist, so a ship can resolve a reference to any
                // other ship, including one created later in the loop.
                ship.Value.hydrate(shipIndex);
            }

            // Sensor coverage is refreshed once, after all ships are placed.
            updateSensorCoverage(state.factionStates.localPlayerFaction);
        }

        /// <summary>
        /// Creates missions only for systems that have mission data but no mission yet, so calling
        /// it again does not replace existing missions.
        /// </summary>
        public void populateMissions(StateData saveGame = null)
        {
            for (int i = 0; i < this.starSystems.Count; i++)
            {
                if (state.starMap.starSystems[i].missionData != null &&
                    state.starMap.starSystems[i].mission == null)
                {
                    Mission newMission = new Mission(state.starMap.starSystems[i].missionData, state.starMap.starSystems[i],
                        state);

                    state.starMap.starSystems[i].SetMission(newMission);
                    // Loaded generator data is consumed once: the generator is built from it and
                    // the data is then cleared.
                    if (state.starMap.starSystems[i].loadedShipGeneratorData != null)
                    {
                        state.starMap.starSystems[i].shipGenerator = new ShipGenerator(
                            state.starMap.starSystems[i].loadedShipGeneratorData, state.starMap.starSystems[i]);
                        state.starMap.starSystems[i].loadedShipGeneratorData = null;
                    }
                }
            }
        }

        /// <summary>
        /// Places the preset starting ships; every item in a system shares that system's
        /// populateItemsOwnerId as its faction.
        /// </summary>
        public void populateStartingShips(StarmapData starmapData)
        {
            // All ships we going to need
            List<StarmapData.StarSystemData> starSystems = starmapData.starSystems;
            for (int i = 0; i < starSystems.Count; i++)
            {
                // Return the star system...
                StarSystem starSystem = findByRefName(starSystems[i].refName);
                // Return the ship..
                for (int j = 0; j < starSystems[i].populateItems.Count; j++)
                {
                    populateShipFromPreset(starSystems[i].populateItems[j], starSystems[i].populateItemsOwnerId,
                        starSystem);
                }
            }

            updateSensorCoverage(state.factionStates.localPlayerFaction);
        }

        /// <summary>
        /// Resolves the faction by the saved id, builds the stock item at the location and marks
        /// that location explored for the ship's faction.
        /// </summary>
        public ShipStock populateShipFromState(ShipStateData ship, StarSystem location)
        {
            ShipStock shipStock = new ShipStock(ship, state.campaignPackage.factionData.getById(ship.factionId),
                location, state);
            location.SetExplored(shipStock.getFaction(), true);
            return shipStock;
        }

        /// <summary>
        /// Builds a ready-to-use ship: active status, no pending construction, and each listed
        /// turret and module created for the ship's faction and attached to its named port.
        /// </summary>
        public void populateShipFromPreset(ShipPresetData ship, int factionId, StarSystem location)
        {
            ShipStock shipStock = null;
            TurretStock turretStock = null;
            ModuleStock moduleStock = null;
            shipStock = new ShipStock(ship.shipPrefabName, state.campaignPackage.factionData.getById(factionId),
                location, state);
            shipStock.setStatus(StockItemStatus.Active);
            shipStock.shipyard.setBuildOrderNull(); // No construction needed
            for (int j = 0; j < ship.turrets.Count; j++)
            {
                turretStock = new TurretStock(ship.turrets[j].turretPrefabName, shipStock.getFaction(), state);
                shipStock.attachItem(turretStock, ship.turrets[j].port);
            }

            for (int j = 0; j < ship.modules.Count; j++)
            {
                moduleStock = new ModuleStock(ship.modules[j].modulePrefabName, shipStock.getFaction(), state);
                shipStock.attachItem(moduleStock, ship.modules[j].port);
                Debug.Log("Attaching module..." + ship.modules[j].displayName);
            }

            location.SetExplored(shipStock.getFaction(), true);
        }

        // ------------- Utils AREA ---------------
        public StarSystem getHub()
        {
            for (int i = 0; i < starSystems.Count; i++)
            {
                if (starSystems[i].usedAsHub)
                {
                    return starSystems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Unity's integer Random.Range excludes the upper bound, so any index is valid; an empty
        /// list makes the indexer throw.
        /// </summary>
        public StarSystem getRandomSystem()
        {
            return starSystems[UnityEngine.Random.Range(0, starSystems.Count)];
        }

        //world generation
        public StarSystem getNeighbourless()
        {
            foreach (StarSystem starSystem in starSystems)
            {
                if (starSystem.neighboursCreated == 0)
                    return starSystem;
            }

            return null;
        }

        /// <summary>
        /// Unity's integer Random.Range(2, 3) excludes 3, so neighboursCount is always 2; the
        /// returned count is this loop count, even when a neighbour is linked to an existing system
        /// rather than created.
        /// </summary>
        public int createNeighbours(StarSystem sourceStar, NameGenerator hubNames)
        {
            int neighboursCount = UnityEngine.Random.Range(2, 3);
            for (int i = 0; i < neighboursCount; i++)
            {
                int attempts = 0;
                StarSystem alreadyGeneratedSystem = null;
                Vector2 newCoords = Vector2.zero;
                do
                {
                    // Random angle t in radians; the direction is all that survives, because the
                    // offset is rescaled to a fixed length below.
                    float t = 2 * Mathf.PI * UnityEngine.Random.Range(0.0f, 1);
                    float r = UnityEngine.Random.Range(0.0f, 1) * UnityEngine.Random.Range(0.0f, 1);
                    float rr;
                    if (r > 1)
                        rr = r - 2;
                    else
                        rr = r;
                    newCoords = new Vector2(rr * Mathf.Cos(t), rr * Mathf.Sin(t));
                    newCoords = newCoords * UnityEngine.Random.Range(this.systemsMinRange, this.systemsMaxRange);
                    // Rescales the offset to exactly systemsMinRange, so every candidate lies 200
                    // units from the source; for example t = 0 with the source at (1000, 1000)
                    // gives (1200, 1000).
                    newCoords = newCoords * systemsMinRange / newCoords.magnitude;
                    newCoords.x = sourceStar.coords.x + newCoords.x;
                    newCoords.y = sourceStar.coords.y + newCoords.y;
                    attempts++;
                    // Up to 10 positions are tried; a candidate closer than systemsMinRange to any
                    // existing system is rejected.
                    alreadyGeneratedSystem = checkMinimumProximity(newCoords);
                } while (alreadyGeneratedSystem != null && attempts < 10);

                // With a free spot a new linked system is created; otherwise the source is linked
                // to the crowding system instead, unless that system is the source itself.
                if (alreadyGeneratedSystem == null)
                {
                    StarSystem star = new StarSystem(this);
                    star.SetName(hubNames);
                    star.SetCoords(newCoords.x, newCoords.y);
                    star.AddLink(sourceStar);
                }
                else
                {
                    if (alreadyGeneratedSystem != sourceStar)
                        sourceStar.AddLink(alreadyGeneratedSystem);
                }
            }

            // Marks the source as processed so getNeighbourless moves on to another system.
            sourceStar.neighboursCreated = neighboursCount;

            return neighboursCount;
        }

        /// <summary>
        /// Returns the first system, in list order, nearer than systemsMinRange to the given point,
        /// or null.
        /// </summary>
        public StarSystem checkMinimumProximity(Vector2 coords)
        {
            foreach (StarSystem star in starSystems)
            {
                if (Vector2.Distance(coords, star.coords) < this.systemsMinRange)
                {
                    return star;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first star's coordinates as the start, so the minimum is correct for negative
        /// values too; an empty map returns (0, 0).
        /// </summary>
        public Vector2 getLowestStars()
        {
            Vector2 lowest = Vector2.zero;
            bool first = true;
            foreach (StarSystem star in starSystems)
            {
                if (first)
                {
                    lowest = star.coords;
                    first = false;
                }

                if (star.coords.x < lowest.x)
                    lowest.x = star.coords.x;
                if (star.coords.y < lowest.y)
                    lowest.y = star.coords.y;
            }

            return lowest;
        }

        /// <summary>
        /// Starts from (0, 0), so a component is never below zero even when every star is negative
        /// on that axis.
        /// </summary>
        public Vector2 getHighestStars()
        {
            Vector2 highest = Vector2.zero;
            foreach (StarSystem star in starSystems)
            {
                if (star.coords.x > highest.x)
                    highest.x = star.coords.x;
                if (star.coords.y > highest.y)
                    highest.y = star.coords.y;
            }

            return highest;
        }

        /// <summary>
        /// Width and height of the area the stars cover, from the two helpers above.
        /// </summary>
        public Vector2 getStarmapBoundingBoxSize()
        {
            return getHighestStars() - getLowestStars();
        }

        /// <summary>
        /// The start point is included at distance 0, and ties keep the system found first; an
        /// empty map returns null.
        /// </summary>
        public StarSystem getMostDistantSystemFrom(StarSystem startPoint)
        {
            float temp = 0;
            float distance = 0;
            StarSystem mostDistant = null;
            foreach (StarSystem star in starSystems)
            {
                temp = Vector2.Distance(startPoint.coords, star.coords);
                if (mostDistant == null)
                {
                    mostDistant = star;
                    distance = temp;
                }
                else if (distance < temp)
                {
                    mostDistant = star;
                    distance = temp;
                }
            }

            return mostDistant;
        }

        /// <summary>
        /// Shifts all stars so the lowest coordinates land exactly on the margin; for example a
        /// lowest star at (100, 700) gives a shift of (300, -300), moving it to (400, 400). mapSize
        /// becomes the star extent plus 400 on each side.
        /// </summary>
        public void fixMargins()
        {
            margin = new Vector2(400, 400);
            Vector2 lowest = getLowestStars();
            Vector2 highest = getHighestStars();
            mapSize = highest - lowest + margin * 2;
            Vector2 shiftVector = new Vector2(0, 0);

            if (lowest.x < margin.x)
            {
                shiftVector.x = Mathf.Abs(margin.x - lowest.x);
            }

            if (lowest.y < margin.y)
            {
                shiftVector.y = Mathf.Abs(margin.y - lowest.y);
            }

            if (lowest.x > margin.x)
            {
                shiftVector.x = -(lowest.x - margin.x);
            }

            if (lowest.y > margin.y)
            {
                shiftVector.y = -(lowest.y - margin.y);
            }

            shiftStars(shiftVector);
        }

        /// <summary>
        /// Moves every system by the same vector, so distances and links are unchanged.
        /// </summary>
        public void shiftStars(Vector2 shiftAmount)
        {
            foreach (StarSystem star in starSystems)
            {
                star.coords += shiftAmount;
            }
        }

        /// <summary>
        /// Route finding is left entirely to Path.createPath for the given faction.
        /// </summary>
        public Path getPathTo(StarSystem start, StarSystem goal, Faction forFaction)
        {
            Path route = null;
            route = Path.createPath(start, goal, forFaction);

            return route;
        }

        /// <summary>
        /// This returns a Star System with an active station owned by a faction.
        /// </summary>
        /// <returns>Null if no stations belong to the faction</returns>
        public StarSystem getRandomSystemWithStation(List<Faction> belongingToFaction = null,
            bool createIfNone = false)
        {
            // A warning is logged and null returned when no matching system exists.
            List<StarSystem> systems = getSystemsWithStations(belongingToFaction);
            if (systems.Count == 0)
            {
                Debug.LogWarning("WARNING: No systems with stations for the specified faction were found");
                return null;
            }
            return systems[UnityEngine.Random.Range(0, systems.Count)];
        }

        /// <summary>
        /// Finds active stock in the map's systems for the given factions, keeps only station-class
        /// ships, and returns each of their locations once.
        /// </summary>
        public List<StarSystem> getSystemsWithStations(List<Faction> belongingToFaction)
        {
            IList<ShipStock> stations = ShipStock.getStock(new ShipStockSearch(belongingToFaction, starSystems,
                StockItemStatus.Active));

            List<StarSystem> systems = new List<StarSystem>();
            for (int i = 0; i < stations.Count; i++)
            {
                if (stations[i].getGameData<ShipData>().weightClass == WeightClass.Station)
                {
                    // Several stations can share a system; the Contains check keeps each system
                    // listed once.
                    if (!systems.Contains(stations[i].getLocation()))
                    {
                        systems.Add(stations[i].getLocation());
                    }
                }
            }

            return systems;
        }
    }
}
