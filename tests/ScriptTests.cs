/*
 * Runs campaign scripts in campaigns started from the menu, and mission scripts in the battle at
 * Needle. The small builders turn flat name and value pairs into CommandData, and wire a timer or
 * trigger to a command's "execute" input through Output. battleAtNeedle can hand a parsed copy of
 * the shipped mission to an edit callback before the battle, so tests add timers, commands and
 * objectives without touching the shipped data. Outcomes are read from objective and campaign
 * states, from the text on screen, and from the exit code that the end pop-up's quit button
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.DFScript.Exceptions;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using UnityEngine.StandIn;
using Xunit;
using static JALNERO.Core.Data.DFScript.DFScriptController;

namespace DFCore.Tests
{
    /// <summary>
    /// Campaign scripts in a campaign started from the menu, mission scripts in a battle.
    /// </summary>
    public class ScriptTests
    {
        /// <summary>
        /// Looked up on every use, so after each Game.start it returns the supervisor then current.
        /// </summary>
        static SupervisorService supervisor { get { return Service<SupervisorService>.GetInstance(); } }

        /// <summary>
        /// launch is the name of a HomeScreenMenuController method, and the campaign is read after
        /// a three-second wait.
        /// </summary>
        static Campaign startCampaign(string launch)
        {
            Game.start();
            Game.play("click HomeScreenMenuController." + launch, "wait 3s");
            return supervisor.match.state.campaign;
        }

        static CommandData command(string refName, string name, params string[] parameters)
        {
            CommandData c = new CommandData { refName = refName, command = name };
            // Parameters come in name and value pairs, so the loop steps by two. For example,
            // ("faction", "0", "status", "NormalSpace") sets two values. An odd count throws
            // IndexOutOfRangeException on the last name.
            for (int i = 0; i < parameters.Length; i += 2)
                c.parameterData.setValue(parameters[i], parameters[i + 1]);
            return c;
        }

        static Output output(string target, string input)
        {
            // Points at the input of the command called target, always "execute" in these tests.
            return new Output { targetRefName = target, targetInputName = input };
        }

        /// <summary>The pop-up's quit ends the run with that exit code.</summary>
        static void quitsWith(int exitCode)
        {
            // The pop-up's quit button only records the request and the code, so the test can
            // check both.
            Game.play("click quitButton");
            Assert.True(PlayerLoop.quitRequested);
            Assert.Equal(exitCode, PlayerLoop.quitExitCode);
        }

        static bool shows(string text)
        {
            return Player.Program.screen().Contains(text);
        }

        /// <summary>
        /// The story campaign's battle at Needle: the fleet is moved there and the battle launched as
        /// the mission screen launches it, with a copy of the shipped mission that edit changes.
        /// </summary>
        static Mission battleAtNeedle(Action<MissionData> edit = null)
        {
            // Starts the story campaign and finds Needle by its ref name.
            Campaign campaign = startCampaign("launchStoryCampaignAfterFade");
            State state = supervisor.match.state;
            JALNERO.Core.Starmap.StarSystem needle = state.starMap.findByRefName("s-ambush");
            if (edit != null)
            {
                MissionData shipped = needle.missionData;
                MissionData copy = new MissionData();
                // The copy is parsed from the shipped mission's JSON, so edits never change the
                // shipped data. The package link is copied as well, because parsing does not carry
                // it.
                copy.parse(shipped.getJSONObject(true)[0][0]);
                copy.setCampaignPackage(shipped.getCampaignPackage());
                edit(copy);
                needle.SetMission(copy);
            }
            // The player's fleet is moved to Needle before the battle starts.
            campaign.commandScheduler.run(command("go", "MoveShips", "faction", "0", "sourceStarSystem", "s-home", "destinationStarSystem", "s-ambush", "status", "NormalSpace"));
            supervisor.setGameMode(SupervisorService.GameMode.Tactical, new TacticalPayload(needle));
            // The battle is given time to set up before its mission is read.
            Game.play("wait 10");
            return UnityEngine.Object.FindObjectOfType<MapController>().currentMission;
        }

        /// <summary>The menu's default campaign, the sector assault.</summary>
        static void sectorAssault()
        {
            Game.start();
            // The menu gets two seconds before launchGame is clicked.
            Game.play("wait 2s", "click TitleMenu.launchGame", "wait 3s");
        }

        /// <summary>The shipped mission with its timer cut to two seconds and its end wired to target.</summary>
        static void timerTo(MissionData mission, string target)
        {
            // The mission's first timer is cut to two seconds, and its finish also runs target's
            // execute.
            mission.missionTimers[0].seconds = 2;
            mission.missionTimers[0].onFinish.Add(output(target, "execute"));
        }

        [Fact]
        public void CampaignStartRunsTheScriptAndItsMessageButtonAnswers()
        {
            Campaign campaign = startCampaign("launchPreludeCampaignGame");

            // Starting the campaign completes the start trigger and activates every objective. It
            // also fills the must-complete and must-not-fail lists with survive and holdHarbour.
            Assert.Equal(ConditionCompletionState.Complete, campaign.triggers["start"].getConditionCompletionState());
            Assert.True(campaign.objectives.Values.All(o => o.isActive()));
            Assert.Equal(new[] { "survive" }, campaign.mustCompleteObjectives.Keys);
            Assert.Equal(new[] { "holdHarbour" }, campaign.mustNotFailObjectives.Keys);
            Assert.True(shows("Raiders have been sighted near Ridge") && shows("Understood"));

            // Clicking the message button completes the ack trigger and replaces the first message
            // with the next one.
            Game.play("click messageButtonContainer", "wait 1s");
            Assert.Equal(ConditionCompletionState.Complete, campaign.triggers["ack"].getConditionCompletionState());
            Assert.False(shows("Raiders have been sighted near Ridge"));
            Assert.True(shows("send it to Lane"));
        }

        [Fact]
        public void StarmapCommandsRunThroughTheCampaignScheduler()
        {
            Campaign campaign = startCampaign("launchStoryCampaignAfterFade");
            State state = supervisor.match.state;
            JALNERO.Core.Starmap.StarSystem home = state.starMap.findByRefName("s-home"), crossing = state.starMap.findByRefName("s-cross"), far = state.starMap.findByRefName("s-far");
            Faction player = state.factionStates.localPlayerFaction, raiders = state.factionStates.factionDataCollection.getById(1);

            // Each command has its own ref name and runs at once through the campaign's scheduler.
            campaign.commandScheduler.run(command("a", "SpawnMission", "mission", "missions/m1.mission", "starSystem", "s-cross"));
            campaign.commandScheduler.run(command("b", "SetLocationVisible", "location", "s-far", "visible", "False"));
            campaign.commandScheduler.run(command("c", "SetLocationAccessible", "location", "s-far", "accessible", "False"));
            campaign.commandScheduler.run(command("d", "MoveShips", "faction", "0", "sourceStarSystem", "s-home", "destinationStarSystem", "s-cross", "status", "NormalSpace"));
            int fleet = crossing.GetAllShips(player).Count;
            Assert.True(fleet > 0);
            // SetFaction hands Crossing to faction 1 together with the player's fleet just moved
            // there, so the raiders' count equals the earlier fleet count.
            campaign.commandScheduler.run(command("e", "SetFaction", "location", "s-cross", "faction", "1"));

            Assert.Equal("missions/m1.mission", crossing.mission.missionData.refName);
            Assert.False(far.isVisibleOnStarmap || far.isUsable);
            Assert.Empty(crossing.GetAllShips(player));
            Assert.Equal(fleet, crossing.GetAllShips(raiders).Count);

            // The script's own reinforcements (AddShips) wait two turns.
            int ships = home.GetAllShips(player).Count;
            Game.play("click turnButton", "wait 3s");
            Assert.Equal(ships, home.GetAllShips(player).Count);
            Game.play("click turnButton", "wait 3s");
            // Home's count is unchanged after one turn and is two higher after the second.
            Assert.Equal(ships + 2, home.GetAllShips(player).Count);
        }

        [Fact]
        public void FleetMovedInHyperspaceByTheScriptArrivesFromTheLastSystemOnTheRouteAndDeploys()
        {
            Campaign campaign = startCampaign("launchStoryCampaignAfterFade");
            State state = supervisor.match.state;
            JALNERO.Core.Starmap.StarSystem needle = state.starMap.findByRefName("s-ambush");
            campaign.commandScheduler.run(command("go", "MoveShips", "faction", "0", "sourceStarSystem", "s-home", "destinationStarSystem", "s-ambush", "status", "Hyperspace"));
            // Every ship arriving at Needle through hyperspace must record s-cross, the last
            // system on its route, as where it came from.
            Assert.All(needle.GetAllShips(state.factionStates.localPlayerFaction, true), s => Assert.Equal("s-cross", s.arrivedFrom.refName));

            supervisor.setGameMode(SupervisorService.GameMode.Tactical, new TacticalPayload(needle));
            Game.play("wait 10", "click ShipDeployListController.deployAll", "wait 10s");
            // Only faction-0 ships with a databaseShip are counted, and five are expected in
            // battle after deployAll.
            Assert.Equal(5, UnityEngine.Object.FindObjectsOfType<JALNERO.Core.Tactical.Ship.OperationsControl>().Count(o => o.iff.faction.factionId == 0 && o.databaseShip != null));
        }

        [Fact]
        public void ArrivingAtTheLaneWinsTheScoutObjectiveAndItsMessageLeavesTheTurnToEnd()
        {
            Campaign campaign = startCampaign("launchPreludeCampaignGame");

            // The message is dismissed, and the home fleet is ordered to the lane before the turn
            // ends.
            Game.play("click messageButtonContainer", "click Hub: p-home", "click checkBox", "rightclick Hub: p-lane",
                "click turnButton", "wait 8s");
            Assert.Equal(ConditionCompletionState.Complete, campaign.objectives["scout"].getConditionCompletionState());
            Assert.True(shows("Lane scouted"));
            // The turn of the arrival has ended: the player's end-turn button takes clicks again.
            Assert.True(UnityEngine.Object.FindObjectOfType<JALNERO.UI.CampaignManager.TurnButtonController>().turnButton.interactable);
            Assert.Equal(ConditionState.Incomplete, campaign.campaignState);
        }

        [Fact]
        public void LosingTheBattleLosesTheStoryAndItsEndQuitsWithCodeOne()
        {
            battleAtNeedle();
            Campaign campaign = supervisor.match.state.campaign;
            // Devtools enables cheats, and "lose" ends the battle before returning to the manager.
            Game.play("key LeftControl+BackQuote", "type devtools", "type lose", "type hide", "click VictoryStateUIController.returnToManagerAfterFade", "wait 10");

            Assert.Equal(ConditionCompletionState.Failed, campaign.objectives["winAmbush"].getConditionCompletionState());
            // holdHaven stays incomplete, yet the failed winAmbush is enough to fail the story.
            Assert.Equal(ConditionCompletionState.Incomplete, campaign.objectives["holdHaven"].getConditionCompletionState());
            Assert.Equal(ConditionState.Failed, campaign.campaignState);
            Assert.True(shows("Defeat"));
            quitsWith(1);
        }

        [Fact]
        public void HoldingOutThreeTurnsWinsThePreludeAndItsEndQuits()
        {
            Campaign campaign = startCampaign("launchPreludeCampaignGame");

            Game.play("click turnButton", "wait 3s");
            // After one turn the prelude is still running, with no completion pop-up.
            Assert.Equal(ConditionState.Incomplete, campaign.campaignState);
            Assert.False(shows("Campaign complete"));
            Game.play("click turnButton", "wait 3s");

            Assert.Equal(ConditionCompletionState.Complete, campaign.objectives["survive"].getConditionCompletionState());
            Assert.Equal(ConditionState.Complete, campaign.campaignState);
            // One pop-up, the script's, with no dead continue button beside its quit.
            Assert.True(shows("Campaign complete") && UnityEngine.GameObject.Find("continueButton") == null);
            quitsWith(0);
        }

        [Fact]
        public void BreakingTheAmbushAndHoldingOutFiveTurnsWinsTheStoryOnOnePopUp()
        {
            Game.start();
            Game.play(GameSpeedTests.toBattle);
            Game.play("key LeftControl+BackQuote", "type devtools", "type win", "type hide", "wait 5s", "click VictoryStateUIController.returnToManager", "wait 3s");
            // The battle report's own buttons: on from the mission report, back, on to the salvage, closed.
            Assert.True(shows("Ambush broken"));
            // The report is paged forward, back, forward twice and then closed, after which no
            // modal may remain.
            Game.play("click nextButton", "click backButton", "click nextButton", "click nextButton", "click closeButton");
            Assert.Equal(JALNERO.UI.CampaignManager.Modals.ModalManager.ModalTypes.None, UnityEngine.Object.FindObjectOfType<JALNERO.UI.CampaignManager.Modals.ModalManager>().GetCurrentModal());
            Campaign campaign = supervisor.match.state.campaign;
            Game.play("click turnButton", "wait 5s");
            Assert.Equal(ConditionState.Incomplete, campaign.campaignState);
            // The first turn leaves the story incomplete, and the second one wins it.
            Game.play("click turnButton", "wait 5s");

            Assert.Equal(ConditionState.Complete, campaign.campaignState);
            Assert.True(shows("D-SEC is pushed back and Haven has held."));
            quitsWith(0);
        }

        [Fact]
        public void SectorAssaultIsWonOnceD_SecHoldsNothingInTheSector()
        {
            sectorAssault();
            Campaign campaign = supervisor.match.state.campaign;
            Assert.Equal("campaign/sectorAssault", campaign.campaignData.campaignId);
            Assert.Equal(new[] { "takeSector" }, campaign.mustCompleteObjectives.Keys);
            Assert.Equal(new[] { "holdOn" }, campaign.mustNotFailObjectives.Keys);

            // The Citadel has fallen; the task force beats D-SEC's last fleet at Core.
            campaign.commandScheduler.run(command("e", "SetFaction", "location", "a-enemy", "faction", "0"));
            Game.play(BattleTests.toCore);
            // The battle at Core is auto-resolved, and the report is paged through and closed.
            Game.play("click Hub: a-core", "click battleButton", "click autoResolveButton", "wait 10", "click nextButton", "click closeButton", "wait 10");

            Assert.Equal(ConditionCompletionState.Complete, campaign.objectives["takeSector"].getConditionCompletionState());
            Assert.Equal(ConditionState.Complete, campaign.campaignState);
            Assert.True(shows("Campaign complete"));
        }

        [Fact]
        public void EnemyFleetsArePlacedWithoutTakingTheMinersFromTheFactionsShips()
        {
            sectorAssault();
            Faction dsec = supervisor.match.state.factionStates.factionDataCollection.getById(1);
            // After enemy fleets are placed, D-SEC's preferred ships must still include a mining
            // ship.
            Assert.Contains(dsec.getPreferredShips(), s => s.canMine);
        }

        [Fact]
        public void SectorAssaultIsLostWithTheLastFootholdAndOffersTheAutosave()
        {
            sectorAssault();
            Campaign campaign = supervisor.match.state.campaign;
            // The task force leaves Bastion, which goes over to D-SEC, wins at Core and is beaten at the Citadel.
            Game.play(BattleTests.toCore);
            // Bastion (a-home) goes over to faction 1 after the task force leaves.
            campaign.commandScheduler.run(command("e", "SetFaction", "location", "a-home", "faction", "1"));
            Game.play("click Hub: a-core", "click battleButton", "click autoResolveButton", "wait 10", "click nextButton", "click closeButton", "wait 10");
            Assert.Equal(ConditionState.Incomplete, campaign.campaignState);
            // After the win at Core, the fleet moves to the Citadel and its battle is
            // auto-resolved.
            Game.play("click Hub: a-core", "click checkBox", "rightclick Hub: a-enemy", "click turnButton", "wait 5s",
                "click Hub: a-enemy", "click battleButton", "click autoResolveButton", "wait 10");

            Assert.Equal(ConditionCompletionState.Failed, campaign.objectives["holdOn"].getConditionCompletionState());
            Assert.Equal(ConditionState.Failed, campaign.campaignState);
            // The defeat pop-up must offer the load button.
            Assert.True(shows("Defeat") && UnityEngine.GameObject.Find("loadButton").activeInHierarchy);
        }

        [Fact]
        public void MissionSpawnsItsRaidersAndReportsAnUnknownCommand()
        {
            Mission mission = battleAtNeedle();

            // Three raiders are expected, all of faction 1, and at least one of them has ops in
            // the battle.
            Assert.Equal(3, mission.missionItemGroups["raiders"].createdShips.Count);
            Assert.All(mission.missionItemGroups["raiders"].createdShips, s => Assert.Equal(1, s.getFaction().factionId));
            Assert.Contains(mission.missionItemGroups["raiders"].createdShips, s => s.ops != null);
            Assert.True(mission.objectives["kill"].isActive());
            // An unknown command throws UnknownCommandException instead of being skipped.
            Assert.Throws<UnknownCommandException>(() => mission.commandScheduler.run(command("x", "NoSuchCommand")));
        }

        [Fact]
        public void TimerThatDestroysTheRaidersCompletesTheMission()
        {
            Mission mission = battleAtNeedle(m =>
            {
                timerTo(m, "wipe");
                // The timer's finish destroys the raiders over half a second.
                m.commands.Add(command("wipe", "DestroyItemGroup", "itemGroup", "raiders", "destroyPeriod", "0.5"));
            });

            Game.play("wait 5s");
            Assert.All(mission.missionItemGroups["raiders"].createdShips, s => Assert.True(s.isDestroyed()));
            Assert.Equal(ConditionCompletionState.Complete, mission.objectives["kill"].getConditionCompletionState());
            Assert.Equal(ConditionCompletionState.Complete, mission.missionState);
        }

        [Fact]
        public void MissionFailsWhenItsMustNotFailObjectiveFails()
        {
            Mission mission = battleAtNeedle(m =>
            {
                timerTo(m, "wipe");
                m.commands.Add(command("wipe", "DestroyItemGroup", "itemGroup", "raiders", "destroyPeriod", "0.5"));
                // The guard objective defends the raiders and is active from the start. The first
                // trigger adds it to the must-not-fail list, so destroying the raiders fails the
                // mission.
                m.objectives.Add(new ObjectiveData { refName = "guard", conditionType = "DefendTargets", activeAtStart = true, itemGroups = { "raiders" } });
                m.commands.Add(command("mustGuard", "AddToMustNotFailObjectives", "missionObjective", "guard"));
                m.triggers[0].onActivate.Add(output("mustGuard", "execute"));
            });

            Game.play("wait 5s");
            Assert.Equal(ConditionCompletionState.Failed, mission.objectives["guard"].getConditionCompletionState());
            Assert.Equal(ConditionCompletionState.Failed, mission.missionState);
        }

        [Fact]
        public void TimerResetWhenItFinishesFiresAgain()
        {
            int messages = 0;
            battleAtNeedle(m =>
            {
                timerTo(m, "again");
                // Resetting the timer when it finishes starts it over. With the reset in place the
                // test expects three msgLate messages within seven seconds.
                m.commands.Add(command("again", "ResetTimer", "missionTimer", "timer"));
            });
            supervisor.events.MissionMessage += (sender, e) => messages += e.missionMessageData.refName == "msgLate" ? 1 : 0;

            Game.play("wait 7s");
            Assert.Equal(3, messages);
        }

        [Fact]
        public void TutorialMessageShowsAndShipsNotTemporaryStayAfterTheMission()
        {
            Mission mission = battleAtNeedle(m =>
            {
                // The first SpawnItemGroup command is changed to spawn for faction 0 through an
                // allied wormhole and to stay after the mission. First throws if no such command
                // exists.
                CommandData spawn = m.commands.First(c => c.command == "SpawnItemGroup");
                spawn.parameterData.setValue("faction", "0");
                spawn.parameterData.setValue("spawnMethod", "AlliedWormhole");
                spawn.parameterData.setValue("temporaryForMission", "False");
                m.commands.Add(command("tip", "TutorialMessage", "messageText", "Hold the line at Needle."));
                // The tip runs one second after the first trigger activates.
                m.commands.Last().delay = 1;
                m.triggers[0].onActivate.Add(output("tip", "execute"));
            });
            Game.play("wait 2s");
            Assert.True(shows("Raiders inbound from Stronghold"));
            Game.play("wait 6s");
            Assert.True(shows("Hold the line at Needle."));

            Game.play("key LeftControl+BackQuote", "type devtools", "type win", "type hide", "click VictoryStateUIController.returnToManagerAfterFade", "wait 10");
            // After the win, all three raiders must still be in the ShipStock cache.
            Assert.Equal(3, mission.missionItemGroups["raiders"].createdShips.Count(s => JALNERO.Core.GameState.Stock.ShipStock.cache.list.Contains(s)));
        }

        [Fact]
        public void ScriptsOfTheShippedCampaignsFindTheirCommandAndConditionClasses()
        {
            Game.start();
            List<DFScriptController> scripts = new List<DFScriptController>();
            foreach (CampaignPackage package in CampaignPackage.stockCampaigns.Values)
            {
                scripts.Add(package.campaignData);
                scripts.AddRange(package.missionData.Values);
            }
            // At least one mission must have commands, so the checks below cannot pass on empty
            // scripts alone.
            Assert.Contains(scripts, s => s is MissionData && s.commands.Count > 0);
            foreach (DFScriptController script in scripts)
            {
                // The command pool is expected to be a namespace under JALNERO.Core. The
                // conditions pool is a format string whose assembly part is DFCore.
                Assert.StartsWith("JALNERO.Core.", script.getCommandPool());
                Assert.EndsWith(", DFCore", script.getConditionsPool());
                foreach (CommandData c in script.commands)
                    Assert.NotNull(Type.GetType(script.getFullyQualifiedCommandName(c.command)));
                foreach (ConditionData c in script.getAllConditions())
                    Assert.NotNull(Type.GetType(string.Format(script.getConditionsPool(), c.conditionType + "Condition")));
            }
        }
    }
}
