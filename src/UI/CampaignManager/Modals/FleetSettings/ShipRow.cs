/*
 * One row of the fleet settings panel for a single ShipStock. It shows the ship's name, sprite,
 * rank and a hull bar, and turns the upgrade, refit, promote, scrap and reverse-engineer actions
 * on or off from funds, tech state, loadouts and location. Action handlers debit or credit the
 * local player faction's funds and change the ship. They then call the owning
 * FleetSettingsController to refresh rows and highlighting, and fire starmap events. Handlers that
 * open a dialog set the controller's overlayActive flag, which keeps OnPointerExit from clearing
 * the highlight; the matching confirm handlers clear it. init must run before anything else,
 * because state, ship and controller are assigned there.
 */
using JALNERO.Core;
using UnityEngine;
using JALNERO.Core.Data;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.Data.Ship;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine.EventSystems;
using JALNERO.Core.Events;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Tactical.Tutorial;

namespace JALNERO.UI.CampaignManager.Modals.FleetSettings
{
    public class ShipRow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        // COMMON

        public Image highlight;

        public Image shipImage;

        public TextMeshProUGUI shipName;

        public Image rank;

        public GameObject healthContainer;

        public Image health;

        /// <summary>
        /// These objects are targets of the moving-attention UI effects fired by the scrap and
        /// reverse-engineer confirmations.
        /// </summary>
        [Header("Targets for attention FX")]

        public GameObject reverseEngineerToolbarButton;

        public GameObject resourcesToolbarValue;

        [Header("Promotion")]
        public GameObject promoteButton;

        public GameObject promoteButtonOff;

        public GameObject promoteButtonOffMaxRankMsg;

        public TextMeshProUGUI promoteButtonValue;

        public GameObject promoteButtonOffValueContainer;

        public TextMeshProUGUI promoteButtonOffValue;

        // Upgrade

        [Header("Upgrade")]
        public GameObject upgradeButton;

        public GameObject upgradeButtonOff;

        public TextMeshProUGUI upgradeButtonValue;

        public GameObject upgradeButtonOffValueContainer;

        public TextMeshProUGUI upgradeButtonOffValue;

        // Refit

        [Header("Refit")]
        public GameObject refitButton;

        public GameObject refitButtonOff;

        public GameObject refitButtonShipMustBeRepaired;

        public GameObject refitButtonNoOtherLoadouts;

        public RefitSelectorController refitSelectorController;

        // Reverse engineer

        [Header("Reverse engineer")]
        public GameObject reverseEngineerContainer;

        public GameObject reverseEngineerButton;

        public TextMeshProUGUI reverseEngineerValue;

        public TextMeshProUGUI reverseEngineerCurrentCount;

        public TextMeshProUGUI reverseEngineerRequiredCount;

        public GameObject reverseEngineerButtonDialog;

        public TextMeshProUGUI reverseEngineerConfirmCurrentCount;

        public TextMeshProUGUI reverseEngineerConfirmNextCount;

        public TextMeshProUGUI reverseEngineerConfirmRequiredCount;

        public GameObject reverseEngineerConfirmAlreadyOnTechTree;

        // Scrap

        [Header("Scrap")]
        public GameObject scrapButton;

        public GameObject scrapButtonOff;

        public GameObject scrapButtonDialog;

        public TextMeshProUGUI scrapValue;

        public TextMeshProUGUI scrapConfirmValue;

        // LOGIC

        FleetSettingsController fleetSettingsController;

        ShipStock ship;

        State state;

        /// <summary>
        /// Stores the match state, the ship and the owning controller, then fills the row.
        /// </summary>
        public void init(ShipStock ship, FleetSettingsController fleetSettingsController)
        {
            this.state = Service<SupervisorService>.GetInstance().match.state;
            this.ship = ship;
            this.fleetSettingsController = fleetSettingsController;

            UpdateShipInfo();

        }

