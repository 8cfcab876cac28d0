/*
 * Shows one button per module port of a ship and lets the player refit a port. init clears and
 * rebuilds the buttons, keyed by slot id. Each button shows either the fitted module, disabled if
 * it cannot be removed, or an empty-slot icon whose tooltip lists the accepted module types.
 * Clicking a port stores it in selectedSlot and opens the AvailableModuleList popup at that
 * button. The popup later calls insertNewModule, which clears the port, attaches a new ModuleStock
 * if one was chosen, rebuilds the list and fires the fitting and highlight events. Tooltip texts
 * come from Localization tables cached in static fields.
 */
using UnityEngine;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.UI.Buttons;
using System.Collections.Generic;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.UI.Common.BarStats;
using JALNERO.Core.Database.Localization;
using JALNERO.Core;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.ModuleEditor
{
    /// <summary>
    /// Constructs a vertically stacks column of a list of Modules that ShipData has attached.
    /// </summary>
    public class ModuleList : MonoBehaviour
    {
        public GameObject moduleTemplate;
        public AvailableModuleList availableModuleList;
        public GameObject statListContainer;
        public StatListController statListController;

        private ShipStock shipStock;
        /// <summary>
        /// Keyed by slot id so selectModule and insertNewModule can find a port's button; rebuilt
        /// on every init.
        /// </summary>
        public Dictionary<int, ConfigurableButton> buttons = new Dictionary<int, ConfigurableButton>();
        /// <summary>
        /// Set by selectModule and read later by insertNewModule, so a port must be selected before
        /// a module is inserted.
        /// </summary>
        private int selectedSlot;
        private Match match;
        public Sprite noModuleIcon;

        /// <summary>
        /// Constructs a vertically stacks column of a list of Modules that ShipData has attached.
        /// </summary>
        public void init(ShipStock shipStock)
        {
            // The stat panel and the popup start hidden on every rebuild, including the one after
            // a refit.
            statListContainer.gameObject.SetActive(false);
            this.match = Service<SupervisorService>.GetInstance().match;
            this.shipStock = shipStock;
            moduleTemplate.SetActive(false);
            availableModuleList.gameObject.SetActive(false);
            clearList();
            List<ShipData.Slot> slots = shipStock.getGameData<ShipData>().slots;
            for (int i = 0; i < slots.Count; i++)
            {
                // Only module slots get a button; other subsystem slots are skipped.
                if (slots[i].subsystemType == SubsystemTypes.Module)
                {
                    ConfigurableButton menuButton = UIController.createFromTemplate<ConfigurableButton>(moduleTemplate, true, true);
                    ModuleStock attachment = shipStock.getAttachment<ModuleStock>(slots[i].slotId);
                    if (attachment != null)
                    {
                        JALNERO.Core.Data.ModuleData attachmentData = attachment.getGameData<JALNERO.Core.Data.ModuleData>();
                        menuButton.setIcon(attachmentData.icon);
                        menuButton.setIconColor(Color.white);
                        menuButton.setTooltip(Localize.GetText(attachmentData.getTranslationKey("displayName"), attachmentData.displayName));
                        menuButton.setMouseEnterAction(buttonMouseOver, slots[i].slotId);
                        menuButton.setMouseExitAction(buttonMouseExit, null);
                        menuButton.GetComponent<PortContentsDisplay>().init(attachment);

                        // Non-removable modules get a disabled button. useToolTipEvenWhenDisabled
                        // keeps their tooltip, which gains a translated note for that case.
                        menuButton.button.interactable = attachmentData.canBeRemoved;
                        if (!attachmentData.canBeRemoved)
                        {
                            menuButton.setTooltip(Localize.GetText(attachmentData.getTranslationKey("displayName"), attachmentData.displayName) + "\n(" + getTranslatedStrategicText("cannotChangeModule") + ")");
                        }
                        menuButton.useToolTipEvenWhenDisabled = true;
                    }
                    else
                    {
                        menuButton.setIcon(noModuleIcon);
                        // Empty slots show the placeholder icon at 20% alpha and register no hover
                        // stats.
                        menuButton.setIconColor(new Color(1, 1, 1, 0.2f));
                        string slotTypes = "";
                        for(int j = 0; j < slots[i].portModuleType.Count; j++)
                        {
                            if (j > 0)
                                slotTypes += ", ";
                            // Looks up each accepted type under the key "moduleType" plus the enum
                            // name in the Stats table, falling back to the raw enum name; two
                            // types yield both names joined by ", ".
                            slotTypes += getTranslatedStatText("moduleType" + slots[i].portModuleType[j].ToString(), slots[i].portModuleType[j].ToString());
                        }
                        menuButton.setTooltip(slotTypes);
                        menuButton.GetComponent<PortContentsDisplay>().init(slots[i], shipStock);
                    }
                    // The payload is the slot id, so selectModule knows which port was clicked.
                    menuButton.setPrimaryAction(selectModule, slots[i].slotId);
                    // Dictionary.Add throws on a repeated key, so module slots must have unique
                    // slot ids.
                    buttons.Add(slots[i].slotId, menuButton);
                }
            }
        }
        /// <summary>
        /// Tells the availableModuleList to initiate, moving it up in the case this event happens in itself, setting the location of the new list to be on the given more button.
        /// </summary>
        public void selectModule(object data)
        {
            // The payload must be the boxed int slot id set as the primary action data.
            selectedSlot = (int)data;
            Debug.Log("Slot selected " + selectedSlot);
            JALNERO.Core.GameState.Stock.ModuleStock module = shipStock.getAttachment<JALNERO.Core.GameState.Stock.ModuleStock>(selectedSlot);
            JALNERO.Core.Data.ModuleData existingItem = null;
            if (module != null)
            {
                existingItem = module.getGameData<JALNERO.Core.Data.ModuleData>();
            }
            // Passes the port's button so the popup can place itself there, and the fitted module
            // so the popup can mark it.
            availableModuleList.init(this, buttons[selectedSlot], shipStock.getGameData<ShipData>(), selectedSlot, existingItem);
        }
        /// <summary>
        /// Will add the ModuleData that was selected in the list to the Ship in the given port. 
        /// </summary>
        public void insertNewModule(JALNERO.Core.Data.ModuleData moduleData)
        {
            // The port is always emptied first; a null moduleData (the empty choice) leaves it
            // empty.
            shipStock.ClearPort(selectedSlot);
            if(moduleData != null)
            {
                // The new stock is built from the module's prefab name under the ship's faction.
                shipStock.attachItem(new ModuleStock(moduleData.getPrefabName(), shipStock.getFaction(), match.state), selectedSlot);
            }
            // Rebuilding replaces every button, so the highlight below must look up the new button
            // for selectedSlot after this call.
            init(shipStock);
            Service<SupervisorService>.GetInstance().events.FireStationPortFitting(shipStock);
            Service<SupervisorService>.GetInstance().events.FireUIEffect(buttons[selectedSlot].gameObject, Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Confirm, true);
        }
        /// <summary>
        /// When mouse enters a button, this actions makes the tooltip appear with data.
        /// </summary>
        public void buttonMouseOver(object data)
        {
            // The payload is the slot id; nothing is shown when the port has no module.
            int id = (int)data;
            JALNERO.Core.GameState.Stock.ModuleStock module = shipStock.getAttachment<JALNERO.Core.GameState.Stock.ModuleStock>(id);
            if (module != null)
            {
                JALNERO.Core.Data.ModuleData moduleData = module.getGameData<JALNERO.Core.Data.ModuleData>();
                // The header holds only the module name, while the popup's header also shows the
                // cost.
                this.statListController.init(new List<StatData>
                {
                    new StatData
                    {
                        name = moduleData.getDisplayName(),
                        statType = StatData.StatType.SectionHeader
                    }
                });
                this.statListController.append(moduleData);
                statListContainer.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Deactivates the tooltip.
        /// </summary>
        public void buttonMouseExit(object data)
        {
            statListContainer.gameObject.SetActive(false);
        }
        private void clearList()
        {
            // Destroys every button object, which Unity removes at the end of the frame, then
            // empties the dictionary.
            foreach (KeyValuePair<int, ConfigurableButton> element in buttons)
            {
                Destroy(element.Value.gameObject);
            }
            buttons.Clear();
        }

        /// <summary>
        /// Translates some text based on key in a strategic table.
        /// <param name="key"> Key string, that is intended.</param>
        /// </summary>
        public string getTranslatedStrategicText(string key)
        {
            if (!LocalizationSettings.InitializationOperation.IsDone)
            {
                Debug.Log("Localization not initialized yet");
                return key;
            }
            if (strategicStrings == null)
            {
                strategicStrings = new LocalizedStringTable("Strategic");
            }

            var entry = strategicStrings.GetTable().GetEntry(key);
            if (entry == null)
            {
                return key;
            }
            return entry.LocalizedValue;
        }
        /// <summary>
        /// Static, so all ModuleList instances share the table.
        /// </summary>
        private static LocalizedStringTable strategicStrings;

        /// <summary>
        /// Tries to translate text in Stats, given a key.
        /// <param name="key"> Key string, that is intended.</param>
        /// <param name="ifNotFound"> String that is supposed to replace the key in case the localisation-system was not done initializing or key was not found.</param>
        /// </summary>
        public string getTranslatedStatText(string key, string ifNotFound)
        {
            if (!LocalizationSettings.InitializationOperation.IsDone)
            {
                Debug.Log("Localization not initialized yet");
                return ifNotFound;
            }
            if (statStrings == null)
            {
                statStrings = new LocalizedStringTable("Stats");
            }

            var entry = statStrings.GetTable().GetEntry(key);
            if (entry == null)
            {
                return ifNotFound;
            }
            return entry.LocalizedValue;
        }
        /// <summary>
        /// Created lazily and shared by all instances.
        /// </summary>
        private static LocalizedStringTable statStrings;
    }
}
