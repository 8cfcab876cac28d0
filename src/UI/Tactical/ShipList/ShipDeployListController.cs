/*
 * Controls the list of player ships in hyperspace that can still be deployed. Awake builds the
 * ship type order before Start hands it to ShipList together with the button callbacks. Start then
 * subscribes to ship leave, ship destroyed, deploy queue add and group expand events, and each of
 * them rebuilds the list. updateList keeps only hyperspace ships whose jumpQueued flag is unset.
 * Single buttons, stacks and deployAll each fire one deploy queue add request per ship; on and off
 * swap between the deploy panel and the active panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Database.Localization;

namespace JALNERO.UI.Tactical.ShipList
{
    class ShipDeployListController : MonoBehaviour
    {
        public GameObject deployListPanel;
        public GameObject activeListPanel;

        /// <summary>
        /// Every ShipData type, grouped by weight class in enum order, with each group sorted by
        /// localized display name.
        /// </summary>
        List<ShipData> shipDataInOrder;

        public List<ShipStock> toRemove = new List<ShipStock>();
        public Match match;
        Dictionary<ShipData, int> typeCounts = null;

        public ShipList shipList;
        
        void Awake()
        {
             
            // Must run before Start, which passes shipDataInOrder to shipList.init.
            initShipDataInOrder();
        }

        void Start()
        {
            shipList.init(shipDataInOrder);
            shipList.SetShipButtonActions(
                OnShipButtonPrimaryAction,
                OnShipButtonPrimaryActionDouble,
                OnShipButtonPrimaryActionTriple,
                OnShipButtonSecondaryAction,
                OnShipButtonTertiaryAction
                );
            shipList.SetStackButtonActions(
                OnStackButtonPrimaryAction,
                OnStackButtonSecondaryAction,
                OnStackButtonTertiaryAction
                );

            Service<SupervisorService>.GetInstance().events.ShipLeave += updateList;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += updateList;
            Service<SupervisorService>.GetInstance().events.DeployQueueAddPost += handleDeployQueueAdd;
            Service<SupervisorService>.GetInstance().events.SelectionGroupItemExpand += updateListGroup;


            match = Service<SupervisorService>.GetInstance().match;

            // Builds the initial list without waiting for an event.
            updateList(this, new GameEventArgsOps());
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.ShipLeave -= updateList;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= updateList;
            Service<SupervisorService>.GetInstance().events.DeployQueueAddPost -= handleDeployQueueAdd;
            Service<SupervisorService>.GetInstance().events.SelectionGroupItemExpand -= updateListGroup;
        }
        
        void Update()
        {
      
        }

        IList<ShipStock> hyperspaceShips;
        public void on()
        {
            deployListPanel.SetActive(true);
            activeListPanel.SetActive(false);
        }

        public void off()
        {
            deployListPanel.SetActive(false);
            activeListPanel.SetActive(true);
        }

        //function to handle deploy all
        public void deployAll()
        {
            // Copies the keys so the loop works on a fixed snapshot even if listedShips changes
            // while requests are handled.
            List<ShipStock> ssList = shipList.listedShips.Keys.ToList();
            for(int i = 0; i < ssList.Count; i++)
            {
                Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(ssList[i]);
            }
            off();
        }

        public void resetTypeCounts()
        {
            // The first call creates the dictionary with 0 for each ship type; later calls reuse
            // it and set each listed type back to 0, and indexer assignment also adds any type not
            // yet present.
            if(typeCounts == null)
            {
                typeCounts = new Dictionary<ShipData, int>();
                foreach (KeyValuePair<string, ShipData> entry in ShipData.list)
                {
                    typeCounts.Add(entry.Value,0);
                }
            }
            else
            {
                foreach (KeyValuePair<string, ShipData> entry in ShipData.list)
                {
                    typeCounts[entry.Value] = 0;
                }
            }
            
        }

        void updateListGroup(object sender, GameEventArgsInt e)
        {
            // updateList ignores both arguments, so null is passed for each.
            updateList(null, null);
        }

        void handleDeployQueueAdd(object sender, GameEventArgsShipStock e)
        {
            updateList(null, null);
        }

        public void updateList(object sender, GameEventArgsOps e)
        {
            // Drops ships whose jumpQueued is set; for example, 5 ships in hyperspace with 2
            // queued gives a list of 3.
            hyperspaceShips = ShipStock.getStock(StockManager.hyperspacePlayerShips).Where((x) => { return !x.jumpQueued; }).ToList();
            
            shipList.UpdateList(hyperspaceShips.ToList());
        }


        public void init()
        {

        }

        void initShipDataInOrder()
        {
            List<ShipData> subList = new List<ShipData>();
            shipDataInOrder = new List<ShipData>();
            // Looping over WeightClass values in declaration order fixes the group order; subList
            // is cleared and reused on each pass.
            foreach(WeightClass value in System.Enum.GetValues(typeof(WeightClass)))
            {
                subList.Clear();
                foreach (KeyValuePair<string, ShipData> entry in ShipData.list)
                {
                    if (entry.Value.weightClass == value)
                    {
                        subList.Add(entry.Value);
                    }
                }

                // Each class's types are sorted by localized display name before being appended.
                shipDataInOrder.AddRange(subList.OrderBy(o => Localize.GetText(o.getTranslationKey("displayName"), o.displayName)).ToList());
            }
        }

        public void OnShipButtonPrimaryAction(ShipStock ship)
        {
            // Setting jumpQueued before the request makes the next updateList filter this ship
            // out.
            ship.jumpQueued = true;
            Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(ship);
        }

        public void OnShipButtonPrimaryActionDouble(ShipStock ship)
        {
            // Double and triple clicks both select ships with a matching hull and differ only in
            // the flag passed.
            ShipSelection.selectMatchingHull(ship.ops, true);
        }

        public void OnShipButtonPrimaryActionTriple(ShipStock ship)
        {
            ShipSelection.selectMatchingHull(ship.ops, false);
        }

        public void OnShipButtonSecondaryAction(ShipStock ship)
        {

        }

        public void OnShipButtonTertiaryAction(ShipStock ship)
        {

        }

        public void OnStackButtonPrimaryAction(List<ShipStock> ships)
        {
            
            for(int i = 0; i < ships.Count; i++)
            {
                Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(ships[i]);
            }
        }

        public void OnStackButtonSecondaryAction(List<ShipStock> ships)
        {
            
        }

        public void OnStackButtonTertiaryAction(List<ShipStock> ships)
        {

        }
    }
}