        /// <summary>
        /// Recomputes every visible part of the row from the current ship, tech and funds state, so
        /// it can be called again after any change.
        /// </summary>
        public void UpdateShipInfo()
        {

            ShipData shipGameData = ship.getGameData<ShipData>();

            shipName.text = ship.getName();
            shipImage.sprite = shipGameData.renderedSprite;
            rank.sprite = Service<IconService>.GetInstance().getRankIcon(ship.veterancyData.rankIndex);
            TechLevelData techLevelData = state.tech.GetForFaction(state.factionStates.localPlayerFaction, shipGameData.getPrefabName());
            // The reverse-engineer section is shown only when the ship type needs at least one
            // reverse-engineering step, the local faction has not unlocked it (level 0), and the
            // tech state allows it.
            if (shipGameData.reverseEngineeringTimes > 0 && techLevelData.level == 0 && state.tech.CanBeReverseEngineered(shipGameData))
            {
                reverseEngineerContainer.SetActive(true);
                reverseEngineerCurrentCount.text = techLevelData.reverseEngineeringProgress.ToString();
                reverseEngineerRequiredCount.text = shipGameData.reverseEngineeringTimes.ToString();
                reverseEngineerConfirmCurrentCount.text = techLevelData.reverseEngineeringProgress.ToString();
                // The confirm dialog previews the progress step. At progress 1 of 3 it shows 1, 2
                // and 3.
                reverseEngineerConfirmNextCount.text = (techLevelData.reverseEngineeringProgress + 1).ToString();
                reverseEngineerConfirmRequiredCount.text = shipGameData.reverseEngineeringTimes.ToString();
                reverseEngineerConfirmAlreadyOnTechTree.SetActive(state.tech.IsOnTechTree(shipGameData));
            } else
            {
                reverseEngineerContainer.SetActive(false);
            }

            // REFIT / UPGRADE

            if (!ship.getShipPreset().Matches(ship.GetLoadout().shipPresetData) &&  state.tech.PresetIsUnlocked(state.factionStates.localPlayerFaction, ship.GetLoadout().shipPresetData))
            {
                int upgradeCost = ship.GetRefitCost(ship.GetLoadout());
                // A cost exactly equal to available funds still enables the button.
                if (upgradeCost <= state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId))
                {
                    upgradeButton.SetActive(true);
                    upgradeButtonOff.SetActive(false);
                    upgradeButtonValue.text = upgradeCost.ToString();
                }
                else
                {
                    upgradeButton.SetActive(false);
                    upgradeButtonOff.SetActive(true);
                    upgradeButtonOffValueContainer.SetActive(true);
                    upgradeButtonOffValue.text = upgradeCost.ToString();
                }
            }
            else
            {
                // With no upgrade available, the disabled button shows no cost.
                upgradeButton.SetActive(false);
                upgradeButtonOff.SetActive(true);
                upgradeButtonOffValueContainer.SetActive(false);
            }


            // Having only one loadout for this ship type is checked before damage. The two reasons
            // are therefore never shown together, and the "no other loadouts" message wins.
            if (state.loadoutManager.GetLoadouts(ship.getPrefabName(), state.factionStates.localPlayerFaction).Count == 1)
            {
                // Logic to disable the button depending on loadout configs
                refitButton.SetActive(false);
                refitButtonOff.SetActive(true);
                refitButtonNoOtherLoadouts.SetActive(true);
                refitButtonShipMustBeRepaired.SetActive(false);
            }
            else if (ship.hasHullDamageOrIsMissingTurrets())
            {
                refitButton.SetActive(false);
                refitButtonOff.SetActive(true);
                refitButtonNoOtherLoadouts.SetActive(false);
                refitButtonShipMustBeRepaired.SetActive(true);
            }
            else
            {
                refitButton.SetActive(true);
                refitButtonOff.SetActive(false);
            }

            // PROMOTE

