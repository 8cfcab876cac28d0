using UnityEngine;

namespace JALNERO.Core.Sys
{
    /// <summary>
    /// Switches a camera's post-processing effects on and off from the graphics options. Each
    /// effect is an object (e.g. a volume) that is active while the effect is on.
    /// </summary>
    public class PostProcessOptionsController : MonoBehaviour
    {
        public GameObject motionBlurEffect;
        public GameObject bloomEffect;

        public void applySettings(SystemOptions options)
        {
            if (motionBlurEffect != null)
            {
                motionBlurEffect.SetActive(options.motionBlur);
            }
            if (bloomEffect != null)
            {
                bloomEffect.SetActive(options.bloom);
            }
        }
    }
}
