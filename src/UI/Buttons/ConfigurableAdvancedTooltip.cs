/*
 * Keeps a tooltip panel attached to one side of a target RectTransform. Every LateUpdate it
 * re-places the panel, and it flips to the opposite side when the panel's outer edge leaves the
 * screen. init must run first, because it caches the tooltip's own RectTransform and the target
 * that LateUpdate reads, and it resets the side to preferredPosition. Each frame checks for a
 * flip, then moves the panel using the side's pivot and spacing direction, then shows only the
 * arrow that matches the side. Showing is delayed through a named Invoke that cancelShow can stop.
 */
using JALNERO.Core.Common.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events;

namespace JALNERO.UI.Buttons
{
    public class ConfigurableAdvancedTooltip : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public float appearDelay = 0.5f;

        public Positioning positioningMode;
        public MyPosition preferredPosition;
        /// <summary>
        /// Side actually in use; it starts from preferredPosition in init and is changed only by
        /// checkForPositionSwap.
        /// </summary>
        public MyPosition currentPosition;
        public RectTransform targetObject;
        public Camera camera;
        public float spacing = 4;
        private RectTransform myRectTransform;

        /// <summary>
        /// Normalized pivots that put the tooltip's edge nearest the target on the anchor point
        /// computed in updatePosition; every MyPosition value needs an entry or the lookup throws.
        /// </summary>
        private Dictionary<MyPosition, Vector3> pivotPositions = new Dictionary<MyPosition, Vector3>()
        {
            {MyPosition.Above, new Vector3(0.5f, 0, 0) },  //tooltip above object: pivot should be at bottom center
            {MyPosition.Below, new Vector3(0.5f, 1, 0) },  //tooltip below object: pivot should be at top center
            {MyPosition.ToTheLeft, new Vector3(1f, 0.5f, 0) }, //tooltip to the left of object: pivot should be at center right
            {MyPosition.ToTheRight, new Vector3(0, 0.5f, 0) }   //tooltip to the right of object: pivot should be at center left
        };

        /// <summary>
        /// Unit directions scaled by spacing in updatePosition; with spacing 4, Above adds (0, -4,
        /// 0) to the anchor point.
        /// </summary>
        private Dictionary<MyPosition, Vector3> spacingPositions = new Dictionary<MyPosition, Vector3>()
        {
            {MyPosition.Above, new Vector3(0, -1, 0) },  //tooltip above object: spacing should be -up (meaning it gets lower)
            {MyPosition.Below, new Vector3(0, 1, 0) },  //tooltip below object: spacing should be up
            {MyPosition.ToTheLeft, new Vector3(-1, 0, 0) }, //tooltip to the left of object: spacing should be left
            {MyPosition.ToTheRight, new Vector3(1, 0, 0) }   //tooltip to the right of object: spacing should be right
        };

        /// <summary>
        /// Indexed by updateArrows as 3 for Above, 1 for Below, 2 for ToTheLeft and 0 for
        /// ToTheRight; only the matching entry stays active.
        /// </summary>
        public List<GameObject> arrows = new List<GameObject>();

        /// <summary>
        /// Reused buffer that GetWorldCorners fills in bottom-left, top-left, top-right,
        /// bottom-right order.
        /// </summary>
        private Vector3[] targetObjectCorners = new Vector3[4];

        private int _arrowToKeepActive;

        public enum MyPosition
        {
            Above, Below, ToTheLeft, ToTheRight
        }

        public enum Positioning
        {
            AsPlaced, ManagedVertical, ManagedHorizontal
        }

        /// <summary>
        /// Falls back to the main camera when none is assigned in the inspector.
        /// </summary>
        public void Awake()
        {
            if (camera == null)
            {
                camera = Camera.main;
            }
        }


        /// <summary>
        /// Expects a component implementing IAcceptsData on this same object to receive the data,
        /// or the call throws. It positions the panel once right away, so the panel is placed
        /// before the first LateUpdate.
        /// </summary>
        public void init(RectTransform target, object data)
        {
            currentPosition = preferredPosition;
            gameObject.GetComponent<IAcceptsData>().init(data);
            myRectTransform = (RectTransform)transform;
            targetObject = target;
            updatePosition();
        }

        public void setLabel(string newText)
        {
            label.text = newText;
        }

        /// <summary>
        /// Cancelling first restarts the timer, so repeated calls never stack and the panel appears
        /// appearDelay seconds after the last call.
        /// </summary>
        public void showWithDelay()
        {
            cancelShow();
            Invoke("show", appearDelay);
        }
        public void show()
        {
            gameObject.SetActive(true);
        }

        public void cancelShow()
        {
            CancelInvoke("show");
            gameObject.SetActive(false);
        }


        /// <summary>
        /// The swap check runs before positioning so a flip takes effect in the same frame, and
        /// arrows are updated last so they match the final side.
        /// </summary>
        public void LateUpdate()
        {
            checkForPositionSwap();
            updatePosition();
            updateArrows();
        }