            if (!ship.IsMaxRank())
            {
                // The promote cost is the next rank's cost, compared with funds in the same way as
                // the upgrade cost.
                int nextRankCost = ship.GetNextRank().cost;
                if(nextRankCost <= state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId))
                {
                    promoteButton.SetActive(true);
                    promoteButtonOff.SetActive(false);
                    promoteButtonValue.text = nextRankCost.ToString();
                }
                else
                {
                    promoteButton.SetActive(false);
                    promoteButtonOff.SetActive(true);
                    promoteButtonOffMaxRankMsg.SetActive(false);
                    promoteButtonOffValueContainer.SetActive(true);
                    promoteButtonOffValue.text = nextRankCost.ToString();
                }
            }
            else
            {
                // At max rank, the active promote button is hidden. This is what keeps
                // PromoteButtonHandler from indexing past the highest rank.
                promoteButton.SetActive(false);
                promoteButtonOff.SetActive(true);
                promoteButtonOffMaxRankMsg.SetActive(true);
                promoteButtonOffValueContainer.SetActive(false);
            }

            // SCRAP

            if(ship.getLocation().IsContested() || fleetSettingsController.OnePlayerShipLeft())
            {
                scrapButton.gameObject.SetActive(false);
                scrapButtonOff.gameObject.SetActive(true);
            }
            else
            {
                scrapButton.gameObject.SetActive(true);
                scrapButtonOff.gameObject.SetActive(false);
                // The scrap value is shown with a "+" prefix and copied into the confirm dialog,
                // so both show the same number.
                scrapValue.text = "+" + ship.GetScrapValue().ToString();
                scrapConfirmValue.text = scrapValue.text;
            }

            // HEALTH BAR

            float healthFraction = ship.getHullAsFraction();

            // The hull bar appears only below full hull. Its fill and colour both come from the
            // fraction, for example 0.4 gives a 40% fill.
            if (healthFraction < 1.0f)
            {
                healthContainer.SetActive(true);
                health.fillAmount = healthFraction;
                health.color = Colors.getBarColor(healthFraction, Bars.Hull);
            } else
            {
                healthContainer.SetActive(false);
            }

        }

        /// <summary>
        /// Hovering highlights this ship both in the controller and on the row.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            fleetSettingsController.HighlightShip(ship);
            highlight.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // While a dialog overlay is open, leaving the row keeps the highlight on the ship the
            // dialog belongs to.
            if (!fleetSettingsController.overlayActive)
            {
                fleetSettingsController.UnhighlightShip(ship);
                highlight.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Deducts the next rank's cost by adding its negative, then sets the ship's XP to the
        /// threshold of the rank one above its current one. For example, a ship at rank index 1
        /// gets the xpRequired of byXpAscending[2]. This relies on list positions in byXpAscending
        /// matching rankIndex.
        /// </summary>
        public void PromoteButtonHandler()
        {
            // Remove funds

            state.factionStates.addToFunds(state.factionStates.localPlayerFaction.factionId, 0 - ship.GetNextRank().cost);

            // Give XP

            ship.SetXp(VeterancyData.byXpAscending[VeterancyData.getRankFromXp(ship.GetXp()).rankIndex + 1].xpRequired);

            fleetSettingsController.UpdateAllShipInfo();
            fleetSettingsController.HighlightShip(ship);

            fleetSettingsController.strategicUIAudio.playPromote();

            Service<SupervisorService>.GetInstance().events.FireStarmapChange(ship.getLocation());
        }

        /// <summary>
        /// Only opens the confirmation dialog; ScrapButtonConfirmHandler does the scrapping.
        /// </summary>
        public void ScrapButtonHandler()
        {
            fleetSettingsController.overlayActive = true;
            scrapButtonDialog.SetActive(true);
        }

        /// <summary>
        /// Credits the scrap value, then destroys the ship.
        /// </summary>
        public void ScrapButtonConfirmHandler()
        {
            state.factionStates.addToFunds(state.factionStates.localPlayerFaction.factionId, ship.GetScrapValue());
            // The location is read before destroy(), so the starmap change event still names the
            // place the ship was.
            var starmapLocation = ship.getLocation();
            ship.destroy();
            fleetSettingsController.strategicUIAudio.playScrap();
            // When the fleet has no ships left, the modal is closed.
            if (fleetSettingsController.fleet.ships.Count == 0)
            {
                fleetSettingsController.CloseButton();
            }
            Service<SupervisorService>.GetInstance().events.FireStarmapChange(starmapLocation);
            fleetSettingsController.RemoveShip(this);
            fleetSettingsController.UpdateAllShipInfo();
            fleetSettingsController.overlayActive = false;

            // Plays an attention effect from this row toward the resources value in the toolbar.
            Service<SupervisorService>.GetInstance().events.FireUIEffect(resourcesToolbarValue, GameEventArgsHighlightElement.HighlightType.MovingAttention, true, this.gameObject);
        }

        /// <summary>
        /// Opens the refit selector for this ship; the chosen loadout is applied by
        /// RefitConfirmHandler.
        /// </summary>
        public void RefitButtonHandler()
        {
            fleetSettingsController.overlayActive = true;
            refitSelectorController.gameObject.SetActive(true);
            refitSelectorController.Init(ship);
        }

        public void RefitConfirmHandler(LoadoutData newLoadout)
        {
            // The refit cost is read before EquipForLoadout changes the ship.
            state.factionStates.addToFunds(state.factionStates.localPlayerFaction.factionId, 0 - ship.GetRefitCost(newLoadout));
            ship.EquipForLoadout(newLoadout);
            refitSelectorController.gameObject.SetActive(false);
            fleetSettingsController.UpdateAllShipInfo();
            fleetSettingsController.HighlightShip(ship);
            Service<SupervisorService>.GetInstance().events.FireStarmapChange(ship.getLocation());
            Service<SupervisorService>.GetInstance().events.FireShipRefit(ship);
            fleetSettingsController.strategicUIAudio.playUpgrade();
            fleetSettingsController.overlayActive = false;
        }

        public void RefitCancel()
        {
            refitSelectorController.gameObject.SetActive(false);
        }

        /// <summary>
        /// Re-equips the ship's current loadout and charges its refit cost, which brings the ship
        /// up to that loadout's preset.
        /// </summary>
        public void UpgradeButtonHandler()
        {
            state.factionStates.addToFunds(state.factionStates.localPlayerFaction.factionId, 0 - ship.GetRefitCost(ship.GetLoadout()));
            ship.EquipForLoadout(ship.GetLoadout());
            fleetSettingsController.UpdateAllShipInfo();
            fleetSettingsController.HighlightShip(ship);
            Service<SupervisorService>.GetInstance().events.FireStarmapChange(ship.getLocation());

            fleetSettingsController.strategicUIAudio.playUpgrade();
        }

        /// <summary>
        /// Only opens the confirmation dialog; ReverseEngineerButtonConfirmHandler does the work.
        /// </summary>
        public void ReverseEngineerButtonHandler()
        {
            fleetSettingsController.overlayActive = true;
            reverseEngineerButtonDialog.SetActive(true);
        }

        public void ReverseEngineerButtonConfirmHandler()
        {
            // Reverse engineering consumes the ship like scrapping does, crediting the same scrap
            // value.
            state.factionStates.addToFunds(state.factionStates.localPlayerFaction.factionId, ship.GetScrapValue());
            var starmapLocation = ship.getLocation();
            ship.destroy();
            if (fleetSettingsController.fleet.ships.Count == 0)
            {
                fleetSettingsController.CloseButton();
            }
            Service<SupervisorService>.GetInstance().events.FireStarmapChange(starmapLocation);
            fleetSettingsController.RemoveShip(this);
            ShipData shipGameData = ship.getGameData<ShipData>();
            TechLevelData techLevelData = state.tech.GetForFaction(state.factionStates.localPlayerFaction, shipGameData.getPrefabName());
            // The progress is incremented on the TechLevelData returned for the local faction, and
            // that same object is then passed to the update event.
            techLevelData.reverseEngineeringProgress += 1;
            // With a requirement of 3, the third confirmation takes progress from 2 to 3. This
            // unlocks the ship type, creates a research-complete notification and plays the
            // research sound.
            if (techLevelData.reverseEngineeringProgress >= shipGameData.reverseEngineeringTimes)
            {
                state.tech.Unlock(state.factionStates.localPlayerFaction, shipGameData);
                new Notification(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, starmapLocation, NotificationController.NotificationType.ResearchComplete, this.state, null, shipGameData);
                fleetSettingsController.strategicUIAudio.playResearchSelect();
            }
            fleetSettingsController.strategicUIAudio.playScrap();
            fleetSettingsController.overlayActive = false;
            fleetSettingsController.UpdateAllShipInfo();

            // Plays an attention effect from this row toward the reverse-engineer toolbar button,
            // then fires an event with the new progress.
            Service<SupervisorService>.GetInstance().events.FireUIEffect(reverseEngineerToolbarButton, GameEventArgsHighlightElement.HighlightType.MovingAttention, true, this.gameObject);
            Service<SupervisorService>.GetInstance().events.FireReverseEngineerUpdate(shipGameData, techLevelData);
        }

    }

}
