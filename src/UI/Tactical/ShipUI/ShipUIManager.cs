/*
 * Creates screen overlay UI for ships and their visible parts. Outside the editor, Start
 * subscribes to NewShip and OrderProcessed, then fires NewShip for each already active ship, so
 * those ships take the same path as ships that arrive later. queueUIItem skips missiles and queues
 * the event. Update then builds at most one ShipUI per frame, plus one TurretUI for each
 * targettable part that is also an IVisiblePart, and records each ShipUI by its ops in
 * shipUIItems. Mouse enter and exit look ships up there to toggle hover on a ship and on the other
 * ships in its squadron formation.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.Formations;
using UnityEngine;

namespace JALNERO.UI.Tactical.ShipUI
{
    public class ShipUIManager : MonoBehaviour
    {
        public GameObject shipDetailedUITemplate;
        public GameObject turretDetailedUITemplate;
        public GameObject shipUI_group;
        public GameObject shipUITurret_group;
        public GameObject shipUILine_group;
        private RectTransform screenReference;
        /// <summary>
        /// Static, so it is shared by all instances: the unscaled time of the last processed order
        /// that included a selected ship.
        /// </summary>
        public static float mostRecentOrder = 0;

        /// <summary>
        /// When true, no events are subscribed, fired or removed in Start or OnDestroy.
        /// </summary>
        public bool inEditor = false;
        Dictionary<OperationsControl, ShipUI> shipUIItems = new Dictionary<OperationsControl, ShipUI>();
        void Start()
        {
            // The manager's own rect is the screen reference handed to each ShipUI.
            screenReference = (RectTransform)transform;
        
            if(!inEditor)
            {
                // Subscribed before NewShip is fired below, so that existing ships reach this
                // manager's queue.
                Service<SupervisorService>.GetInstance().events.NewShip += queueUIItem;
                Service<SupervisorService>.GetInstance().events.OrderProcessed += updateOrderGivenTime;
                
                IList<ShipStock> ships = ShipStock.getStock(StockManager.activeShips);

                for (int i = 0; i < ships.Count; i++)
                {
                    OperationsControl ops = ships[i].createdGameObject.GetComponent<OperationsControl>();
                    Service<SupervisorService>.GetInstance().events.FireNewShip(ops);
                }
            }
            
        }

        void OnDestroy()
        {
            if (!inEditor)
            {
                Service<SupervisorService>.GetInstance().events.NewShip -= queueUIItem;
                Service<SupervisorService>.GetInstance().events.OrderProcessed -= updateOrderGivenTime;
            }
        }


        public void updateOrderGivenTime(object sender, GameEventArgsOpsList e)
        {
            // Any selected ship among the ordered ones stamps the time; several matches write the
            // same value.
            for(int i = 0; i < e.opsList.Count; i++)
            {
                if (ShipSelection.selectedShipOps.Contains(e.opsList[i]))
                {
                    mostRecentOrder = Time.unscaledTime;
                }
            }
        }

        /// <summary>
        /// Creation events wait here so that UI is built for one ship per frame in Update rather
        /// than inside the event handler.
        /// </summary>
        Queue<GameEventArgsOps> queuedCreationEvents = new Queue<GameEventArgsOps>();
        void Update()
        {
          
            if (queuedCreationEvents.Count>0)
            {
                GameEventArgsOps dequeuedUiItem = queuedCreationEvents.Dequeue();
                // Events with a null source are dropped without creating anything.
                if(dequeuedUiItem.source != null)
                {
                    createUIItem(dequeuedUiItem);
                }
            }
           
        }

        void queueUIItem(object sender, GameEventArgsOps e)
        {
            // Ships of the Missile weight class get no UI.
            if (e.source.databaseShip.shipStock.getGameData<ShipData>().weightClass!=WeightClass.Missile)
            {
                queuedCreationEvents.Enqueue(e);
            }
        }

        void createUIItem(GameEventArgsOps e)
        {
            OperationsControl ops = e.source;
            GameObject UI = UIController.createFromTemplate(shipDetailedUITemplate, true, true);
            ShipUI shipUI = UI.GetComponent<ShipUI>();

            shipUI.init(screenReference);

            // Dictionary.Add throws if the same ops is created twice.
            shipUIItems.Add(ops, shipUI);

            shipUI.setOps(ops);
            UI.transform.SetParent(shipUI_group.transform);

            shipUI.shipUILine_group = shipUILine_group;

            ITargettablePart[] parts = e.source.assembler.getTargettableParts();
            for(int i = 0; i < parts.Length; i++)
            {
                // Only parts that also implement IVisiblePart get a TurretUI, stored under the
                // part in the ShipUI's partUIList.
                if(parts[i] is IVisiblePart)
                {
                    GameObject UIt = UIController.createFromTemplate(turretDetailedUITemplate, true, true);

                    TurretUI tUI = UIt.GetComponent<TurretUI>();
                    tUI.setSubsystem(e.source, parts[i], shipUI);
                    shipUI.partUIList.Add(parts[i], tUI);
                    UIt.transform.SetParent(shipUITurret_group.transform);
                }
                
            }
        }


        public void mouseEnter(OperationsControl ops)
        {
            // Ships without a ShipUI, such as missiles or ships still in the queue, are ignored.
            if(shipUIItems.ContainsKey(ops))
            {
                shipUIItems[ops].setMouse(true);
                setSquadronMouseEnter(ops);
            }
        }
        public void mouseExit(OperationsControl ops)
        {
            if(shipUIItems.ContainsKey(ops))
            {
                shipUIItems[ops].setMouse(false);
                setSquadronMouseExit(ops);
            }
        }

        public void setSquadronMouseEnter(OperationsControl ops)
        {
            // Indexes shipUIItems directly, so every other squadron member must already have a
            // ShipUI or the lookup throws.
            Formation formation = ops.formationNode.getAssignedFormation(FormationType.Squadron);
            
            for(int i = 0; i < formation.ships.Count; i++)
            {
                if(formation.ships[i]!=ops)
                {
                    shipUIItems[formation.ships[i]].setMouse(true);
                }
                
            }
        }

        public void setSquadronMouseExit(OperationsControl ops)
        {
            Formation formation = ops.formationNode.getAssignedFormation(FormationType.Squadron);
            for (int i = 0; i < formation.ships.Count; i++)
            {
                if (formation.ships[i] != ops)
                {
                    shipUIItems[formation.ships[i]].setMouse(false);
                }
            }
        }

    }
}
