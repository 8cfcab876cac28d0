using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.SystemMenus
{
    /// <summary>
    /// The system menu (new game, options and so on): shows one menu page per state. The
    /// operating mode says where the menu runs: in the game, or in an editor, where some options
    /// (the language) are locked.
    /// </summary>
    public class SystemMenuController : MonoBehaviour
    {
        public enum OperatingMode { Game, Editor }

        public enum States { Main, NewGame }

        [Serializable]
        public class StatePage
        {
            public States state;
            public GameObject page;
        }

        public OperatingMode operatingMode = OperatingMode.Game;
        public List<StatePage> pages = new List<StatePage>();

        /// <summary>
        /// Shows the page of the state and hides the other pages.
        /// </summary>
        public void setState(States newState)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                if (pages[i].page != null)
                {
                    pages[i].page.SetActive(pages[i].state == newState);
                }
            }
        }
    }
}
