/*
 * Turns this object to face the main camera every frame, caching the camera's transform once at
 * start; if no main camera exists at that point, the object never rotates.
 */
using UnityEngine;

namespace Assets.Scripts.DF.Core.Tactical.Effects
{
    public class LookAtCamera : MonoBehaviour
    {
        private Transform mainCameraTransform;

        void Start()
        {
            Camera mainCamera = Camera.main;
            if (mainCamera != null)
            {
                mainCameraTransform = mainCamera.transform;
            }
        }

        void Update()
        {
            if (mainCameraTransform != null)
            {
                transform.LookAt(mainCameraTransform);
            }
        }
    }
}
