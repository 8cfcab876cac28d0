/*
 * Checks game speed and pausing through keys and through direct Match calls, observed in
 * Time.timeScale. There are two pause sources, global (the pause menu) and tactical (the Pause
 * key). Time stays at 0 while either one is set, and the chosen speed returns once both are
 * lifted. The speed key cycles 1, 2 and 3. Direct setGameSpeed arguments are clamped between 0.25
 * and 8, and resetGameSpeed returns to 1.
 */
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.UI.SystemMenus;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DFCore.Tests
{
    public class GameSpeedTests
    {
        /// <summary>From the title menu into the story's first battle: the fleet flies to Needle and the mission is launched.</summary>
        internal static readonly string[] toBattle =
        {
            "click HomeScreenMenuController.launchStoryCampaignGame", "wait 3s",
            "click Hub: s-home", "click checkBox", "rightclick Hub: s-cross", "click turnButton", "wait 5s",
            "click Hub: s-cross", "click checkBox", "rightclick Hub: s-ambush", "click turnButton", "wait 5s",
            "click Hub: s-ambush", "click MissionMiniInfoController.viewDetails", "click MissionInfoController.launchMission", "wait 3s",
        };

        /// <summary>Escape opens the pause menu on the starmap and in battle; the console's field holds the game keys.</summary>
        [Fact]
        public void SpeedKeyCyclesTheBattleSpeedAndThePauseKeyAndPauseMenuStopItsTime()
        {
            Game.start();
            // The first two steps only launch the story campaign, so Escape is pressed on the
            // starmap.
            Game.play(toBattle.Take(2).ToArray());
            Game.play("key Escape");
            Assert.True(SupervisorService.GetInstance().match.IsPausedFromGlobal() && Object.FindObjectOfType<PauseMenuController>() != null);
            Game.play("click resumeButton");
            Assert.False(SupervisorService.GetInstance().match.IsPaused() || Object.FindObjectOfType<PauseMenuController>() != null);

            // The remaining steps fly the fleet to Needle and launch the battle.
            Game.play(toBattle.Skip(2).ToArray());
            Match match = SupervisorService.GetInstance().match;
            GameSpeedController hud = Object.FindObjectOfType<GameSpeedController>();
            // Y and Pause are pressed while the console is open. Afterwards the speed is still 1,
            // so the console keeps these game keys from acting.
            Game.play("key LeftControl+BackQuote", "key Y", "key Pause", "type hide");
            Assert.Equal(1f, Time.timeScale);

            Game.play("key Y");
            Assert.Equal(2f, Time.timeScale);
            Game.play("key Y");
            Assert.Equal(3f, Time.timeScale);
            Game.play("key Y");
            Assert.Equal(1f, Time.timeScale);
            // Y moves the speed to 2, and Pause then stops time.
            Game.play("key Y", "key Pause");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(match.IsPausedFromTactical() && hud.pausedMessage.activeSelf);
            // Time.time must not advance during a one-second wait while paused.
            float battleTime = Time.time;
            Game.play("wait 1s");
            Assert.Equal(battleTime, Time.time);

            // Unpausing restores the speed chosen before the pause, 2, and the HUD shows "2x".
            Game.play("key Pause");
            Assert.Equal(2f, Time.timeScale);
            Assert.Equal("2x", hud.gameSpeedValue.text);

            // In battle, Escape sets the global pause. A second Escape resumes at the earlier
            // speed of 2.
            Game.play("key Escape");
            Assert.True(Time.timeScale == 0f && match.IsPausedFromGlobal());
            Game.play("key Escape");
            Assert.Equal(2f, Time.timeScale);
            Game.play("key Escape", "click quitToMenuButton", "wait 3s");
            Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
            // The next game starts at the default speed.
            Game.play(toBattle);
            // After quitting to the menu and starting a new battle, the speed is back to 1 and not
            // the 2 used before.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SpeedStaysInItsStepsAndWaitsUntilBothPausesLift()
        {
            Game.start();
            Match match = SupervisorService.GetInstance().match;

            // The argument is not the speed itself. Out-of-range arguments clamp to the fastest
            // step, 8, and the slowest, 0.25.
            match.setGameSpeed(10);
            Assert.Equal(8f, Time.timeScale);
            match.setGameSpeed(-10);
            Assert.Equal(0.25f, Time.timeScale);

            match.SetPausedFromGlobal(true);
            match.SetPausedFromTactical(true);
            // While paused, the new setting is held rather than applied. It shows up as 2 only
            // when the tactical pause, the last one still set, is lifted.
            match.setGameSpeed(3);
            Assert.Equal(0f, Time.timeScale);
            match.SetPausedFromGlobal(false);
            Assert.Equal(0f, Time.timeScale);
            match.SetPausedFromTactical(false);
            Assert.Equal(2f, Time.timeScale);

            match.resetGameSpeed();
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
