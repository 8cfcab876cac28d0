using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI
{
    /// <summary>
    /// Switches between the manager's main panels; a tab is named by its panel's GameObject name
    /// (e.g. "Panel_Starmap").
    /// </summary>
    public class TabController : MonoBehaviour
    {
        public List<GameObject> panels = new List<GameObject>();

        /// <summary>
        /// Shows the panel of that name and hides the others. An unknown name changes nothing.
        /// </summary>
        public void activateTab(string panelName)
        {
            bool found = false;
            for (int i = 0; i < panels.Count; i++)
            {
                if (panels[i] != null && panels[i].name == panelName)
                {
                    found = true;
                }
            }
            if (!found)
            {
                Debug.LogWarning("TabController: no panel named '" + panelName + "'");
                return;
            }

            for (int i = 0; i < panels.Count; i++)
            {
                if (panels[i] != null)
                {
                    panels[i].SetActive(panels[i].name == panelName);
                }
            }
        }
    }
}
