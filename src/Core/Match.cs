/*
 * Builds and runs one match: it creates the game state, strategic AI and campaign, then either
 * generates a new map or restores a loaded one, and it also owns pause and game speed. A new game
 * goes through the constructor, then setupNew, which builds the star map, unlocks tech, starts the
 * campaign and calls populateNewMap; that fills the map in a fixed order (stations, player start,
 * location effects, player fleet, enemies, missions, starting ships, relay stations, asteroids,
 * shipyard owners). A loaded game goes through resetTo and then setupLoaded. Pause and speed share
 * two pause flags and an index into a table of time-scale steps, and every change to either writes
 * Unity's Time.timeScale.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Shipyards;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace JALNERO.Core {
    /// <summary>
    /// Most methods read and change the shared state object, so any of them can only run once the
    /// constructor or resetTo has assigned it.
    /// </summary>
    public class Match {

        public State state;
        /// <summary>
        /// Set by populateNewMap from setPlayerStartConditions and may be null when the
        /// start-location rule finds no system; the player fleet helpers build their fleet in this
        /// system.
        /// </summary>
        public StarSystem initialSystem;
        public JALNERO.Core.Campaign.AI.StrategicAIManager strategicAI;
        /// <summary>
        /// Index into gameSpeedSteps that resetGameSpeed returns to: index 2 is the 1x step.
        /// </summary>
        private int gameSpeedDefaultSetting = 2;
        /// <summary>
        /// Current index into gameSpeedSteps; it must stay between 0 and 6, because ConfigurePause,
        /// applyGameSpeed and getGameSpeed index the array with it directly.
        /// </summary>
        private int gameSpeedSetting = 2;
        /// <summary>
        /// Time-scale multipliers from slowest to fastest, addressed by gameSpeedSetting.
        /// </summary>
        private float[] gameSpeedSteps = {0.25f, 0.5f, 1, 2, 3, 4, 8};
        /// <summary>
        /// Two independent pause sources: the game counts as paused while either one is set, and
        /// only the menu flag blocks orders.
        /// </summary>
        private bool pausedMenu, pausedTactical;
        private bool topLevelPause;

        /// <summary>
        /// Defaults are applied before any supplied gameOptions, so a supplied options object
        /// replaces the one setDefault just set up, while tech unlocked there for Skirmish factions
        /// stays unlocked.
        /// </summary>
        public Match(GameType gameType, CampaignData campaignData = null, GameOptions gameOptions = null)
        {
            if (campaignData == null)
            {
                // With no campaign data given, the campaign tied to the game type is used, so any
                // later use of campaignData in this constructor needs that lookup to succeed.
                campaignData = CampaignPackage.getCampaignFromGameType (gameType).campaignData;
            }

            //Uniquely generated objects for every match
            state = new State(campaignData.getCampaignPackage());
            // Built after the state because the AI manager gets this Match, and the campaign is
            // built next because it is given the finished state.
            strategicAI = new JALNERO.Core.Campaign.AI.StrategicAIManager(this);
            state.campaign = new JALNERO.Core.DFScript.Campaigns.Campaign(state.campaignPackage.campaignData, state);

            setDefault(gameType, campaignData);

            //If a game has been launched with premade gameoptions, include them
            if (gameOptions != null)
            {
                state.gameOptions = gameOptions;
            }
        }

        /// <summary>
        /// Leaves state and strategicAI null, so only code that never touches them can run on an
        /// instance made this way.
        /// </summary>
        public Match()
        {
         //Used for testing
        }

        /// <summary>
        /// Rebuilds the match from saved data: a fresh State for the saved campaign id, then the
        /// saved data imported into it, then a new AI manager bound to that state.
        /// </summary>
        public void resetTo(StateData cachedGame) {
            state = new State(CampaignPackage.getCampaign(cachedGame.campaignId));
            state.importStateData(cachedGame);
            strategicAI = new JALNERO.Core.Campaign.AI.StrategicAIManager(this);
            // This overload only resets game options to the saved game type's defaults; it applies
            // no campaign settings and unlocks no Skirmish tech, because those choices already
            // live in the imported data.
            setDefault(cachedGame);
        }

        //Defaults are the go-to preferences for the current game type, as noted in
        //GameOptions. sometimes decided by campaign type, e.g. a skirmish campaign, in
        //which case the end user should have control.
        public void setDefault(GameType gameType = GameType.Campaign, CampaignData newCampaignData = null) {
            //apply the default for this game type (e.g. campaign)
            state.gameOptions.setDefault(gameType);
            // Campaign settings are applied over the game-type defaults, so a setting the campaign
            // provides takes precedence over the default for its game type.
            state.gameOptions.applyCampaignSettings(newCampaignData);

            //Override campaign settings for certain game types
            if (gameType == GameType.Skirmish) {
                // For Skirmish every active faction gets its whole tech tree, so no side starts
                // behind on research.
                List<Data.Faction> activeFactions = state.factionStates.factionDataCollection.getActiveFactions();
                for (int i = 0; i < activeFactions.Count; i++) {
                    state.tech.unlockAllFactionTech(activeFactions[i]);
                }
            }
        }

        public void setDefault(StateData stateData) {
            // Only the option defaults follow the saved game type; everything else comes from
            // importStateData.
            state.gameOptions.setDefault(stateData.gameType);
        }
        //Worldbuilding
        //It may be possible to save a number of premade games with premade maps but for our first run, we will always use random ones
        public void setupNew() {
            // The star map is created fresh here, so this method is only for new games; a loaded
            // game keeps the map restored by resetTo and goes through setupLoaded instead.
            state.starMap = new StarMap(state);
            NameGenerator nameGenerator;
            // The locale code picks the name mode: the "zh-Hans" locale uses
            // NameGenerator.Mode.HubCode, and any other locale uses Mode.Hub.
            if (LocalizationSettings.SelectedLocale.Identifier.Code == "zh-Hans")
            {
                 nameGenerator = new NameGenerator(NameGenerator.Mode.HubCode);
            }
            else{
              nameGenerator = new NameGenerator(NameGenerator.Mode.Hub);
            }
            state.starMap.generate(nameGenerator);
            // The campaign is activated before funds, AI chances and colours are applied, and
            // started only after starter tech, as the comment below requires.
            state.campaign.activateCampaign();
            applyNewGameOptions ();
            unlockStarterTech();
            state.campaign.startCampaign();    //Must be executed after unlocking tech otherwise mission requiring tech trigger as soon as campaign starts
            // The map is populated last, after the campaign has started and tech is unlocked.
            populateNewMap();
        }

        public void setupLoaded(StateData saveGame) {
            // Missions are rebuilt from the save before the campaign is activated, the reverse of
            // the new-game order, where the campaign is activated before the map is populated.
            populateMapLoaded(saveGame);
            state.campaign.activateCampaign();
            applyLoadedGameOptions ();
        }

        private void populateMapLoaded(StateData saveGame) {
            state.starMap.populateMissions(saveGame);
        }

        /// <summary>
        /// Faction id 0 is treated as the player's faction data: its map colour, area colour and
        /// stripe colour are taken from the chosen player colours.
        /// </summary>
        private void applyCommonOptions() {
            //Hack: make sure the player's colour is visible
            if ( state.campaignPackage.factionData.getById(0).areas != state.gameOptions.playerColor) {
                 // The map colour is only recomputed when the chosen colour differs from the
                 // stored area colour; the area colour is then set to the chosen one below, so a
                 // repeat call with the same colour leaves the adjusted map colour alone.
                 state.campaignPackage.factionData.getById(0).mapColor = state.gameOptions.playerColor;
                 // A colour whose three channels are all under 0.2 is lifted by 0.2 each, e.g.
                 // (0.1, 0.05, 0.15) becomes (0.3, 0.25, 0.35); any other colour is scaled to 70%,
                 // e.g. (1, 0.5, 0) becomes (0.7, 0.35, 0).
                 if ( state.campaignPackage.factionData.getById(0).mapColor.r < 0.2f &&  state.campaignPackage.factionData.getById(0).mapColor.g < 0.2f &&  state.campaignPackage.factionData.getById(0).mapColor.b < 0.2f) {
                     state.campaignPackage.factionData.getById(0).mapColor = new Color(state.campaignPackage.factionData.getById(0).mapColor.r + 0.2f, state.campaignPackage.factionData.getById(0).mapColor.g + 0.2f, state.campaignPackage.factionData.getById(0).mapColor.b + 0.2f);
                 } else {
                     state.campaignPackage.factionData.getById(0).mapColor = new Color(state.campaignPackage.factionData.getById(0).mapColor.r * 0.7f, state.campaignPackage.factionData.getById(0).mapColor.g * 0.7f, state.campaignPackage.factionData.getById(0).mapColor.b * 0.7f);
                 }
            }
            state.campaignPackage.factionData.getById(0).areas = state.gameOptions.playerColor;
            state.campaignPackage.factionData.getById(0).line1 = state.gameOptions.playerStripeColor;

        }

        /// <summary>
        /// Runs only for new games: it gives out starting funds and copies each faction's AI
        /// chances from its data, and then applies the colour options that loaded games also get.
        /// </summary>
        private void applyNewGameOptions() {
            state.factionStates.setFunds(state.factionStates.localPlayerFaction.factionId, state.gameOptions.playerStartingValue);

            // Only factions listed as the local player's enemies receive the enemy starting value;
            // other factions' funds are left as they are.
            for (var i = 0; i < state.factionStates.localPlayerFaction.enemies.Count; i++) {
                state.factionStates.setFunds(state.factionStates.localPlayerFaction.enemies[i].factionId, state.gameOptions.enemyStartingValue);
            };

            // The AI movement, station build and ship build chances are set for every faction in
            // the collection, the player's included, from that faction's own data values.
            for (int i = 0; i < state.factionStates.factionDataCollection.factions.Count; i++) {
                Data.Faction faction = state.factionStates.factionDataCollection.factions[i];
                state.factionStates.setAiMovementChance(faction.factionId, faction.aiMovementChance, false);
                state.factionStates.setAiStationBuildChance(faction.factionId, faction.aiStationBuildChance, false);
                state.factionStates.setAiShipBuildChance(faction.factionId, faction.aiShipBuildChance, false);
            }

            applyCommonOptions();
        }

        /// <summary>
        /// Loaded games keep their saved funds and AI chances, so only the shared colour options
        /// are reapplied.
        /// </summary>
        private void applyLoadedGameOptions() {
            applyCommonOptions();
        }

        public void populateNewMap() {
            // Station count is the number of systems times stationCoverage, rounded up, e.g. 25
            // systems at 0.3 gives ceil(7.5) = 8 stations; in Skirmish and hub test games
            // populateStations ignores this count.
            populateStations(Mathf.CeilToInt(state.starMap.starSystems.Count * state.gameOptions.stationCoverage));
            initialSystem = setPlayerStartConditions();
            // A starting system that the map or populateStations already set is kept; the computed
            // start only fills it in when it is null.
            if (state.starMap.startingSystem == null) {
                state.starMap.startingSystem = initialSystem;
            }
            if (state.campaignPackage.campaignData.populateLocationEffects) {
                JALNERO.Core.Starmap.LocationEffectPopulator effectPopulator = new JALNERO.Core.Starmap.LocationEffectPopulator();
                effectPopulator.populateRandomly(state.starMap);
            }

            //This has to happen AFTER the player start conditions are set
            StarSystem wormholeEntrance = null;
            // The fleet's entry point is the system named by the campaign, else the start system's
            // first link, else null when there is no start or it has no links.
            if (state.campaignPackage.campaignData.startingFleetArrivedFrom != "") {
                wormholeEntrance = state.starMap.findByRefName(state.campaignPackage.campaignData.startingFleetArrivedFrom);
            } else if (initialSystem != null && initialSystem.links.Count > 0) {
                wormholeEntrance = initialSystem.links[0];
            } else {
                wormholeEntrance = null;
            }
            // Both fleet helpers use initialSystem as the fleet's system, so a null start will
            // fail here.
            if (state.campaignPackage.campaignData.startWithDefaultFleet) {
                populateDefaultFleet(initialSystem, wormholeEntrance);
            } else {
                populateStartFleet(initialSystem, wormholeEntrance, state.campaignPackage.campaignData.startingFleet);
            }

            if (state.campaignPackage.campaignData.populateEnemies) {
                JALNERO.Core.Starmap.FleetPopulator fleetPopulator = new FleetPopulator(state, initialSystem);
                fleetPopulator.populateEnemies();
            }

            // Scripted missions come first; random missions then only fill systems that are still
            // without mission data.
            state.starMap.populateMissions(null);

            if (state.campaignPackage.campaignData.populateRandomMissions) {
                for (int n = 0; n < state.starMap.starSystems.Count; n++) {
                    if (state.starMap.starSystems[n].missionData == null) {
                        // ChooseMission can leave missionData null, so a Mission object is only
                        // created and set when one was chosen.
                        state.starMap.starSystems[n].ChooseMission(false);
                        if (state.starMap.starSystems[n].missionData != null) {
                            state.starMap.starSystems[n].SetMission(new JALNERO.Core.DFScript.Missions.Mission(state.starMap.starSystems[n].missionData, state.starMap.starSystems[n], state));
                        }
                    }
                }
            }
            // Relay stations and asteroids are placed after the fleets, missions and starting
            // ships.
            state.starMap.populateStartingShips(state.campaignPackage.starmapData);
            populateRelayStations();
            // The asteroid budget is the system count times resourcesPerLocation, rounded up, e.g.
            // 20 systems at 2.5 gives 50.
            populateAsteroids(Mathf.CeilToInt(state.starMap.starSystems.Count * state.gameOptions.resourcesPerLocation));

            // Every system's shipyard faction is refreshed last, once stations, fleets and
            // starting ships are all in place; the cast requires each system's shipyard to be a
            // LocationShipyard.
            for (int n = 0; n < state.starMap.starSystems.Count; n++) {
                ((LocationShipyard) state.starMap.starSystems[n].shipyard).updateFaction();
            }
        }

        /// <summary>
        /// Picks the start system from the campaign's startLocation rule, optionally gives its
        /// outfitting station to the player, and sets or clears the tactical system; any rule not
        /// listed leaves the result null.
        /// </summary>
        public StarSystem setPlayerStartConditions() {
            StarSystem starSystem = null;

            // WithFacilityStation searches among systems held by the player's allies, while
            // WithAlliedStation searches only among the player's own faction.
            if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.WithFacilityStation) {
                starSystem = state.starMap.getRandomSystemWithStation(state.factionStates.factionDataCollection.getAllies(state.factionStates.localPlayerFaction));
            } else if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.WithAlliedStation) {
                starSystem = state.starMap.getRandomSystemWithStation(new List<Data.Faction>() { state.factionStates.localPlayerFaction });
            } else if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.NextToAlliedStation) {
                // Takes the first link of a system holding a player station, or null when there is
                // none.
                starSystem = state.starMap.getRandomSystemWithStation(new List<Data.Faction>() { state.factionStates.localPlayerFaction })?.links.FirstOrDefault();
            } else if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.Anywhere) {
                starSystem = state.starMap.getRandomSystem();
            } else if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.StarmapDefined) {
                starSystem = state.starMap.startingSystem;
            } else if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.CampaignDefined) {
                starSystem = state.starMap.findByRefName(state.campaignPackage.campaignData.startLocationSystem);
            } else if (state.campaignPackage.campaignData.startLocation == GameOptions.StartLocation.MapHub) {
                starSystem = state.starMap.mainHub;
            }

            // The station is only claimed when a system was found, since a null system would leave
            // nothing to claim.
            if (state.campaignPackage.campaignData.claimStation && starSystem != null) {
                setSystemStationFaction(starSystem, state.factionStates.localPlayerFaction);
            }

            // Starting in tactical mode enters the start system's battle at once; otherwise the
            // tactical system is cleared, so a previous one does not carry over.
            if (state.campaignPackage.campaignData.startInTacticalMode)
            {
                state.setTacticalSystem(starSystem);
            }
            else
            {
                state.setTacticalSystem(null);
            }

            return starSystem;
        }

        /// <summary>
        /// Places starting stations in a way that depends on game type; totalStations is only used
        /// by the Campaign and random-map test branch, and any game type without a case gets no
        /// stations.
        /// </summary>
        public void populateStations(int totalStations = 10) {
            List<Faction> localFactions;

            switch (state.gameOptions.gameType) {
                case GameType.UnitTestRandomMap:
                case GameType.Campaign:
                    // The system list is a working copy, so chosen systems can be removed without
                    // changing the star map.
                    List<JALNERO.Core.Starmap.StarSystem> systems = new List<JALNERO.Core.Starmap.StarSystem>(state.starMap.starSystems);
                    List<Data.Faction> prepopulateFactions = state.factionStates.factionDataCollection.factions.Where(x => x.includeInStationPrepopulate).ToList();

                    // Only factions flagged for prepopulation receive stations, and with none
                    // flagged no stations are placed at all.
                    if (prepopulateFactions.Count > 0) {
                        for (int n = 0; n < totalStations; n++) {
                            if (systems.Count > 0) {
                                // Each station goes to a random remaining system with a random
                                // flagged faction, using that faction's default loadout for a
                                // random preferred station type.
                                int selector = Random.Range(0, systems.Count);
                                Data.Faction stationFaction = prepopulateFactions[Random.Range(0, prepopulateFactions.Count)];
                                ShipStock newShip = new ShipStock(state.loadoutManager.GetDefaultLoadout(stationFaction.getPreferredStations()[Random.Range(0, stationFaction.getPreferredStations().Count)].getPrefabName(), stationFaction), stationFaction, systems[selector], state);
                                newShip.setStatus(StockItemStatus.Active);
                                systems[selector].GetMainStationFleet(stationFaction).Add(newShip);
                                systems[selector].stationCount++;
                                // Removing the chosen system means no system gets a second
                                // station; once the list runs out, the remaining station count is
                                // skipped, e.g. 8 requested on 5 systems gives 5.
                                systems.Remove(systems[selector]);
                            }
                        }
                    }
                    break;
                case GameType.Skirmish:
                case GameType.UnitTestHub:
                    // Counts how many active factions have received a staging station so far.
                    int count = 0;
                    localFactions = state.campaignPackage.factionData.getActiveFactions();
                    for (int n = 0; n < state.starMap.starSystems.Count; n++) {
                        // Non-hub systems are handed one station each to active factions in list
                        // order until every faction has one; later non-hub systems are left empty.
                        if (!state.starMap.starSystems[n].usedAsHub && count < localFactions.Count) {
                                ShipStock newShip = new ShipStock("Prefabs/Units/Ships/bigStation", localFactions[count++], state.starMap.starSystems[n], state);
                                state.starMap.starSystems[n].GetMainStationFleet(newShip.getFaction()).Add(newShip);
                                state.starMap.starSystems[n].name = "Staging area";
                                // Each new staging area becomes the starting system, so the last
                                // staging area placed is the one left as the start.
                                state.starMap.startingSystem = state.starMap.starSystems[n];
                            } else if (state.starMap.starSystems[n].usedAsHub) {
                            // Hub systems become the shared battle area and take the game's
                            // objective as their victory condition.
                            state.starMap.starSystems[n].name = "Battle area";
                            state.starMap.starSystems[n].victoryCondition = state.gameOptions.objectiveType;
                        }

                    }
                    break;
                case GameType.ScenarioTest:
                    Debug.Log("adding station to " + state.starMap.starSystems[0].links[0].name);
                    // Requires the first system to have at least one link; a station with modules
                    // at ports 8 and 9 goes into that neighbour, and a second into the next link
                    // only if one exists.
                    ShipStock newStation = new ShipStock("Prefabs/Units/Ships/bigStation", state.factionStates.localPlayerFaction, state.starMap.starSystems[0].links[0], state);
                    state.starMap.starSystems[0].links[0].GetMainStationFleet(state.factionStates.localPlayerFaction).Add(newStation);
                    Debug.Log("adding cruiser factory to " + state.starMap.starSystems[0].links[0].name);
                    ModuleStock cruiserFactory = new ModuleStock("Modules/cruiserShipyard", state.factionStates.localPlayerFaction, state);
                    newStation.attachItem(cruiserFactory, 8);
                    Debug.Log("adding bomber strike to " + state.starMap.starSystems[0].links[0].name);
                    ModuleStock bomberStrike = new ModuleStock("Modules/bomberStrike", state.factionStates.localPlayerFaction, state);
                    newStation.attachItem(bomberStrike, 9);

                    if (state.starMap.starSystems[0].links.Count > 1) {
                        Debug.Log("adding station to " + state.starMap.starSystems[0].links[1].name);
                        ShipStock newStation2 = new ShipStock("Prefabs/Units/Ships/bigStation", state.factionStates.localPlayerFaction, state.starMap.starSystems[0].links[1], state);
                        state.starMap.starSystems[0].links[1].GetMainStationFleet(state.factionStates.localPlayerFaction).Add(newStation2);
                        Debug.Log("adding cruiser factory to " + state.starMap.starSystems[0].links[1].name);
                        ModuleStock carrierFactory = new ModuleStock("Modules/carrierShipyard", state.factionStates.localPlayerFaction, state);
                        newStation2.attachItem(carrierFactory, 8);
                        Debug.Log("adding bomber strike to " + state.starMap.starSystems[0].links[1].name);
                        ModuleStock bomberStrike1 = new ModuleStock("Modules/bomberStrike", state.factionStates.localPlayerFaction, state);
                        newStation2.attachItem(bomberStrike1, 9);
                    }
                    break;
            }
        }

        /// <summary>
        /// Splits totalValue evenly per system, then fills each listed system with random mineables
        /// until its share of ore is used up; game type only decides which systems are listed.
        /// </summary>
        public void populateAsteroids(float totalValue) {
            List<StarSystem> systems;
            switch (state.gameOptions.gameType) {
                case GameType.UnitTestRandomMap:
                case GameType.Campaign:
                    systems = new List<StarSystem>(state.starMap.starSystems);
                    break;
                case GameType.Skirmish:
                case GameType.UnitTestHub:
                case GameType.TitleScreen:
                    // In Skirmish, hub-test and title-screen games, hub systems are added a second
                    // time on top of the full copy, so each hub system gets two rounds of
                    // asteroids.
                    systems = new List<StarSystem>(state.starMap.starSystems);
                    for (int n = 0; n < state.starMap.starSystems.Count; n++) {
                        if (state.starMap.starSystems[n].usedAsHub) {
                            systems.Add(state.starMap.starSystems[n]);
                        }
                    }
                    break;
                case GameType.ScenarioTest:
                    systems = new List<StarSystem>(state.starMap.starSystems);
                    break;
                default:
                    systems = new List<StarSystem>(state.starMap.starSystems);
                    break;
            }

            // The per-system share divides by the real system count, not by the length of the list
            // built above.
            float mineableValuePerSystem = totalValue / state.starMap.starSystems.Count;
            List<JALNERO.Core.Data.Ship.ShipData> allItems = getMineableItems();
            List<JALNERO.Core.Data.Ship.ShipData> picks = new List<JALNERO.Core.Data.Ship.ShipData>();

            for (int i = 0; i < systems.Count; i++) {
                // Each system's budget is the share plus a random 0.7 to 1.5 times the share, i.e.
                // 1.7 to 2.5 times it; with a share of 3 the budget lies between 5.1 and 7.5.
                float systemValue = mineableValuePerSystem + mineableValuePerSystem * Random.Range(0.7f, 1.5f);
                picks.Clear();
                // A fresh copy for every system, because stripItemsOverOreValue removes entries
                // from the list it is given.
                List<JALNERO.Core.Data.Ship.ShipData> items = new List<JALNERO.Core.Data.Ship.ShipData>(allItems);

                float total = systemValue;
                // Each pass drops items whose ore exceeds what remains, then picks one at random
                // from the rest and deducts its ore; the loop ends when the budget runs out or no
                // item fits.
                while (total > 0 && items.Count > 0) {
                    // With a budget of 6, a pick worth 4 leaves 2, the next pass drops every item
                    // worth more than 2, and only smaller items can follow.
                    items = stripItemsOverOreValue(items, total);
                    if (items.Count > 0) {
                        int pick = Random.Range(0, items.Count);
                        picks.Add(items[pick]);
                        total -= items[pick].ore;
                    }
                }
                // An empty pick list places nothing, because placeAsteroidsInSystem returns when
                // no subfield was formed.
                placeAsteroidsInSystem(picks, systems[i]);
            }

        }

        /// <summary>
        /// Groups the items into subfields of up to seven asteroids, spreads the subfields around
        /// the system at their own angles, and places each asteroid near its subfield centre
        /// without overlapping others in that subfield.
        /// </summary>
        public void placeAsteroidsInSystem(List<JALNERO.Core.Data.Ship.ShipData> items, StarSystem starSystem) {
            List<List<JALNERO.Core.Data.Ship.ShipData>> asteroidItems = new List<List<JALNERO.Core.Data.Ship.ShipData>>();


            int squareSize = 7;

            // Chunks the list in order, e.g. 16 items give subfields of 7, 7 and 2.
            int offset = 0;
            while (offset < items.Count) {
                asteroidItems.Add(items.GetRange(offset, System.Math.Min(squareSize, items.Count - offset)));
                offset += squareSize;
            }

            int subfieldCount = asteroidItems.Count;
            if (subfieldCount == 0) {
                return;
            }
            // Each subfield's yaw starts in its own slice of the circle, e.g. 3 subfields give
            // slices of 120 degrees with yaw between 120*i and 120*i + 1.
            float circleSegment = (360 / subfieldCount);
            for (int i = 0; i < asteroidItems.Count; i++) {
                // Each subfield gets its own world-faction fleet, hidden from fleet lists.
                StarFleet asteroids = new StarFleet(starSystem, state.factionStates.worldFaction);
                asteroids.SetName("Asteroids");
                asteroids.SetShowInList(false);
                // Subfields sit at 40% to 80% of the system's smallest wormhole distance and
                // within 25 degrees of the horizontal plane.
                float asteroidPlacementDistance = starSystem.SmallestWormholeDistance() * Random.Range(0.4f, 0.8f);
                Vector3 asteroidFieldLocation = (Quaternion.Euler(Random.Range(-25f, 25f), Random.Range((circleSegment * i), (circleSegment * i) + 1f), 0) * Vector3.forward).normalized * asteroidPlacementDistance;
                for (int j = 0; j < asteroidItems[i].Count; j++) {
                    ShipStock asteroid = new ShipStock(asteroidItems[i][j].prefabName, state.factionStates.worldFaction, starSystem, state);
                    int safety = 0;        //Cheap way to prevent infinite loops in weird circumstances
                    // The overlap check only looks at asteroids in this subfield's fleet, so
                    // asteroids in different subfields are not tested against each other.
                    List<ShipStock> asteroidsAlreadyPlaced = asteroids.GetList();
                    bool collidesWithObject = true;
                    Vector3 placement = Vector3.zero;
                    // Candidate spots start 100 units from the subfield centre and move outward by
                    // 25 to 100 units after each rejected try.
                    float innerSpacing = 100;
                    float spacing = innerSpacing;
                    while (collidesWithObject == true && safety < 100) {
                        collidesWithObject = false;
                        placement = (Quaternion.Euler(Random.Range(-60f, 60f), Random.Range(-180f, 180f), 0) * Vector3.forward).normalized * spacing;
                        for (int k = 0; k < asteroidsAlreadyPlaced.Count; k++) {
                            // A spot is rejected when it is closer to an already placed asteroid
                            // than the two radii plus a 60-unit gap.
                            if (Vector3.Distance(asteroidsAlreadyPlaced[k].position, asteroidFieldLocation + placement) < (asteroidsAlreadyPlaced[k].getGameData<JALNERO.Core.Data.Ship.ShipData>().radius + asteroid.getGameData<JALNERO.Core.Data.Ship.ShipData>().radius + 60)) {
                                collidesWithObject = true;
                            }
                        }
                        safety++;
                        spacing += Random.Range(innerSpacing * 0.25f, innerSpacing);
                    }
                    // After 100 rejected tries the last candidate is used anyway, even if it
                    // overlaps.
                    asteroid.position = asteroidFieldLocation + placement;
                    asteroid.rotation = Quaternion.Euler(Random.Range(-60f, 60f), Random.Range(-180f, 180f), 0);
                    asteroids.Add(asteroid);
                }
            }

        }

        /// <summary>
        /// Removes every item whose ore exceeds maxOre from the list it is given and returns that
        /// same list; removals are gathered first so that the list is not changed while it is being
        /// walked.
        /// </summary>
        public List<JALNERO.Core.Data.Ship.ShipData> stripItemsOverOreValue(List<JALNERO.Core.Data.Ship.ShipData> items, float maxOre) {
            List<JALNERO.Core.Data.Ship.ShipData> remove = new List<JALNERO.Core.Data.Ship.ShipData>();
            for (int i = 0; i < items.Count; i++) {
                if (items[i].ore > maxOre) {
                    remove.Add(items[i]);
                }
            }
            for (int i = 0; i < remove.Count; i++) {
                items.Remove(remove[i]);
            }
            return items;
        }

        /// <summary>
        /// Collects every ship data entry marked as mineable.
        /// </summary>
        public List<JALNERO.Core.Data.Ship.ShipData> getMineableItems() {
            List<JALNERO.Core.Data.Ship.ShipData> allMineables = new List<JALNERO.Core.Data.Ship.ShipData>();
            foreach (KeyValuePair<string, JALNERO.Core.Data.Ship.ShipData> shipData in JALNERO.Core.Data.Ship.ShipData.list) {
                if (shipData.Value.canBeMined) {
                    allMineables.Add(shipData.Value);
                }
            }
            allMineables.Add(GameDataGlobal.find<Data.Ship.ShipData>("Prefabs/Units/Asteroids/asteroidSmall"));//asteroids should have a chance to be bigger
            // The five added copies of the small asteroid make it the most frequent uniform pick;
            // picking several of them in one system adds up to more ore there.
            allMineables.Add(GameDataGlobal.find<Data.Ship.ShipData>("Prefabs/Units/Asteroids/asteroidSmall"));
            allMineables.Add(GameDataGlobal.find<Data.Ship.ShipData>("Prefabs/Units/Asteroids/asteroidSmall"));
            allMineables.Add(GameDataGlobal.find<Data.Ship.ShipData>("Prefabs/Units/Asteroids/asteroidSmall"));
            allMineables.Add(GameDataGlobal.find<Data.Ship.ShipData>("Prefabs/Units/Asteroids/asteroidSmall"));

            return allMineables;
        }

        /// <summary>
        /// For each zone-control system, puts one relay station between every pair of neighbouring
        /// wormholes, so a system with n links gets n relay stations.
        /// </summary>
        public void populateRelayStations() {
            for (int n = 0; n < state.starMap.starSystems.Count; n++) {
                if (state.starMap.starSystems[n].victoryCondition == VictoryConditionInfo.VictoryCondition.ZoneControl) {
                    StarSystem sys = state.starMap.starSystems[n];
                    for (int i = 0; i < sys.links.Count; i++) {
                        StarSystem previousLink;
                        // The first link pairs with the last so that the ring closes; a system
                        // with one link pairs that link with the system itself.
                        if (i == 0) {
                            if (sys.links.Count > 1) {
                                previousLink = sys.links[sys.links.Count - 1];                //Wrap around the list
                            } else {
                                previousLink = sys;
                            }
                        } else {
                            previousLink = sys.links[i - 1];
                        }

                        // With wormholes at (100, 0, 0) and (0, 0, 100) the relay station goes to
                        // their midpoint (50, 0, 50) pulled in to 85%, i.e. (42.5, 0, 42.5).
                        Vector3 wormhole = sys.GetWormholeCoords(sys.links[i]);
                        Vector3 neighbour = sys.GetWormholeCoords(previousLink);

                        StarFleet station = new StarFleet(sys, state.factionStates.worldFaction);
                        station.SetName("Relay station");
                        station.SetShowInList(false);
                        ShipStock relayStation = new ShipStock("Prefabs/Units/Ships/relayStation", state.factionStates.worldFaction, sys, state);
                        // Station numbers start at 1 and follow the order of the system's links.
                        relayStation.setPosition(new Vector3((wormhole.x + neighbour.x) / 2 * 0.85f, (wormhole.y + neighbour.y) / 2 * 0.85f, (wormhole.z + neighbour.z) / 2 * 0.85f), Quaternion.identity);
                        relayStation.setName("Relay Station " + (i + 1));
                        station.Add(relayStation);
                    }
                }
            }
        }

        /// <summary>
        /// The player gets the tech tree items marked unlocked, or the default ships if no tree
        /// exists or none is marked; both paths then unlock the campaign's starting tech list.
        /// </summary>
        public void unlockStarterTech() {
            if (state.campaignPackage.techTreeData != null) {
                List<Data.TechTreeItemData> techTreeItems = new List<Data.TechTreeItemData>();
                for (int i = 0; i < state.campaignPackage.techTreeData.Count; i++) {
                    // Items marked unlocked are gathered across all tech trees of the campaign.
                    techTreeItems.AddRange(state.campaignPackage.techTreeData[i].techTreeItems.Where(x => x.unlocked).ToList());
                }
                if (techTreeItems.Count > 0) {
                    for (int i = 0; i < techTreeItems.Count; i++) {
                        JALNERO.Core.Data.GameDataGlobal data = JALNERO.Core.Data.GameDataGlobal.findTech(techTreeItems[i].techReference.gameDataPrefabName);
                        state.tech.Unlock(state.factionStates.localPlayerFaction, data);
                    }
                    //unlock all tech for ai
                    List<Faction> aiFactions = state.factionStates.factionDataCollection.getActiveFactions();
                    // In this path every active AI faction gets its whole tech tree, the same as
                    // unlockDefaultTech does in the fallback path.
                    for (int i = 0; i < aiFactions.Count; i++) {
                        if (aiFactions[i].isAi) {
                            state.tech.unlockAllFactionTech(aiFactions[i]);
                        }
                    }
                } else {
                    unlockDefaultTech();
                }
                // The campaign's starting tech is unlocked after the tree items, in both branches.
                state.tech.unlockFromList(state.campaignPackage.campaignData.startingTech);
            } else {
                unlockDefaultTech();
                state.tech.unlockFromList(state.campaignPackage.campaignData.startingTech);
            }
        }

        /// <summary>
        /// Fallback: gives the player a fixed set of five ships and every active AI faction all its
        /// tech.
        /// </summary>
        private void unlockDefaultTech() {
            state.tech.Unlock(state.factionStates.localPlayerFaction, GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>("Prefabs/Units/Ships/Knight"));
            state.tech.Unlock(state.factionStates.localPlayerFaction, GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>("Prefabs/Units/Ships/utility"));
            state.tech.Unlock(state.factionStates.localPlayerFaction, GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>("Prefabs/Units/Ships/ggapc"));
            state.tech.Unlock(state.factionStates.localPlayerFaction, GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>("Prefabs/Units/Ships/bomber2"));
            state.tech.Unlock(state.factionStates.localPlayerFaction, GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>("Prefabs/Units/Ships/ggbomber"));
            List<Faction> aiFactions = state.factionStates.factionDataCollection.getActiveFactions();
            for (int i = 0; i < aiFactions.Count; i++) {
                if (aiFactions[i].isAi) {
                    state.tech.unlockAllFactionTech(aiFactions[i]);
                }
            }
            Debug.Log("Unlocking default tech as campaign has no tech data");
        }

        /// <summary>
        /// Builds the player's scripted starting fleet in the start system; an empty preset list
        /// does nothing and leaves initialPlayerFleet as it was.
        /// </summary>
        public void populateStartFleet(StarSystem startingSystem, StarSystem startingWormhole, List<ShipPresetData> startingPrefabs) {
            if (startingPrefabs.Count > 0) {
                Faction playerFaction = state.factionStates.localPlayerFaction;
                StarFleet fleet = new StarFleet(startingSystem, playerFaction);

                //A starting fleet that brings its own station replaces the one already in the system
                ShipStock existingStation = startingSystem.GetStation(null, false);
                // Reading the station from startingSystem means a null start system fails here.
                if (existingStation != null) {
                    // Set when any preset resolves to station data; presets whose data cannot be
                    // found count as non-stations.
                    bool hasStartingStation = false;
                    for (int i = 0; i < startingPrefabs.Count; i++) {
                        JALNERO.Core.Data.Ship.ShipData shipData = GameDataGlobal.find<JALNERO.Core.Data.Ship.ShipData>(startingPrefabs[i].shipPrefabName);
                        if (shipData != null && shipData.isStation) {
                            hasStartingStation = true;
                        }
                    }
                    if (hasStartingStation) {
                        // The station is destroyed and then erased before the new ships are made,
                        // so the new station does not stand beside the old one.
                        existingStation.destroy();
                        existingStation.erase();
                    }
                }

                for (int i = 0; i < startingPrefabs.Count; i++) {
                    ShipStock ship = new ShipStock(startingPrefabs[i].shipPrefabName, playerFaction, startingSystem, state);
                    // Turrets and then modules are attached at the ports listed in each preset.
                    for (int j = 0; j < startingPrefabs[i].turrets.Count; j++) {
                        TurretStock turret = new TurretStock(startingPrefabs[i].turrets[j].turretPrefabName, playerFaction, state);
                        ship.attachItem(turret, startingPrefabs[i].turrets[j].port);
                    }
                    for (int j = 0; j < startingPrefabs[i].modules.Count; j++) {
                        ModuleStock module = new ModuleStock(startingPrefabs[i].modules[j].modulePrefabName, playerFaction, state);
                        ship.attachItem(module, startingPrefabs[i].modules[j].port);
                    }
                    // Ships join the fleet in hyperspace, arriving from the chosen entrance, which
                    // may be null; stations are set active but are not added to the fleet.
                    if (!ship.getGameData<JALNERO.Core.Data.Ship.ShipData>().isStation) {
                        ship.setStatus(StockItemStatus.Hyperspace);
                        ship.arrivedFrom = startingWormhole;
                        fleet.Add(ship);
                    } else {
                        ship.setStatus(StockItemStatus.Active);
                    }
                }
                state.initialPlayerFleet = fleet;
            }
        }

        /// <summary>
        /// Builds the fixed default starting fleet: two Knights, two recon frigates, four ggapc
        /// ships and one carrier, all arriving in hyperspace from startingWormhole.
        /// </summary>
        public void populateDefaultFleet(StarSystem startingSystem, StarSystem startingWormhole) {
            ShipStock ship;

            StarFleet fleet = new StarFleet(startingSystem, state.factionStates.localPlayerFaction);

            for (int i = 0; i < 2; i++) {
                ship = new ShipStock(state.loadoutManager.GetDefaultLoadout("Prefabs/Units/Ships/Knight", state.factionStates.localPlayerFaction), state.factionStates.localPlayerFaction, startingSystem, state);
                ship.setStatus(StockItemStatus.Hyperspace);
                ship.arrivedFrom = startingWormhole;
                // Unity's integer Random.Range excludes its maximum, so it returns 3, 4 or 5; with
                // 8 veterancy levels this picks level index 5, 4 or 3, so the table must hold at
                // least five levels.
                ship.SetXp(Data.VeterancyData.byXpAscending[Data.VeterancyData.byXpAscending.Count - UnityEngine.Random.Range(3, 6)].xpRequired);
                fleet.Add(ship);
            }
            for (int i = 0; i < 2; i++) {
                ship = new ShipStock(state.loadoutManager.GetDefaultLoadout("Prefabs/Units/Ships/recon-frigate", state.factionStates.localPlayerFaction), state.factionStates.localPlayerFaction, startingSystem, state);
                ship.setStatus(StockItemStatus.Hyperspace);
                ship.arrivedFrom = startingWormhole;
                ship.SetXp(Data.VeterancyData.byXpAscending[Data.VeterancyData.byXpAscending.Count - UnityEngine.Random.Range(3, 6)].xpRequired);
                fleet.Add(ship);
            }
            for (int i = 0; i < 4; i++) {
                ship = new ShipStock(state.loadoutManager.GetDefaultLoadout("Prefabs/Units/Ships/ggapc", state.factionStates.localPlayerFaction), state.factionStates.localPlayerFaction, startingSystem, state);
                ship.setStatus(StockItemStatus.Hyperspace);
                ship.arrivedFrom = startingWormhole;
                ship.SetXp(Data.VeterancyData.byXpAscending[Data.VeterancyData.byXpAscending.Count - UnityEngine.Random.Range(3, 6)].xpRequired);
                fleet.Add(ship);
            }
            // The single carrier starts at the highest veterancy but with no attachments and only
            // 20% hull.
            for (int i = 0; i < 1; i++) {
                ship = new ShipStock(state.loadoutManager.GetDefaultLoadout("Prefabs/Units/Ships/odysseyCarrier", state.factionStates.localPlayerFaction), state.factionStates.localPlayerFaction, startingSystem, state);
                ship.setStatus(StockItemStatus.Hyperspace);
                ship.arrivedFrom = startingWormhole;
                ship.SetXp(Data.VeterancyData.byXpAscending.Last().xpRequired);
                ship.removeAllAttachments();
                ship.setHullByFraction(0.2f);
                fleet.Add(ship);
            }
            state.initialPlayerFleet = fleet;
        }

        /// <summary>
        /// Lists each system that holds at least one player ship in hyperspace once, in the order
        /// the ships are first met.
        /// </summary>
        public List<StarSystem> getSystemsWithPlayerPresence() {
            IList<ShipStock> playerShipsHyperspace = ShipStock.getStock(StockManager.allPlayerShipsHyperspace);
            List<StarSystem> playerLocations = new List<StarSystem>();
            for (int i = 0; i < playerShipsHyperspace.Count; i++) {
                // Contains on a list makes the duplicate check linear, so the whole method is
                // quadratic in the number of ships.
                if (!playerLocations.Contains(playerShipsHyperspace[i].getLocation())) {
                    playerLocations.Add(playerShipsHyperspace[i].getLocation());
                }
            }
            return playerLocations;
        }

        /// <summary>
        /// Gives the system's outfitting station to the given faction; a system without one is left
        /// unchanged.
        /// </summary>
        public void setSystemStationFaction(StarSystem starSystem, Faction to) {
            ShipStock station = starSystem.GetOutfittingStation();
            if (station != null) {
                station.setFaction(to);
                Debug.Log("Claimed starting station: " + starSystem.name);
            }
        }
        #region Pausing and game speed
        /// <summary>
        /// True while either the menu or the tactical view holds a pause.
        /// </summary>
        public bool IsPaused() {
            return (pausedMenu || pausedTactical);
        }
        public bool IsPausedFromGlobal() {
            return (pausedMenu);
        }
        public bool IsPausedFromTactical() {
            return (pausedTactical);
        }
        /// <summary>
        /// Each pause setter stores its own flag and reapplies the time scale, so clearing one flag
        /// leaves the game paused while the other is still set.
        /// </summary>
        public void SetPausedFromGlobal(bool newSetting) {
            pausedMenu = newSetting;
            ConfigurePause();
        }
        public void SetPausedFromTactical(bool newSetting) {
            pausedTactical = newSetting;
            ConfigurePause();
        }
        /// <summary>
        /// Pausing sets the time scale to 0; unpausing restores the current speed step, so a speed
        /// change made while paused takes effect here.
        /// </summary>
        private void ConfigurePause() {
            if (IsPaused()) {
                Time.timeScale = 0;
            } else {
                Time.timeScale = gameSpeedSteps[gameSpeedSetting];
            }
            // The pause event fires on every call, even when the paused state did not change.
            Service<SupervisorService>.GetInstance().events.FirePauseStateChange(IsPaused());
        }

        //IMPORTANT: Time scale is not saved in save game
        public void setGameSpeed(int change) {
            // Moves by relative steps and clamps to the table, e.g. from index 2 (1x) a change of
            // +3 gives index 5 (4x), and +10 stops at index 6 (8x).
            gameSpeedSetting += change;
            if (gameSpeedSetting > gameSpeedSteps.Length - 1) {
                gameSpeedSetting = gameSpeedSteps.Length - 1;
            } else if (gameSpeedSetting < 0) {
                gameSpeedSetting = 0;
            }
            applyGameSpeed();
        }
        public void setGameSpeedAbsolute(int value) {
            // The value is stored as given, so it must already be an index from 0 to 6.
            gameSpeedSetting = value;
            applyGameSpeed();
        }
        public void resetGameSpeed() {
            gameSpeedSetting = gameSpeedDefaultSetting;
            applyGameSpeed();
        }
        private void applyGameSpeed() {
            // While paused only the stored index changes; the time scale stays 0 until the pause
            // ends.
            if (!IsPaused()) {
                Time.timeScale = gameSpeedSteps[gameSpeedSetting];
            }
        }
        /// <summary>
        /// Returns the chosen speed even while paused, not the current time scale.
        /// </summary>
        public float getGameSpeed() {
            return gameSpeedSteps[gameSpeedSetting];
        }
        #endregion
        /// <summary>
        /// Only the menu pause blocks orders, so orders can still be given during a tactical pause.
        /// </summary>
        public bool ordersEnabled() {
            if (pausedMenu == true) {
                return false;
            }
            return true;
        }
    }
}
