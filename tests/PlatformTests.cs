/*
 * Checks that achievements and stats reach the Steam and Epic clients only while a test switches
 * their availability on. Every test puts the switches back in a finally block, so later tests run
 * signed out even when an assertion fails. withSteam registers the achievements named by the test,
 * boots into the prelude campaign, and hands the test a lookup of each achievement's unlocked
 * state. The Epic test plays the story's first battle and a loadout save, then reads the kill stat
 * and the achievement progress back through the platform interface.
 */
using System;
using System.Linq;
using Epic.OnlineServices;
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Stats;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using PlayEveryWare.EpicOnlineServices;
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
            // The switch and the achievement list are set before Game.start, so the game starts
            // with Steam reported available.
            SteamClient.StandInAvailable = true;
            SteamUserStats.StandInAchievements.AddRange(achievements.Select(a => new Steamworks.Data.Achievement(a)));
            try
            {
                Game.start();
                Game.play("click HomeScreenMenuController.launchPreludeCampaignGame", "wait 3s");
                // First throws for a name that was not registered, which makes a typo in a test
                // fail loudly.
                test(name => SteamUserStats.Achievements.First(a => a.Identifier == name).State);
            }
            finally
            {
                // Runs even when the test fails, so Steam is reported unavailable again, with no
                // achievements, for the tests that follow.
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
                // Opening the design screen and saving a loadout must unlock achvEditLoadout and
                // not achvChangeLoadout.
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
                // Going straight to 3000 XP puts the ship at rank index 5 without unlocking
                // achvVeteran1. Setting 1500 afterwards does unlock it.
                ship.SetXp(3000);
                Assert.Equal(5, ship.veterancyData.rankIndex);
                Assert.False(unlocked("achvVeteran1"));
                ship.SetXp(1500);
                Assert.True(unlocked("achvVeteran1"));
            });
        }

        /// <summary>Signed in to Epic by the test, the kills of the story's first battle and a saved loadout's unlock reach it.</summary>
        [Fact]
        public void FightsKillsAndALoadoutsUnlockReachEpicWhenSignedIn()
        {
            // A successful login result and the achievement definition are set before Game.start.
            EOSManager.StandInLoginResult = Result.Success;
            AchievementsInterface.StandInDefinitions.Add("achvEditLoadout");
            try
            {
                Game.start();
                Game.play(GameSpeedTests.toBattle);
                // All ships are deployed, the Knight is selected and ordered with a right click
                // onto bgDestroyer, and the speed is raised twice before sixty seconds of battle.
                // The player then returns to the manager and saves a loadout.
                Game.play("click ShipDeployListController.deployAll", "wait 10s", "point Knight", "key Mouse0", "point bgDestroyer", "key Mouse1", "key Y", "key Y", "wait 60s",
                    "click VictoryStateUIController.returnToManager", "wait 3s", "click DesignButtonController.handleClick", "click LoadoutEditorController.saveLoadout");

                ProductUserId user = EOSManager.Instance.GetProductUserId();
                var stat = new CopyStatByNameOptions { TargetUserId = user, Name = "numFrigatesKilled" };
                // CopyStatByName must succeed before the nullable stat is read.
                Assert.Equal(Result.Success, EOSManager.Instance.GetEOSPlatformInterface().GetStatsInterface().CopyStatByName(ref stat, out Stat? kills));
                // The three raiders, and any frigate the enemy summoned that the Knight downed too.
                Assert.InRange(kills.Value.Value, 3, 10);
                var unlock = new CopyPlayerAchievementByAchievementIdOptions { TargetUserId = user, LocalUserId = user, AchievementId = "achvEditLoadout" };
                EOSManager.Instance.GetEOSPlatformInterface().GetAchievementsInterface().CopyPlayerAchievementByAchievementId(ref unlock, out PlayerAchievement? saved);
                // A saved loadout must report the achievement with progress 1.0.
                Assert.Equal(1.0, saved.Value.Progress);
            }
            finally
            {
                // Restores the not-configured login result and clears the definitions, even after
                // a failure.
                EOSManager.StandInLoginResult = Result.NotConfigured;
                AchievementsInterface.StandInDefinitions.Clear();
            }
        }
    }
}
