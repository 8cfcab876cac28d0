/*
 * Shows a captured screenshot in the photo-mode dialog and offers ways to share it: registering it
 * with Steam's screenshot library, posting it to a webhook as a multipart upload, or opening its
 * folder in Explorer. init must run first, because every share action uses the file path it
 * stores.
 */
using Steamworks;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.Core.Tactical.PhotoMode {
    public class PhotoModeDialog : MonoBehaviour {
        private string screenshotFilename = "";
        private Texture2D photoTexture;
        private Sprite photoSprite;
        public Image screenshotUiImage;

        internal void init(string screenShot) {
            gameObject.SetActive(true);
            // The previous photo's sprite and texture are destroyed before being replaced, so
            // repeated captures do not pile up old textures.
            if (photoSprite != null) Destroy(photoSprite);
            if (photoTexture != null) Destroy(photoTexture);
            screenshotFilename = screenShot;
            // LoadImage replaces the initial 2x2 size with the PNG's own dimensions. The sprite
            // rect and the Steam call then use those dimensions.
            photoTexture = new Texture2D(2, 2);
            photoTexture.LoadImage(File.ReadAllBytes(screenShot));
            photoSprite = Sprite.Create(photoTexture, new Rect(0, 0, photoTexture.width, photoTexture.height), Vector2.zero);
            screenshotUiImage.sprite = photoSprite;
            ShareToSteam();
        }

        public void ShareToSteam() {
            if (SteamClient.IsValid && SteamClient.IsLoggedOn) {
                SteamScreenshots.AddScreenshot(screenshotFilename, null, photoTexture.width, photoTexture.height);
            }
        }

        public void ShareToDiscord() {
            string DISCORD_webhook = "https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN";
            string filePath = screenshotFilename;
            using (var client = new System.Net.Http.HttpClient()) {
                var form = new System.Net.Http.MultipartFormDataContent();
                byte[] fileBytes = File.ReadAllBytes(filePath);
                form.Add(new System.Net.Http.ByteArrayContent(fileBytes, 0, fileBytes.Length), "Document", "dust-fleet-photo.png");
                client.PostAsync(DISCORD_webhook, form).Wait();
            }
        }

        public void OpenFolder() {
            // Explorer's /select switch needs backslashes, so the forward slashes in
            // CaptureScreenshot's path are converted.
            System.Diagnostics.Process.Start("explorer.exe", "/select," + screenshotFilename.Replace("/", "\\"));
        }
    }
}
