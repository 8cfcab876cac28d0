/*
 * Tints the Image on this object to a given colour but keeps its current alpha; objects without an
 * Image are left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class ImageColourSetter : MonoBehaviour
    {
        public void setColour(Color c)
        {
            Image i = gameObject.GetComponent<Image>();
            if (i != null)
            {
                i.color = new Color(c.r, c.g, c.b, i.color.a);
            }
        }
    }
}
