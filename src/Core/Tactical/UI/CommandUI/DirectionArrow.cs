/*
 * Draws a world-space arrow from a point toward a target point. SetPositionAndDirectionPoint
 * places and aims it and sets the stalk's length as its z scale. Update then rescales the
 * thickness each frame from camera distance and field of view and moves the arrowhead to the
 * stalk's end. SetVisible fades both parts in or out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Tactical;
using JALNERO;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical.TacticalAI;
using Object = UnityEngine.Object;
using UI = UnityEngine.UI;

namespace JALNERO.Core.Tactical.UI.CommandUI
{
    public class DirectionArrow : MonoBehaviour
    {
        public Transform stalk;
        public Transform arrowhead;
        public Material arrowHeadMaterial;
        public Material arrowStalkMaterial;
        private Camera cam;
        public Color arrowOnColor;
        public Color arrowOffColor;

        public void Awake()
        {
            cam = Camera.main;
            gameObject.SetActive(false);

            // Both colours keep the material's tint and differ only in alpha, so the fades change
            // opacity alone.
            arrowOnColor = arrowHeadMaterial.GetColor("_Color");
            arrowOnColor.a = 1;

            arrowOffColor = arrowHeadMaterial.GetColor("_Color");
            arrowOffColor.a = 0;
        }

        public void SetPositionAndDirectionPoint(Vector3 position, Vector3 directionPoint)
        {
            transform.position = position;
            transform.LookAt(directionPoint, Vector3.up);
            stalk.localScale = new Vector3(stalk.localScale.x, stalk.localScale.y, Vector3.Distance(position, directionPoint));
        }

        private void Update()
        {
            // Thickness grows with distance and field of view to keep a steady screen size: 1000
            // units away at 60 degrees gives 1000*0.0002*60 = 12.
            float distanceFromCam = ((cam.transform.position - transform.position).magnitude) * 0.0002f * cam.fieldOfView;
            //Perform a scale feedback change on the arrows x and y components to maintain arrow size at distance
            stalk.localScale = new Vector3(distanceFromCam, 1, stalk.localScale.z);
            arrowhead.localScale = Vector3.one * distanceFromCam;
            arrowhead.position = stalk.position + -(stalk.forward * stalk.localScale.z);
            arrowhead.rotation = stalk.rotation;
        }

        public void SetVisible(bool newVisible)
        {
            // Cancelling first stops a pending fade-out from deactivating the arrow after it has
            // been shown again.
            LeanTween.cancel(arrowhead.gameObject);
            LeanTween.cancel(stalk.gameObject);
            if (newVisible)
            {
                gameObject.SetActive(true);
                // Fades ignore time scale so they run while the game is paused; showing takes 0.3
                // s and hiding 1 s.
                LeanTween.color(arrowhead.gameObject, arrowOnColor, 0.3f).setIgnoreTimeScale(true);
                LeanTween.color(stalk.gameObject, arrowOnColor, 0.3f).setIgnoreTimeScale(true);
            }
            else
            {
                LeanTween.color(arrowhead.gameObject, arrowOffColor, 1).setIgnoreTimeScale(true);
                LeanTween.color(stalk.gameObject, arrowOffColor, 1).setIgnoreTimeScale(true)
                    .setOnComplete(() => {
                    gameObject.SetActive(false);
                });
            }
        }
    }
}
