using System;
using System.Linq;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using Steamworks;
using Xunit;

namespace DFCore.Tests
{
    /// <summary>Achievements reach the platform clients only when a test signs the stand-in in.</summary>
    public class PlatformTests
    {
        /// <summary>Starts the game with the Steam stand-in signed in, into the prelude campaign; runs the test; signs out.</summary>
        static void withSteam(string[] achievements, Action<Func<string, bool>> test)
        {
            SteamClient.StandInAvailable = true;
            SteamUserStats.StandInAchievements.AddRange(achievements.Select(a => new Steamworks.Data.Achievement(a)));
            try
            {
                Game.start();
                Game.play("click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s");
                test(name => SteamUserStats.Achievements.First(a => a.Identifier == name).State);
            }
            finally
            {
                SteamClient.StandInAvailable = false;
                SteamUserStats.StandInAchievements.Clear();
                SteamClient.Shutdown();
            }
        }

        [Fact]
        public void SavingALoadoutUnlocksItsAchievementOnSteam()
        {
            withSteam(new[] { "achvEditLoadout", "achvChangeLoadout" }, unlocked =>
            {
                Assert.False(unlocked("achvEditLoadout"));
                Game.play("click DesignButtonController.handleClick", "click LoadoutEditorController.saveLoadout");
                Assert.True(unlocked("achvEditLoadout"));
                Assert.False(unlocked("achvChangeLoadout"));
            });
        }

        [Fact]
        public void VeteranAchievementNeedsTheShipToLandOnItsRank()
        {
            withSteam(new[] { "achvVeteran1" }, unlocked =>
            {
                ShipStock ship = SupervisorService.GetInstance().match.state.starMap.starSystems
                    .SelectMany(s => s.fleets).SelectMany(f => f.ships).First();
                ship.SetXp(3000);
                Assert.Equal(5, ship.veterancyData.rankIndex);
                Assert.False(unlocked("achvVeteran1"));
                ship.SetXp(1500);
                Assert.True(unlocked("achvVeteran1"));
            });
        }
    }
}
