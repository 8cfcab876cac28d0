/*
 * Command palette page for hangars. launchButton sets the current selection to launch and
 * refreshes the page, and allOff clears every button's overlays. It subscribes updateStates to
 * CommandPaletteUpdate in Awake and unsubscribes in OnDestroy.
 */
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.Tactical.CommandPalette
{
    class Hangars : PalettePageBase
    {
        private void Awake()
        {
            Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate += updateStates;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate -= updateStates;
        }

        public void launchButton()
        {
            JALNERO.Core.ShipSelection.setLaunch();
            updateStates(null, null);
        }

        public void allOff()
        {
            foreach (CommandPaletteButton btn in buttons.Values)
                btn.turnOff();
        }
    }
}
