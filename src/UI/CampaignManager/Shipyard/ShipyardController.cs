/*
 * Drives the shipyard screen. When the selected ship or design changes, it fills the info panels,
 * spawns a 3D preview of the hull and sets the build button to one of four states. Purchases then
 * go through a confirm panel that can buy several copies at once. ShipyardUIService holds the
 * current selection and fires ShipyardShipSelectionChange, which lands in updateShipView; the
 * shipyard itself comes from shipyardListController. updateShipView must run before the action and
 * purchase methods, because it sets the shipData field they read, and the preview in
 * displayingShip is torn down before any replacement and whenever the screen is disabled.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Database.Stock.Manager;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.Animation;
using JALNERO.UI.CampaignManager.Fitting;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.UI.CampaignManager.Shipyard.ShipList;
using JALNERO.UI.CampaignManager.Shipyard.ShipyardList;
using JALNERO.UI.Common;
using JALNERO.UI.Common.BarStats;
using JALNERO.UI.Common.ItemView;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace JALNERO.UI.CampaignManager.Shipyard
{
    public class ShipyardController : MonoBehaviour
    {
        public StrategicUIAudio strategicUiAudio;
        public ItemViewController itemViewController;
        public StatListController statListController;
        public StatListController backgroundInfoListController;
        public ShipyardListController shipyardListController;
        public ShipyardShipList shipyardShipList;
        public ShipInfo shipInfo;
        public GameObject noneAvailableMessage;
        public TextMeshProUGUI locationName;
        public GameObject shipDataArea;
        public TextPrinter loadoutName;
        public TextPrinter hullName;
        public TextMeshProUGUI shipCost;
        public Image shipIcon;
        /// <summary>
        /// Set by updateShipView; updateActionButtons, updatePurchaseConfirmData and doPurchase all
        /// read it, so they depend on a ship having been shown first.
        /// </summary>
        private ShipData shipData;
        private List<LoadoutData> shipDataLoadouts;
        public GameObject purchaseConfirm;
        public TextPrinter purchaseConfirm_shipName;
        public Image purchaseConfirm_shipImage;
        public TextMeshProUGUI purchaseConfirmButton_shipCost;
        public GameObject buttonContainer;
        public Button buildButton;
        public TextMeshProUGUI buildButtonText;
        public TextMeshProUGUI buildButtonBusyText;
        public TextMeshProUGUI buildButtonAlreadyPresentText;
        public TextMeshProUGUI buildButtonInsufficientFunds;
        public TextPrinter purchaseConfirmSum_resources;
        public TextPrinter purchaseConfirmSum_shipCost;
        public TextPrinter purchaseConfirmSum_remaining;
        public GameObject purchaseConfirm_actions;
        public GameObject purchaseConfirm_actionsUnavailable;
        public GameObject purchaseConfirm_purchaseButton;
        public GameObject purchaseConfirm_actionsUnavailable_funds;
        /// <summary>
        /// Loadout that doPurchase builds; updatePurchaseConfirmData resets it to the design
        /// selected in ShipyardUIService each time it runs.
        /// </summary>
        public LoadoutData purchaseConfirm_selectedLoadout;
        public Dropdown purchaseConfirm_loadoutsDropDown;
        public TextMeshProUGUI purchaseConfirm_amountLabel;
        /// <summary>
        /// Preview instance created by loadShip; null while nothing is shown, which is what
        /// loadShip and OnDisable check before clearing it.
        /// </summary>
        public OperationsControl displayingShip;
        /// <summary>
        /// Game state of the current match, cached once in Awake and used for names, costs and
        /// funds.
        /// </summary>
        private State state;
        public ModalManager modalManager;
        /// <summary>
        /// Stops the handlers from being subscribed twice, since OnEnable runs on every re-enable;
        /// they stay subscribed while the screen is disabled and are removed only in OnDestroy.
        /// </summary>
        private bool eventsRegistered;
        /// <summary>
        /// Number of copies to buy; reset to 1 by showPurchaseConfirm and kept at 1 or more by
        /// decrementCount.
        /// </summary>
        private int purchaseConfirm_count = 1;

        private void Awake()
        {
            this.state = Service<SupervisorService>.GetInstance().match.state;
            // The no-ships message starts hidden until updateNoneAvailable decides otherwise.
            this.noneAvailableMessage.SetActive(false);
        }

        private void Start()
        {
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.ShipyardShipSelectionChange -= new EventHandler<GameEventArgs>(this.updateShipView);
            Service<SupervisorService>.GetInstance().events.ManagerFittingSystemSelectionChange -= new EventHandler<GameEventArgs>(this.updatePurchaseConfirmState);
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= new EventHandler<GameEventArgs>(this.turnIncrementHandler);
        }

        private void OnEnable()
        {
            if (!this.eventsRegistered)
            {
                Service<SupervisorService>.GetInstance().events.ShipyardShipSelectionChange += new EventHandler<GameEventArgs>(this.updateShipView);
                Service<SupervisorService>.GetInstance().events.ManagerFittingSystemSelectionChange += new EventHandler<GameEventArgs>(this.updatePurchaseConfirmState);
                Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += new EventHandler<GameEventArgs>(this.turnIncrementHandler);
                this.eventsRegistered = true;
            }
            Service<ItemViewService>.GetInstance().enable();
            // Ship panels and buttons stay hidden until a selection event arrives and
            // updateShipView shows them again.
            this.shipDataArea.SetActive(false);
            this.buttonContainer.SetActive(false);
            this.shipyardShipList.init(this.state);
        }

        private void OnDisable()
        {
            // Removes the preview ship so no hull is left in the item view while the screen is
            // hidden.
            if (this.displayingShip != null)
                this.ClearDisplayingShip();
            Service<ItemViewService>.GetInstance().disable();
        }

        private void updateShipView(object sender, GameEventArgs e)
        {
            // The location name is looked up under the starmap translation key plus
            // "/displayName", with the location's plain name passed as the second argument.
            string name = this.state.campaignPackage.starmapData.getStarmapDataTranslationKey(this.shipyardListController.getSelectedShipyard().getLocation().refName) + "/displayName";
            this.locationName.text = Localize.GetText(name, this.shipyardListController.getSelectedShipyard().getLocation().name);
            ShipData selectedShipData = Service<ShipyardUIService>.GetInstance().getSelectedShipData();
            LoadoutData selectedDesign = Service<ShipyardUIService>.GetInstance().getSelectedDesign();
            this.shipData = selectedShipData;
            this.shipDataArea.SetActive(true);
            this.buttonContainer.SetActive(true);
            this.loadoutName.text = this.state.loadoutManager.GetName(selectedDesign, selectedShipData);
            // For a default loadout the hull name line is hidden; for any other design it shows
            // the hull's display name next to the loadout name.
            if (this.state.loadoutManager.IsDefault(selectedDesign))
            {
                this.hullName.gameObject.SetActive(false);
            }
            else
            {
                this.hullName.gameObject.SetActive(true);
                this.hullName.text = selectedShipData.getDisplayName();
            }
            // Stations are priced by their trade cost and other ships by the cost of the design's
            // preset, the same split updateActionButtons uses for its funds check.
            if (!selectedShipData.isStation)
                this.shipCost.text = this.state.loadoutManager.GetPresetCost(selectedDesign.shipPresetData).ToString();
            else
                this.shipCost.text = selectedShipData.tradeCost.ToString();
            this.shipIcon.sprite = selectedShipData.sprite;
            // The tutorial tag carries the prefab name, so a tutorial can single out the build
            // button for one particular hull.
            this.buildButton.GetComponent<TutorialElement>().SetTutorialTag("shipyard/buildbutton/" + selectedShipData.prefabName);
            this.updateActionButtons();
            // Builds the 3D preview; this must come before the shipInfo call at the end of the
            // method, which reads displayingShip.
            this.loadShip(selectedShipData, selectedDesign);
            Camera camera = Service<ItemViewService>.GetInstance().getCamera();
            camera.gameObject.SetActive(true);
            camera.fieldOfView = 40f;
            // Camera framing scales with hull radius: a radius of 50 and a radius modifier of 3
            // put the camera 150 units away, and the look-at point is raised by radius times the
            // height modifier.
            this.itemViewController.distance = selectedShipData.radius * this.shipyardListController.selectedShipyard.getRadiusViewModifier();
            this.itemViewController.lookAt = new Vector3(0.0f, selectedShipData.radius * this.shipyardListController.selectedShipyard.getHeightViewModifier(), 0.0f);
            this.itemViewController.rotationMomentum = -5f;
            this.itemViewController.rotationValue = this.shipyardListController.selectedShipyard.getViewAngle();
            // The stat list opens with a cost row that always uses the preset cost, even for
            // stations, followed by the ship's "default" stats.
            this.statListController.init(new List<StatData>()
            {
                new StatData() { name = this.statListController.getTranslatedText("cost"), stringValue = this.state.loadoutManager.GetPresetCost(selectedDesign.shipPresetData).ToString(), statType = StatData.StatType.Item, icon = Service<IconService>.GetInstance().getStatIcon("resources-64") }
            });
            this.statListController.append(selectedShipData, new string[1]
            {
                "default"
            });
            // Ships with module slots get a section header and then one row per Module slot; each
            // row's name joins the slot's translated port module types with ", ", and its icon
            // takes the colour of the first type.
            if (selectedShipData.hasModuleSlots())
            {
                this.statListController.append(new List<StatData>()
                {
                    new StatData() { name = this.statListController.getTranslatedText("modules"), statType = StatData.StatType.SectionHeader }
                });
                for (int index = 0; index < selectedShipData.slots.Count; ++index)
                {
                    if (selectedShipData.slots[index].subsystemType == SubsystemTypes.Module)
                    {
                        this.statListController.append(new List<StatData>()
                        {
                            new StatData()
                      {
                        name = string.Join(", ", ((IEnumerable<PortModuleTypes>) selectedShipData.slots[index].portModuleType).Select<PortModuleTypes, string>(s => this.statListController.getTranslatedText("moduleType" + s.ToString())).ToArray<string>()),
                        statType = StatData.StatType.Item,
                        icon = Service<IconService>.GetInstance().getStatIcon("module"),
                        iconColor = Colors.getModuleColour(selectedShipData.slots[index].portModuleType[0])
                      }
                        });
                    }
                }
            }
            this.backgroundInfoListController.init(selectedShipData, new string[1]
            {
                "backgroundInfo"
            });
            // Ship info is read from the preview instance's loadout, so it reflects the state
            // after configureFromLoadout ran in loadShip.
            this.shipInfo.populateShipData(this.displayingShip.databaseShip.shipStock.GetLoadout().shipPresetData);
        }

        public void turnIncrementHandler(object sender, GameEventArgs e)
        {
            // A shipyard destroyed during the turn is dropped from the selection;
            // updateActionButtons then leaves the buttons unchanged, because it only acts while a
            // shipyard is selected.
            if (this.shipyardListController.selectedShipyard != null && this.shipyardListController.selectedShipyard.isDestroyed())
                this.shipyardListController.selectedShipyard = null;
            this.updateActionButtons();
        }

        /// <summary>
        /// Puts the build button into one of four states for the selected shipyard: busy when a
        /// build order exists, already present, insufficient funds, or ready. With no shipyard
        /// selected, nothing changes.
        /// </summary>
        public void updateActionButtons()
        {
            LoadoutData selectedDesign = Service<ShipyardUIService>.GetInstance().getSelectedDesign();
            if (this.shipyardListController.selectedShipyard != null)
            {
                if (this.shipyardListController.selectedShipyard.getBuildOrder() == null)
                {
                    this.buttonContainer.SetActive(true);
                    ShipStock shipStock = this.shipyardListController.selectedShipyard.getLocation().GetOutfittingStation(null);
                    // A station counts as already present when the location's outfitting station
                    // is built from this same ShipData object, compared by reference.
                    if (this.shipData.isStation && shipStock != null && (object)this.shipData == (object)shipStock.getGameData<ShipData>())
                    {
                        this.buildButton.interactable = false;
                        this.buildButtonText.gameObject.SetActive(false);
                        this.buildButtonAlreadyPresentText.gameObject.SetActive(true);
                        this.buildButtonInsufficientFunds.gameObject.SetActive(false);
                    }
                    else if (this.shipData.isStation && this.shipData.tradeCost > this.state.factionStates.getFunds(this.state.factionStates.localPlayerFaction.factionId) || !this.shipData.isStation && state.loadoutManager.GetPresetCost(selectedDesign.shipPresetData) > this.state.factionStates.getFunds(this.state.factionStates.localPlayerFaction.factionId))
                    {
                        // Reached when funds fall below the price, which is trade cost for a
                        // station and preset cost otherwise; with 500 funds and a cost of 600, the
                        // button is disabled and the funds message shown.
                        this.buildButton.interactable = false;
                        this.buildButtonText.gameObject.SetActive(false);
                        this.buildButtonAlreadyPresentText.gameObject.SetActive(false);
                        this.buildButtonInsufficientFunds.gameObject.SetActive(true);
                    }
                    else
                    {
                        this.buildButton.interactable = true;
                        this.buildButtonText.gameObject.SetActive(true);
                        this.buildButtonAlreadyPresentText.gameObject.SetActive(false);
                        this.buildButtonInsufficientFunds.gameObject.SetActive(false);
                    }
                    // The busy text is hidden in all three non-busy states.
                    this.buildButtonBusyText.gameObject.SetActive(false);
                }
                else
                {
                    // While a build order is running, the whole button container is hidden and the
                    // busy text is set active.
                    this.buttonContainer.SetActive(false);
                    this.buildButton.interactable = false;
                    this.buildButtonText.gameObject.SetActive(false);
                    this.buildButtonAlreadyPresentText.gameObject.SetActive(false);
                    this.buildButtonInsufficientFunds.gameObject.SetActive(false);
                    this.buildButtonBusyText.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Replaces the preview with a fresh instance of the hull, loaded from Resources by prefab
        /// name and placed at the origin. The stock is configured from the loadout before assemble
        /// builds the model from it; the ship is then set to the local player's faction, handed to
        /// the item view and given that view's camera.
        /// </summary>
        public OperationsControl loadShip(ShipData shipData, LoadoutData loadoutData)
        {
            if (this.displayingShip != null)
                this.ClearDisplayingShip();
            GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load(shipData.prefabName), Vector3.zero, Quaternion.identity) as GameObject;
            OperationsControl component = gameObject.GetComponent<OperationsControl>();
            component.unitPrefabInfo.prefabName = shipData.prefabName;
            component.createFromNothing(false, true);
            component.databaseShip.shipStock.configureFromLoadout(loadoutData);
            component.assembler.assemble(component.databaseShip.shipStock, false);
            component.databaseShip.shipStock.setFaction(this.state.factionStates.localPlayerFaction);
            Service<ItemViewService>.GetInstance().setItem(gameObject);
            component.setCamera(Service<ItemViewService>.GetInstance().getCamera());
            this.displayingShip = component;
            return component;
        }

        /// <summary>
        /// Tears down the preview in two steps, preDestroy on the controller and then destroy on
        /// its stock, and clears the field so the next check finds nothing to remove.
        /// </summary>
        private void ClearDisplayingShip()
        {
            this.displayingShip.preDestroy(false);
            this.displayingShip.databaseShip.shipStock.destroy();
            this.displayingShip = null;
        }

        public void showPurchaseConfirm()
        {
            // Every opening starts from a count of 1; if the selected shipyard skips the confirm
            // step, the purchase runs at once for that single copy.
            this.purchaseConfirm_count = 1;
            this.updatePurchaseConfirmData();
            if (this.shipyardListController.selectedShipyard.includeConfirmStep())
            {
                this.purchaseConfirm.SetActive(true);
            }
            else
            {
                this.doPurchase();
            }
        }

        public void selectLoadout(int index)
        {
            this.purchaseConfirm_selectedLoadout = this.shipDataLoadouts[index];
            this.updatePurchaseConfirmData();
        }

        /// <summary>
        /// Recomputes the confirm panel from the selected design and purchaseConfirm_count: the
        /// total is unit preset cost times count, and remaining is current funds minus the total.
        /// With 1000 funds, a unit cost of 300 and a count of 3, it shows 900 as the cost and 100
        /// remaining, and the purchase actions appear; at a count of 4, remaining is -200 and the
        /// unavailable and funds messages appear instead.
        /// </summary>
        public void updatePurchaseConfirmData()
        {
            this.purchaseConfirm_selectedLoadout = Service<ShipyardUIService>.GetInstance().getSelectedDesign();
            int unitCost = this.state.loadoutManager.GetPresetCost(this.purchaseConfirm_selectedLoadout.shipPresetData);
            int remainingFunds = this.state.factionStates.getFunds(this.state.factionStates.localPlayerFaction.factionId) - unitCost * this.purchaseConfirm_count;
            bool affordable = true;
            this.purchaseConfirm_purchaseButton.GetComponent<TutorialElement>().SetTutorialTag("shipyard/purchase/buildbutton/" + this.shipData.prefabName);
            // All three action groups are hidden first, so only the branch below decides which of
            // them shows.
            this.purchaseConfirm_actions.SetActive(false);
            this.purchaseConfirm_actionsUnavailable.SetActive(false);
            this.purchaseConfirm_actionsUnavailable_funds.SetActive(false);
            this.purchaseConfirm_shipName.text = this.state.loadoutManager.GetName(this.purchaseConfirm_selectedLoadout, this.shipData);
            this.purchaseConfirmButton_shipCost.text = (unitCost * this.purchaseConfirm_count).ToString();
            this.purchaseConfirm_shipImage.sprite = this.shipData.renderedSprite;
            this.purchaseConfirmSum_resources.text = this.state.factionStates.getFunds(this.state.factionStates.localPlayerFaction.factionId).ToString();
            this.purchaseConfirmSum_shipCost.text = (unitCost * this.purchaseConfirm_count).ToString();
            this.purchaseConfirmSum_remaining.text = remainingFunds.ToString();
            this.purchaseConfirm_amountLabel.text = this.purchaseConfirm_count.ToString();
            // Zero remaining still counts as affordable; only a negative balance blocks the
            // purchase.
            if (remainingFunds < 0)
            {
                affordable = false;
                this.purchaseConfirm_actionsUnavailable.SetActive(true);
                this.purchaseConfirm_actionsUnavailable_funds.SetActive(true);
            }
            else
            {
                affordable = true;
                this.purchaseConfirm_actionsUnavailable.SetActive(false);
            }
            if (affordable)
                this.purchaseConfirm_actions.SetActive(true);
            else
                this.purchaseConfirm_actions.SetActive(false);
        }

        public void updatePurchaseConfirmState(object sender, GameEventArgs e)
        {
            // Ignores fitting changes while the confirm panel is closed; when it is open, this
            // re-runs showPurchaseConfirm, which resets the count to 1.
            if (!this.purchaseConfirm.activeSelf)
                return;
            this.showPurchaseConfirm();
        }

        public void hidePurchaseConfirm() => this.purchaseConfirm.SetActive(false);

        /// <summary>
        /// Closes the panel and builds purchaseConfirm_count copies of the loadout at the selected
        /// shipyard; for a station, the station already at the location is destroyed before the
        /// build. Afterwards the buttons are refreshed, the shipyard is selected again, a sound
        /// plays (the bigger one for stations), a starmap hub change is fired for the location and
        /// the modal closes.
        /// </summary>
        public void doPurchase()
        {
            this.hidePurchaseConfirm();
            Transactions transactions = new Transactions(Service<SupervisorService>.GetInstance().match.state);
            if (this.shipData.isStation)
            {
                ShipStock shipStock = this.shipyardListController.getSelectedShipyard().getLocation().GetStation(null, false);
                if (shipStock != null)
                    shipStock.destroy();
            }
            // The last argument passes the shipyard's includeLoadoutCosts setting through to the
            // build.
            transactions.doShipBuild(this.shipData, this.purchaseConfirm_selectedLoadout, this.shipyardListController.getSelectedShipyard(), this.purchaseConfirm_count, this.shipyardListController.selectedShipyard.includeLoadoutCosts());
            this.updateActionButtons();
            this.shipyardListController.selectShipyard(this.shipyardListController.getSelectedShipyard());
            if (this.shipData.isStation)
                this.strategicUiAudio.playBuildStartBig();
            else
                this.strategicUiAudio.playBuildStart();
            Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(this.shipyardListController.getSelectedShipyard().getLocation());
            this.modalManager.close();
        }

        public void incrementCount()
        {
            // There is no upper limit; once the total exceeds funds, updatePurchaseConfirmData
            // switches the panel to its unavailable state.
            this.purchaseConfirm_count += 1;
            this.updatePurchaseConfirmData();
        }

        public void decrementCount()
        {
            --this.purchaseConfirm_count;
            // Clamps at 1 so the panel never asks for zero or fewer copies.
            if (this.purchaseConfirm_count < 1)
                this.purchaseConfirm_count = 1;
            this.updatePurchaseConfirmData();
        }

        /// <summary>
        /// Shows the none-available message when no listed ship has an interactable button, which
        /// includes an empty list; otherwise the message is hidden.
        /// </summary>
        internal void updateNoneAvailable()
        {
            if (this.shipyardShipList.listedShips.Count<KeyValuePair<LoadoutData, ShipButtonLarge>>((Func<KeyValuePair<LoadoutData, ShipButtonLarge>, bool>) (x => x.Value.button.interactable)) == 0)
                this.noneAvailableMessage.SetActive(true);
            else
                this.noneAvailableMessage.SetActive(false);
        }
    }
}
