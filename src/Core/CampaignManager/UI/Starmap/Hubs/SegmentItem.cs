/*
 * Animates the fill amount of one UI image toward a target, snaps it once it is close, and hides
 * the image after it empties to zero. The owner must call update each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.Core.CampaignManager.UI.Starmap.Hubs
{
    public class SegmentItem
    {
        private Image image;
        private bool active;
        public float targetChunkSize;
        private bool targetReached = true;

        public SegmentItem(Image image)
        {
            this.image = image;
        }

        /// <summary>
        /// With immediate the fill is set at once; otherwise update eases toward the target,
        /// clockwise for a positive target and counter-clockwise when emptying to zero.
        /// </summary>
        public void setChunkSize(float newChunkSize, bool immediate = false)
        {
            targetChunkSize = newChunkSize;

            if (immediate)
            {
                image.fillAmount = newChunkSize;
                targetReached = true;
            }
            else
            {
                targetReached = false;
                image.fillClockwise = targetChunkSize > 0;
            }
        }

        public void setActive(bool newActive)
        {
            active = newActive;
            if (image.gameObject.activeSelf != newActive)
            {
                image.gameObject.SetActive(newActive);
            }
        }

        public void update()
        {
            if(active && !targetReached)
            {
                // Each frame the fill moves deltaTime times 5 of the remaining gap: from 0 toward
                // 1 at a deltaTime of 0.02 it reaches 0.1, and it snaps to the target once within
                // 0.01.
                image.fillAmount = Mathf.Lerp(image.fillAmount, targetChunkSize, Time.deltaTime * 5);
                if(Mathf.Abs(image.fillAmount - targetChunkSize) < 0.01f)
                {
                    image.fillAmount = targetChunkSize;
                    targetReached = true;
                    if(targetChunkSize == 0)
                    {
                        setActive(false);
                    }
                }
            }
        }
    }
}
