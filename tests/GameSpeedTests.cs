using JALNERO.Core;
using JALNERO.Core.Supervisor;
using UnityEngine;
using Xunit;

namespace DFCore.Tests
{
    public class GameSpeedTests
    {
        [Fact]
        public void SpeedStaysInItsStepsAndWaitsUntilBothPausesLift()
        {
            Game.start();
            Match match = SupervisorService.GetInstance().match;

            match.setGameSpeed(10);
            Assert.Equal(8f, Time.timeScale);
            match.setGameSpeed(-10);
            Assert.Equal(0.25f, Time.timeScale);

            match.SetPausedFromGlobal(true);
            match.SetPausedFromTactical(true);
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
