/*
 * Shows one shipyard's active build order: the progress bar, turns remaining, ship count and icon,
 * the protomatter instant-complete button, and low-power indicators. init reads everything from
 * the shipyard each time it is called. The two button handlers change the build order, fire
 * shipyard and starmap events, and call back into the list controller. The controller's
 * selectShipyard then calls init again or switches to the design list. Optional widgets may be
 * left unassigned, and each is null-checked before use.
 */
using JALNERO.Core;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Buttons;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Shipyard
{
    /// <summary>
    /// Controls the in progress construction, for campaign/strategic shipyards.
    /// </summary>
    public class UnderConstructionController : MonoBehaviour
    {
        public Image buildingProgress;

        public ShipyardList.ShipyardListController shipyardListController;

        public TextMeshProUGUI buildOrderOverallProgress;
        public TextMeshProUGUI currentShipTurnsRemaining, overallTurnsRemaining;
        public Image shipIcon;
        public GameObject lowPowerOverlayIcon;
        public GameObject lowPowerMessage;
        public GameObject hideWhenLowPower;

        public ConfigurableButton useProtomatterButton;

        public bool amInShipyardScreen = true;

        private IShipyard selectedShipyard;
        private State state;

        public LocalizedStringTable strategicStringTable;

        public void init(IShipyard selectedShipyard)
        {
            // Compared before the field is overwritten: a different shipyard snaps the bar to its
            // value, while the same shipyard animates from the current fill.
            bool isNewInit = (this.selectedShipyard != selectedShipyard);
            state = Service<SupervisorService>.GetInstance().match.state;

            this.selectedShipyard = selectedShipyard;

            float turnProgress = selectedShipyard.getTurnProgressAmount();
            float targetValue;
            // While build progress is below one turn's amount, the bar shows progress plus a
            // quarter of a turn; for example, progress 0.1 with a turn amount of 0.2 gives 0.15.
            // Otherwise the real progress is shown.
            if (selectedShipyard.getBuildProgress() < turnProgress )
            {
                targetValue = selectedShipyard.getBuildProgress() + (selectedShipyard.getTurnProgressAmount() * 0.25f);
            }
            else
            {
                targetValue = selectedShipyard.getBuildProgress();
            }

            if (isNewInit)
            {
                buildingProgress.fillAmount = targetValue;
            }
            else
            {
                // LeanTween interpolates over one second with an ease-out curve, writing each
                // value to the fill.
                LeanTween.value(this.gameObject, buildingProgress.fillAmount, targetValue, 1f).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float val) =>
                {
                    buildingProgress.fillAmount = val;
                });
            }

            currentShipTurnsRemaining.text = selectedShipyard.getBuildTurnsRemaining().ToString();
            if (overallTurnsRemaining != null)
            {
                overallTurnsRemaining.text = selectedShipyard.getBuildTurnsRemainingOverall().ToString();
            }

            if (buildOrderOverallProgress != null)
            {
                // Shows which ship of the order is in production; with 5 ordered and 3 remaining,
                // 5 - (3 - 1) gives 3/5.
                buildOrderOverallProgress.text = (selectedShipyard.getBuildOrderInitialCount() - (selectedShipyard.getBuildOrderRemainingCount()-1)).ToString() + "/" + selectedShipyard.getBuildOrderInitialCount().ToString();
            }

            if ( shipIcon != null )
            {
                shipIcon.sprite = selectedShipyard.getBuildOrder().getBuildShipData().renderedSprite;                
            }

            if (amInShipyardScreen)
            {
                // Creates a loadout from the build order's preset data and selects it in the
                // shipyard UI.
                Service<ShipyardUIService>.GetInstance().selectShip(state.loadoutManager.Create(selectedShipyard.getBuildOrder().getShipPresetData()));
            }


            // Each localized string falls back to its English default when the table has no entry
            // for the key.
            StringTableEntry entry = strategicStringTable.GetTable().GetEntry("completeInstantly");
            string instantCompleteDefault = "Complete instantly";
            if (entry != null)
            {
                instantCompleteDefault = entry.LocalizedValue;
            }

            entry = strategicStringTable.GetTable().GetEntry("insufficientProtomatter");
            string insufficientProtomatterString = "insufficient protomatter";
            if (entry != null)
            {
                insufficientProtomatterString = entry.LocalizedValue;
            }

            int protomatterCost = selectedShipyard.getBuildProtomatterCost();
            useProtomatterButton.setText(protomatterCost.ToString());

            // The button is enabled only when the faction's protomatter covers the cost, and an
            // equal amount is enough. Otherwise the button is disabled and its tooltip adds the
            // shortage text.
            if (protomatterCost <= Service<SupervisorService>.GetInstance().match.state.factionStates.getProtomatter(selectedShipyard.getFaction().factionId))
            {
                useProtomatterButton.button.interactable = true;
                useProtomatterButton.setTooltip(instantCompleteDefault, true);
            }
            else
            {
                useProtomatterButton.button.interactable = false;
                useProtomatterButton.setTooltip(instantCompleteDefault + " (" + insufficientProtomatterString + ")", true);
            }

            // Low power shows the overlay icon and the message and hides the normal content; each
            // of the three is optional.
            if (!selectedShipyard.hasEnoughPowerForBuild())
            {
                if (lowPowerOverlayIcon != null)
                {
                    lowPowerOverlayIcon.SetActive(true);
                }
                if (hideWhenLowPower != null)
                {
                    hideWhenLowPower.SetActive(false);
                }
                if (lowPowerMessage != null)
                {
                    lowPowerMessage.SetActive(true);
                }
            }
            else
            {
                if (lowPowerOverlayIcon != null)
                {
                    lowPowerOverlayIcon.SetActive(false);
                }
                if (hideWhenLowPower != null)
                {
                    hideWhenLowPower.SetActive(true);
                }
                if (lowPowerMessage != null)
                {
                    lowPowerMessage.SetActive(false);
                }
            }
        }

        public void protomatterButtonHandler()
        {
            int protomatterCost = selectedShipyard.getBuildProtomatterCost();
            // The cost is read again and subtracted from the protomatter of the shipyard's own
            // faction before the build is completed.
            state.factionStates.setProtomatter(selectedShipyard.getFaction().factionId, state.factionStates.getProtomatter(selectedShipyard.getFaction().factionId) - protomatterCost);
            
            // Progress is filled before updateBuildOrder, which returns the resulting ship stock
            // or null.
            selectedShipyard.completeBuildProgress();
            ShipStock shipStock = selectedShipyard.updateBuildOrder();

            // Only ships of the local player's faction raise a ship-built notification and a
            // starmap new-ship event. The notification is created through its constructor, and the
            // result is not stored.
            if (shipStock != null && shipStock.getFaction() == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
            {
                new Core.Campaign.Notifications.Notification(shipStock.getFaction(), shipStock.getLocation(), Core.Campaign.Notifications.NotificationController.NotificationType.ShipBuilt, Service<SupervisorService>.GetInstance().match.state, null, shipStock);
                Service<SupervisorService>.GetInstance().events.FireStarmapNewShip(shipStock);
            }

            // Fired after every instant completion, so ShipyardListController, which listens to
            // this event, rebuilds its list.
            Service<SupervisorService>.GetInstance().events.FireShipyardBuildStart(selectedShipyard);

            // Reselecting makes the list controller either call init again for a remaining order
            // or switch back to the design list.
            if (amInShipyardScreen && shipyardListController != null)
            {
                shipyardListController.selectShipyard(selectedShipyard);
            }
        }

        public void cancelButtonHandler()
        {
            // After cancelling, the reselection shows whichever panel matches the shipyard's new
            // state. The build-start and hub-change events then notify the rest of the UI at the
            // shipyard's location.
            selectedShipyard.cancelBuildOrder();
            if (shipyardListController != null)
            {
                shipyardListController.selectShipyard(selectedShipyard);
            }

            Service<SupervisorService>.GetInstance().events.FireShipyardBuildStart(selectedShipyard);
            Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(selectedShipyard.getLocation());
        }
    }
}
