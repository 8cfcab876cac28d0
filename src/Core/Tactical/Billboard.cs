using JALNERO.Export;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// A sprite that faces the camera (engine glows and similar). Its alpha eases towards
    /// alphaTarget; an attached Flicker scales it. Headless nothing is drawn; only the pose, scale
    /// and a lens flare's brightness follow.
    /// </summary>
    public class Billboard : MonoBehaviour
    {
        public BillboardInfo billboardInfo = new BillboardInfo();

        public float alphaTarget = 0f;
        public float alpha = 0f;

        public Flicker flicker;

        private Camera viewedFrom;

        public void setCamera(Camera c)
        {
            viewedFrom = c;
        }

        void LateUpdate()
        {
            alpha = Mathf.Lerp(alpha, alphaTarget, Mathf.Clamp01(billboardInfo.alphaRate));

            float flickerScale = 1f;
            float flickerAlpha = 1f;
            if (flicker != null)
            {
                flickerScale = flicker.flickerValue;
                flickerAlpha = flicker.sharedAlpha;
            }

            transform.localScale = Vector3.one * (billboardInfo.scale * flickerScale);

            if (billboardInfo.useBillboard)
            {
                if (viewedFrom == null)
                {
                    viewedFrom = Camera.main;
                }
                if (viewedFrom != null)
                {
                    transform.rotation = viewedFrom.transform.rotation;
                }
            }

            if (billboardInfo.lensFlare != null && billboardInfo.setFlareFromAlpha)
            {
                billboardInfo.lensFlare.brightness = alpha * flickerAlpha;
            }
        }
    }
}
