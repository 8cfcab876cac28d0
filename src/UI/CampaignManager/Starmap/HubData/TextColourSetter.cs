/*
 * Sets the colour of the text on this object, using a TextMeshPro text if there is one, otherwise
 * a legacy UI Text, and doing nothing when neither is found.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class TextColourSetter : MonoBehaviour
    {
        public void setColour(Color c)
        {
            TextMeshProUGUI tmpText = gameObject.GetComponent<TextMeshProUGUI>();
            if (tmpText != null)
            {
                tmpText.color = c;
            }
            else
            {
                Text legacyText = gameObject.GetComponent<Text>();
                if (legacyText != null)
                    legacyText.color = c;
            }
        }
    }
}
