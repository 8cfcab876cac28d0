using JALNERO.Export;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// Flickers a value between flickerMin and flickerMax (read by beams and engine billboards for
    /// their size) and eases a shared alpha towards sharedAlphaTarget (set by the engines on and
    /// off). Purely visual: it draws its randomness from its own generator, not from the game's.
    /// </summary>
    public class Flicker : MonoBehaviour
    {
        public FlickerInfo flickerInfo = new FlickerInfo();

        public float flickerValue = 1f;
        public float sharedAlphaTarget = 1f;
        public float sharedAlpha = 1f;

        private System.Random visualRandom;

        void Awake()
        {
            visualRandom = new System.Random(GetInstanceID());
            flickerValue = flickerInfo.flickerStart;
        }

        void Update()
        {
            if (visualRandom == null)
            {
                visualRandom = new System.Random(GetInstanceID());
            }

            float low = Mathf.Min(flickerInfo.flickerMin, flickerInfo.flickerMax);
            float high = Mathf.Max(flickerInfo.flickerMin, flickerInfo.flickerMax);
            float target = low + (float)visualRandom.NextDouble() * (high - low);

            // flickerRate and sharedAlphaRate are the share of the remaining way moved each frame.
            flickerValue = Mathf.Lerp(flickerValue, target, Mathf.Clamp01(flickerInfo.flickerRate));
            sharedAlpha = Mathf.Lerp(sharedAlpha, sharedAlphaTarget, Mathf.Clamp01(flickerInfo.sharedAlphaRate));
        }
    }
}
