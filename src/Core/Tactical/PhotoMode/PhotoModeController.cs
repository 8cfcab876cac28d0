/*
 * Runs the in-game photo mode. activate saves the current camera state and moves the camera to a
 * first-person pivot, and deactivate puts the saved state back. TakePhoto hides the overlay,
 * writes a PNG, plays a fade and a sound, then hands the file path to PhotoModeDialog.
 * ShareWindowClose shows the overlay again. FrameAdvance briefly lifts the match pause so time
 * moves on between shots.
 */
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Menu;
using System.Collections;
using System.IO;
using UnityEngine;

namespace JALNERO.Core.Tactical.PhotoMode {
    public class PhotoModeController : MonoBehaviour {
        public GameObject photoModeUi;
        public PhotoModeDialog photoModeDialog;

        /// <summary>
        /// Camera state captured by activate. deactivate restores it only when it is set, so
        /// calling deactivate before any activate leaves the camera alone.
        /// </summary>
        public CameraStateData csd;
        public Fader fader;
        public AudioSource audioSource;

        [Header("Auto assigned")]
        public MapController mapController;
        public bool activatedDuringPause;

        public void init(MapController mapController) {
            this.mapController = mapController;
        }

        public void activate(bool wasActivatedDuringPause) {
            activatedDuringPause = wasActivatedDuringPause;
            this.gameObject.SetActive(true);
            photoModeDialog.gameObject.SetActive(false);
            photoModeUi.SetActive(true);
            csd = mapController.cameraScript.exportStateData();
            mapController.cameraScript.switchToFirstPersonPivot();
            fader.fadeIn();
        }

        public void deactivate() {
            photoModeDialog.gameObject.SetActive(false);
            photoModeUi.SetActive(true);
            this.gameObject.SetActive(false);
            if (csd != null) {
                mapController.cameraScript.importStateData(csd);
            }
        }

        public IEnumerator TakePhoto() {
            // A hidden overlay means a capture is running or the dialog is open, so repeated calls
            // do nothing until ShareWindowClose shows it again.
            if (photoModeUi.gameObject.activeSelf) {
               photoModeUi.SetActive(false);
                // Waiting for end of frame lets one frame render without the overlay before the
                // capture is requested. The dialog reads the PNG back from disk, so it is only
                // opened after the later waits.
                yield return new WaitForEndOfFrame();
                string filename = CaptureScreenshot();
                yield return new WaitForEndOfFrame();
                doSnapAnimation();
                yield return new WaitForSecondsRealtime(0.5f);
                photoModeDialog.init(filename);
            }
        }

        public void ShareWindowClose() {
          photoModeUi.SetActive(true);
        }

        public static string CaptureScreenshot() {
            // Create unique screenshot in this location if needed
            string path = Application.persistentDataPath + "/screenshots";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            // Names the file by unscaled time, e.g. Screenshot-12.5.png, so shots taken while the
            // game is paused still get distinct names.
            string fullFilePath = path + "/Screenshot-" + Time.unscaledTime.ToString() + ".png";
            ScreenCapture.CaptureScreenshot(fullFilePath);
            return fullFilePath;
        }

        public void doSnapAnimation() {
            fader.fadeIn();
            audioSource.Play();
        }

        public IEnumerator FrameAdvance() {
            // The tactical pause is restored only if it was set before. The global pause is always
            // switched back on two rendered frames later.
            bool wasTacticalPaused = Service<SupervisorService>.GetInstance().match.IsPausedFromTactical();
            if (wasTacticalPaused) {
                Service<SupervisorService>.GetInstance().match.SetPausedFromTactical(false);
            }
            Service<SupervisorService>.GetInstance().match.SetPausedFromGlobal(false);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (wasTacticalPaused) {
                Service<SupervisorService>.GetInstance().match.SetPausedFromTactical(true);
            }
            Service<SupervisorService>.GetInstance().match.SetPausedFromGlobal(true);
        }
    }
}
