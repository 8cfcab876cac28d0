using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.Core.Common.UI
{
    /// <summary>
    /// A fill bar: the value is the filled fraction (0..1) of the bar image, and the bar is tinted
    /// by the bar colour scale for that fraction.
    /// </summary>
    public class BarController : MonoBehaviour
    {
        public Image bar;
        public Bars barType = Bars.Hull;
        public bool colourByValue = true;

        private float value;

        public void setValue(float newValue)
        {
            value = Mathf.Clamp01(newValue);
            if (bar != null)
            {
                bar.fillAmount = value;
                if (colourByValue)
                {
                    bar.color = Colors.getBarColor(value, barType);
                }
            }
        }
    }
}
