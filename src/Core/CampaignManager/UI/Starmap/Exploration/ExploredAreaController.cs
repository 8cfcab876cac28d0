using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using JALNERO.Core.GameState;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.Core.Starmap;
using System.Collections.Generic;

namespace JALNERO.Core.CampaignManager.UI.Starmap.Exploration
{
    /// <summary>
    /// Draws scan circles for every hub on a separate canvas rendered by the fog camera into a
    /// texture, which the overlay image shows.
    /// </summary>
    public class ExploredAreaController : MonoBehaviour
    {
        StarmapUI starmapUI;
        StarMap starmap;
        State state;
        
        Dictionary<StarSystem, ScanCircleController> circles;

        private Camera fogCamera;
        private RenderTexture renderTexture;

        public UnityEngine.UI.RawImage fogOverlayImage;

        private Canvas rootCanvas;
        private Transform originalParent;

        private float recordedFogCameraWidth;
        private float recordedFogCameraHeight;

        public void init(State state, StarmapUI starmapUI, StarMap starmap)
        {
            this.state = state;
            this.starmapUI = starmapUI;
            this.starmap = starmap;
            this.circles = new Dictionary<StarSystem, ScanCircleController>();

            // The includeInactive flag finds the fog camera even while its object is turned off;
            // with several tagged cameras the last one wins, and with none the next lines throw.
            Camera[] allCams = (GameObject.FindObjectsOfType(typeof(Camera), true)) as Camera[];
            foreach (Camera cam in allCams)
            {
                if (cam.gameObject.CompareTag("FogOverlayCamera"))
                {
                    fogCamera = cam;
                }
            }

            // Stored so LateUpdate can notice a screen size change and rebuild the texture.
            recordedFogCameraWidth = fogCamera.pixelWidth;
            recordedFogCameraHeight = fogCamera.pixelHeight;

            //Create the render texture on a separate camera which makes the circle stencil backing
            setupRenderTexture();
            //enable the camera. This allows for turning of the background to give you better performance, but we need it.
            fogCamera.gameObject.SetActive(true);

            originalParent = transform.parent;
            rootCanvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;

            // The backing canvas copies the root scaler settings so circle positions and sizes
            // match the main UI at any resolution.
            CanvasScaler originalScaler = rootCanvas.gameObject.GetComponent<CanvasScaler>();

            var backingCanvasgo = new GameObject("Fog render canvas");
            backingCanvasgo.layer = gameObject.layer; //Layer of the render camera 
            var backingCanvas = backingCanvasgo.AddComponent<Canvas>();
            backingCanvas.renderMode = RenderMode.ScreenSpaceCamera; //Place on camera
            backingCanvas.planeDistance = rootCanvas.planeDistance;
            backingCanvas.worldCamera = fogCamera; //draw on this camera
            backingCanvas.pixelPerfect = false;
            var scaler = backingCanvasgo.AddComponent<CanvasScaler>(); // copy the canvas scaler to match our primary UI Canvas size
            scaler.uiScaleMode = originalScaler.uiScaleMode;
            scaler.referenceResolution = originalScaler.referenceResolution;
            scaler.matchWidthOrHeight = originalScaler.matchWidthOrHeight;
            scaler.screenMatchMode = originalScaler.screenMatchMode;
            scaler.referencePixelsPerUnit = originalScaler.referencePixelsPerUnit;
          
            // Move all circles to the new canvas
            transform.SetParent(backingCanvasgo.transform, true);

            for(int i = 0; i < starmapUI.hubs.Count; i++)
            {
                // The layer must be one the fog camera renders, or circles never reach the
                // texture.
                var ringGO = new GameObject("Circle", new System.Type[] { typeof(RectTransform) }) { layer = LayerMask.NameToLayer("UIFogOverlay") }; //set the layer to match the camera
                ringGO.transform.SetParent(transform, false);

                var rt = ringGO.GetComponent<RectTransform>();
                rt.position = starmapUI.hubs[i].transform.position;
                // Starts at zero size, so circles are hidden until setTarget grows them.
                rt.sizeDelta = Vector2.zero;
                var circle = ringGO.AddComponent<UICircle>();
                circle.ArcSteps = 60;
                circle.raycastTarget = false;
                // Each circle gets its own Canvas component.
                ringGO.AddComponent<Canvas>();

                ScanCircleController circleController = ringGO.AddComponent<ScanCircleController>();
                // Keyed by star system; a system shown by two hubs would make Add throw.
                circles.Add(starmapUI.hubs[i].starSystem, circleController);
            }
        }

