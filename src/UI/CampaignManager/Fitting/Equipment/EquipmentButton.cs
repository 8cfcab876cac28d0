/*
 * One entry in the equipment list. init takes a turret or module definition, or null for the empty
 * entry, and shows its icon and type bar. It also builds a stock item owned by the local faction,
 * which is used for hover previews and selection. A left click passes that stock item to
 * FittingUIService, then asks the owning EquipmentList to refresh every entry's highlight.
 * updateHighlightState sets that highlight by comparing prefab names with the service's selected
 * equipment. updateLockedState disables the button while the local faction has not unlocked the
 * item.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.Interfaces;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting.Equipment
{
    public class EquipmentButton : MonoBehaviour,
        IPointerClickHandler, ISelectable, IPointerEnterHandler, IPointerExitHandler
    {
        public GameDataGlobal itemData;
        /// <summary>
        /// Stock item created by init for turret or module data and destroyed in OnDestroy; it
        /// stays null for the empty entry.
        /// </summary>
        StockItemAttachable tempItem = null;

        //Item Plate
        public Text nameText;
        public GameObject storageContainer;
        public Text storage;
        public Text cost;
        public GameObject lockedIconContainer;
        public Image equipmentIcon;
        public Image sizeIcon;

        //Other Components
        public GameObject go;
        public Hull h;

        //Dependencies
        public Image buttonImage;

        public Button button;

        public Image selectedImage;
        public bool itemUnlocked = true;

        private Match match;

        public EquipmentArea equipmentAreaController;

        public EquipmentList listManager;

        public GameObject markContainer;
        public Text markNumber;

        public GameObject typeCombatBar;
        public GameObject typeSupportBar;
        public GameObject typeTechnologyBar;
        public GameObject typeIndustrialBar;
        public GameObject typeShipyardBar;

        public TutorialElement tutorialElement;
        public string tutorialContext = "";

        /// <summary>
        /// Each button creates its own stock item in init, so that item is destroyed together with
        /// the button.
        /// </summary>
        void OnDestroy()
        {
            if(tempItem != null)
            {
                tempItem.destroy();
            }
        }

        /// <summary>
        /// Must run before updateLockedState or any click, since it caches the match those methods
        /// read. Every type bar and the size icon are hidden first, so only what the new data turns
        /// on is visible.
        /// </summary>
        public void init(GameDataGlobal initItemData)
        {
            match = SupervisorService.GetInstance().match;
            this.itemData = initItemData;
            
            typeCombatBar.SetActive(false);
            typeSupportBar.SetActive(false);
            typeTechnologyBar.SetActive(false);
            typeIndustrialBar.SetActive(false);
            typeShipyardBar.SetActive(false);

            sizeIcon.gameObject.SetActive(false);

            if (initItemData != null)
            {
                // These are exact type checks: data whose type is neither exactly TurretData nor
                // exactly ModuleData gets no stock item and no icon.
                if (initItemData.GetType() == typeof(TurretData))
                {
                    TurretData t = (TurretData)initItemData;
                    equipmentIcon.sprite = t.largeIcon;
                    sizeIcon.sprite = UIController.getSizeIcon(t.portSize.ToString());
                    // Only the turret branch shows the size icon; the module branch sets the
                    // sprite but leaves the icon hidden.
                    sizeIcon.gameObject.SetActive(true);

                    // The stock item belongs to the local faction in the current match state and
                    // is marked with Market status.
                    tempItem = new TurretStock(initItemData.prefabName, match.state.factionStates.localPlayerFaction, match.state);
                    tempItem.setStatus(StockItemStatus.Market);

                    // The tutorial tag is the context plus the prefab name. For example, context
                    // "fit" and prefab "laser" give "fit/laser".
                    tutorialElement.SetTutorialTag(tutorialContext + "/" + t.prefabName);
                }
                else if (initItemData.GetType() == typeof(ModuleData))
                {
                    ModuleData m = (ModuleData)initItemData;
                    equipmentIcon.sprite = m.icon;
                    sizeIcon.sprite = UIController.getSizeIcon(m.portSize.ToString());

                    tempItem = new ModuleStock(initItemData.prefabName, match.state.factionStates.localPlayerFaction, match.state);
                    tempItem.setStatus(StockItemStatus.Market);

                    // Only the bar matching the module type is turned on; any other type leaves
                    // all five bars hidden.
                    switch (m.getModuleType())
                    {
                        case PortModuleTypes.Combat:
                            typeCombatBar.SetActive(true);
                            break;
                        case PortModuleTypes.Industrial:
                            typeIndustrialBar.SetActive(true);
                            break;
                        case PortModuleTypes.Shipyard:
                            typeShipyardBar.SetActive(true);
                            break;
                        case PortModuleTypes.Technology:
                            typeTechnologyBar.SetActive(true);
                            break;
                        case PortModuleTypes.Support:
                            typeSupportBar.SetActive(true);
                            break;
                        default:
                            break;
                    }

                    tutorialElement.SetTutorialTag(tutorialContext + "/" + m.prefabName);
                }
            }

            // Also runs for the empty entry, where itemData is null, so the method changes nothing
            // and the button keeps its current interactable state.
            updateLockedState();
        }

        public void updateLockedState()
        {
            if (itemData != null)
            {
                // A locked item cannot be clicked. The mark container is hidden in both branches.
                if (!match.state.tech.isUnlocked(match.state.factionStates.localPlayerFaction, itemData))
                {
                    markContainer.SetActive(false);
                    lockedIconContainer.SetActive(true);
                    this.button.interactable = false;
                }
                else
                {
                    lockedIconContainer.SetActive(false);
                    this.button.interactable = true;
                    markContainer.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A count of zero or less hides the storage box instead of showing "0".
        /// </summary>
        public void setStock(int storage)
        {
            if (storage > 0)
            {
                storageContainer.SetActive(true);
                this.storage.text = storage.ToString();
            }
            else
            {
                storageContainer.SetActive(false);
            }
        }

        public void Update()
        {

        }

        /// <summary>
        /// Ignores non-left clicks and disabled (locked) buttons. Exactly TurretData takes the
        /// turret path; any other non-null data is treated as a module.
        /// </summary>
        public void OnPointerClick(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left && button.interactable)
            {
                if (this.itemData == null)
                {
                    FittingUIService.selectEmpty();
                }
                else if (this.itemData.GetType() == typeof(TurretData))
                {
                    FittingUIService.selectTurret((TurretStock)this.tempItem);
                }
                else
                {
                    FittingUIService.selectModule((ModuleStock)this.tempItem);
                }

                // The selection has just changed, so every entry in the list recomputes its
                // highlight.
                this.listManager.updateSelectedStates(null, null);
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            // On the empty entry tempItem is null, so the preview receives null.
            this.equipmentAreaController.newItemPreview(tempItem);
        }

        public void OnPointerExit(PointerEventData data)
        {
            this.equipmentAreaController.newItemPreviewReset();
        }

        public void updateHighlightState()
        {
            bool selected = false;

            // The empty entry lights up when nothing is selected. Other entries match by prefab
            // name rather than by object, so the selected stock instance need not be this button's
            // own.
            if(tempItem == null && FittingUIService.selectedEquipment == null)
            {
                selected = true;
            }
            else if(tempItem != null && FittingUIService.selectedEquipment != null && tempItem.getPrefabName() == FittingUIService.selectedEquipment.getPrefabName())
            {
                selected = true;
            }

            if (selected)
            {
                this.selectedImage.gameObject.SetActive(true);
            }
            else
            {
                this.selectedImage.gameObject.SetActive(false);
            }
        }
    }
}
