/*
 * Base for command palette pages. Each time the page is enabled it gathers its
 * CommandPaletteButton children into buttons, keyed by GameObject name, and then calls the virtual
 * updateStates, which does nothing here.
 */
using JALNERO.Core.Events.Args;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.Tactical.CommandPalette
{
    class PalettePageBase : MonoBehaviour
    {
        public Dictionary<string, CommandPaletteButton> buttons = new Dictionary<string, CommandPaletteButton>();

        void OnEnable()
        {
            findButtons();
            updateStates(null, null);
        }

        public void findButtons()
        {
            // The dictionary is filled only once, while it is empty; duplicate child names would
            // make Add throw.
            if (buttons.Count == 0)
            {
                CommandPaletteButton[] btns = gameObject.GetComponentsInChildren<CommandPaletteButton>();
                for (int i = 0; i < btns.Length; i++)
                {
                    buttons.Add(btns[i].name, btns[i]);
                }
            }
        }

        public virtual void updateStates(System.Object sender, GameEventArgs e)
        {

        }
    }
}
