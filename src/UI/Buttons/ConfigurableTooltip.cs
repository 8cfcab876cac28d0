/*
 * Sets a tooltip's text with setLabel and activates it appearDelay seconds after showWithDelay
 * through a named Invoke. cancelShow both stops a pending show and hides the tooltip, so repeated
 * hover calls restart the delay.
 */
using JALNERO.Core.Common.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.Buttons
{
    public class ConfigurableTooltip : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public float appearDelay = 0.5f;

        public void Awake()
        {

        }
        
        

        public void setLabel(string newText)
        {
            label.text = newText;
        }

        public void showWithDelay()
        {
            cancelShow();
            Invoke("show", appearDelay);
        }
        public void show()
        {
            gameObject.SetActive(true);
        }

        public void cancelShow()
        {
            CancelInvoke("show");
            gameObject.SetActive(false);
        }
    }
}