        /// <summary>
        /// Sets the pivot for the current side and places that pivot at the midpoint of the
        /// target's facing edge, offset by spacing. For ToTheRight, corners 2 and 3 form the
        /// target's right edge, and their midpoint plus (1, 0, 0) * spacing becomes the position of
        /// the tooltip's center-left pivot.
        /// </summary>
        public void updatePosition()
        {
            myRectTransform.pivot = pivotPositions[currentPosition];
            targetObject.GetWorldCorners(targetObjectCorners);

            switch (currentPosition)
            {
                case MyPosition.Above:
                    myRectTransform.position = Vector3.Lerp(targetObjectCorners[1], targetObjectCorners[2], 0.5f) + spacingPositions[currentPosition] * spacing;
                    break;
                case MyPosition.Below:
                    myRectTransform.position = Vector3.Lerp(targetObjectCorners[0], targetObjectCorners[3], 0.5f) + spacingPositions[currentPosition] * spacing;
                    break;
                case MyPosition.ToTheLeft:
                    myRectTransform.position = Vector3.Lerp(targetObjectCorners[0], targetObjectCorners[1], 0.5f) + spacingPositions[currentPosition] * spacing;
                    break;
                case MyPosition.ToTheRight:
                    myRectTransform.position = Vector3.Lerp(targetObjectCorners[2], targetObjectCorners[3], 0.5f) + spacingPositions[currentPosition] * spacing;
                    break;
            }
        }

        /// <summary>
        /// Maps the side to one arrow index and toggles the arrows so only that one is active; an
        /// index at or past arrows.Count leaves every arrow off.
        /// </summary>
        public void updateArrows()
        {
            
            
            
            //check for changes
            switch (currentPosition)
            {
                case MyPosition.Above:
                    _arrowToKeepActive = 3;
                   
                    break;
                case MyPosition.Below:
                    _arrowToKeepActive = 1;
                   
                    break;
                case MyPosition.ToTheLeft:
                    _arrowToKeepActive = 2;
                    
                    break;
                case MyPosition.ToTheRight:
                    _arrowToKeepActive = 0;
                    

                    break;
            }


            //set active states
            for (int i = 0; i < arrows.Count; i++)
            {
                // SetActive is called only when the state differs, avoiding redundant activation
                // every frame.
                if (i == _arrowToKeepActive)
                    {
                    if (arrows[i].activeSelf == false)
                    {
                        arrows[i].SetActive(true);
                    }
                }
                else
                {
                    if (arrows[i].activeSelf == true)
                    {
                        arrows[i].SetActive(false);
                    }
                }
            }

        }


        /// <summary>
        /// Kept as members so the per-frame check reuses them instead of allocating.
        /// </summary>
        Vector3[] myWorldCorners = new Vector3[4];
        Vector3 myWorldPointToCheck;
        Vector2 myWorldPointToCheckScreenPoint;
        public void checkForPositionSwap()
        {
            myRectTransform.GetWorldCorners(myWorldCorners);

            // Picks the midpoint of the tooltip's edge farthest from the target.
            switch (currentPosition)
            {
                case MyPosition.Above:
                    myWorldPointToCheck = Vector3.Lerp(myWorldCorners[1], myWorldCorners[2], 0.5f);
                    break;
                case MyPosition.Below:
                    myWorldPointToCheck = Vector3.Lerp(myWorldCorners[0], myWorldCorners[3], 0.5f);
                    break;
                case MyPosition.ToTheLeft:
                    myWorldPointToCheck = Vector3.Lerp(myWorldCorners[0], myWorldCorners[1], 0.5f);
                    break;
                case MyPosition.ToTheRight:
                    myWorldPointToCheck = Vector3.Lerp(myWorldCorners[2], myWorldCorners[3], 0.5f);
                    break;
            }

            myWorldPointToCheckScreenPoint = camera.WorldToScreenPoint(myWorldPointToCheck);

            // Flips to the opposite side when the checked point passes the matching screen bound.
            // init restores preferredPosition, and otherwise only another overflow flips it back.
            switch (currentPosition)
            {
                case MyPosition.Above:
                    if (myWorldPointToCheck.y > Screen.height)
                    {
                        currentPosition = MyPosition.Below;
                    }
                    break;
                case MyPosition.Below:
                    if (myWorldPointToCheck.y < 0)
                    {
                        currentPosition = MyPosition.Above;
                    }
                    break;
                case MyPosition.ToTheLeft:
                    if (myWorldPointToCheck.x < 0)
                    {
                        currentPosition = MyPosition.ToTheRight;
                    }
                    break;
                case MyPosition.ToTheRight:
                    if (myWorldPointToCheck.x > Screen.width)
                    {
                        currentPosition = MyPosition.ToTheLeft;
                    }
                    break;
            }

        }

        






    }
}
