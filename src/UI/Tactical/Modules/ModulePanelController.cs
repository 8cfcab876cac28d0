/*
 * Builds one ability button for each module prefab name found across the selected non-station
 * ships. The trackers are grouped so that one button serves every matching module. updateList is
 * the entry point: it regroups trackers from ShipSelection, destroys the old buttons and clones
 * new ones from the hidden template. If the shortcut controller is in ship-module mode, it then
 * reassigns shortcuts, or leaves that mode when no buttons remain. Disabling the panel also leaves
 * ship-module shortcut mode.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.UI;
using JALNERO.Core.Database.Localization;
using UnityEngine;
using ShipData = JALNERO.Core.Data.Ship.ShipData;
using ModuleData = JALNERO.Core.Data.ModuleData;

namespace JALNERO.UI.Tactical.Modules
{
    public class ModulePanelController : MonoBehaviour
    {
        public AbilityButton abilityButtonTemplate;
        public ShortcutController shortcutController;
        private List<AbilityButton> abilityButtons = new List<AbilityButton>();
        private Dictionary<string, List<AbilityTracker>> abilityTrackersByModuleName = new Dictionary<string, List<AbilityTracker>>();
        private Dictionary<ModuleStock,AbilityTracker> recentAndCurrentAbilityTrackers = new Dictionary<ModuleStock, AbilityTracker>();
        private List<ModuleStock> moduleKeysToRemove = new List<ModuleStock>();
        private List<AbilityTracker> abilityTrackers = new List<AbilityTracker>();

        private void Start()
        {
            // The template is hidden so that only its clones appear in the panel.
            abilityButtonTemplate.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if(shortcutController != null && shortcutController.shortcutsMode == ShortcutController.ShortcutsMode.ShipModules)
            {
                exitShortcutsMode(null);
            }
        }

        public void exitShortcutsMode(object obj)
        {
            shortcutController.exitModuleShortcutsMode(null);
        }

        /// <summary>
        /// Returns the number of buttons created, which is 0 when no selected ship has a module
        /// with a set trigger. The sender and event arguments are not read.
        /// </summary>
        public int updateList(object sender, GameEventArgs e)
        {
            sortAbilities();

            //remove all existing ability buttons
            for (int i = 0; i < abilityButtons.Count; i++)
            {
                // Unity destroys the objects at the end of the frame, while the list itself is
                // emptied right away.
                Destroy(abilityButtons[i].gameObject);
            }
            abilityButtons.Clear();

            //add new ones
            if (abilityTrackersByModuleName.Count > 0) {
                foreach (KeyValuePair<string, List<AbilityTracker>> pair in abilityTrackersByModuleName)
                {
                    AbilityButton ability = UIController.createFromTemplate<AbilityButton>(abilityButtonTemplate.gameObject, true, true);
                    ability.init(pair.Value);
                    abilityButtons.Add(ability);
                }
            }

            //if in shortcut mode - refresh shortcuts
            if (shortcutController.shortcutsMode == ShortcutController.ShortcutsMode.ShipModules) {
                if (abilityButtons.Count > 0) {
                    assignShortcuts();
                }
                else {
                    exitShortcutsMode(null);
                }
            }            

            return abilityButtons.Count;
        }

        /// <summary>
        /// Modules whose trigger is Unset are skipped, and stations are skipped entirely. Trackers
        /// are keyed by prefab name, so the same module on three ships gives one list of three
        /// trackers and one button. Button order follows the dictionary's enumeration.
        /// </summary>
        private void sortAbilities()
        {
            abilityTrackersByModuleName.Clear();
            abilityTrackers.Clear();
            for(int i=0; i< ShipSelection.selectedShipOps.Count; i++)
            {
                if(ShipSelection.selectedShipOps[i].databaseShip.shipStock.getGameData<ShipData>().isStation == false) {
                    List<AbilityTracker> sa = ShipSelection.selectedShipOps[i].abilityController.getTrackers();
                    for (int a = 0; a < sa.Count; ++a)
                    {
                        if(sa[a].moduleStock.getGameData<ModuleData>().trigger != ModuleData.Trigger.Unset) {
                            if (!abilityTrackersByModuleName.ContainsKey(sa[a].moduleStock.getPrefabName()))
                            {
                                abilityTrackersByModuleName.Add(sa[a].moduleStock.getPrefabName(), new List<AbilityTracker>());
                            }
                            abilityTrackersByModuleName[sa[a].moduleStock.getPrefabName()].Add(sa[a]);

                            abilityTrackers.Add(sa[a]);
                        }
                    }
                }
            }
        }

        public bool assignShortcuts()
        {
            if(abilityButtons.Count > 0)
            {
                // Bindings are paired with buttons by index, so with 5 buttons and 3 bindings only
                // the first 3 buttons get keys. Pressing a bound button leaves shortcut mode.
                for (int i = 0; i < Mathf.Min(shortcutController.moduleBindings.Count, abilityButtons.Count); i++)
                {
                    abilityButtons[i].configurableButton.setKeyShortcut(shortcutController.moduleBindings[i].inputType);
                    abilityButtons[i].configurableButton.setCallbackAction(exitShortcutsMode, null);
                }
                return true;
            }
            return false;
        }

        public void removeShortcuts()
        {
            for (int i=0; i<abilityButtons.Count; i++)
            {
                // An empty key string and a null callback remove the binding set by
                // assignShortcuts.
                abilityButtons[i].configurableButton.setKeyShortcut("");
                abilityButtons[i].configurableButton.setCallbackAction(null, null);
            }
        }
    }

}
