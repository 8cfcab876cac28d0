/*
 * Keeps one EquipmentButton per tradeable turret and module whose prefab appears in the tech tree,
 * keyed by its data object. updateList adds buttons for new entries, refreshes the locked state of
 * existing ones, and queues entries that are no longer valid in toRemove. Update destroys the
 * queued buttons afterwards, so listedEquipment is not changed while updateList enumerates it.
 * When a fitting port is selected, filter hides buttons that cannot go in it. Every refresh ends
 * by recomputing all highlights, including the separate empty entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.UI.Interfaces;
using JALNERO.Core.Events.Args;

namespace JALNERO.UI.CampaignManager.Fitting.Equipment
{
    public class EquipmentList : MonoBehaviour
    {
        public Dictionary<GameData, EquipmentButton> listedEquipment = new Dictionary<GameData, EquipmentButton>();

        /// <summary>
        /// Entries waiting for removal; updateList fills this list and Update empties it.
        /// </summary>
        public List<GameData> toRemove = new List<GameData>();

        /// <summary>
        /// All created list buttons, used for highlight refreshes; the empty button is kept apart
        /// and refreshed separately.
        /// </summary>
        public List<ISelectable> selectables = new List<ISelectable>();

        public GameObject turretListItemTemplate;

        public EquipmentButton emptyButton;

        ShipData.Slot fittingSlot;

        IFittingShipSelectionController selectedShipDataSource;
        
        /// <summary>
        /// The template is hidden so only its copies appear. The empty entry gets null data, which
        /// makes clicking it select nothing for the port.
        /// </summary>
        private void Awake()
        {
            this.turretListItemTemplate.SetActive(false);

            emptyButton.init(null);
        }

        /// <summary>
        /// Must run before a module port is filtered, since compatibleType reads the selected ship
        /// from this source.
        /// </summary>
        public void init(IFittingShipSelectionController selectedShipDataSource)
        {
            this.selectedShipDataSource = selectedShipDataSource;
        }

        /// <summary>
        /// Removal drops each queued entry's button object, its highlight entry and its dictionary
        /// key, all outside updateList's enumeration.
        /// </summary>
        private void Update()
        {
            for (int i = 0; i < toRemove.Count; i++)
            {
                UIController.removeButton(listedEquipment[toRemove[i]].GetComponent<EquipmentButton>().gameObject);
                this.selectables.Remove(listedEquipment[toRemove[i]].GetComponent<EquipmentButton>());
                listedEquipment.Remove(toRemove[i]);
            }

            toRemove.Clear();
        }

        public void updateList()
        {
            List<GameDataGlobal> validEquipment = new List<GameDataGlobal>();

            // Prefab names referenced by tech tree items; items without a tech reference are
            // skipped.
            List<string> availableTechNames = SupervisorService.GetInstance().match.state.tech.GetAllTechTreeItems().Where(x => x.techReference != null).Select(x => x.techReference.gameDataPrefabName).ToList();

            // Only tradeable items whose prefab name is in the tech tree get a button. Locked ones
            // are still listed, and updateLockedState disables them.
            List<TurretData> validTurretDisplay = TurretData.getTradeableTurrets().Where(tt => availableTechNames.Contains(tt.getPrefabName())).ToList();
            List<ModuleData> validModuleDisplay = ModuleData.getTradeableModules().Where(tt => availableTechNames.Contains(tt.getPrefabName())).ToList();

            for (int i = 0; i < validTurretDisplay.Count; i++)
            {
                validEquipment.Add(validTurretDisplay[i]);
            }

            for (int i = 0; i < validModuleDisplay.Count; i++)
            {
                validEquipment.Add(validModuleDisplay[i]);
            }

            // New data gets a button cloned from the template and registered as selectable;
            // existing buttons only refresh their locked state.
            for (int i = 0; i < validEquipment.Count; i++)
            {
                if (!listedEquipment.ContainsKey(validEquipment[i]))
                {
                    EquipmentButton equipButton = UIController.createFromTemplate(this.turretListItemTemplate, true, true).GetComponent<EquipmentButton>();
                    this.selectables.Add(equipButton);
                    equipButton.init(validEquipment[i]);
                    this.listedEquipment.Add(validEquipment[i], equipButton);
                }
                else
                {
                    listedEquipment[validEquipment[i]].updateLockedState();
                }
            }

            foreach (KeyValuePair<GameData, EquipmentButton> display in listedEquipment)
            {
                // Each stale entry is queued only once, even if updateList runs again before
                // Update empties the queue.
                if (!validEquipment.Contains<GameData>(display.Key))
                {
                    if (!this.toRemove.Contains(display.Key))
                    {
                        this.toRemove.Add(display.Key);
                    }
                }
            }

            //find compatiblity for current port to display which can be equipped to it
            if (FittingUIService.selectedFittingPort != null)
            {
                this.filter(FittingUIService.selectedFittingPort);
            }

            this.updateSelectedStates(null, null);
        }

        /// <summary>
        /// Module ports show module data whose type the slot allows, and turret ports show turret
        /// data that fits by size. Everything else, including station-only items, is hidden.
        /// </summary>
        private void filter(ReplaceMe fittingPort)
        {
            foreach (KeyValuePair<GameData, EquipmentButton> view in listedEquipment)
            {
                if (fittingPort.subsystemType == SubsystemTypes.Module && view.Key.GetType() == typeof(ModuleData) &&
                    compatibleType((IGameDataAttachable)view.Key, fittingPort))
                {
                    view.Value.gameObject.SetActive(true);
                }
                else if (fittingPort.subsystemType == SubsystemTypes.Turret && view.Key.GetType() == typeof(TurretData) &&
                    compatibleSize((IGameDataAttachable)view.Key, fittingPort))
                {
                    view.Value.gameObject.SetActive(true);
                }
                else
                {
                    view.Value.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Items fit ports of their own size or larger: an item size with enum value 1 passes for a
        /// port of value 2, but not the reverse. Station-only items never pass.
        /// </summary>
        public bool compatibleSize(IGameDataAttachable data, ReplaceMe fittingPort)
        {
            PortSizes dataPortSize = data.getPortSize();
            int selectedPortSize = (int)fittingPort.portSize;
            if ((int)dataPortSize <= selectedPortSize && !data.forStation())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up this port number's slot in the selected ship's data and requires the item's
        /// module type in the slot's allowed list. The slot is also stored in fittingSlot.
        /// </summary>
        public bool compatibleType(IGameDataAttachable data, ReplaceMe fittingPort)
        {
            fittingSlot = selectedShipDataSource.getSelectedShip().getGameData<ShipData>().getSlot(fittingPort.portNumber);
            if (fittingSlot.portModuleType.Contains(data.getModuleType()) && !data.forStation())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The parameters match an event handler, so this can be subscribed to game events as well
        /// as called directly with nulls.
        /// </summary>
        public void updateSelectedStates(object sender, GameEventArgs e)
        {
            this.emptyButton.updateHighlightState();

            for (int i = 0; i < selectables.Count; i++)
            {
                this.selectables[i].updateHighlightState();
            }
        }
    }
}
