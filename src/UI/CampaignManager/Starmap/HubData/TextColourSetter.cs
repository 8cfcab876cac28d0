using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class TextColourSetter : MonoBehaviour
    {
        /// <summary>
        /// Prefers a TextMeshPro label and falls back to a legacy Text; if the object has neither,
        /// the call does nothing.
        /// </summary>
        public void setColour(Color c)
        {
            TextMeshProUGUI text1 = gameObject.GetComponent<TextMeshProUGUI>();
            if (text1 != null)
            {
                text1.color = c;
            }
            else
            {
                Text text2 = gameObject.GetComponent<Text>();
                if (text2 != null)
                    text2.color = c;
            }
        }
    }
}
