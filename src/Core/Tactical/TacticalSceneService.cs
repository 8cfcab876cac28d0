using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// Scene-level services of a battle: the delayed effect spawner, the main camera and its
    /// CameraPosition script, and the space environment (skybox and system lights). The camera is
    /// looked up again whenever the one held has gone with its scene.
    /// </summary>
    public class TacticalSceneService : Service<TacticalSceneService>
    {
        public DelayedSpawner delayedSpawner = new DelayedSpawner();

        /// <summary>
        /// Scene lights whose names start with this are the system lights set by createSpace.
        /// </summary>
        public const string systemLightPrefix = "SystemLight";

        private Camera sceneCamera;
        private CameraPosition cameraPositionScript;

        /// <summary>
        /// Called once a frame by MapController: drops references to a camera that no longer exists.
        /// </summary>
        public void update()
        {
            if ((object)sceneCamera != null && sceneCamera == null)
            {
                sceneCamera = null;
            }
            if ((object)cameraPositionScript != null && cameraPositionScript == null)
            {
                cameraPositionScript = null;
            }
        }

        public Camera getCamera()
        {
            if (sceneCamera == null)
            {
                sceneCamera = Camera.main;
            }
            return sceneCamera;
        }

        public CameraPosition getCameraPositionScript()
        {
            if (cameraPositionScript == null)
            {
                MapController mapController = UnityEngine.Object.FindObjectOfType<MapController>();
                if (mapController != null && mapController.cameraScript != null)
                {
                    cameraPositionScript = mapController.cameraScript;
                }
                else if (getCamera() != null)
                {
                    cameraPositionScript = getCamera().GetComponent<CameraPosition>();
                }
            }
            return cameraPositionScript;
        }

        /// <summary>
        /// Turns the camera to focus on the wormhole.
        /// </summary>
        public void positionCameraAtWormhole(OperationsControl wormholeOps)
        {
            CameraPosition cameraPosition = getCameraPositionScript();
            if (cameraPosition != null && wormholeOps != null)
            {
                cameraPosition.setCameraFocus(new List<OperationsControl> { wormholeOps });
            }
        }

        /// <summary>
        /// Sets the skybox (a Material at the Resources path spaceData.skybox) and the system
        /// lights: the n-th light of spaceData.spaceLights (rotation in degrees, colour, intensity)
        /// goes to the n-th scene light named SystemLight* in name order. Missing lights are made;
        /// system lights beyond the list are turned down to zero.
        /// </summary>
        public void createSpace(SpaceData spaceData)
        {
            if (spaceData == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(spaceData.skybox))
            {
                Material skybox = Resources.Load<Material>(spaceData.skybox);
                if (skybox != null)
                {
                    RenderSettings.skybox = skybox;
                }
                else
                {
                    Debug.LogWarning("No skybox material at Resources path '" + spaceData.skybox + "'");
                }
            }

            List<Light> systemLights = new List<Light>();
            Light[] lights = UnityEngine.Object.FindObjectsOfType<Light>();
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i].gameObject.name.StartsWith(systemLightPrefix))
                {
                    systemLights.Add(lights[i]);
                }
            }
            systemLights.Sort((a, b) => string.CompareOrdinal(a.gameObject.name, b.gameObject.name));

            List<SpaceData.SpaceLight> spaceLights = spaceData.spaceLights ?? new List<SpaceData.SpaceLight>();
            for (int i = systemLights.Count; i < spaceLights.Count; i++)
            {
                GameObject lightObject = new GameObject(systemLightPrefix + i);
                systemLights.Add(lightObject.AddComponent<Light>());
            }

            for (int i = 0; i < systemLights.Count; i++)
            {
                if (i < spaceLights.Count)
                {
                    SpaceData.SpaceLight spaceLight = spaceLights[i];
                    systemLights[i].transform.rotation = Quaternion.Euler(spaceLight.x, spaceLight.y, spaceLight.z);
                    systemLights[i].color = new Color(spaceLight.r, spaceLight.g, spaceLight.b);
                    systemLights[i].intensity = spaceLight.intensity;
                }
                else
                {
                    systemLights[i].intensity = 0f;
                }
            }
        }
    }
}
