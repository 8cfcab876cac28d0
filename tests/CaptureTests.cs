/*
 * Checks the screenshot features end to end. Pressing F11 must leave exactly one PNG in the
 * screenshots folder. F10 photo mode must freeze time, take a photo on T that also fills the
 * dialog's image, and restore time on Escape. Each test gets a fresh temporary data root from the
 * constructor, which Dispose deletes and resets to the earlier value, so screenshot files from one
 * test never reach another.
 */
using System;
using System.IO;
using System.Linq;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.PhotoMode;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace DFCore.Tests
{
    public class CaptureTests : IDisposable
    {
        /// <summary>
        /// Captured by the field initializer, which runs before the constructor body replaces the
        /// root, so Dispose can put it back.
        /// </summary>
        readonly string previousRoot = PlayerLoop.dataRoot;

        public CaptureTests()
        {
            PlayerLoop.dataRoot = Path.Combine(Path.GetTempPath(), "df-capture-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(PlayerLoop.dataRoot))
                Directory.Delete(PlayerLoop.dataRoot, true);
            PlayerLoop.dataRoot = previousRoot;
        }

        static string[] screenshots()
        {
            string folder = Path.Combine(PlayerLoop.dataRoot, "persistent", "screenshots");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "Screenshot-*.png") : new string[0];
        }

        [Fact]
        public void ScreenshotKeyWritesAPngIntoTheScreenshotsFolder()
        {
            Game.start();
            Game.play("key F11");
            string shot = Assert.Single(screenshots());
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(shot).Take(4));
        }

        [Fact]
        public void PhotoModeStopsTheBattleTakesAPhotoAndEndsOnEscape()
        {
            Game.start();
            Game.play(GameSpeedTests.toBattle);

            Game.play("key F10");
            Assert.True(MapController.IsPhotoModeActive());
            Assert.Equal(0f, Time.timeScale);
            Game.play("key T", "wait 1s");
            Assert.Single(screenshots());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PhotoModeDialog>().screenshotUiImage.sprite);

            Game.play("key Escape");
            Assert.False(MapController.IsPhotoModeActive());
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
