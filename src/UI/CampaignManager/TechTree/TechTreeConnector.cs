/*
 * Draws a line from a parent tech tree item down to a child item. init looks up the parent
 * CanvasScaler once, reuses it afterwards, and reads its scale. updatePosition then converts the
 * world-space gap between the two items into canvas units. From that gap it picks a straight or
 * bent line, mirrors the line when the parent lies left of the child, and sizes and places the
 * connector at the child.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.TechTree
{
    public class TechTreeConnector : MonoBehaviour
    {
        public RectTransform rt;
        public GameObject lineWithBend;
        public GameObject lineStraight;

        public TechTreeUIItem parentItem;
        RectTransform parentRt;
        public TechTreeUIItem childItem;

        CanvasScaler canvasScaler;
        bool canvasScaleFound;
        /// <summary>
        /// Local scale of the CanvasScaler's transform, or 1,1 when none is found; dividing by it
        /// turns world distances into canvas units.
        /// </summary>
        public Vector2 scale;
        float parentHeight;
        float xDifference;
        private Vector3 normalScale = new Vector3(1f,1f,1f);
        private Vector3 mirroredScale = new Vector3(-1f, 1f, 1f);

        public void init(TechTreeUIItem parentItem, TechTreeUIItem childItem)
        {
            this.parentItem = parentItem;
            this.childItem = childItem;

            if (canvasScaler == null)
            {
                canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
            }

		    if(canvasScaler != null)
            {
                canvasScaleFound = true;
            }
            else
            {
                canvasScaleFound = false;
            }

            if (canvasScaleFound)
            {
                this.scale = canvasScaler.transform.localScale;
            }
            else
            {
                this.scale = new Vector2(1,1);
            }

            updatePosition();
        }

        public void updatePosition()
        {
            if (parentRt == null)
            {
                parentRt = parentItem.GetComponent<RectTransform>();
            }

            parentHeight = parentRt.sizeDelta.y;

            // Example: a parent at x 300 and a child at x 200 with scale 0.5 give 200 canvas
            // units, so the bent line is used.
            xDifference = ((parentItem.transform.position.x - childItem.transform.position.x) / scale.x);
            // Gaps under 16 units count as vertical: the width is zeroed and only the straight
            // line shows.
            if (Mathf.Abs(xDifference) < 16)
            {
                xDifference = 0;
                if (lineWithBend.activeSelf || !lineStraight.activeSelf)
                {
                    lineWithBend.SetActive(false);
                    lineStraight.SetActive(true);
                }
            }
            else
            {
                if (!lineWithBend.activeSelf || lineStraight.activeSelf)
                {
                    lineWithBend.SetActive(true);
                    lineStraight.SetActive(false);
                }
            }

            // A negative gap means the parent is left of the child; an x scale of -1 flips the
            // bent line to face that way.
            if (xDifference < 0)
            {
                if (rt.localScale != (Vector3)mirroredScale)
                {
                    rt.localScale = mirroredScale;
                }
            }
            else
            {
				if (rt.localScale != (Vector3)normalScale)
				{
                    rt.localScale = normalScale;
                }
            }

            // Height is the vertical gap minus the parent's own height, with y also divided by
            // scale.x: parent y 500, child y 300, scale 1 and height 80 give 120.
            rt.sizeDelta = new Vector2 (Mathf.Abs(xDifference), ((parentItem.transform.position.y - childItem.transform.position.y) / scale.x) - parentHeight);
            if (rt.position != childItem.transform.position)
            {
                rt.position = childItem.transform.position;
            }
        }
    }
}
