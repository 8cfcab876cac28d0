/*
 * Fills an info panel for one equipment choice on the selected fitting port: name, description,
 * stats, port contents, cost text and attach buttons. Two panels pair up through otherSide. The
 * one with isCurrentEquip set uses the "equipped" wording; the other shows whatever is picked in
 * FittingUIService. Costs on the non-current panel are offset by a refund equal to the trade cost
 * of what the selected port already holds. The attach methods turn the shown stock item back into
 * game data and pass it to FittingUIService for one port or for every compatible slot. Each then
 * fires the port-fitting event for the selected ship.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Animation;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.UI.Common.BarStats;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting.Equipment
{
    public class EquipmentInfo : MonoBehaviour
    {
        public EquipmentArea equipmentArea;

        public TextPrinter nameText;
        public TextPrinter descriptionText;
        public PortContentsDisplay portContentsDisplay;

        public GameObject container;

        public StatListController statListItemController;

        public Button addButton, addAllButton;
        public TextMeshProUGUI addAllButtonCount;
        public Button removeButton;

        public TextMeshProUGUI addButtonValue, removeButtonValue;

        public TextMeshProUGUI costText;
        public Image costIcon;

        /// <summary>
        /// Stat objects from an earlier display; updateSelf destroys and clears them before each
        /// redraw.
        /// </summary>
        public List<GameObject> listedStats = new List<GameObject>();

        public StockItemAttachable showingEquipment;

        /// <summary>
        /// When set, the panel hides the equip buttons, shows the plain price without a refund, and
        /// uses the "no module equipped" text when empty.
        /// </summary>
        public bool isCurrentEquip = false;

        public EquipmentInfo otherSide;

        public GameObject otherSideContainer;

        public LocalizedStringTable strategicStringTable;

        /// <summary>
        /// Needs a selected ship and a non-null FittingUIService.selectedFittingPort on the
        /// non-current path and in the empty case, since both read the port number.
        /// </summary>
        public void updateSelf(StockItemAttachable selectedEquipment)
        {
            this.showingEquipment = selectedEquipment;

            container.SetActive(true);

            this.costText.gameObject.SetActive(false);

            this.costIcon.gameObject.SetActive(false);

            for (int i = 0; i < listedStats.Count; i++)
            {
                UnityEngine.Object.Destroy(listedStats[i]);
            }
            listedStats.Clear();

            // Exactly TurretStock takes the turret path; any other non-null item is cast as
            // ModuleStock.
            if (selectedEquipment == null)
            {
                this.populateNoData();
            }
            else if (selectedEquipment.GetType() == typeof(TurretStock))
            {
                this.populateTurretData();
            }
            else
            {
                this.populateModuleData();
            }

            //if above is not equipped, we need to enable accept button
            if (isCurrentEquip) //the simpler case first.
            {
                this.addButton.gameObject.SetActive(false);
            }
            else // not current equip. are we going to be equipping this item?
            {
                StockItemAttachable currEquip = equipmentArea.loadoutEditorController.getSelectedShip().getAttachment<StockItemAttachable>(FittingUIService.selectedFittingPort.portNumber);

                // Buttons appear only when this panel shows the service's current selection and
                // that selection differs from what the port holds: empty versus filled in either
                // direction, or two items with different prefab names. Picking an item with the
                // same prefab as the fitted one hides all three buttons.
                if (this.showingEquipment == FittingUIService.selectedEquipment)
                {
                        if ((showingEquipment == null && currEquip != null) || (showingEquipment != null && currEquip == null) ||
                        (showingEquipment != null && currEquip != null && showingEquipment.getPrefabName() != currEquip.getPrefabName()))
                    {
                        this.setEquipButtonMode();
                    }
                    else
                    {
                        this.addButton.gameObject.SetActive(false);
                        this.addAllButton.gameObject.SetActive(false);
                        this.removeButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    this.addButton.gameObject.SetActive(false);
                    this.addAllButton.gameObject.SetActive(false);
                    this.removeButton.gameObject.SetActive(false);
                }
            }

            this.costText.gameObject.SetActive(true);

            this.costIcon.gameObject.SetActive(true);

            // The refund appears in brackets. For example, cost 120 over a fitted item with trade
            // cost 50 reads "120  (-50)", and an empty choice reads "0  (-50)". With nothing
            // fitted, only the price shows.
            if (!isCurrentEquip) //we need to offset refund:
            {
                int refundCost = getRefundCost();
                if (refundCost != 0)
                {
                    if (showingEquipment != null)
                    {
                        this.costText.text = showingEquipment.getCost().ToString() + "  (-" + refundCost.ToString() + ")";
                    }
                    else
                    {
                        this.costText.text = "0  (-" + refundCost.ToString() + ")";
                    }
                }
                else
                {
                    if (showingEquipment != null)
                    {
                        this.costText.text = showingEquipment.getCost().ToString();
                    }
                    else
                    {
                        this.costText.text = "0";
                    }
                }
            }
            else
            {
                // With nothing shown, the current panel keeps whatever cost text it had before.
                if (showingEquipment != null)
                {
                    this.costText.text = showingEquipment.getCost().ToString();
                }
            }

            //load options for current as loadout existing
            if (isCurrentEquip && !otherSideContainer.activeSelf)
            {
                this.addButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The add button shows the net price. For example, trade cost 120 replacing a fitted item
        /// with trade cost 50 shows 70. The add-all button appears only when the ship has more than
        /// one compatible slot, with their count such as "(3)". An empty choice shows only the
        /// remove button, priced at 0.
        /// </summary>
        public void setEquipButtonMode()
        {
            if (showingEquipment != null)
            {
                GameData gd;
                if (showingEquipment.GetType() == typeof(TurretStock))
                {
                    TurretStock ts = (TurretStock)showingEquipment;
                    gd = ts.getGameData<TurretData>();
                }
                else
                {
                    ModuleStock ms = (ModuleStock)showingEquipment;
                    gd = ms.getGameData<ModuleData>();
                }

                this.addButton.gameObject.SetActive(true);

                this.removeButton.gameObject.SetActive(false);

                this.addButtonValue.text = this.getPurchaseCostIncludingRefund(gd).ToString();

                int portCount = this.equipmentArea.loadoutEditorController.getSelectedShip().GetCompatibleSlots(this.showingEquipment).Length;
                Debug.Log("port count:" + portCount);

                this.addAllButton.gameObject.SetActive(portCount > 1);
                this.addAllButtonCount.text = "(" + portCount + ")";
            }
            else //below is empty
            {
                this.addButton.gameObject.SetActive(false);
                this.addAllButton.gameObject.SetActive(false);

                this.removeButton.gameObject.SetActive(true);

                this.removeButtonValue.text = "0";
            }

        }

        /// <summary>
        /// Compares the net price with the local faction's funds; funds exactly equal to the price
        /// count as affordable.
        /// </summary>
        public bool canAfford(GameData stockItemData)
        {
            if (getPurchaseCostIncludingRefund(stockItemData) > SupervisorService.GetInstance().match.state.factionStates.getFunds(SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction.factionId))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Trade cost of whatever the ship has attached at the selected port. It is 0 when the port
        /// is empty or holds something other than a turret or module stock.
        /// </summary>
        public int getRefundCost()
        {
            StockItemAttachable equipped = equipmentArea.loadoutEditorController.getSelectedShip().getAttachment<StockItemAttachable>(FittingUIService.selectedFittingPort.portNumber);
            int refundCost = 0;
            if (equipped != null)
            {
                if (equipped is TurretStock)
                {
                    refundCost = ((TurretStock)equipped).getGameData<TurretData>().tradeCost;
                }
                else if (equipped is ModuleStock)
                {
                    refundCost = ((ModuleStock)equipped).getGameData<ModuleData>().tradeCost;
                }
            }

            return refundCost;
        }

        /// <summary>
        /// The result can be negative: trade cost 30 replacing an item worth 50 gives -20. Null
        /// data counts as 0, so clearing a port yields minus the refund.
        /// </summary>
        public int getPurchaseCostIncludingRefund(GameData stockItemData)
        {
            int specifyStatRed = (stockItemData != null) ? stockItemData.tradeCost : 0;
            return specifyStatRed - getRefundCost();
        }

        public void populateNoData()
        {
            // Stats are cleared and hidden, and the port contents display shows the selected port
            // on the selected ship instead of an item.
            this.nameText.text = Localize.GetTranslatedText("empty", this.strategicStringTable, "");

            if (isCurrentEquip)
            {
                this.descriptionText.text = Localize.GetTranslatedText("noModuleEquipped", this.strategicStringTable, "");
            }
            else
            {
                this.descriptionText.text = Localize.GetTranslatedText("noModuleSelected", this.strategicStringTable, "");
            }

            this.statListItemController.init((List<StatData>)null);
            this.statListItemController.gameObject.SetActive(false);

            this.portContentsDisplay.init(FittingUIService.selectedFittingPort, equipmentArea.loadoutEditorController.getSelectedShip());
        }

        public void populateModuleData()
        {
            this.portContentsDisplay.init(showingEquipment);

            ModuleStock ms = (ModuleStock)showingEquipment;
            ModuleData m = ms.getGameData<ModuleData>();
            
            this.statListItemController.gameObject.SetActive(true);
            this.statListItemController.init(m);
            // The name is upper-cased after lookup, so both a found translation and the fallback
            // come out in capitals.
            this.nameText.text = Localize.GetText(m.getTranslationKey("displayName"), m.displayName).ToUpper();
            this.descriptionText.text = Localize.GetText(m.getTranslationKey("description"), m.description);
        }

        public void populateTurretData()
        {
            this.portContentsDisplay.init(showingEquipment);

            TurretStock ts = (TurretStock)showingEquipment;
            TurretData t = ts.getGameData<TurretData>();
            // Turret stats start from the weapon data found by the turret's weapon name, with the
            // turret's own stats appended after it.
            WeaponData w = GameDataGlobal.find<WeaponData>(t.weaponIntName);
            
            this.statListItemController.gameObject.SetActive(true);
            this.statListItemController.init(w);
            this.statListItemController.append(t);
            // Only the fallback display name is upper-cased here; a found translation is used as
            // written.
            this.nameText.text = Localize.GetText(t.getTranslationKey("displayName"), t.displayName.ToUpper());
            this.descriptionText.text = Localize.GetText(t.getTranslationKey("description"), t.description);
        }

        /// <summary>
        /// A null item, or any type other than TurretStock or ModuleStock, attaches null, which
        /// clears the selected port. The event fires after the attach, so listeners see the new
        /// fitting.
        /// </summary>
        public void doAttachButton()
        {
            IGameDataAttachable equipmentToAssert;

            if (showingEquipment == null)
            {
                equipmentToAssert = null; //clear port 
            }
            else if (showingEquipment.GetType() == typeof(TurretStock))
            {
                equipmentToAssert = ((TurretStock)showingEquipment).getGameData<TurretData>();
            }
            else if (showingEquipment.GetType() == typeof(ModuleStock))
            {
                equipmentToAssert = ((ModuleStock)showingEquipment).getGameData<ModuleData>();
            }
            else
            {
                equipmentToAssert = null;
            }

            FittingUIService.attachItem(equipmentToAssert, FittingUIService.selectedFittingPort.portNumber, equipmentArea.loadoutEditorController.getSelectedShip());
            SupervisorService.GetInstance().events.FirePortFitting(equipmentArea.loadoutEditorController.getSelectedShip());
        }

        /// <summary>
        /// With nothing shown, only the selected port is cleared. Otherwise the same game data goes
        /// to every slot GetCompatibleSlots returns, addressed by slotId. A single event fires
        /// after all the attaches, not one per slot.
        /// </summary>
        public void doAttachAllButton()
        {
            if (showingEquipment == null)
            {
                IGameDataAttachable equipmentToAssert = null; //clear port 

                FittingUIService.attachItem(equipmentToAssert, FittingUIService.selectedFittingPort.portNumber, equipmentArea.loadoutEditorController.getSelectedShip());
            }
            else //attach all compatible
            {
                ShipData.Slot[] compatiblePorts = equipmentArea.loadoutEditorController.getSelectedShip().GetCompatibleSlots(showingEquipment);

                IGameDataAttachable attachMe;

                if (showingEquipment.GetType() == typeof(TurretStock))
                {
                    attachMe = ((TurretStock)showingEquipment).getGameData<TurretData>();
                }
                else if (showingEquipment.GetType() == typeof(ModuleStock))
                {
                    attachMe = ((ModuleStock)showingEquipment).getGameData<ModuleData>();
                }
                else
                {
                    attachMe = null;
                }

                for (int i = 0; i < compatiblePorts.Length; i++)
                {
                    FittingUIService.attachItem(attachMe, compatiblePorts[i].slotId, equipmentArea.loadoutEditorController.getSelectedShip());
                }
            }

            SupervisorService.GetInstance().events.FirePortFitting(equipmentArea.loadoutEditorController.getSelectedShip());
        }

        /// <summary>
        /// Opens the other panel to pick a replacement and hides this add button until
        /// closeChangeButton reverses both.
        /// </summary>
        public void doChangeButton()
        {
            this.otherSideContainer.SetActive(true);
            this.addButton.gameObject.SetActive(false);
        }

        public void closeChangeButton()
        {
            this.otherSideContainer.SetActive(false);
            this.addButton.gameObject.SetActive(true);
        }
    }
}
