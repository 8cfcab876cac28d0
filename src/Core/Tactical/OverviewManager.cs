/*
 * Switches the tactical camera between its normal view and a distant overview. toggle flips the
 * open flag, unless the console is visible. Item-group camera focus events and cutscene commands
 * force the overview closed. Every change goes through updateTacticalOverviewState, which sets the
 * camera limits, speed and focus handling, and tweens the pancake colour, skybox exposure, two
 * mixer volumes and the vignette. Start needs the MapController and the match's tactical system to
 * already exist. All the tweens ignore time scale, so they still play while the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState;
using JALNERO.Core.Database;
using TMPro;
using JALNERO.Core.Tactical;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using System;

namespace JALNERO.Core.Tactical
{
    public class OverviewManager : MonoBehaviour
    {
        /// <summary>
        /// Starts closed, matching the off colours and minimum ambience that Start applies.
        /// </summary>
        bool tacticalOverviewOpen = false;

        MapController mapController;

        /// <summary>
        /// The scene's skybox material, read in Start; exposure tweens write straight into it.
        /// </summary>
        Material skyboxMaterial = null;

        public GameObject pancake;
        public Color pancakeOnCol;
        /// <summary>
        /// The off colours are the on colours with alpha 0, built in Awake.
        /// </summary>
        Color pancakeOffCol;
        Color vignetteOffCol;
        Color vignetteOnCol;

        public Image vignette;

        LTDescr skyboxTween;

        /// <summary>
        /// Mixer value for the overview ambience while closed; the open tween starts from 30% of
        /// it.
        /// </summary>
        public float minimumAmbienceVol = -80f;
        public float minimumSFXVol = -20f;

        public AudioMixer audioMixer;
        public AudioSource audioSource; // Used to force system to load music.

        void Awake()
        {
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.CameraAction += itemMultipleEventHandler;
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.SimpleCutsceneCommand += handleCutscene;
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.CutsceneCommand += handleCutscene;

            // Detached from its parent and placed at the world origin, so this object's transform
            // no longer moves it.
            pancake.transform.SetParent(null);
            pancake.transform.position = Vector3.zero;
            pancakeOffCol = new Color(pancakeOnCol.r, pancakeOnCol.g, pancakeOnCol.b, 0f);
            vignetteOffCol = new Color(vignette.color.r, vignette.color.g, vignette.color.b, 0f);
            // Captures the vignette's inspector colour as its visible state before Start clears
            // its alpha.
            vignetteOnCol = new Color(vignette.color.r, vignette.color.g, vignette.color.b, vignette.color.a);
        }

        void Start()
        {
            mapController = FindObjectOfType<MapController>();

            skyboxMaterial = RenderSettings.skybox;

            JALNERO.Core.Starmap.StarSystem tacticalSystem = Service<SupervisorService>.GetInstance().match.state.getTacticalSystem();

            // The pancake covers the system: biggest neighbour distance times mapSize plus 100.
            // For example, a distance of 20 and a mapSize of 50 gives 1100 on every axis.
            var scale = tacticalSystem.GetBiggestDistanceToNeighbour() * tacticalSystem.mapSize + 100f;
            pancake.transform.localScale = new Vector3(scale, scale, scale);
            // A 0.01-second tween to the transparent colour hides the pancake almost at once.
            LeanTween.color(pancake, pancakeOffCol, 0.01f);
            vignette.color = vignetteOffCol;

            audioMixer.SetFloat("Overview ambience (GameModified)", minimumAmbienceVol);

            audioSource.Play(); // load the audio into memory. We do this by playing the audio with a zero volume channel.

            match = Service<SupervisorService>.GetInstance().match;
        }

        void Update()
        {

            // The source is restarted whenever it stops, so it keeps playing the whole time.
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }


        }

        /// <summary>
        /// The overview moves the camera four times faster and holds it between 4000 and 8000 units
        /// away, against 10 to 1000 normally.
        /// </summary>
        private float cameraSpeedMultiplierNormal = 1f;
        private float cameraSpeedMultiplierOverview = 4f;

        private float minCameraDistanceNormal = 10.0f;
        private float maxCameraDistanceNormal = 1000.0f;

        private float minCameraDistanceOverview = 4000.0f;
        private float maxCameraDistanceOverview = 8000.0f;

        private void OnDestroy()
        {
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.CameraAction -= itemMultipleEventHandler;
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.SimpleCutsceneCommand -= handleCutscene;
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.CutsceneCommand -= handleCutscene;
        }

        /// <summary>
        /// Ignored while the console is visible, so typing in the console does not open or close
        /// the overview.
        /// </summary>
        public void toggle()
        {
            if (Service<JALNERO.Console.ConsoleController>.GetInstance().amVisible)
            {
                return;
            }

            tacticalOverviewOpen = !tacticalOverviewOpen;
            updateTacticalOverviewState();
        }

        private Match match;

        void itemMultipleEventHandler(System.Object sender, GameEventArgsCamera e)
        {
            // Only item-group focus actions close the overview; other camera actions leave it as
            // is.
            if (e.actionType == DFScript.Missions.Conditions.CameraActionType.ItemGroupFocus)
            {
                if (tacticalOverviewOpen)
                {
                    tacticalOverviewOpen = false;
                    updateTacticalOverviewState();
                }
            }
        }


        /// <summary>
        /// Any cutscene command closes an open overview before the cutscene plays.
        /// </summary>
        void handleCutscene(System.Object sender, CutsceneArgs e)
        {
            if (tacticalOverviewOpen)
            {
                tacticalOverviewOpen = false;
                updateTacticalOverviewState();
            }
        }

        /// <summary>
        /// The exposure and volume tweens are all attached to the pancake object, so cancelling the
        /// pancake's tweens first also stops any half-finished fades from the previous switch.
        /// Opening sets exposure to 0.25, raises the ambience from 30% of its minimum (−80 gives
        /// −24) to 0 and lowers sound effects to minimumSFXVol. Closing reverses each of these.
        /// </summary>
        void updateTacticalOverviewState()
        {
            if (tacticalOverviewOpen)
            {
                mapController.cameraScript.setIgnoreFocusSetting(true);
                mapController.cameraScript.setCameraDistanceLimits(minCameraDistanceOverview, maxCameraDistanceOverview);

                mapController.cameraScript.setCameraMovementSpeedMultiplier(cameraSpeedMultiplierOverview);

                LeanTween.cancel(pancake);
                LeanTween.color(pancake, pancakeOnCol, 0.3f).setIgnoreTimeScale(true);

                // Exposure
                LeanTween.value(pancake, skyboxMaterial.GetFloat("_Exposure"), 0.25f, 0.3f)
                .setOnUpdate((float value) =>
                {
                    skyboxMaterial.SetFloat("_Exposure", value);
                })
                .setIgnoreTimeScale(true);

                // Ambience volume
                LeanTween.value(pancake, minimumAmbienceVol * 0.3f, 0f, 0.3f)
                .setOnUpdate((float value) =>
                {
                    audioMixer.SetFloat("Overview ambience (GameModified)", value);
                })
                .setIgnoreTimeScale(true);

                // SFX Volume
                LeanTween.value(pancake, 0f, minimumSFXVol, 0.5f)
                .setOnUpdate((float value) =>
                {
                    audioMixer.SetFloat("Sound Effects (GameModified)", value);
                })
                .setIgnoreTimeScale(true);

                // Vignette color
                LeanTween.cancel(vignette.transform as RectTransform);
                LeanTween.color(vignette.transform as RectTransform, vignetteOnCol, 0.3f).setIgnoreTimeScale(true);

            }
            else
            {
                mapController.cameraScript.setIgnoreFocusSetting(false);

                mapController.cameraScript.setCameraDistanceLimits(minCameraDistanceNormal, maxCameraDistanceNormal);

                mapController.cameraScript.setCameraMovementSpeedMultiplier(cameraSpeedMultiplierNormal);

                // Closing fades the ambience down to the minimum and the sound effects back up to
                // 0, both over 0.5 seconds.
                LeanTween.cancel(pancake);
                LeanTween.color(pancake, pancakeOffCol, 0.3f).setIgnoreTimeScale(true);

                // Exposure
                LeanTween.value(pancake, skyboxMaterial.GetFloat("_Exposure"), 1, 0.3f)
                .setOnUpdate((float value) =>
                {
                    skyboxMaterial.SetFloat("_Exposure", value);
                })
                .setIgnoreTimeScale(true);

                // Ambience volume
                LeanTween.value(pancake, 0f, minimumAmbienceVol, 0.5f)
                .setOnUpdate((float value) =>
                {
                    audioMixer.SetFloat("Overview ambience (GameModified)", value);
                })
                .setIgnoreTimeScale(true);

                // SFX Volume
                LeanTween.value(pancake, minimumSFXVol, 0f, 0.5f)
                .setOnUpdate((float value) =>
                {
                    audioMixer.SetFloat("Sound Effects (GameModified)", value);
                })
                .setIgnoreTimeScale(true);

                // Vignette color
                LeanTween.cancel(vignette.transform as RectTransform);
                LeanTween.color(vignette.transform as RectTransform, vignetteOffCol, 0.3f).setIgnoreTimeScale(true);
            }
        }
    }
}