        /// <summary>
        /// The texture matches the screen size with a 24-bit depth buffer; the old one is released
        /// first.
        /// </summary>
        public void setupRenderTexture()
        {
            releaseRenderTexture();

            //Create the render texture that will be the new screen space circle
            this.renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            this.fogCamera.targetTexture = renderTexture;

            //Used a manually created canvas to draw circles and other stnecil compatible objects to
            this.fogOverlayImage.texture = this.fogCamera.targetTexture;
        }

        /// <summary>
        /// Detaches the texture from the camera before releasing it, so the camera does not render
        /// into a released texture.
        /// </summary>
        public void releaseRenderTexture()
        {
            //If we have a render texture then lets go clear clear it up.
            if (fogCamera != null)
            {
                //Seems a little counter intuitive to set it to null if it is already null, but this is safe, and what it does when we set a new one, even if they are not null.
                if (fogCamera.targetTexture != null)
                {
                    fogCamera.targetTexture = null;
                }
            }
            if (renderTexture != null)
            {
                //The documentation states if we don't release we'll leak. So let us release the old one to be safe.
                renderTexture.Release();
            }
        }

        private void OnEnable()
        {
        }

        public void OnDisable()
        {
            releaseRenderTexture();
        }

        //Manually ovveriding update as we need to force the order of things here.
        public void LateUpdate()
        { 
            //Also do a comparison on the last known screen sixe for the camera. This way we aren't remaking this full texture every frame and murdering our performance.
            if (recordedFogCameraWidth != Screen.width || recordedFogCameraHeight != Screen.height)
            {
                setupRenderTexture();
                recordedFogCameraWidth = Screen.width;
                recordedFogCameraHeight = Screen.height;
            }

            foreach(KeyValuePair<StarSystem, ScanCircleController> pair in circles)
            {
                pair.Value.manualUpdate();
            }

            transform.position = starmapUI.starmap.transform.position;

            // Keeps the component running after each frame; only deinit turns it off.
            enabled = true;
        }

        internal void deinit()
        {
            fogOverlayImage.gameObject.SetActive(false);
            enabled = false;
        }

        public void updateExploration()
        {
            for (int i = 0; i < starmapUI.hubs.Count; i++)
            {
                updateExplorationForSystem(starmapUI.hubs[i].starSystem);
            }
        }

        public void updateExplorationForSystem(StarSystem location)
        {
            // Range times 2 gives a diameter, scaled to the map zoom; a range of 50 at scale 1
            // gives a 100 by 100 circle.
            float range = location.GetSensorRange(state.factionStates.localPlayerFaction) * 2 * starmapUI.getScale();
            // Throws if the system has no circle, that is, no hub from init.
            circles[location].setTarget(new Vector2(range, range));
        }
    }

    /// <summary>
    /// Grows or shrinks one scan circle toward a target size; driven by ExploredAreaController
    /// rather than Update.
    /// </summary>
    public class ScanCircleController : MonoBehaviour
    {
        public RectTransform rt;

        public Vector2 targetSize;

        private bool targetReached;

        public UICircle circle;

        public void Awake()
        {
            rt = GetComponent<RectTransform>();
            circle = GetComponent<UICircle>();
        }

        public void setTarget(Vector2 targetSize)
        {
            this.targetSize = targetSize;
            targetReached = false;
        }

        public void manualUpdate()
        {
            // A circle is shown only when wider than 1 unit, so zero-range circles stay hidden.
            if(gameObject.activeSelf != rt.sizeDelta.x > 1)
            {
                gameObject.SetActive(rt.sizeDelta.x > 1);
            }

            if (!targetReached)
            {
                rt.sizeDelta = Vector3.Lerp(rt.sizeDelta, targetSize, Time.deltaTime * 5);
                // Stops easing within half a unit of the target width, leaving the last part
                // unsnapped.
                if (Mathf.Abs(rt.sizeDelta.x - targetSize.x) < 0.5f)
                {
                    targetReached = true;
                }
            }
        }
    }
}
