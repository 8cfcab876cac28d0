using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Common;
using JALNERO.UI.Interfaces;
using JALNERO.UI.Tactical.ShipList;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALNERO.UI.CampaignManager.LoadoutEditor;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data;

namespace JALNERO.UI.CampaignManager.Fitting.ShipList
{
    /// <summary>
    /// Lists buttons for player ships that can be fitted at the star system being managed, updating
    /// the existing buttons rather than rebuilding them.
    /// </summary>
    class FittingShipList : MonoBehaviour, IShipSelectController
    {
        public GameObject shipListItemTemplate;
        public Dictionary<ShipStock, GameObject> listedShips = new Dictionary<ShipStock, GameObject>();
        public List<ShipStock> toRemove = new List<ShipStock>();
        public List<ISelectable> selectables = new List<ISelectable>();
        private ShipStock selected;
        public LoadoutSelectorController loadoutSelectorController;

        void Awake()
        {
            //the template is active by default. set it to inactive
            shipListItemTemplate.SetActive(false);
        }

        // Use this for initialization
        void Start()
        {
            // Firing the system-change event right after subscribing fills the list on start.
            Service<SupervisorService>.GetInstance().events.FittingShipSelectionChange += updateSelectedStates;
            Service<SupervisorService>.GetInstance().events.ManagerFittingSystemSelectionChange += updateList;
            Service<SupervisorService>.GetInstance().events.FireManagerFittingSystemSelectionChange();
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.FittingShipSelectionChange -= updateSelectedStates;
            Service<SupervisorService>.GetInstance().events.ManagerFittingSystemSelectionChange -= updateList;
        }

        void OnEnable()
        {
            // Refreshes whenever the panel is shown, in case the fittable ships changed while it
            // was hidden.
            updateList(null, null);
        }

        void Update()
        {
        }


        /// <summary>
        /// Query the ship manage system and spawn in ship buttons and stations
        /// </summary>
        public void updateList(System.Object sender, GameEventArgs e)
        {
            //make sure stockmanager is init and has systems
            IList<ShipStock> shipList;
            if (Service<ManagerService>.GetInstance().getShipManageSystem() != null)
            {
                // Initialises stock for the managed system before its ships are read.
                StockManager.mapInit(new List<StarSystem>() { Service<ManagerService>.GetInstance().getShipManageSystem() });

                //grab all eligible ships from the selected system 
                shipList = ShipStock.getStock(Service<ManagerService>.GetInstance().getShipManageSystem().fittablePlayerShips);
            }
            else
            {
                // With no managed system the list is empty, so every existing button is removed
                // below.
                shipList = new List<ShipStock>();
            }
            //iterate over the ship list and spawn a new UI element for each ship if it isnt in the list already
            for (int i = 0; i < shipList.Count; i++)
            {
                // Stations never get a button; ships that already have one are skipped so repeat
                // calls add no duplicates.
                if (!listedShips.ContainsKey(shipList[i]) && !shipList[i].getGameData<ShipData>().isStation)
                {
                    //spawn and init a structures button
                    GameObject listItem = UIController.createFromTemplate(shipListItemTemplate, true);
                    ShipButtonLarge shipListItem = listItem.GetComponent<ShipButtonLarge>();
                    selectables.Add(shipListItem);
                    shipListItem.init(shipList[i], this);
                    listedShips.Add(shipList[i], listItem);   //bookmark as ALREADAY made
                }
            }

            //remove any available IDs - any ship we have a ui elements for that is no longer available
            foreach (KeyValuePair<ShipStock, GameObject> availableShip in listedShips)
            {
                //if it's already been marked for removal, DONT add it again
                if (!shipList.Contains(availableShip.Key) && !toRemove.Contains(availableShip.Key))
                {
                    // Removal is deferred because the dictionary cannot change while it is being
                    // enumerated.
                    toRemove.Add(availableShip.Key);
                }
            }
            //remove safely using a removal list
            for (int i = 0; i < toRemove.Count; i++)
            {
                // The selectable must be looked up before the dictionary entry is removed.
                ShipButtonLarge shipPanel = listedShips[toRemove[i]].GetComponent<ShipButtonLarge>();
                UIController.removeButton(listedShips[toRemove[i]]);
                selectables.Remove(shipPanel);
                listedShips.Remove(toRemove[i]);
            }
            // Cleared so the next refresh starts from an empty removal list.
            toRemove.Clear();
        }

        private void updateSelectedStates(System.Object sender, GameEventArgs e)
        {
            // Every button recomputes its own highlight from the shared selection state.
            for (int i = 0; i < selectables.Count; i++)
            {
                selectables[i].updateHighlightState();
            }
        }

        //interface methods
        public void selectShip(ShipData shipData)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Assign the recently selected ship to be someone else, particularly the info panel
        /// </summary>
        public void selectShip(ShipStock shipStock)
        {
            // The selection is stored before highlights are refreshed so the buttons read the new
            // choice.
            selected = shipStock;
            updateSelectedStates(null, null);

            if (loadoutSelectorController != null)
            {
                loadoutSelectorController.setSelectedShip(shipStock);
            }
        }

        public ShipData getSelectedShipData()
        {
            throw new NotSupportedException();
        }

        public ShipStock getSelectedShip()
        {
            return selected;
        }

        public void selectShip(LoadoutData loadoutData)
        {
            throw new NotSupportedException();
        }

        public LoadoutData getSelectedDesign()
        {
            throw new NotSupportedException();
        }
    }
}
