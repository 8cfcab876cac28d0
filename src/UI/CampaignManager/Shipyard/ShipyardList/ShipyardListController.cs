/*
 * Lists the local player's shipyards and switches the detail area between the design list and the
 * under-construction view. The list is rebuilt from faction data on enable and whenever a build
 * starts or a turn finishes. Selecting a shipyard refreshes every item's highlight. It then shows
 * the construction view if the shipyard has a build order, or refreshes and shows the design list
 * if it has none. ShipyardListItem calls selectShipyard when clicked.
 */
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Shipyard.ShipList;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Events.Args;

namespace JALNERO.UI.CampaignManager.Shipyard.ShipyardList
{
    /// <summary>
    /// Lists the shipyards in the campaign/strategic view.
    /// </summary>
    public class ShipyardListController : MonoBehaviour
    {
        /// <summary>
        /// Created lazily by clearList, which OnEnable reaches through updateList before it reads
        /// the count.
        /// </summary>
        private List<ShipyardListItem> listedItems;

        public ShipyardListItem shipyardListItemTemplate;

        public IShipyard selectedShipyard;

        public ShipyardShipList shipyardShipList;
        public GameObject shipListContainer;        // container for the ship list controller (with the ship designs). Displayed if there isn't an ongoing build order.
        public UnderConstructionController underConstructionController;

        public ShipyardController shipyardController;

        // Start is called before the first frame update
        void Start()
        {
            // Wired in Start and removed in OnDestroy, so a disabled list still rebuilds when
            // these events fire.
            Service<SupervisorService>.GetInstance().events.ShipyardBuildStart += updateList;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += updateList;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.ShipyardBuildStart -= updateList;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= updateList;
        }

        private void OnEnable()
        {
            // Rebuilding first both creates and fills listedItems; both detail panels are then
            // hidden until a selection opens one.
            updateList();
            shipyardListItemTemplate.gameObject.SetActive(false);

            shipListContainer.SetActive(false);
            underConstructionController.gameObject.SetActive(false);

            // Clicking the first item selects it and opens the matching panel; with no shipyards
            // both panels stay hidden.
            if (listedItems.Count>0)
            {
                listedItems[0].clickHandler();
            }
        }

        public void selectShipyard(IShipyard shipStock)
        {
            selectedShipyard = shipStock;
            if (listedItems != null)
            {
                for (int i = 0; i < listedItems.Count; i++)
                {
                    listedItems[i].updateSelectedState();
                }
            }

            // A shipyard with a build order shows construction progress. One without a build order
            // shows the design list, refreshed for that shipyard's weight classes, along with the
            // controller's none-available state.
            if (selectedShipyard.getBuildOrder() != null)
            {
                shipListContainer.SetActive(false);
                underConstructionController.gameObject.SetActive(true);

                underConstructionController.init(selectedShipyard);
            }
            else
            { 
                shipListContainer.SetActive(true);
                underConstructionController.gameObject.SetActive(false);

                // Null sender and args are enough, because updateList ignores both.
                shipyardShipList.updateList(null, null);
                shipyardController.updateNoneAvailable();
            }
        }

        /// <summary>
        /// Two overloads match the two event signatures, and both simply rebuild the list.
        /// </summary>
        private void updateList(object sender, GameEventArgs e)
        {
            updateList();
        }

        private void updateList(object sender, GameEventShipyardArgs e)
        {
            updateList();
        }

        private void updateList()
        {
            clearList();

            // Shipyards are gathered across all star systems of the map for the local player's
            // faction.
            List<IShipyard> shipStocks = Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getShipyards(Service<SupervisorService>.GetInstance().match.state.starMap.starSystems, Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, false);            
            for (int i=0; i< shipStocks.Count; i++)
            {
                ShipyardListItem shipyardListItem = UIController.createFromTemplate<ShipyardListItem>(shipyardListItemTemplate.gameObject);
                shipyardListItem.init(this, shipStocks[i]);
                listedItems.Add(shipyardListItem);
            }
        }

        private void clearList()
        {
            // The first call only creates the list; later calls destroy each item's GameObject
            // before clearing, so no stale entries stay on screen.
            if (listedItems == null)
            {
                listedItems = new List<ShipyardListItem>();
            }
            else
            {
                for (int i = 0; i < listedItems.Count; i++)
                {
                    GameObject.Destroy(listedItems[i].gameObject);
                }
                listedItems.Clear();
            }
        }

        public IShipyard getSelectedShipyard()
        {
            return selectedShipyard;
        }
    }
}
