/*
 * Drives whole campaigns through scripted player input and checks the resulting match state. Each
 * test sets a fresh data folder, starts the game, and feeds `Game.play` a sequence of click, type,
 * key, point and wait commands. It then reads turn, funds, fleets, tech and loadouts back through
 * the `SupervisorService`'s current match. The data folder must be set before `Game.start`. The
 * state helpers look the match up again on every access, so they follow a new match after a save
 * is loaded.
 */
using System;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DFCore.Tests
{
    /// <summary>The campaign on the starmap: new game, moves, turns, shipyard, research, fitting, save.</summary>
    public class CampaignTests
    {
        /// <summary>
        /// Ship prefab name of the recon frigate hull. It serves as the key for shipyard orders,
        /// loadout lookups and ship comparisons in several tests.
        /// </summary>
        const string frigate = "Prefabs/Units/Ships/recon-frigate";

        /// <summary>
        /// Resolved through the service on every read rather than cached, so after a load swaps in
        /// a new match the helpers below read the new state, not the old one.
        /// </summary>
        static State state { get { return Service<SupervisorService>.GetInstance().match.state; } }
        static Faction player { get { return state.factionStates.localPlayerFaction; } }
        /// <summary>
        /// Finds a star system by its ref name, such as "p-home" in the prelude or "s-home" in the
        /// story campaign.
        /// </summary>
        static StarSystem system(string refName) { return state.starMap.findByRefName(refName); }
        /// <summary>
        /// Credits of the local player's faction, read fresh each time, so a test can compare the
        /// value before and after a step.
        /// </summary>
        static int funds { get { return state.factionStates.getFunds(player.factionId); } }

        /// <summary>A new prelude campaign from the menu, its saves in a folder of its own.</summary>
        static void newPrelude()
        {
            // A random folder under the temp path, with the Guid in "N" form (32 hex digits, no
            // hyphens). Each run writes its files, autosave included, apart from every other run.
            // This must precede `Game.start`.
            PlayerLoop.dataRoot = Path.Combine(Path.GetTempPath(), "df-campaign-" + Guid.NewGuid().ToString("N"));
            Game.start();
            // The waits let the home menu come up before the click and let the starmap load before
            // any test reads state.
            Game.play("wait 2s", "click HomeScreenMenuController.launchPreludeCampaignGame", "wait 2s");
        }

        /// <summary>The prelude kept going past its third turn, where it is won and its end pop-up stops the game.</summary>
        internal static void playOn()
        {
            ((JALNERO.Core.DFScript.Campaigns.ICampaignCondition)state.campaign.objectives["survive"]).deactivate();
        }

        /// <summary>
        /// The first player fleet at the system that is not the station's own fleet. `First` throws
        /// when there is none, so a missing fleet fails the test at once.
        /// </summary>
        static StarFleet playerFleet(string at)
        {
            return system(at).GetFleets(player).First(f => !f.IsMainStationFleet());
        }

        /// <summary>
        /// Checks the prelude's starting numbers: turn 1, 6000 credits, four ships in the home
        /// fleet, the home station owned by the player, faction 1 holding p-raid, and four hubs on
        /// the map.
        /// </summary>
        [Fact]
        public void MenuStartsThePreludeOnItsStarmap()
        {
            newPrelude();

            Assert.Equal("manager", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("official/prelude", state.campaignPackage.campaignData.campaignId);
            Assert.Equal(1, state.turn);
            Assert.Equal(6000, funds);
            Assert.Equal(4, playerFleet("p-home").ships.Count);
            Assert.Equal(player, system("p-home").GetStation(null, false).getFaction());
            Assert.Equal(1, system("p-raid").GetStation(null, false).getFaction().factionId);
            // Counts the hubs drawn by the starmap UI, not the systems in the state.
            Assert.Equal(4, Object.FindObjectOfType<JALNERO.UI.CampaignManager.Starmap.StarmapUI>().hubs.Count);
        }

        /// <summary>
        /// Selecting a hub, ticking its fleet and right-clicking another hub plots a path. One end
        /// of turn then moves the fleet along it.
        /// </summary>
        [Fact]
        public void SelectedFleetTravelsItsPathAndArrives()
        {
            newPrelude();
            Game.play("click Hub: p-home");
            HubDataManager panel = Object.FindObjectOfType<HubDataManager>();
            Assert.Equal(system("p-home"), panel.getSelectedStarSystem());
            // The screen dump is text, so the check is only that a "+400" label appears once the
            // hub panel is open.
            Assert.Contains("+400", Player.Program.screen());

            StarFleet fleet = playerFleet("p-home");
            Game.play("click checkBox", "rightclick Hub: p-field");
            // The path holds both ends, start first, so a move to a neighbour has two nodes.
            Assert.Equal(new[] { "p-home", "p-field" }, fleet.GetPath().nodes.Select(n => ((StarSystem)n).refName));

            Game.play("click turnButton", "wait 3s");
            Assert.Equal(system("p-field"), fleet.location);
            // The path is cleared once the fleet has arrived, which is why it is null here and not
            // empty.
            Assert.Null(fleet.GetPath());
            Assert.True(system("p-field").IsExplored(player));
            // Arrival with no enemy present is reported as an `UncontestedArrival` notification
            // tied to the destination system.
            Assert.Contains(state.notificationController.getNotifications(),
                n => n.notificationType == NotificationController.NotificationType.UncontestedArrival && n.location == system("p-field"));
        }

        [Fact]
        public void EndTurnPaysIncomeRunsTheAiAndAutosaves()
        {
            newPrelude();
            // The button is busy until the turn is done: a second click ends no second turn.
            Game.play("click turnButton", "click turnButton", "wait 3s");

            // Worked numbers for one turn: 6000 credits become 6440 (440 of income) and research
            // goes from 0 to 5.
            Assert.Equal(2, state.turn);
            Assert.Equal(6440, funds);
            Assert.Equal(5, state.factionStates.getResearch(player.factionId));
            Assert.Contains("turnCount: \"2\"", Player.Program.screen());
            // The strategic AI for faction 1 must have queued fleet tasks during the turn;
            // `Single` also fails if there is not exactly one AI for that faction.
            Assert.NotEmpty(Service<SupervisorService>.GetInstance().match.strategicAI.strategicAIs.Single(ai => ai.f.factionId == 1).fleetTasks);
            // Spaces are stripped before searching, so the check holds however the save's JSON is
            // spaced.
            Assert.Contains("\"turn\":2", File.ReadAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "save", "autosave.save")).Replace(" ", ""));
        }

        [Fact]
        public void ShipyardOrderIsPaidRefundedOnCancelAndBuilt()
        {
            newPrelude();
            // Opens the home station's construction view and buys the default hull, the recon
            // frigate. The order is paid up front: 6000 − 1150 leaves 4850.
            Game.play("click Hub: p-home", "click StationController.constructionButtonPressed", "click buildButton", "click purchaseConfirm_purchaseButton");
            var yard = system("p-home").GetOutfittingStation(null).shipyard;
            Assert.Equal(frigate, yard.getBuildOrder().buildItemPrefabName);
            Assert.Equal(6000 - 1150, funds);

            // Cancelling refunds the full price, bringing funds back to exactly 6000, and leaves
            // no order in the yard.
            Game.play("click cancelBuildButton");
            Assert.Null(yard.getBuildOrder());
            Assert.Equal(6000, funds);
            Assert.False(stationShowsBuildProgress());

            // Re-orders and ends the turn. Reopening the hub rebuilds the panel, so the progress
            // check below reads the current station section.
            Game.play("click StationController.constructionButtonPressed", "click buildButton", "click purchaseConfirm_purchaseButton",
                "click turnButton", "wait 3s", "click Hub: p-home");
            Assert.Null(yard.getBuildOrder());
            // Three frigates: the two the prelude starts with plus the one just built, counted
            // across all the player's ships at the system.
            Assert.Equal(3, system("p-home").GetAllShips(player, true).Count(s => s.getPrefabName() == frigate));
            Assert.Contains(state.notificationController.getNotifications(), n => n.notificationType == NotificationController.NotificationType.ShipBuilt);
            Assert.False(stationShowsBuildProgress());
        }

        /// <summary>The system panel's station section shows an order's progress.</summary>
        static bool stationShowsBuildProgress()
        {
            // Splits the screen dump into lines and looks for one under a `/stationController/`
            // path that also carries `OverallProgress`.
            return Player.Program.screen().Split('\n').Any(l => l.Contains("/stationController/") && l.Contains("OverallProgress"));
        }

        [Fact]
        public void SecondFleetAtAHubIsRenamedAndMovedFromItsOwnRow()
        {
            newPrelude();
            // Builds a frigate as in the shipyard test, so after the turn the home system holds a
            // second player fleet beside the original.
            Game.play("click Hub: p-home", "click StationController.constructionButtonPressed", "click buildButton", "click purchaseConfirm_purchaseButton",
                "click turnButton", "wait 3s", "click Hub: p-home");
            // The array's order is taken as the rows' order: index 0 is row #1 and index 1 is row
            // #2, as the assertions below rely on.
            StarFleet[] fleets = system("p-home").GetFleets(player).Where(f => !f.IsMainStationFleet()).ToArray();

            // The second row's name opens its field, which takes the typed name; its box selects it to move.
            Game.play("click fleetName#2", "type Pickets", "click checkBox#2", "rightclick Hub: p-field", "click turnButton", "wait 3s");
            // Only the second fleet was renamed and moved; the first keeps the name "New fleet"
            // and stays at home.
            Assert.Equal(new[] { "New fleet", "Pickets" }, fleets.Select(f => f.GetName()));
            Assert.Equal(new[] { system("p-home"), system("p-field") }, fleets.Select(f => f.location));

            // A ship dragged onto the new-fleet zone moves itself, not the first ship of its type.
            ShipStock first = fleets[0].ships[0];
            // A second ship of the same hull with the default loadout, so the first fleet holds
            // two items of one type.
            ShipStock twin = new ShipStock(state.loadoutManager.GetDefaultLoadout(first.getPrefabName(), player), player, system("p-home"), state);
            fleets[0].Add(twin);
            // Clicking away and back rebuilds the panel, so the added ship gets its own item.
            Game.play("click Hub: p-field", "click Hub: p-home");
            // `Single` fails unless exactly one item shows the twin.
            FleetItemDragHandler dragged = Object.FindObjectsOfType<FleetItem>().Single(i => i.getShip() == twin).fleetItemDragHandler;
            // The drag handlers are called directly with null event data: begin the drag, then
            // drop on the new-fleet zone.
            dragged.OnBeginDrag(null);
            dragged.fleetDropper.OnDrop(null);
            // The twin leaves the fleet while the first ship of its type stays, so the drop acts
            // on the dragged item itself.
            Assert.Contains(first, fleets[0].ships);
            Assert.DoesNotContain(twin, fleets[0].ships);
        }

        [Fact]
        public void StationBuiltBesideHarbourJoinsItsNetworkAndTheTurnGoesOn()
        {
            newPrelude();
            // Without this the prelude ends after its third turn; this test goes on to turn 4.
            playOn();
            // Moves the home fleet to p-lane, ends the turn, then orders a bigStation there from
            // the station construction view and ends the turn again.
            Game.play("click Hub: p-home", "click checkBox", "rightclick Hub: p-lane", "click turnButton", "wait 3s",
                "click Hub: p-lane", "click StationController.stationConstructionButtonPressed", "click shipyard/shipbutton/Prefabs/Units/Ships/bigStation",
                "click buildButton", "click turnButton", "wait 3s");
            Assert.Equal(player, system("p-lane").GetStation(null, false).getFaction());
            // At least one network status icon must report itself active once the new station
            // stands.
            Assert.Contains(Object.FindObjectsOfType<JALNERO.UI.CampaignManager.Starmap.Network.NetworkStatusIcon>(), i => i.lastActiveState);

            Game.play("click turnButton", "wait 3s");
            // Three end-turn clicks from turn 1 give turn 4, so play goes past the prelude's usual
            // end.
            Assert.Equal(4, state.turn);
        }

        [Fact]
        public void ResearchIsRefusedUntilItsPointsAreThere()
        {
            newPrelude();
            playOn();
            // The Knight hull is looked up once and reused for both unlock checks.
            ShipData knight = GameDataGlobal.find<ShipData>("Prefabs/Units/Ships/Knight");
            const string item = "click starmap/techTree/item/Prefabs/Units/Ships/Knight";
            // On turn 1 the faction has no research points yet, since they come at the end of a
            // turn. Confirming the Knight is refused and takes nothing, leaving the count at 0.
            Game.play("click ResearchCounterController.showTechTree", item, "click researchConfirmButton", "click ResearchCounterController.showTechTree");
            Assert.False(state.tech.isUnlocked(player, knight));
            Assert.Equal(0, state.factionStates.getResearch(player.factionId));

            // At the 5 points per turn seen in the end-turn test, four turns give 20 points before
            // the second attempt.
            for (int turn = 0; turn < 4; turn++)
                Game.play("click turnButton", "wait 2s");
            Game.play("click ResearchCounterController.showTechTree", item, "click researchConfirmButton");
            Assert.True(state.tech.isUnlocked(player, knight));
            // The successful unlock leaves the counter at 0 again.
            Assert.Equal(0, state.factionStates.getResearch(player.factionId));
        }

        /// <summary>A frigate design with a light gun for the flak battery, named Flak Picket.</summary>
        static readonly string[] designFlakPicket = { "click DesignButtonController.handleClick", "click shipyard/shipbutton/" + frigate, "click openLoadoutsButton",
            "click createButton", "click portListItemTemplateTurret(Clone)", "click /Prefabs/Turrets/lightGun", "click addButton", "click saveLoadoutButton",
            "click LoadoutEditorController.showNameForm", "type Flak Picket" };

        [Fact]
        public void DesignedLoadoutCostsNothingUntilAShipIsRefittedWithIt()
        {
            newPrelude();
            Game.play(designFlakPicket);
            // `Single` with a not-default filter picks the one design the script saved; a second
            // custom frigate design would make it throw.
            LoadoutData design = state.loadoutManager.GetLoadouts(frigate, player).Single(l => !state.loadoutManager.IsDefault(l));
            // Turrets are joined as port=prefab pairs, so one light gun on port 0 gives exactly
            // "0=Prefabs/Turrets/lightGun".
            Assert.Equal("0=Prefabs/Turrets/lightGun", string.Join(",", design.shipPresetData.turrets.Select(t => t.port + "=" + t.turretPrefabName)));
            Assert.Equal("Flak Picket", design.displayName);
            // Saving a design charges nothing; funds stay at the starting 6000.
            Assert.Equal(6000, funds);

            // Opens the home hub's fleet manager and refits the frigate in row #2 with the saved
            // design.
            Game.play("click DesignButtonController.handleClick", "click Hub: p-home", "click fleetManagerButton",
                "click refitButton#2", "click Flak Picket");
            // The second frigate's row refits that frigate.
            Assert.Equal(new[] { false, true }, playerFleet("p-home").ships.Where(s => s.getPrefabName() == frigate).Select(s => s.getShipPreset().Matches(design.shipPresetData)));
            // The flak battery taken off is paid back.
            Assert.Equal(6000 + GameDataGlobal.find<TurretData>("Prefabs/Turrets/flak").tradeCost, funds);
        }

        [Fact]
        public void OutfittingScreenRefitsTheChosenShipWithAPickedLoadout()
        {
            newPrelude();
            // A second hull designed in the same visit, from the hull button.
            Game.play(designFlakPicket);
            // The hull button switches hulls in the same designer visit; creating and saving the
            // utility design gives two utility loadouts, the default plus the new one.
            Game.play("click hullButton", "click shipyard/shipbutton/Prefabs/Units/Ships/utility", "click openLoadoutsButton", "click createButton", "click saveLoadoutButton");
            Assert.Equal(2, state.loadoutManager.GetLoadouts("Prefabs/Units/Ships/utility", player).Count);
            LoadoutData design = state.loadoutManager.GetLoadouts(frigate, player).Single(l => !state.loadoutManager.IsDefault(l));

            // The list offers the chosen ship's hull's loadouts only.
            Game.play("click DesignButtonController.handleClick", "click Hub: p-home", "click stationFittingLink");
            // The fitting screen lists the home ships by loadout name; the frigate rows show
            // "Recon Frigate".
            Assert.Contains("shipListItemTemplate(Clone)/loadoutName: \"Recon Frigate\"", Player.Program.screen());
            Game.play("click shipListItemTemplate(Clone)", "wait 1s");
            Assert.All(Object.FindObjectsOfType<JALNERO.UI.CampaignManager.Fitting.Loadouts.LoadoutButton>(), b => Assert.Equal(frigate, b.loadoutData.shipPresetData.shipPrefabName));
            Game.play("click Flak Picket");
            // Exactly one home ship ends up on the design, and funds rise by the flak battery's
            // trade cost, as with a refit from the fleet manager.
            Assert.Single(playerFleet("p-home").ships, s => s.getShipPreset().Matches(design.shipPresetData));
            Assert.Equal(6000 + GameDataGlobal.find<TurretData>("Prefabs/Turrets/flak").tradeCost, funds);
        }

        [Fact]
        public void CarrierDesignTakesTheFightersAssignedToItsHangar()
        {
            newPrelude();
            // The carrier, fighter and raider hulls are unlocked straight through the tech state,
            // so the designer offers them without research.
            const string carrier = "Prefabs/Units/Ships/odysseyCarrier", fighter = "Prefabs/Units/Ships/bomber2", raider = "Prefabs/Units/Ships/bgbomber";
            foreach (string unlocked in new[] { carrier, fighter, raider })
                state.tech.Unlock(player, GameDataGlobal.find<ShipData>(unlocked));
            // Slot 2's list fits raider bombers in every slot; slot 3's puts an interceptor in slot 3 alone.
            Game.play("click DesignButtonController.handleClick", "click shipyard/shipbutton/" + carrier, "click openLoadoutsButton", "click createButton",
                "click changeButton#2", "click Raider Bomber/equipAllButton", "click changeButton#3", "click Interceptor/buildButton", "click saveLoadoutButton");
            LoadoutData design = state.loadoutManager.GetLoadouts(carrier, player).Single(l => !state.loadoutManager.IsDefault(l));
            // Fighters are listed in slot order: equip-all fills the four slots with raiders, then
            // slot 3 is swapped for the fighter prefab.
            Assert.Equal(new[] { raider, raider, fighter, raider }, design.shipPresetData.fighters.Select(f => f.fighterPrefabName));
        }

        [Fact]
        public void FleetSettingsPromotesAndScrapsTheSecondRowsShip()
        {
            newPrelude();
            // The rows list the fleet's ships lightest first.
            var ships = playerFleet("p-home").ships.OrderBy(s => s.getGameData<ShipData>().weightClass).ToList();
            Game.play("click Hub: p-home", "click fleetManagerButton", "click promoteButton#2");
            // Promoting row #2 raises only that ship to rank 1 and costs 250, leaving 5750.
            Assert.Equal(new[] { 0, 1, 0, 0 }, ships.Select(s => s.veterancyData.rankIndex));
            Assert.Equal(6000 - 250, funds);

            // Read before scrapping, because after scrapping the ship is destroyed.
            int scrapValue = ships[1].GetScrapValue();
            Game.play("click scrapButton#2", "click scrapConfirmButton");
            // Only the second ship is destroyed, and its scrap value is added on top of the 5750.
            Assert.Equal(new[] { false, true, false, false }, ships.Select(s => s.isDestroyed()));
            Assert.Equal(6000 - 250 + scrapValue, funds);
        }

        [Fact]
        public void ScrappingACapturedHullReverseEngineersIt()
        {
            // The story's fleet wins at Needle, then captures the heavy cruiser at Stronghold by the console.
            PlayerLoop.dataRoot = Path.Combine(Path.GetTempPath(), "df-campaign-" + Guid.NewGuid().ToString("N"));
            // Uses the story campaign rather than the prelude, so the data folder is set inline
            // before start.
            Game.start();
            // Opens the console with Ctrl+BackQuote and enables dev tools; later `win`, `capture
            // 0` and `hide` commands rely on this.
            Game.play("key LeftControl+BackQuote", "type devtools", "type hide");
            Game.play(GameSpeedTests.toBattle);
            // Wins the first battle, moves the fleet to s-enemy, launches that mission, points at
            // the enemy heavy cruiser, captures it through the console and wins again.
            Game.play("key LeftControl+BackQuote", "type win", "type hide", "wait 5s", "click VictoryStateUIController.returnToManager", "wait 3s",
                "click Hub: s-ambush", "click checkBox", "rightclick Hub: s-enemy", "click ManagerController.turnButtonHandler", "wait 5s",
                "click Hub: s-enemy", "click MissionMiniInfoController.viewDetails", "click MissionInfoController.launchMission", "wait 3s",
                "click ShipDeployListController.deployAll", "wait 3s", "point bgHeavyCruiser", "key Mouse0",
                "key LeftControl+BackQuote", "type capture 0", "type win", "type hide", "wait 5s", "click VictoryStateUIController.returnToManager", "wait 3s");
            const string cruiser = "Prefabs/Units/Ships/bgHeavyCruiser";
            // `Single` fails unless exactly one captured heavy cruiser sits among the player's
            // ships at s-enemy.
            ShipStock captured = system("s-enemy").GetAllShips(player, true).Single(s => s.getPrefabName() == cruiser);
            // Both values are taken before the reverse-engineering step changes them.
            int scrapValue = captured.GetScrapValue(), before = funds;
            Game.play("click Hub: s-enemy", "click fleetManagerButton", "click reverseEngineerButton", "click reverseEngineerConfirmButton",
                "click ReverseEngineeringStatusButtonController.handleClick");

            Assert.True(captured.isDestroyed());
            Assert.Equal(before + scrapValue, funds);
            // One scrapped hull gives one step of progress; the status text shows "1/3", and the
            // hull stays locked.
            Assert.Equal(1, state.tech.GetForFaction(player, cruiser).reverseEngineeringProgress);
            Assert.False(state.tech.isUnlocked(player, GameDataGlobal.find<ShipData>(cruiser)));
            Assert.Contains("reProgressText: \"1/3\"", Player.Program.screen());
        }

        [Fact]
        public void AutosaveContinuesWithTheSameTurnFundsAndFleets()
        {
            PlayerLoop.dataRoot = Path.Combine(Path.GetTempPath(), "df-campaign-" + Guid.NewGuid().ToString("N"));
            Game.start();
            const string knight = "Prefabs/Units/Ships/Knight";
            // Starts the story campaign, whose systems use the "s-" ref names.
            Game.play("wait 2s", "click HomeScreenMenuController.launchStoryCampaignAfterFade", "wait 3s");
            // A design, and the fleet's first frigate (its second row) refitted to it.
            Game.play(designFlakPicket);
            // The frigate in the home fleet's row #2 is refitted to the new design before the save
            // is made.
            Game.play("click DesignButtonController.handleClick", "click Hub: s-home", "click fleetManagerButton", "click refitButton#2", "wait 1s", "click Flak Picket");
            LoadoutData design = state.loadoutManager.GetLoadouts(frigate, player).Single(l => !state.loadoutManager.IsDefault(l));
            // Moves to s-cross, ends the turn, researches the Knight, and queues a frigate order
            // with the count incremented at the home shipyard.
            Game.play("click Hub: s-home", "click checkBox", "rightclick Hub: s-cross", "click turnButton", "wait 5s",
                "click ResearchCounterController.showTechTree", "click starmap/techTree/item/" + knight, "click researchConfirmButton",
                "click Hub: s-home", "click StationController.constructionButtonPressed", "click buildButton", "click ShipyardController.incrementCount", "click purchaseConfirm_purchaseButton");
            // The second move and end of turn write the autosave that the reload below restores.
            Game.play("click Hub: s-cross", "click checkBox", "rightclick Hub: s-ambush", "click turnButton", "wait 5s");
            // A snapshot of the values the reload must restore.
            int turn = state.turn, money = funds, research = state.factionStates.getResearch(player.factionId);
            // The old match is kept only to prove the load builds a new one.
            Match saved = Service<SupervisorService>.GetInstance().match;

            // The lost battle loses the campaign, whose script offers to load the last save.
            Game.play("click Hub: s-ambush", "click missionButton", "click startMissionButton", "wait 3s",
                "key LeftControl+BackQuote", "type devtools", "type lose", "type hide", "click VictoryStateUIController.returnToManagerAfterFade", "wait 10",
                "click loadButton", "wait 10");

            // A new match object shows the state was rebuilt from the save and not merely left in
            // place.
            Assert.NotSame(saved, Service<SupervisorService>.GetInstance().match);
            Assert.Equal(turn, state.turn);
            Assert.Equal(money, funds);
            Assert.Equal(research, state.factionStates.getResearch(player.factionId));
            Assert.True(state.tech.isUnlocked(player, GameDataGlobal.find<ShipData>(knight)));
            // The fleet is found at s-ambush, where it stood when the save was written, with its
            // five ships.
            Assert.Equal(5, playerFleet("s-ambush").ships.Count);
            Assert.Equal(frigate, system("s-home").GetOutfittingStation(null).shipyard.getBuildOrder().buildItemPrefabName);
            // The design comes back under the same ref name with the same preset, and one ship
            // still carries it.
            Assert.True(state.loadoutManager.Get(design.refName).shipPresetData.Matches(design.shipPresetData));
            Assert.Single(playerFleet("s-ambush").ships, s => s.getShipPreset().Matches(design.shipPresetData));

            // Turns still advance after the load.
            Game.play("click turnButton", "wait 3s");
            Assert.Equal(turn + 1, state.turn);
        }

        [Fact]
        public void PathsAvoidSystemsThePlayerMayNotEnter()
        {
            newPrelude();
            // Faction 1 is the prelude's enemy, which holds p-raid.
            Faction enemy = state.factionStates.factionDataCollection.getById(1);
            // Three nodes: p-home, one system between, and p-raid.
            Assert.Equal(3, state.starMap.getPathTo(system("p-home"), system("p-raid"), player).nodes.Count);

            // With both middle systems marked unusable the player has no route, so `getPathTo`
            // returns null, not an empty path.
            system("p-lane").isUsable = false;
            system("p-field").isUsable = false;
            Assert.Null(state.starMap.getPathTo(system("p-home"), system("p-raid"), player));
            // The same flags do not block faction 1, which still gets a three-node path from
            // p-raid to p-home.
            Assert.Equal(3, state.starMap.getPathTo(system("p-raid"), system("p-home"), enemy).nodes.Count);
        }

        [Fact]
        public void ProtomatterUpkeepIsPaidFromProtomatterNotResearch()
        {
            // The frigate data is shared game data, so the test edits it in place and puts it back
            // in `finally`.
            ShipData frigateData = null;
            try
            {
                newPrelude();
                frigateData = GameDataGlobal.find<ShipData>(frigate);
                // At 3 per frigate, the two prelude frigates cost 6 per turn.
                frigateData.upkeepProtomatterCost = 3;
                Game.play("click turnButton", "wait 2s");
                Assert.Equal(5, state.factionStates.getResearch(player.factionId));
                // Protomatter goes to −6 after one turn, while research still gains its usual 5.
                Assert.Equal(-6, state.factionStates.getProtomatter(player.factionId));
            }
            finally
            {
                // Restores the value to 0 even when an assertion fails, so later tests in the same
                // process don't pay upkeep.
                if (frigateData != null)
                    frigateData.upkeepProtomatterCost = 0;
            }
        }

        [Fact]
        public void AiTechUnlockLeavesStationsOutOfItsShips()
        {
            newPrelude();
            // With its flag set to true, faction 1's preferred-ship list contains no station hull.
            Assert.DoesNotContain(state.factionStates.factionDataCollection.getById(1).getPreferredShips(true), s => s.isStation);
        }

        [Fact]
        public void FleetAtAMissionSystemShowsItsMissionAndLaunchesTheBattle()
        {
            PlayerLoop.dataRoot = Path.Combine(Path.GetTempPath(), "df-campaign-" + Guid.NewGuid().ToString("N"));
            Game.start();
            Game.play("wait 2s", "click HomeScreenMenuController.launchStoryCampaignAfterFade", "wait 3s");
            // Two legs, home to s-cross and then s-cross to s-ambush, each moved by one end of
            // turn.
            foreach (string[] leg in new[] { new[] { "s-home", "s-cross" }, new[] { "s-cross", "s-ambush" } })
                Game.play("click Hub: " + leg[0], "click checkBox", "rightclick Hub: " + leg[1], "click turnButton", "wait 5s");
            Game.play("click Hub: s-ambush", "click missionButton");
            var info = Object.FindObjectOfType<JALNERO.UI.CampaignManager.Starmap.HubData.MissionInfoController>();
            // The mission panel names the s-ambush mission "Ambush at Needle" and offers its start
            // button.
            Assert.Equal("Ambush at Needle", info.victoryName.text);
            Assert.True(info.startMissionButton.activeInHierarchy);

            Game.play("click startMissionButton", "wait 3s");
            // Starting the mission switches the supervisor to tactical mode, with s-ambush as the
            // battle's system.
            Assert.Equal(SupervisorService.GameMode.Tactical, Service<SupervisorService>.GetInstance().getGameMode());
            Assert.Equal(system("s-ambush"), state.getTacticalSystem());
        }
    }
}
