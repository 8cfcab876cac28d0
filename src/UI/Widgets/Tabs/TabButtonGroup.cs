using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.Widgets.Tabs
{
    /// <summary>
    /// A row of tab buttons, each showing one panel. A tab counts as enabled while its button is
    /// active. The tab the player picks by hand becomes the preferred tab, which callers reselect
    /// when the content changes (for example another star system) and it is still offered.
    /// </summary>
    public class TabButtonGroup : MonoBehaviour
    {
        [Serializable]
        public class Tab
        {
            public string name;
            public GameObject button;
            public GameObject panel;
            /// <summary>
            /// Optional marker shown on the button while its tab is selected.
            /// </summary>
            public GameObject selectedIndicator;
        }

        public List<Tab> tabs = new List<Tab>();

        /// <summary>
        /// Name of the tab the player last chose; empty until then.
        /// </summary>
        public string preferredTab = "";

        private string selectedTab;

        /// <summary>
        /// For the tab buttons' click: selects the tab and remembers it as the player's choice.
        /// </summary>
        public void selectTab(string tabName)
        {
            activateTab(tabName, true);
        }

        /// <summary>
        /// Shows the named tab's panel and hides the others. setAsPreferred records it as the
        /// player's choice; code that switches tabs for its own reasons passes false. An unknown
        /// name changes nothing.
        /// </summary>
        public void activateTab(string tabName, bool setAsPreferred)
        {
            if (findTab(tabName) == null)
            {
                Debug.LogWarning("TabButtonGroup: no tab named '" + tabName + "'");
                return;
            }

            for (int i = 0; i < tabs.Count; i++)
            {
                bool on = tabs[i].name == tabName;
                if (tabs[i].panel != null)
                {
                    tabs[i].panel.SetActive(on);
                }
                if (tabs[i].selectedIndicator != null)
                {
                    tabs[i].selectedIndicator.SetActive(on);
                }
            }

            selectedTab = tabName;
            if (setAsPreferred)
            {
                preferredTab = tabName;
            }
        }

        public bool PreferredTabIsAvailable()
        {
            Tab tab = findTab(preferredTab);
            return tab != null && isEnabled(tab);
        }

        public bool PreferredTabIsSelected()
        {
            return !string.IsNullOrEmpty(preferredTab) && selectedTab == preferredTab;
        }

        public void SelectFirstEnabledTab()
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                if (isEnabled(tabs[i]))
                {
                    activateTab(tabs[i].name, false);
                    return;
                }
            }
        }

        public void SelectPreferredTab()
        {
            if (PreferredTabIsAvailable())
            {
                activateTab(preferredTab, false);
            }
        }

        private Tab findTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName))
            {
                return null;
            }
            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].name == tabName)
                {
                    return tabs[i];
                }
            }
            return null;
        }

        private static bool isEnabled(Tab tab)
        {
            return tab.button == null || tab.button.activeSelf;
        }
    }
}
