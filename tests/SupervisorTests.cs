using JALNERO.Core;
using JALNERO.Core.Campaign;
using JALNERO.Core.Supervisor;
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

            Game.play("click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s");

            Assert.Equal("manager", SceneManager.GetActiveScene().name);
            Assert.Equal(SupervisorService.GameMode.Manager, supervisor.getGameMode());
            Assert.Equal("official/prelude", supervisor.match.state.campaignPackage.campaignData.campaignId);
            Assert.NotNull(Object.FindObjectOfType<ManagerController>());
        }
    }
}
