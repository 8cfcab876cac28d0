/*
 * Builds and maintains the design buttons shown for the selected shipyard. updateList collects the
 * weight classes the shipyard can build and keeps the unlocked ship types of those classes. It
 * expands them into the local faction's loadouts, creates a button for each new loadout, refreshes
 * existing buttons, queues vanished loadouts for removal and then picks a selection. Buttons are
 * tracked in listedShips, keyed by loadout, and in selectables, which the selection-change event
 * walks to refresh highlights. init must supply the game state before updateList runs.
 */
using JALNERO.UI.Common;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Shipyard.ShipyardList;
using JALNERO.Core.Data;
using JALNERO.Core;
using System.Collections.Generic;
using System;
using JALNERO.Core.Data.Ship;
using JALNERO.UI.Interfaces;
using UnityEngine;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;

namespace JALNERO.UI.CampaignManager.Shipyard.ShipList
{
    /// <summary>
    /// Lists ships, for the shipyard.
    /// Handles the graphical presentation of them and their respective state (selected, etc).
    /// </summary>
    public class ShipyardShipList : MonoBehaviour
    {
        public GameObject shipListItemTemplate;
        /// <summary>
        /// Keyed by loadout, so a loadout that appears twice in one rebuild still gets a single
        /// button.
        /// </summary>
        public Dictionary<LoadoutData, ShipButtonLarge> listedShips = new Dictionary<LoadoutData, ShipButtonLarge>();
        /// <summary>
        /// Loadouts queued for removal; removeUnwanted drains this list, and Update calls it every
        /// frame as well as updateList.
        /// </summary>
        public List<LoadoutData> toRemove = new List<LoadoutData>();

        public ShipyardListController shipyardListController;
        public List<ISelectable> selectables = new List<ISelectable>();

        private State state;

        void Awake()
        {
            // The template is hidden so that only its clones appear in the list.
            shipListItemTemplate.SetActive(false);
        }

        public void init(State state)
        {
            this.state = state;
        }

        void Start()
        {
            // Subscribed in Start and unsubscribed in OnDestroy, so the handler does not outlive
            // the component.
            Service<SupervisorService>.GetInstance().events.ShipyardShipSelectionChange += updateSelectedStates;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.ShipyardShipSelectionChange -= updateSelectedStates;
        }

        void OnEnable()
        {
        }

        void Update()
        {
            removeUnwanted();
        }

        /// <summary>
        /// Updates the list of ships being displayed.
        /// </summary>
        /// <param name="e"></param>
        public void updateList(object sender, GameEventArgs e)
        {
            // The build data is only used for its weight classes; for example, entries with
            // classes A, A, B give [A, B].
            List<BuildData> bdList = shipyardListController.selectedShipyard.getBuildData(false);
            List<WeightClass> weightClasses = getWeightClasses(bdList);

            List<ShipData> shipDataList = new List<ShipData>();
            foreach(KeyValuePair<String, ShipData> item in ShipData.list)
            {
                // A ship type is kept only if its weight class is buildable here and its tech is
                // unlocked for the local player's faction.
                if (weightClasses.Contains(item.Value.weightClass) && state.tech.isUnlocked(state.factionStates.localPlayerFaction, item.Value))
                {
                    shipDataList.Add(item.Value);
                }
            }
            
            List<LoadoutData> buildDataList = new List<LoadoutData>();
            
            for(int i=0; i< shipDataList.Count;i++)
            {
                //this can return several LoadoutData, multiple spots.
                buildDataList.AddRange(state.loadoutManager.GetLoadouts(shipDataList[i].getPrefabName(), state.factionStates.localPlayerFaction));
            }

            for(int i=0; i< buildDataList.Count;i++)
            {
                // A new loadout gets a cloned button, which is also added to selectables so it
                // responds to selection changes; a known loadout only has its locked, researched
                // and name display refreshed.
                if (!listedShips.ContainsKey(buildDataList[i]))
                {
                    ShipButtonLarge shipButtonComponent = UIController.createFromTemplate(shipListItemTemplate).GetComponent<ShipButtonLarge>();
                    selectables.Add(shipButtonComponent);
                    shipButtonComponent.init(buildDataList[i], Service<ShipyardUIService>.GetInstance());
                    listedShips.Add(buildDataList[i], shipButtonComponent);
                }
                else
                {
                    listedShips[buildDataList[i]].updateLockedState();
                    listedShips[buildDataList[i]].UpdateResearchedState();
                    listedShips[buildDataList[i]].UpdateName();
                }                
            }

            foreach(KeyValuePair<LoadoutData, ShipButtonLarge> item in listedShips)
            {
                // Keys are queued instead of removed here because the dictionary is being
                // enumerated, and removing during enumeration throws; the Contains check keeps a
                // key from being queued twice.
                if (!buildDataList.Contains(item.Key) && !toRemove.Contains(item.Key))
                {
                    toRemove.Add(item.Key);
                }
            }

            // Drained now so that the selection pass below only sees buttons that are still
            // current.
            removeUnwanted();

            LoadoutData currentFavouriteShip = Service<ShipyardUIService>.GetInstance().getSelectedDesign();
            bool selected = false;
            
            LoadoutData lastGoodFaction = null;
            // Among interactable buttons, the currently selected design is reselected if it is
            // still listed. Otherwise the last interactable button in enumeration order is
            // selected. If no button is interactable, nothing is selected.
            foreach (KeyValuePair<LoadoutData, ShipButtonLarge> item in listedShips)
            {
                if (item.Value.button.interactable)
                {
                    lastGoodFaction = item.Key;
                    if (item.Key == currentFavouriteShip)
                    {
                        Service<ShipyardUIService>.GetInstance().selectShip(currentFavouriteShip);
                        selected = true;
                    }
                }
            }

            if (!selected && lastGoodFaction != null)
            {
                Service<ShipyardUIService>.GetInstance().selectShip(lastGoodFaction);
            }
        }

        private void removeUnwanted()
        {
            for (int i = 0; i < toRemove.Count; i++)
            {
                // Indexing is valid because updateList only queues keys taken from listedShips,
                // and the list is cleared after each drain.
                ShipButtonLarge sbl = listedShips[toRemove[i]];
                UIController.removeButton(sbl.gameObject);
                selectables.Remove(sbl);
                listedShips.Remove(toRemove[i]);
            }
            toRemove.Clear();
        }

        private void updateSelectedStates(object sender, GameEventArgs e)
        {
            for(int i=0; i< selectables.Count; i++)
            {
                selectables[i].updateHighlightState();
            }
        }

        /// <summary>
        /// Returns the distinct weight classes in first-seen order; an empty input gives no
        /// classes, so updateList then matches no ships and queues every button for removal.
        /// </summary>
        public List<WeightClass> getWeightClasses(List<BuildData> bdList)
        {
            List<WeightClass> weightClasses = new List<WeightClass>();

            for(int i=0; i< bdList.Count; i++)
            {
                if (!weightClasses.Contains(bdList[i].weightClass)) {
                    weightClasses.Add(bdList[i].weightClass);
                }
            }

            return weightClasses;
        }
    }
}
