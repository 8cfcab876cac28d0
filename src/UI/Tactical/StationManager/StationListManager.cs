/*
 * Builds one list entry for each star system linked to the battle system that holds a station of
 * the local player's faction, and gathers every entry's ability buttons so that shortcut keys can
 * be bound to them in order. init must run first, because it fills the lists that the per-frame
 * update, shortcut binding and build-manager save and restore all read. Saved build-manager state
 * is matched back to entries by shipyard name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical.UI;
using UnityEngine;

namespace JALNERO.UI.Tactical.StationManager
{
    public class StationListManager : MonoBehaviour
    {

        public StationListItem stationItemTemplate;
        public BuildQueuesUI buildQueuesUi;
        public GameObject stationListContainer;
        public GameObject	emptyMessage;

        private List<JALNERO.Core.Starmap.StarSystem> neighbouringSystems;


        private List<StationListItem> stationItems;

        private List<AbilityButton> allStationButtons;

        public ShortcutController shortcutController;

        private int abilitiesFound;

        public bool hideIfNoModules;

        public void init(Match match, StarSystem battleSystem, StateData stateToRestore = null)
        {
            // The template stays hidden, so only the clones built below appear as entries.
            stationItemTemplate.gameObject.SetActive(false);
            if(buildQueuesUi != null)
            {
                buildQueuesUi.gameObject.SetActive(false);
            }
            allStationButtons = new List<AbilityButton>();

            // The links are copied into a new list, so the loop reads them as they stand when init
            // runs.
            neighbouringSystems = new List<StarSystem>(battleSystem.links);
            stationItems  = new List<StationListItem>();
            JALNERO.Core.GameState.Stock.ShipStock stock = null;
            for (int i = 0; i < neighbouringSystems.Count; i++)
            {
                // GetStation returns null for systems with no station of this faction, and those
                // systems get no entry.
                stock = neighbouringSystems[i].GetStation(match.state.factionStates.localPlayerFaction);
                if(stock != null)
                {
                    var newStationItem = UIController.createFromTemplate<StationListItem>(stationItemTemplate.gameObject, true);
                    newStationItem.init( stock);
                    stationItems.Add(newStationItem);
                    // Total number of ability buttons across all entries; assignShortcuts and the
                    // empty-state check below both read it.
                    abilitiesFound += newStationItem.abilityButtons.Count;
                    // Buttons are appended in station order, so shortcut index j in
                    // assignShortcuts follows this flattened order.
                    allStationButtons.AddRange(newStationItem.abilityButtons);
                    if(buildQueuesUi != null)
                    {
                        buildQueuesUi.addBuildUi(stock, newStationItem.buildManager);
                    }
                }
            }

            // With no stations, both the list and the empty message are hidden. The empty message
            // shows only when stations exist, none has an ability button, and hideIfNoModules is
            // set.
            if (stationItems.Count == 0)
            {
                stationListContainer.SetActive(false);
                if(emptyMessage != null)
                {
                    emptyMessage.SetActive(false);
                }
            }
            else if(abilitiesFound == 0 && hideIfNoModules)
            {
                emptyMessage.SetActive(true);
                stationListContainer.SetActive(false);
            }

            // Restoring comes last because the import matches saved data against the entries
            // created above.
            if(stateToRestore != null && stateToRestore.tacticalStateData.buildManagerStateData != null)
            {
                importBuildManagerData(stateToRestore.tacticalStateData.buildManagerStateData);
            }
        }

        public void doUpdate()
        {
            for (int i = 0; i < this.stationItems.Count; i++)
            {
                this.stationItems[i].doUpdate();
            }
        }

        public bool assignShortcuts()
        {
            // Returns false and binds nothing when there is no station or no ability button.
            if (stationItems.Count > 0 && abilitiesFound > 0)
            {
                // Binds only as many buttons as there are bindings: with 3 bindings and 5 buttons,
                // only the first 3 buttons get keys.
                for (int j = 0; j < Mathf.Min(shortcutController.moduleBindings.Count, allStationButtons.Count); j++)
                {
                    allStationButtons[j].configurableButton.setKeyShortcut(shortcutController.moduleBindings[j].inputType);
                    // Pressing a bound button then leaves module shortcut mode through
                    // exitShortcutsMode.
                    allStationButtons[j].configurableButton.setCallbackAction(exitShortcutsMode);
                }
                return true;
            }
            return false;
        }
        
        public void removeShortcuts()
        {
            // Clears the key and the callback on every button of every entry, undoing
            // assignShortcuts.
            for (int i = 0; i < stationItems.Count; i ++)
            {
                for (int j = 0; j < stationItems[i].abilityButtons.Count; j++)
                {
                    stationItems[i].abilityButtons[j].configurableButton.setKeyShortcut("");
                    stationItems[i].abilityButtons[j].configurableButton.setCallbackAction(null);
                }
            }
        }

        public void exitShortcutsMode(object obj)
        {
            // The argument passed in by the button is ignored.
            shortcutController.exitModuleShortcutsMode(null);
        }


        public List<StateData.TacticalStateData.BuildManagerStateData> exportBuildManagerData()
        {
            var managerStateData = new List<StateData.TacticalStateData.BuildManagerStateData>();
            for (int i = 0; i < stationItems.Count; i++)
            {
                // Entries without a build manager add nothing, so the result can be shorter than
                // the station list.
                if (stationItems[i].buildManager != null)
                {
                    managerStateData.Add(stationItems[i].buildManager.exportStateData());
                }
            }
            return managerStateData;
        }
        public List<StateData.TacticalStateData.BuildManagerStateData> importBuildManagerData(List<StateData.TacticalStateData.BuildManagerStateData> buildManagerStateData)
        {
            Debug.Log("Importing build managers...");
            var unAppliedData = new List<StateData.TacticalStateData.BuildManagerStateData>();
            for (int i = 0; i < stationItems.Count; i++)
            {
                for(int k = 0; k < buildManagerStateData.Count; k++)
                {
                    // A saved entry matches a station when its shipyard field equals the build
                    // manager's shipyard refName, and each matching entry is passed to
                    // importStateData in list order.
                    if(stationItems[i].buildManager != null && buildManagerStateData[k].shipyard == stationItems[i].buildManager.shipyard.refName)
                    {
                        stationItems[i].buildManager.importStateData(buildManagerStateData[k]);
                    }
                }
            }
            return unAppliedData;
        }
    }
}
