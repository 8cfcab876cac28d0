/*
 * Two end-to-end tests drive the running game with scripted input through Game.play, then check
 * the active scene and the SupervisorService singleton's match and game mode. The first goes from
 * the title menu into the prelude campaign. The second enters a battle, changes funds and ships,
 * forces a loss through the dev console, restarts, and expects the new match to match the state
 * recorded at launch.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Campaign;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DFCore.Tests
{
    public class SupervisorTests
    {
        [Fact]
        public void TitleMenuLeavesATitleScreenMatchAndTheMenuStartsACampaignInTheManagerScene()
        {
            Game.start();
            SupervisorService supervisor = SupervisorService.GetInstance();
            Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
            Assert.True(supervisor.matchInitialised);
            Assert.Equal(GameType.TitleScreen, supervisor.match.state.gameOptions.gameType);
            Assert.Equal(SupervisorService.GameMode.OutOfGame, supervisor.getGameMode());

            // The wait gives the manager scene time to load before the asserts read it.
            Game.play("click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s");

            Assert.Equal("manager", SceneManager.GetActiveScene().name);
            Assert.Equal(SupervisorService.GameMode.Manager, supervisor.getGameMode());
            Assert.Equal("official/prelude", supervisor.match.state.campaignPackage.campaignData.campaignId);
            Assert.NotNull(Object.FindObjectOfType<ManagerController>());
        }

        [Fact]
        public void RestartAfterALostBattleReturnsToTheBattleFromTheStateSavedAtItsLaunch()
        {
            Game.start();
            Game.play(GameSpeedTests.toBattle);
            SupervisorService supervisor = SupervisorService.GetInstance();
            Match lost = supervisor.match;
            // Funds and the local fleet size are read before deploying, as the baseline the
            // restart must restore.
            int funds = lost.state.factionStates.getFunds(0);
            int fleet = lost.state.getTacticalSystem().GetAllShips(lost.state.factionStates.localPlayerFaction, true).Count;
            Game.play("click ShipDeployListController.deployAll", "wait 5s");
            // Cutting funds by 1000 after launch makes the later equality check meaningful: a
            // restart that kept live state would fail it.
            lost.state.factionStates.setFunds(0, funds - 1000);
            OperationsControl ship = Object.FindObjectsOfType<OperationsControl>().First(o => o.iff.faction.factionId == 0 && o.databaseShip != null);
            ship.hull.takeHit(ship.hull.getMaxHull() * 10f, new JALNERO.Core.Data.Modifier(), ship.transform.position, null);

            Game.play("key LeftControl+BackQuote", "type devtools", "type lose", "type hide", "click VictoryStateUIController.restartMission", "wait 5s");
            // The map is read only after the restart, so it is the new tactical scene's
            // controller.
            MapController map = Object.FindObjectOfType<MapController>();
            Assert.Equal("tactical", SceneManager.GetActiveScene().name);
            // NotSame shows the restart built a new Match rather than reusing the lost one.
            Assert.NotSame(lost, supervisor.match);
            Assert.Equal("s-ambush", supervisor.match.state.getTacticalSystem().refName);
            Assert.Equal(funds, supervisor.match.state.factionStates.getFunds(0));
            List<ShipStock> restored = supervisor.match.state.getTacticalSystem().GetAllShips(supervisor.match.state.factionStates.localPlayerFaction, true);
            Assert.Equal(fleet, restored.Count);
            Assert.DoesNotContain(restored, s => s.isDestroyed());
            Assert.True(map.isSetupComplete());
            Assert.Equal(JALNERO.Core.DFScript.ConditionCompletionState.Incomplete, map.currentMission.missionState);
            // Losing the restarted battle again checks that it still writes a battle report with
            // winners.
            Game.play("key LeftControl+BackQuote", "type lose", "type hide");
            Assert.NotEmpty(Service<BattleReportService>.GetInstance().getBattleReport().winners);
        }
    }
}
