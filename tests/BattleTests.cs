/*
 * Plays whole battles through the game's scripted input and checks their outcome. Each test starts
 * a game, replays click, point, key, type and wait steps with Game.play, then inspects the
 * tactical scene's ships, AI jobs, hangars, build queue, mission state and the battle report. The
 * helpers battle and carrierBattle reuse GameSpeedTests.toBattle and splice changes between its
 * first two steps and the rest, so the fleet's extra ships or extra turns are in place before the
 * mission launches. ships and ship search every OperationsControl in the scene at the moment they
 * are called, so lists taken before a fight keep stock records that can still be checked after the
 * scene objects are gone.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.UI.CampaignManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DFCore.Tests
{
    /// <summary>Battles: launched from the starmap, fought with typed input, and their end.</summary>
    public class BattleTests
    {
        /// <summary>
        /// Read anew on each use rather than stored, so each use sees whatever instance the service
        /// registry holds at that moment, including after a test starts a new game.
        /// </summary>
        static SupervisorService supervisor { get { return Service<SupervisorService>.GetInstance(); } }

        static List<OperationsControl> ships(int factionId)
        {
            // Scans every OperationsControl in the scene; ones with no databaseShip are left out.
            // In these tests faction 0 is the player's side (five ships after the fleet deploys)
            // and faction 1 the raiders.
            return Object.FindObjectsOfType<OperationsControl>().Where(o => o.iff.faction.factionId == factionId && o.databaseShip != null).ToList();
        }

        /// <summary>The sector assault's fleet from Bastion through North reach to Core, where D-SEC's defence holds the system.</summary>
        internal static readonly string[] toCore =
        {
            "click Hub: a-home", "click checkBox", "rightclick Hub: a-north", "click turnButton", "wait 5s",
            "click Hub: a-north", "click checkBox", "rightclick Hub: a-core", "click turnButton", "wait 5s",
        };

        static OperationsControl ship(string prefab)
        {
            // First throws when no object name starts with the prefix, so a missing ship fails the
            // test at the lookup. A prefix such as "Knight" can match several ships once battle
            // adds extra Knights, and then only one of them is returned.
            return Object.FindObjectsOfType<OperationsControl>().First(o => o.name.StartsWith(prefab));
        }

        /// <summary>
        /// The story's first battle as GameSpeedTests.toBattle reaches it from the title menu, with
        /// extra ships in the fleet, and the fleet deployed.
        /// </summary>
        static MapController battle(params string[] extraShips)
        {
            Game.start();
            // Only the first two steps are played here, so the fleet at s-home can still be
            // changed before the remaining steps launch the mission.
            Game.play(GameSpeedTests.toBattle.Take(2).ToArray());
            JALNERO.Core.GameState.State state = supervisor.match.state;
            StarSystem home = state.starMap.findByRefName("s-home");
            Faction player = state.factionStates.localPlayerFaction;
            // The extra ships go into the first player fleet at s-home that is not the main
            // station fleet; First throws if there is none.
            StarFleet fleet = home.GetFleets(player, true).First(f => !f.IsMainStationFleet());
            foreach (string prefab in extraShips)
                fleet.Add(new ShipStock(state.loadoutManager.GetDefaultLoadout(prefab, player), player, home, state));
            Game.play(GameSpeedTests.toBattle.Skip(2).ToArray());
            // Deploying the whole fleet and waiting 10s gives the ships time to come through the
            // wormhole before the test acts on them.
            Game.play("click ShipDeployListController.deployAll", "wait 10s");
            return Object.FindObjectOfType<MapController>();
        }

        [Fact]
        public void MissionLaunchedFromTheStarmapBuildsTheBattleAndTheFleetDeploysThroughItsWormhole()
        {
            Game.start();
            // All of toBattle is played, with no fleet changes, so the counts below are the
            // mission's own.
            Game.play(GameSpeedTests.toBattle);

            MapController map = Object.FindObjectOfType<MapController>();
            Assert.Equal("tactical", SceneManager.GetActiveScene().name);
            // At launch the scene must hold mission m1 with two wormholes and three raiders, while
            // the player's five ships still wait in hyperspace stock and none is in the scene.
            Assert.True(map.isSetupComplete());
            Assert.Equal("missions/m1.mission", map.currentMission.missionData.refName);
            Assert.Equal(2, MapController.wormholes.Count);
            Assert.Equal(3, ships(1).Count);
            List<ShipStock> waiting = ShipStock.getStock(StockManager.hyperspacePlayerShips).ToList();
            Assert.Equal(5, waiting.Count);
            Assert.Empty(ships(0));

            // Two seconds after deploying, the notification already reports all five arrivals,
            // before the ships are checked in place.
            Game.play("click ShipDeployListController.deployAll", "wait 2s");
            Assert.Contains("TacticalNotificationManager/notificationTemplate(Clone)/text: \"5 ships have arrived\"", Player.Program.screen());
            Game.play("wait 8s");
            // The wormhole whose destination is s-cross is the one the fleet enters by; every
            // deployed ship must end within 1500 units of it.
            OperationsControl crossing = MapController.getWormholeByDestination(supervisor.match.state.starMap.findByRefName("s-cross"));
            Assert.Equal(5, ships(0).Count);
            Assert.All(waiting, s => Assert.Equal(StockItemStatus.Active, s.getStatus()));
            Assert.All(ships(0), o => Assert.True(Vector3.Distance(o.transform.position, crossing.transform.position) < 1500f));
            // Every turret of every deployed ship must have a gunner with at least one fire point,
            // so each can shoot.
            Assert.All(ships(0), o => Assert.True(o.turretControllers.All(t => t.getGunner().firePoints.Length > 0)));
        }
    
        [Fact]
        public void SelectedShipsTakeGroupsAndOrders()
        {
            battle();
            OperationsControl knight = ship("Knight"), miner = ship("utility");

            // Control+1 stores the Knight as group 1; the plain click on the miner then replaces
            // the selection, so only the miner is selected.
            Game.play("point Knight", "key Mouse0", "key LeftControl+Alpha1", "point utility", "key Mouse0");
            Assert.Equal(new[] { miner }, ShipSelection.selectedShipOps);
            // Pressing 1 alone recalls group 1 and swaps the selection back to the Knight.
            Game.play("key Alpha1");
            Assert.Equal(new[] { knight }, ShipSelection.selectedShipOps);

            // Right-clicking an enemy gunship with the Knight selected gives it an attack job.
            Game.play("point bggunship", "key Mouse1");
            Assert.Equal(Job.Attack, knight.aiControl.state.GetJob());
            Game.play("point Knight", "key Mouse0", "point 960 900", "key Mouse1", "key Mouse1");
            Assert.Equal(Job.MoveToPosition, knight.aiControl.state.GetJob());
            // X clears the order, leaving the Knight with no job.
            Game.play("key X");
            Assert.Equal(Job.None, knight.aiControl.state.GetJob());
            // Right-clicking the Crossing wormhole turns the order into a jump.
            Game.play("point Crossing", "key Mouse1");
            Assert.Equal(Job.Jump, knight.aiControl.state.GetJob());
            // G followed by a right-click on a friendly frigate gives a guard job.
            Game.play("point Knight", "key Mouse0", "key G", "point recon-frigate", "key Mouse1");
            Assert.Equal(Job.Guard, knight.aiControl.state.GetJob());
            // H is hold fire's key alone: it gives the miner no mining order; U does.
            Game.play("point utility", "key Mouse0", "key H");
            Assert.NotEqual(Job.Mine, miner.aiControl.state.GetJob());
            Game.play("key U");
            Assert.Equal(Job.Mine, miner.aiControl.state.GetJob());
            OperationsControl apc = ship("ggapc");
            // C followed by a right-click on an enemy gives the APC a capture job.
            Game.play("point ggapc", "key Mouse0", "key C", "point bggunship", "key Mouse1");
            Assert.Equal(Job.Capture, apc.aiControl.state.GetJob());
        }

        [Fact]
        public void FightDestroysTheRaidersAndTheWinReturnsToTheStarmapWithTheReport()
        {
            MapController map = battle();
            List<ShipStock> raiders = ships(1).Select(o => o.databaseShip.shipStock).ToList();
            OperationsControl knight = ship("Knight");
            // The victory overlay is found by type name and its parts are read by reflection;
            // shown tells whether the GameObject in the named public field is active in the
            // hierarchy.
            MonoBehaviour overlay = Object.FindObjectsOfType<MonoBehaviour>().First(b => b.GetType().Name == "VictoryStateUIController");
            System.Func<string, bool> shown = field => ((GameObject)overlay.GetType().GetField(field).GetValue(overlay)).activeInHierarchy;
            // Before any fighting, none of the victory text, defeat text or buttons may show.
            Assert.All(new[] { "victoryText", "defeatText", "buttonsContainer" }, field => Assert.False(shown(field)));
            Game.play("point Knight", "key Mouse0", "point bgDestroyer", "key Mouse1", "key Y", "key Y");

            // Assert.True requires the mission to leave Incomplete within the given limit, and the
            // next line requires that it ended Complete, not Failed.
            Assert.True(UnityEngine.StandIn.PlayerLoop.RunUntil(() => map.currentMission.missionState != ConditionCompletionState.Incomplete, 9000));
            Assert.Equal(ConditionCompletionState.Complete, map.currentMission.missionState);
            Game.play("wait 5s");
            // The raiders' stock records were taken before the fight, so they can still be checked
            // after their scene objects are gone: each must be destroyed with no ops left.
            Assert.All(raiders, r => Assert.True(r.isDestroyed() && r.ops == null));
            // The Knight must have lost hull, showing that a real exchange of fire took place.
            Assert.True(knight.hull.getHull() < knight.hull.getMaxHull());
            Assert.Contains("VictoryStateUIController/victoryText: \"Victory\"", Player.Program.screen());
            Assert.False(shown("defeatText"));

            // The report is taken while the battle scene is still loaded, before continue moves to
            // the manager scene.
            BattleReport report = Service<BattleReportService>.GetInstance().getBattleReport();
            Game.play("click continueButton", "wait 3s");
            Assert.Equal("manager", SceneManager.GetActiveScene().name);
            Faction player = supervisor.match.state.factionStates.localPlayerFaction;
            Assert.Contains(player, report.winners);
            Assert.Equal(raiders.Count, report.lostEnemyShips.Count);
            Assert.Contains("\"Ambush broken\"", Player.Program.screen());
            // After the win the ambush system must hold no raider ships and all five of the
            // player's.
            StarSystem needle = supervisor.match.state.starMap.findByRefName("s-ambush");
            Assert.Empty(needle.GetAllShips(supervisor.match.state.factionStates.factionDataCollection.getById(1), true));
            Assert.Equal(5, needle.GetAllShips(player, true).Count);
        }

        [Fact]
        public void WithEveryShipLostTheWithdrawButtonLosesTheBattleAndLoadGoesBackToTheStarmap()
        {
            MapController map = battle();
            // The withdraw button is not on screen while the player's ships are alive.
            Assert.DoesNotContain("withdrawButton", Player.Program.screen());
            foreach (OperationsControl o in ships(0))
                o.hull.takeHit(o.hull.getMaxHull() * 10f, new Modifier(), o.transform.position, null);
            Game.play("wait 2s", "click withdrawButton", "wait 3s");
            // Three seconds after withdrawing the mission is still Incomplete; three more and it
            // must be Failed, so the defeat lands between three and six seconds after the click.
            Assert.Equal(ConditionCompletionState.Incomplete, map.currentMission.missionState);

            Game.play("wait 3s");
            Assert.Equal(ConditionCompletionState.Failed, map.currentMission.missionState);
            string screen = Player.Program.screen();
            Assert.Contains("VictoryStateUIController/defeatText: \"Defeat\"", screen);
            Assert.DoesNotContain("victoryText", screen);
            // The defeat screen's load button takes the player back to the manager scene.
            Game.play("click loadButton", "wait 3s");
            Assert.Equal("manager", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WithdrawLosesTheKillAllBattleOfAContestedSystemWithNoMissionOfItsOwn()
        {
            Game.start();
            Game.play("click HomeScreenMenuController.launchCustomCampaignGame campaign/sectorAssault", "wait 3s");
            Game.play(toCore);
            // The battle at Core is started from the hub's battle button rather than from a
            // mission, then the fleet deploys and gets 15s to arrive.
            Game.play("click Hub: a-core", "click battleButton", "click startBattleButton", "wait 5s", "click ShipDeployListController.deployAll", "wait 15s");
            MapController map = Object.FindObjectOfType<MapController>();
            foreach (OperationsControl o in ships(0))
                o.hull.takeHit(o.hull.getMaxHull() * 10f, new Modifier(), o.transform.position, null);
            // With every player ship destroyed, withdrawing must fail this battle as well, within
            // the 8s waited.
            Game.play("wait 2s", "click withdrawButton", "wait 8s");

            Assert.Equal(ConditionCompletionState.Failed, map.currentMission.missionState);
            Assert.Contains("VictoryStateUIController/defeatText: \"Defeat\"", Player.Program.screen());
        }

        [Fact]
        public void MarinesCaptureADisarmedRaiderThatTheReportCountsAsCaptured()
        {
            MapController map = battle();
            // The raiders are disarmed, so the APC lives to dock.
            foreach (OperationsControl raider in ships(1))
                foreach (IShipWeaponController turret in raider.turretControllers)
                    Object.Destroy(((Component)turret).gameObject);
            OperationsControl gunship = ship("bggunship");
            Faction player = supervisor.match.state.factionStates.localPlayerFaction;
            Game.play("point ggapc", "key Mouse0", "key C", "point bggunship", "key Mouse1");

            // Passes once the gunship belongs to the player's faction; the capture must complete
            // within the limit given.
            Assert.True(UnityEngine.StandIn.PlayerLoop.RunUntil(() => gunship.iff.faction == player, 12000));
            Assert.True(gunship.databaseShip.shipStock.hasBeenCaptured);
            Game.play("point Knight", "key Mouse0", "point bgDestroyer", "key Mouse1", "key Y", "key Y");
            Assert.True(UnityEngine.StandIn.PlayerLoop.RunUntil(() => map.currentMission.missionState != ConditionCompletionState.Incomplete, 9000));
            // After the win, the report must list the captured gunship among the player's captured
            // ships.
            Assert.Contains(gunship.databaseShip.shipStock, Service<BattleReportService>.GetInstance().getBattleReport().getCapturedShipsFor(player));
        }

        [Fact]
        public void BothFrigatesSentThroughAWormholeJumpOut()
        {
            battle();
            // The frigates' stock records are kept now, because their scene objects are gone once
            // they jump.
            List<ShipStock> frigates = ships(0).Where(o => o.name.StartsWith("recon-frigate")).Select(o => o.databaseShip.shipStock).ToList();

            // From one far spot, the slower ship is the later to arrive, so its layer comes first in the queue.
            WormholeExitTraffic queue = MapController.getWormholeByDestination(supervisor.match.state.starMap.findByRefName("s-cross")).wormholeTraffic.exitTraffic;
            // Sorted by movement speed ascending, so First is the slowest player ship and Last the
            // fastest.
            List<OperationsControl> bySpeed = ships(0).OrderBy(o => o.databaseShip.shipData.flightCharacteristics.movementSpeed).ToList();
            OperationsControl slow = bySpeed.First(), fast = bySpeed.Last();
            Vector3 slowFrom = slow.myTransform.position, fastFrom = fast.myTransform.position;
            // Both ships are moved to one far point so that only their speed differs for the
            // queue.
            slow.myTransform.position = fast.myTransform.position = new Vector3(0, 0, 20000);
            queue.addToQueueIfNotPresent(fast);
            queue.addToQueueIfNotPresent(slow);
            // From the same start, the slower ship's jump-out position must have the smaller z.
            Assert.True(queue.getJumpOutPosition(slow).z < queue.getJumpOutPosition(fast).z);
            queue.removeFromQueue(fast);
            // The test entries are removed from the queue and both ships moved back, so the real
            // jump below starts from the deployed state.
            queue.removeFromQueue(slow);
            slow.myTransform.position = slowFrom;
            fast.myTransform.position = fastFrom;

            // Sixty seconds after the order to the Crossing, both recon frigates must be out of
            // the scene and back in hyperspace status.
            Game.play("click shipListStackItemTemplate(Clone)", "point Crossing", "key Mouse1", "wait 60s");

            Assert.Equal(2, frigates.Count);
            Assert.All(frigates, f => Assert.True(f.ops == null && f.getStatus() == StockItemStatus.Hyperspace));
        }

        [Fact]
        public void AutoResolveGivesAReportAndResultsWithoutTheBattleScene()
        {
            // The sector assault's fleet meets the defence of Core: contested, where the game offers auto-resolve.
            Game.start();
            Game.play("click HomeScreenMenuController.launchCustomCampaignGame campaign/sectorAssault", "wait 3s");
            Game.play(toCore);
            StarSystem core = supervisor.match.state.starMap.findByRefName("a-core");
            // Core must be contested before the fight, the condition under which the mission
            // details show auto-resolve.
            Assert.True(core.IsContested());
            Game.play("click Hub: a-core", "click MissionMiniInfoController.viewDetails");
            Assert.True(Object.FindObjectOfType<JALNERO.UI.CampaignManager.Starmap.HubData.MissionInfoController>().autoResolveButton.activeInHierarchy);
            // Auto-resolve must finish without loading the tactical scene: the next check finds
            // the manager scene active.
            Game.play("click autoResolveButton", "wait 3s");

            Assert.Equal("manager", SceneManager.GetActiveScene().name);
            Assert.Contains("battleReportController/battleReport/systemName/textComponent: \"Core\"", Player.Program.screen());
            BattleReport report = Service<BattleReportService>.GetInstance().getBattleReport();
            // The report must be flagged as an auto battle, Core must no longer be contested, and
            // at least one ship must be lost, every lost ship being destroyed.
            Assert.True(report.autoBattle);
            Assert.False(core.IsContested());
            Assert.All(report.lostShips.Values.SelectMany(l => l), s => Assert.True(s.isDestroyed()));
            Assert.NotEmpty(report.lostShips.Values.SelectMany(l => l));
        }

        /// <summary>
        /// The story's carrier group joins at Haven after two turns, and goes with the fleet into its first battle;
        /// launch, where given, starts another campaign with the story's map in its place.
        /// </summary>
        static OperationsControl carrierBattle(params string[] launch)
        {
            Game.start();
            // When launch is given it replaces the first two steps of toBattle; either way two
            // end-turn clicks, each followed by 5s, come before the rest of toBattle, giving the
            // carrier group its two turns to join.
            Game.play((launch.Length > 0 ? launch : GameSpeedTests.toBattle.Take(2)).Concat(new[] { "click ManagerController.turnButtonHandler", "wait 5s", "click ManagerController.turnButtonHandler", "wait 5s" }).Concat(GameSpeedTests.toBattle.Skip(2)).ToArray());
            Game.play("click ShipDeployListController.deployAll", "wait 10s");
            // The carrier is found by name prefix after the deploy, and is the one the carrier
            // tests drive.
            return ship("odysseyCarrier");
        }

        [Fact]
        public void CarrierLaunchesItsSquadronsDocksThemOnRecallAndRebuildsALostFighter()
        {
            OperationsControl carrier = carrierBattle();
            // Four squadrons start docked in the carrier.
            Assert.Equal(4, carrier.hangar.getDockedSquadronLeaders().Count);
            // The carrier panel shows the carrier from the start: one slot per squadron, docked, with a light per fighter.
            JALNERO.UI.Tactical.CarrierManager.CarrierManagerController panel = Object.FindObjectOfType<JALNERO.UI.Tactical.CarrierManager.CarrierManagerController>();
            Assert.Equal(carrier.databaseShip.shipStock, panel.selectedCarrier.Single());
            // Four hangar rows must each show a squadron, the docked indicator and three lit
            // fighter lights.
            Assert.Equal(4, panel.listedHangarItems.Count(i => i.squadron != null && i.dockedIndicator.gameObject.activeSelf && i.listedUnits.Count(u => u.activeLight.gameObject.activeSelf) == 3));

            // Launched as the carrier goes into the fight.
            Game.play("point odysseyCarrier", "key Mouse0", "key LeftShift+T", "point bgDestroyer", "key Mouse1", "wait 20s");
            // Twelve fighters in all: four squadrons of three, each launched from this carrier.
            Assert.Equal(12, carrier.hangar.hangarGroupLaunched.Count);
            Assert.Equal(4, carrier.hangar.getLaunchedSquadronLeaders().Count);
            Assert.All(carrier.hangar.hangarGroupLaunched, f => Assert.Equal(carrier, f.launchedFrom));

            // A squadron's leader is shot down out there (the console's klf): a wingman takes the lead, the squadron
            // docks two strong and the carrier builds the third again.
            Game.play("click carrier/squadronButton/0");
            // The squadron button selects that squadron's fighters; the first selected ship's
            // squadron is the one tracked below.
            Squadron squadron = ShipSelection.selectedShipOps[0].databaseShip.shipStock.squadron;
            ShipStock leader = squadron.leader;
            // The exception count is noted here so that any exception thrown later in the test
            // shows as a difference.
            int exceptions = UnityEngine.StandIn.PlayerLoop.exceptionCount;
            // Control+Backquote opens and closes the console, where devtools and klf are typed.
            Game.play("key LeftControl+BackQuote", "type devtools", "type klf", "key LeftControl+BackQuote", "point odysseyCarrier", "key Mouse0", "wait 2s");
            Assert.Equal(2, squadron.members.Count);
            // Two members remain, and the leader must now be one of them, not the lost one.
            Assert.Contains(squadron.leader, squadron.members.Where(m => m != leader));
            Assert.Equal(2, panel.listedHangarItems.Single(i => i.squadron == squadron).listedUnits.Count(u => u.activeLight.gameObject.activeSelf));
            // No hangar row shows as docked while the squadrons are out.
            Assert.All(panel.listedHangarItems, i => Assert.False(i.dockedIndicator.gameObject.activeSelf));

            // Shift+R recalls the squadrons: each launched leader must get a dock job.
            Game.play("key LeftShift+R");
            Assert.All(carrier.hangar.getLaunchedSquadronLeaders(), l => Assert.Equal(Job.Dock, l.ops.aiControl.state.GetJob()));
            Game.play("wait 60s");
            // Nothing thrown on the way: not for the lost leader, nor for the fighters that dock into the fighting carrier
            // (their flow boxes are gone before its next trigger step).
            Assert.Equal(exceptions, UnityEngine.StandIn.PlayerLoop.exceptionCount);
            Assert.Empty(carrier.hangar.hangarGroupLaunched);
            Assert.Equal(4, carrier.hangar.getDockedSquadronLeaders().Count);
            // After docking the squadron is back to three members, twelve fighters are docked and
            // all four rows show as docked.
            Assert.Equal(3, squadron.members.Count);
            Assert.Equal(12, carrier.hangar.hangarGroupDocked.Count);
            Assert.Equal(4, panel.listedHangarItems.Count(i => i.dockedIndicator.gameObject.activeSelf));
        }

        [Fact]
        public void HangarRowLaunchesAndRetiresItsOwnSquadronAndItsFighterListRebuildsTheSlot()
        {
            OperationsControl carrier = carrierBattle();
            JALNERO.UI.Tactical.CarrierManager.CarrierManagerController panel = Object.FindObjectOfType<JALNERO.UI.Tactical.CarrierManager.CarrierManagerController>();
            // The second hangar row's squadron is kept, to follow it through launch and
            // retirement.
            Squadron second = panel.listedHangarItems[1].squadron;
            int exceptions = UnityEngine.StandIn.PlayerLoop.exceptionCount;

            // Slot 2 alone is launched from its docked-actions menu.
            Game.play("click squadronButton#2", "click Launch", "wait 20s");
            Assert.True(second.isLaunched());
            Assert.Equal(3, carrier.hangar.getDockedSquadronLeaders().Count);
            // Docked again, it is retired from its menu; the empty slot's fighter list builds raider bombers there.
            Game.play("key LeftShift+R", "wait 60s", "click squadronButton#2", "click Retire");
            Assert.Empty(second.members);
            Assert.Equal(3, carrier.hangar.getDockedSquadronLeaders().Count);
            // The console unlocks every item and is hidden, then the change button opens the
            // fighter list for the empty slot.
            Game.play("key LeftControl+BackQuote", "type devtools", "type unlockall", "type hide", "click changeButton");
            // The battle's list fills the one slot: it has no equip-all button.
            Assert.DoesNotContain(Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name == "equipAllButton");
            Game.play("click Raider Bomber/buildButton");
            Assert.Equal("Prefabs/Units/Ships/bgbomber", panel.listedHangarItems[1].squadron.leader.getPrefabName());
            // The build fills slot 2 with a bgbomber leader, bringing the docked leaders back to
            // four.
            Assert.Equal(4, carrier.hangar.getDockedSquadronLeaders().Count);
            Assert.Equal(exceptions, UnityEngine.StandIn.PlayerLoop.exceptionCount);
        }

        [Fact]
        public void ASquadronStackOfTwoCarriersSelectsItsOwnTypeAlone()
        {
            // A user copy of the story whose reinforcements bring a second carrier.
            string copy = System.IO.Path.Combine(Application.persistentDataPath, "customData/campaigns/carriers");
            string story = System.IO.Path.Combine(Application.streamingAssetsPath, "Data/campaigns/official-story");
            // The story campaign's files are copied into the user's custom data under a new
            // folder, overwriting any files already there.
            foreach (string file in System.IO.Directory.GetFiles(story, "*", System.IO.SearchOption.AllDirectories))
            {
                string to = System.IO.Path.Combine(copy, System.IO.Path.GetRelativePath(story, file));
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(to));
                System.IO.File.Copy(file, to, true);
            }
            string campaign = System.IO.File.ReadAllText(System.IO.Path.Combine(copy, "main.campaign"));
            int carrier = campaign.IndexOf("odysseyCarrier");
            // Only the first "count": 1 after the first occurrence of odysseyCarrier becomes 2; if
            // the carrier's name is absent, IndexOf gives -1 and Substring throws.
            campaign = campaign.Substring(0, carrier) + new System.Text.RegularExpressions.Regex("\"count\": 1").Replace(campaign.Substring(carrier), "\"count\": 2", 1);
            // The display name and campaign reference are changed so the copy is listed as
            // Carriers, which the launch steps below click.
            System.IO.File.WriteAllText(System.IO.Path.Combine(copy, "main.campaign"), campaign.Replace("\"displayName\": \"Story\"", "\"displayName\": \"Carriers\"").Replace("campaign/story", "campaign/carriers"));
            carrierBattle("click HomeScreenMenuController.openCustomMenu", "click Carriers", "click startButton", "wait 3s");
            System.IO.Directory.Delete(copy, true);
            // Both carriers are selected with Shift+click, then launched together and ordered to
            // attack.
            Game.play("point odysseyCarrier", "key Mouse0", "point odysseyCarrier#2", "key LeftShift+Mouse0", "key LeftShift+T", "point bgDestroyer", "key Mouse1", "wait 20s");
            JALNERO.UI.Tactical.CarrierManager.CarrierManagerController panel = Object.FindObjectOfType<JALNERO.UI.Tactical.CarrierManager.CarrierManagerController>();
            // Two carriers carrying two fighter types give two stack items.
            Assert.Equal(2, panel.listedHangerStackItems.Count);

            Game.play("click carrier/squadronStackButton/Prefabs/Units/Ships/bomber2");
            List<Squadron> interceptors = panel.listedHangerStackItems.Values.Single(i => i.getFighterType().displayName == "Interceptor").squadron;
            // After the stack button is clicked, the selected ships' squadrons must be exactly the
            // Interceptor stack's squadrons.
            Assert.Equal(interceptors.ToHashSet(), ShipSelection.selectedShipOps.Select(o => o.databaseShip.shipStock.squadron).ToHashSet());
            Game.play("key LeftControl+BackQuote", "type devtools", "type klf", "key LeftControl+BackQuote");
            // klf must cost each interceptor squadron one member while every bomber squadron keeps
            // three.
            Assert.All(interceptors, q => Assert.Equal(2, q.members.Count));
            Assert.All(panel.listedHangerStackItems.Values.Single(i => i.getFighterType().displayName == "Bomber").squadron, q => Assert.Equal(3, q.members.Count));
        }

        [Fact]
        public void BuildQueueRowsCancelAndPromoteTheirOwnOrders()
        {
            // The prelude's fleet attacks Ridge, beside a station built at Lane on the way.
            Game.start();
            Game.play("click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s");
            CampaignTests.playOn();
            // The fleet moves to Lane, a station is built there, and the fleet then moves on to
            // Ridge, whose mission is launched.
            Game.play("click Hub: p-home", "click checkBox", "rightclick Hub: p-lane", "click turnButton", "wait 3s",
                "click Hub: p-lane", "click StationController.stationConstructionButtonPressed", "click shipyard/shipbutton/Prefabs/Units/Ships/bigStation",
                "click buildButton", "click turnButton", "wait 3s",
                "click Hub: p-lane", "click checkBox", "rightclick Hub: p-raid", "click turnButton", "wait 5s",
                "click Hub: p-raid", "click MissionMiniInfoController.viewDetails", "click MissionInfoController.launchMission", "wait 3s");
            // B opens the build menu and three ships are ordered in this sequence.
            Game.play("key B", "wait 1s", "click Utility Miner", "click Recon Frigate", "click Assault Carrier");
            JALNERO.Core.Tactical.ShipBuild.BuildQueue queue = Object.FindObjectsOfType<JALNERO.UI.Tactical.ShipBuild.BuildManagerUIController>().Single(c => c.isActiveAndEnabled).buildManager.buildQueue;
            Assert.Equal(new[] { "Utility Miner", "Recon Frigate", "Assault Carrier" }, queue.buildQueueItems.Select(i => i.shipData.displayName));

            // The third order's cancel button cancels it; the second's row, clicked, goes before the current build.
            Game.play("click cancelButton#3", "click buildQueueItemTemplate(Clone)");
            // Cancelling the third order and clicking the second's row must leave Recon Frigate
            // first and Utility Miner second.
            Assert.Equal(new[] { "Recon Frigate", "Utility Miner" }, queue.buildQueueItems.Select(i => i.shipData.displayName));

            // The current build's slot fills its progress bar; once both have arrived, no slot is left to cancel.
            Game.play("wait 30");
            float progress = Object.FindObjectsOfType<JALNERO.UI.Tactical.ShipBuild.BuildQueueUIItem>().Single(i => i.isDisplayedItem && i.buildQueueItem == queue.buildQueueItems[0]).progressBar.fillAmount;
            // Partway through, the current build's progress bar must be neither empty nor full.
            Assert.InRange(progress, 0.01f, 0.99f);
            Game.play("wait 10s");
            // Ten seconds later both ships are built: the queue is empty and no row objects remain
            // in the scene.
            Assert.Empty(queue.buildQueueItems);
            Assert.Empty(Object.FindObjectsOfType<JALNERO.UI.Tactical.ShipBuild.BuildQueueUIItem>());
        }

        [Fact]
        public void OutvaluedAiSummonsReinforcementsAndItsSquadsKeepTheirSurvivors()
        {
            const string knight = "Prefabs/Units/Ships/Knight";
            // Two more Knights join the fleet, giving the player a stronger force than the
            // raiders.
            MapController map = battle(knight, knight);
            Faction enemy = supervisor.match.state.factionStates.factionDataCollection.getById(1);
            List<OperationsControl> raiders = ships(1);
            // The faction's preferred-ship count is noted before any summoning.
            int preferred = enemy.getPreferredShips().Count;

            Game.play("wait 17s");
            // Summoned ships are enemy ships in the tactical system that are not among the raiders
            // present at the start.
            List<ShipStock> summoned = supervisor.match.state.getTacticalSystem().GetAllShips(enemy, true).Where(s => raiders.All(r => r.databaseShip.shipStock != s)).ToList();
            Assert.NotEmpty(summoned);
            // Summoning leaves the faction's ships to build from as they were.
            Assert.Equal(preferred, enemy.getPreferredShips().Count);
            // Each summoned ship must have arrived from s-enemy.
            Assert.All(summoned, s => Assert.Equal("s-enemy", s.arrivedFrom.refName));

            // Twice the maximum hull destroys the first raider.
            raiders[0].hull.takeHit(raiders[0].hull.getMaxHull() * 2f, new Modifier(), raiders[0].transform.position, null);
            Game.play("wait 6s");
            JALNERO.Core.Tactical.TacticalAI.TacticalAI ai = map.tacticalAi[0];
            // The AI's own squads must hold every surviving starting raider, one fewer than at the
            // start, and its enemy squads every player ship in the scene.
            Assert.Equal(raiders.Count - 1, ai.allMySquads.Sum(q => q.members.Count(m => raiders.Contains(m))));
            Assert.Equal(ships(0).Count, ai.allEnemySquads.Sum(q => q.members.Count));
        }

        [Fact]
        public void StationBesideTheBattleBuildsAShipThatDeploys()
        {
            Game.start();
            // The last two steps of toBattle are held back so a station can be placed at s-cross
            // before the battle starts.
            Game.play(GameSpeedTests.toBattle.Take(GameSpeedTests.toBattle.Length - 2).ToArray());
            JALNERO.Core.GameState.State state = supervisor.match.state;
            Faction player = state.factionStates.localPlayerFaction;
            StarSystem crossing = state.starMap.findByRefName("s-cross");
            ShipStock station = new ShipStock(state.loadoutManager.GetDefaultLoadout("Prefabs/Units/Ships/bigStation", player), player, crossing, state);
            crossing.GetMainStationFleet(player).Add(station);
            // The station joins the player's main station fleet at s-cross and is set Active.
            station.setStatus(StockItemStatus.Active);
            Game.play(GameSpeedTests.toBattle.Skip(GameSpeedTests.toBattle.Length - 2).ToArray());
            Game.play("click ShipDeployListController.deployAll", "wait 5s");
            // Funds are noted after deploying, so any drop comes from the build below.
            int funds = state.factionStates.getFunds(player.factionId);

            Game.play("key B", "click buildItemTemplate(Clone)", "wait 30s");
            // Thirty seconds after ordering one build, a sixth player ship is in the scene and
            // funds have dropped.
            Assert.Equal(6, ships(0).Count);
            Assert.True(state.factionStates.getFunds(player.factionId) < funds);
        }

        [Fact]
        public void StationAtTheCentreOfStrongholdIsPointedAtAndAttacked()
        {
            Game.start();
            // The map is revealed through the console so the route below can be clicked.
            Game.play("click HomeScreenMenuController.launchStoryCampaignGame", "wait 3s", "key LeftControl+BackQuote", "type devtools", "type revealmap on", "type hide");
            // Each step moves the fleet one system onward: home, cross, belt, then the enemy
            // system.
            foreach (string[] move in new[] { new[] { "s-home", "s-cross" }, new[] { "s-cross", "s-belt" }, new[] { "s-belt", "s-enemy" } })
                Game.play("click Hub: " + move[0], "click checkBox", "rightclick Hub: " + move[1], "click ManagerController.turnButtonHandler", "wait 5s");
            Game.play("click Hub: s-enemy", "click MissionMiniInfoController.viewDetails", "click MissionInfoController.launchMission", "wait 3s");
            Game.play("click ShipDeployListController.deployAll", "wait 10s");
            // Both dev flags are turned off before the order is given.
            JALNERO.Core.Common.DevTools.cheatsEnable = JALNERO.Core.Common.DevTools.mapReveal = false;

            Game.play("click Knight", "point bigStation", "key Mouse1");
            Assert.Equal(Job.Attack, ship("Knight").aiControl.state.GetJob());
            // The Knight's attack job must target the station's GameObject.
            Assert.Equal(ship("bigStation").gameObject, ship("Knight").aiControl.getSingleTarget());
        }

        [Fact]
        public void HitsScaleByTheTargetsWeightClassAndAKilledShipLeavesTheBattleForTheReport()
        {
            battle();
            OperationsControl frigate = ship("recon-frigate");
            ShipStock stock = frigate.databaseShip.shipStock;
            Vector3 from = frigate.transform.position + frigate.transform.forward * 100f;
            Modifier full = new Modifier(), halfOnFrigates = new Modifier();
            // Hits with this modifier are scaled by 0.5 on frigate-weight targets.
            halfOnFrigates.setModifier(WeightClass.Frigate, 0.5f);

            float before = frigate.hull.getHull();
            frigate.hull.takeHit(100f, full, from, null);
            float fullHit = before - frigate.hull.getHull();
            frigate.hull.takeHit(100f, halfOnFrigates, from, null);
            Assert.True(fullHit > 0f);
            // With the same 100 damage, the half hit must remove half the hull of the full hit, to
            // three decimal places: a full hit taking 40 means a half hit takes 20.
            Assert.Equal(fullHit / 2f, before - fullHit - frigate.hull.getHull(), 3);

            // Ten times the maximum hull destroys the frigate.
            frigate.hull.takeHit(frigate.hull.getMaxHull() * 10f, full, from, null);
            Game.play("wait 5s");
            Assert.True(stock.isDestroyed());
            Assert.True(stock.ops == null);
            Assert.DoesNotContain(frigate, ships(0));
            // The destroyed frigate's stock must appear in the report's lost ships for the
            // player's faction.
            Assert.Contains(stock, Service<BattleReportService>.GetInstance().getBattleReport().lostShips[supervisor.match.state.factionStates.localPlayerFaction]);
        }
    }
}
