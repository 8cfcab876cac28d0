/*
 * Once after each enable, resizes targetContainer so its width equals innerContainerToMatch's
 * laid-out width plus the margins between the container and viewport edges, capped at maxWidth.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.DF.Core.UI.Utility
{
    public class WidthController : MonoBehaviour
    {
        public RectTransform targetContainer;
        public RectTransform targetViewport;
        public RectTransform innerContainerToMatch;
        public float maxWidth;

        private float widthDifference;

        private bool justEnabled;

        public void OnEnable()
        {
            justEnabled = true;
        }

        public void LateUpdate()
        {
            if(justEnabled)
            {
                // Forces layout now so the inner width read below is current.
                LayoutRebuilder.ForceRebuildLayoutImmediate(innerContainerToMatch);
                Vector3[] corners = new Vector3[4];
                Vector3[] viewport_corners = new Vector3[4];

                targetContainer.GetWorldCorners(corners);
                targetViewport.GetWorldCorners(viewport_corners);
                Vector3[] cornersLocal = new Vector3[4];
                Vector3[] viewport_cornersLocal = new Vector3[4];

                for (int i = 0; i < 4; i++)
                {
                    cornersLocal[i] = targetContainer.InverseTransformPoint(corners[i]);
                    viewport_cornersLocal[i] = targetContainer.InverseTransformPoint(viewport_corners[i]);
                }
                // Corners 0 and 3 are bottom-left and bottom-right, and each term is the gap on
                // one side. Example: container edges at -200 and 200 with viewport edges at -180
                // and 170 give 20+30 = 50, so an inner width of 600 asks for 650.
                widthDifference = (Mathf.Abs(cornersLocal[0].x) - Mathf.Abs(viewport_cornersLocal[0].x)) + (Mathf.Abs(cornersLocal[3].x) - Mathf.Abs(viewport_cornersLocal[3].x));
                float newWidth = innerContainerToMatch.rect.width + widthDifference;
                targetContainer.sizeDelta = new Vector2(Mathf.Min(newWidth,maxWidth), targetContainer.sizeDelta.y);
                justEnabled = false;
            }
        }
    }
}
