/*
 * One station entry with two optional parts chosen by flags. One part is an ability button for
 * each module whose trigger is set. The other is a BuildManager for stations with shipyard build
 * data, feeding the progress display. Nothing advances by itself: an outside caller must invoke
 * doUpdate to tick the trackers and the manager. The manager is created here and disposed in
 * OnDestroy.
 */
using System.Collections.Generic;
using JALNERO.UI.Tactical.ShipBuild;
using UnityEngine;
using JALNERO.Core.Data;

using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.ShipBuild;
using TMPro;

namespace JALNERO.UI.Tactical.StationManager {


    public class StationListItem : MonoBehaviour {
        [Header("Modules list")]
        public bool modulesList = true;
        [Header("Build progress")]
        public bool buildProgress = true;

        Dictionary<ModuleStock, AbilityTracker> abilityTrackers;

        public List<AbilityButton> abilityButtons;
        public AbilityButton abilityButtonTemplate;
        public GameObject abilitiesContainer;

        public BuildManager buildManager;
        public BuildManagerUIController buildManagerUIController;
        public BuildProgressUIController buildProgressUIController;

        public TextMeshProUGUI locationName;

        public void init(ShipStock station) {
            if (modulesList) {
                abilityButtonTemplate.gameObject.SetActive(false);

                abilityTrackers = new Dictionary<ModuleStock, AbilityTracker>();
                abilityButtons = new List<AbilityButton>();

                // Add internal ship ability trackers.
                foreach (var kvp in station.getAllAttached<ModuleStock>()) {
                    // Only modules with a trigger (not Unset) get a tracker and a button.
                    if (kvp.Value.getGameData<ModuleData>().trigger != ModuleData.Trigger.Unset) {
                        Debug.Log("Adding ability tracker:" + kvp.Value.getGameData<ModuleData>().displayName);
                        abilityTrackers.Add(kvp.Value, new AbilityTracker(kvp.Value, station.getLocation()));
                    }
                }

                updateAbilityButtons();
            }

            if (buildProgress) {
                // A station without build data hides the whole entry, and buildManager stays null.
                if (station.shipyard.getBuildData(true) != null) {
                    buildManager = new BuildManager(station);
                    buildProgressUIController.init(station, buildManager);
                }
                else {
                    gameObject.SetActive(false);
                }
            }

            if (locationName != null) {
                // Upper-cased location name; the label is optional.
                locationName.text = station.getLocation().name.ToUpper();
            }
        }

        /// <summary>
        /// This item created the BuildManager, so it disposes of it.
        /// </summary>
        public void OnDestroy() {
            if (buildManager != null) {
                buildManager.Dispose();
            }
        }

        /// <summary>
        /// Not a Unity callback; it only runs when the owner calls it.
        /// </summary>
        public void doUpdate()
        {
            if (modulesList)
            {
                foreach (var kvp in abilityTrackers)
                {
                    kvp.Value.update();
                }
            }

            if (buildProgress)
            {
                buildManager.update();
            }
        }

        /// <summary>
        /// Rebuilds every button from scratch, one per tracker, each given a single-tracker list.
        /// The container is hidden when there are no trackers.
        /// </summary>
        public void updateAbilityButtons() {
            // Clear.
            for (int i = 0; i < abilityButtons.Count; i++) {

                Destroy(abilityButtons[i].gameObject);
            }
            abilityButtons.Clear();

            // (Re)add.
            if (abilityTrackers.Count > 0) {
                foreach (var kvp in abilityTrackers) {
                    AbilityButton button = UIController.createFromTemplate<AbilityButton>(abilityButtonTemplate.gameObject, true, true);
                    button.init(new List<AbilityTracker> { kvp.Value });
                    abilityButtons.Add(button);
                }
                abilitiesContainer.SetActive(true);
            }
            else {
                abilitiesContainer.SetActive(false);
            }
        }
    }
}
