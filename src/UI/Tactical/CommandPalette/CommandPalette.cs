/*
 * Shows or hides the tactical order and module panels whenever the ship selection changes. Start
 * caches the match state, subscribes updateStates to SelectionChange and runs it once, and
 * OnDestroy removes the subscription. When both panels end up hidden, commandContainerOff is shown
 * instead.
 */
using System.Linq;
using UnityEngine;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.Tactical.CommandPalette
{
    class CommandPalette : MonoBehaviour
    {
        public GameObject commandContainerOff;

        public Orders commandContainer;

        public JALNERO.UI.Tactical.Modules.ModulePanelController moduleContainer;

        public GameObject shipControlsContainer;

        State state;

        void Start()
        {
            state = Service<SupervisorService>.GetInstance().match.state;
            Service<SupervisorService>.GetInstance().events.SelectionChange += updateStates;

            updateStates(null, null);
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.SelectionChange -= updateStates;
        }

        public void updateStates(System.Object sender, GameEventArgs e)
        {
            // The panels appear only if at least one selected ship belongs to the local player's
            // faction. A selection made up only of other factions' ships, or an empty selection,
            // hides both.
            if (JALNERO.Core.ShipSelection.selectedShipOps.Count(x => x.databaseShip.shipStock.getFaction() == state.factionStates.localPlayerFaction) > 0)
            {
                commandContainer.gameObject.SetActive(true);
                commandContainer.updateStates(null, e);
                // The module panel stays hidden when updateList returns zero.
                moduleContainer.gameObject.SetActive(moduleContainer.updateList(null, e) > 0);
            }
            else
            {
                commandContainer.gameObject.SetActive(false);
                moduleContainer.gameObject.SetActive(false);
            }

            commandContainerOff.SetActive(!commandContainer.gameObject.activeSelf && !moduleContainer.gameObject.activeSelf);
        }
    }
}
