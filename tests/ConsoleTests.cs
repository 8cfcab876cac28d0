/*
 * Exercises the developer console in two ways: by calling ConsoleController.runCommandString
 * directly, and by driving the booted game with Game.play lines that press keys and type commands.
 * The console service, the DevTools flags and the current match are shared by every test in the
 * process. For that reason each test first calls Game.start or re-initialises the console service,
 * and the tests that switch cheats on set DevTools.cheatsEnable back to false at their end. Most
 * assertions read console.log, whose last entry is the reply to the last command, or the funds,
 * research, faction or hull values that a cheat should have changed.
 */
using System.Linq;
using JALNERO;
using JALNERO.Console;
using JALNERO.Core;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using Xunit;

namespace DFCore.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void CommandsRunByNameAndUnknownOnesAreReported()
        {
            // Only the console service is set up here and no match is started, so this test uses
            // only commands that need no running game.
            Service<ConsoleController>.Init();
            ConsoleController console = Service<ConsoleController>.GetInstance();
            // Commands typed while the console is hidden are ignored, as the final setfunds check
            // in the argument test shows, so the console is marked visible first.
            console.amVisible = true;

            // Command names match regardless of case. The help text is expected to list spacelist
            // and to leave out ailog.
            console.runCommandString("HELP");
            Assert.Contains(console.log, line => line.Contains("spacelist"));
            Assert.DoesNotContain(console.log, line => line.Contains("ailog"));

            // Only the first word is named in the error, and the arguments after it are dropped
            // from the message.
            console.runCommandString("nosuchcommand 1 2");
            Assert.Contains("Unknown command 'nosuchcommand'", console.log.Last());
        }

        [Fact]
        public void ConsoleKeyOpensTheConsoleAndItsCheatsChangeTheCampaign()
        {
            // Both flags are cleared so this test starts with cheats off and the map hidden,
            // whatever earlier tests left behind.
            DevTools.cheatsEnable = false;
            DevTools.mapReveal = false;
            Game.start();
            ConsoleController console = Service<ConsoleController>.GetInstance();

            // BackQuote on its own must not open the console; the LeftControl modifier is
            // required.
            Game.play("key BackQuote");
            Assert.False(console.amVisible);
            Game.play("key LeftControl+BackQuote", "type help", "type spacelist");
            Assert.True(console.amVisible);
            Assert.Contains("Open space", console.log);
            // With cheats still off, the help output has no line starting "setfunds:".
            Assert.DoesNotContain(console.log, line => line.StartsWith("setfunds:"));

            // "devtools" turns cheats on. After the campaign loads, the console is opened again
            // before the cheat commands are typed.
            Game.play("type devtools", "click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s", "key LeftControl+BackQuote");
            State state = SupervisorService.GetInstance().match.state;
            // The chosen module is one the local player has not unlocked yet, so unlockall has a
            // visible effect to check. First throws if every unlockable module is already
            // unlocked.
            GameDataLootable locked = ModuleData.list.Values.First(m => m.canBeUnlocked && !state.tech.isUnlocked(state.factionStates.localPlayerFaction, m));
            // Each setter takes a faction id and then an amount. "win" is refused because no
            // battle is running, and its reply is the last log line checked below.
            Game.play("type setfunds 0 1234", "type setresearch 0 2345", "type setprotomatter 0 345", "type revealmap on", "type unlockall", "type win");
            // The values are compared in order: funds, research and protomatter, all for faction
            // 0.
            Assert.Equal(new[] { 1234, 2345, 345 }, new[] { state.factionStates.getFunds(0), state.factionStates.getResearch(0), state.factionStates.getProtomatter(0) });
            Assert.True(DevTools.mapReveal);
            Assert.True(state.tech.isUnlocked(state.factionStates.localPlayerFaction, locked));
            Assert.Contains("only be used during a battle", console.log.Last());

            // "cheat" is expected to set research to 500000, and "hide" closes the console.
            Game.play("type cheat", "type hide");
            Assert.Equal(500000, state.factionStates.getResearch(0));
            Assert.False(console.amVisible);
            // The view's container is checked apart from the controller's flag, so both the state
            // and the shown panel must be closed.
            Assert.False(UnityEngine.Object.FindObjectOfType<ConsoleView>().viewContainer.activeSelf);
            Game.play("key LeftControl+BackQuote");
            Assert.True(console.amVisible);

            // The revealed map shows the systems no fleet has reached once the turn ends.
            Assert.DoesNotContain("Hub: p-raid", Player.Program.screen());
            // The console is hidden before the turn button is clicked.
            Game.play("type hide", "click ManagerController.turnButtonHandler", "wait 3s");
            Assert.Contains("Hub: p-raid", Player.Program.screen());
        }

        [Fact]
        public void LinesSplitOnSpacesOutsideQuotesRepeatAndCheatArgumentsAreChecked()
        {
            // Cheats are switched on before Game.start, so the setters below are accepted from the
            // first command.
            DevTools.cheatsEnable = true;
            Game.start();
            ConsoleController console = Service<ConsoleController>.GetInstance();
            FactionStates factions = SupervisorService.GetInstance().match.state.factionStates;
            console.amVisible = true;

            // Quotes are stripped from arguments, so "0" is read as faction 0. The upper-case name
            // still matches.
            console.runCommandString("SETFUNDS \"0\" 42");
            // The quoted "0 43" stays a single argument, so setfunds receives one argument,
            // answers Invalid syntax, and funds stay at 42.
            console.runCommandString("setfunds \"0 43\"");
            Assert.Equal(42, factions.getFunds(0));
            Assert.Contains("Invalid syntax", console.log.Last());
            // A line holding only an empty quoted string is rejected, and the raw line is echoed
            // in the message.
            console.runCommandString("\"\"");
            Assert.Equal("Unable to process command '\"\"'", console.log.Last());

            console.runCommandString("setfunds 0 45");
            factions.setFunds(0, 1);
            // "!!" reruns the previous command. Each repeat below first sets funds to 1, so a
            // return to 45 proves the rerun happened.
            console.runCommandString("!!");
            Assert.Equal(45, factions.getFunds(0));
            factions.setFunds(0, 1);
            console.runCommandString("!!");
            Assert.Equal(45, factions.getFunds(0));
            factions.setFunds(0, 1);
            console.runCommandString("!! again");
            // Even after a "!!" followed by extra words, a bare "!!" still brings the funds back
            // to 45.
            console.runCommandString("!!");
            Assert.Equal(45, factions.getFunds(0));

            // Each pair is a command and a fragment expected in its reply. 3000000000 does not fit
            // in an int, so it fails as syntax rather than as a range error.
            string[][] refused = {
                new[] { "setfunds 0 -1", "Amount must be 0 or greater" }, new[] { "setresearch 99 1", "Not a valid faction id" },
                new[] { "setprotomatter 0 3000000000", "Invalid syntax" }, new[] { "setfunds 0", "Invalid syntax" } };
            foreach (string[] line in refused)
            {
                console.runCommandString(line[0]);
                Assert.Contains(line[1], console.log.Last());
            }

            // Running devtools while cheats are already on only reports that fact.
            console.runCommandString("devtools");
            Assert.Contains("already enabled", console.log.Last());
            // With the console hidden, setfunds 0 7 is ignored and funds stay at 45.
            console.amVisible = false;
            console.runCommandString("setfunds 0 7");
            Assert.Equal(45, factions.getFunds(0));
            DevTools.cheatsEnable = false;
        }

        [Fact]
        public void ASaveWhoseMessagesFailToRestoreIsReportedOnTheConsole()
        {
            Game.start();
            Game.play("click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s");
            SupervisorService supervisor = SupervisorService.GetInstance();
            // The state is exported from a running prelude campaign, and its campaign-message list
            // is then cut to null so the restore fails.
            StateData saved = supervisor.match.state.exportStateData();
            saved.managerStateData.activeCampaignMessages = null;

            // The damaged state is loaded the same way a saved game is loaded, by switching to
            // Manager mode with it.
            supervisor.setGameMode(SupervisorService.GameMode.Manager, new ManagerPayload { loadedState = saved });
            Game.play("wait 10", "key LeftControl+BackQuote");

            ConsoleController console = Service<ConsoleController>.GetInstance();
            // The test expects the error line in the log and the console shown after the key
            // press.
            Assert.Contains("Error restoring saved game:", console.log);
            Assert.True(console.amVisible);
        }

        [Fact]
        public void BattleCommandsChangeTheSelectedShipsAndTheBattle()
        {
            DevTools.cheatsEnable = true;
            Game.start();
            Game.play(GameSpeedTests.toBattle);
            // Knight is picked in the deploy list. After the wait, the pointer rests on the
            // spawned "Knight(Clone)" and a left click selects it.
            Game.play("click Knight", "wait 20s", "point Knight(Clone)", "key Mouse0", "key LeftControl+BackQuote");
            ConsoleController console = Service<ConsoleController>.GetInstance();
            // Single throws unless exactly one ship is selected, which guards the hull and faction
            // checks that follow.
            ShipStock knight = ShipSelection.selectedShipOps.Single().databaseShip.shipStock;

            // sethull takes a percentage, so 50 is expected as a hull fraction of 0.5. klf must
            // run without writing an exception to the log.
            Game.play("type sethull 50", "type klf");
            Assert.Equal(0.5f, knight.getHullAsFraction());
            Assert.DoesNotContain(console.log, line => line.Contains("Exception"));
            Game.play("type setfaction 1");
            Assert.Equal(1, knight.getFaction().factionId);
            // "capture 0" returns the Knight to faction 0. setfaction 7 is then refused, so the
            // faction stays 0.
            Game.play("type capture 0", "type setfaction 7");
            Assert.Equal(0, knight.getFaction().factionId);
            Assert.Contains("Not a valid faction id", console.log.Last());

            Game.play("type spaceload Nebula", "type win");
            // After "spaceload Nebula", the lights whose names start with SystemLight are sorted
            // by name, and their intensities must be 0.9 and then 0.4.
            Assert.Equal(new[] { 0.9f, 0.4f }, UnityEngine.Object.FindObjectsOfType<UnityEngine.Light>()
                .Where(l => l.name.StartsWith("SystemLight")).OrderBy(l => l.name).Select(l => l.intensity));
            Assert.Equal(ConditionCompletionState.Complete, SupervisorService.GetInstance().match.state.getTacticalSystem().GetPlayableMission().missionState);
            DevTools.cheatsEnable = false;
        }
    }
}
