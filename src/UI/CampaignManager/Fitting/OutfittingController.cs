/*
 * Drives the outfitting screen through FittingUIService. Each frame, unless the pointer is over
 * UI, it finds the port under the cursor, hover-highlights it, and selects it on a left-button
 * release that did not end a drag. A ship selection opens the hardpoint area, refreshes the port
 * list, hangar rows and stats, and frames the camera on the ship. A port fitting rebuilds the ship
 * display and reselects the port with the same number. The item view is enabled and disabled
 * together with this component.
 */
using JALNERO.Core;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Animation;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.UI.Common;
using JALNERO.UI.Common.BarStats;
using JALNERO.UI.Common.ItemView;
using JALNERO.UI.Widgets;
using JALNERO.UI.Widgets.Tabs;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting
{
    class OutfittingController : MonoBehaviour
    {
        public ItemViewController itemViewController;

        public StatListController statListController;
        public HangarFittingListController hangarItemListController;

        public GameObject shipDataArea;
        public TextPrinter shipName;

        public GameObject hardpointContainer;
        public GameObject startMessage;

        public PortList.PortList portList;

        public GameObject modeTabs;

        void Start()
        {
            Service<SupervisorService>.GetInstance().events.FittingShipSelectionChange += activateFittingArea;
            Service<SupervisorService>.GetInstance().events.FittingShipSelectionChange += updateShipView;

            Service<SupervisorService>.GetInstance().events.PortFitting += refreshFittingShip;

            // The tab group is activated just long enough to select the Hardpoints tab, then
            // hidden until a ship with a hangar is chosen.
            modeTabs.SetActive(true);
            modeTabs.GetComponent<TabButtonGroup>().activateTab("Hardpoints", false);
            modeTabs.SetActive(false);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.FittingShipSelectionChange -= activateFittingArea;
            Service<SupervisorService>.GetInstance().events.FittingShipSelectionChange -= updateShipView;

            Service<SupervisorService>.GetInstance().events.PortFitting -= refreshFittingShip;
        }

        void Update()
        {
            // Pointer work is skipped while the cursor is over UI, so clicks on panels do not
            // hover or select ports.
            if (!GBInputManager.isOverGUI)
            {
                Vector2 input = itemViewController.getCoordinatesFromScreen(Input.mousePosition);

                GameObject item;
                float value;


                PointerItem.find(input, Service<ItemViewService>.GetInstance().getCamera(), ShipSelection.getSelectionMask(), out item, out value);
                if (item != null)
                {
                    ITargettablePart targetable = PointerItem.findPart(item);
                    if (targetable != null)
                    {
                        // The hit part is mapped to its enclosing port. A part outside any port
                        // gives null, which clears the hover and, on a click, the port selection.
                        ReplaceMe rm = targetable.getGameObject().GetComponentInParent<ReplaceMe>();
                        FittingUIService.setHoverPort(rm);

                        if (Input.GetMouseButtonUp(0))
                        {
                            // A zero drag count means the release ended a click rather than a
                            // camera drag, so rotating the view does not change the selection.
                            if (itemViewController.dragInProgress == 0)
                            {
                                FittingUIService.selectPort(FittingUIService.selectedShip.shipStock, rm);
                                portList.updateSelectedStates();
                            }
                        }

                    } else
                    {
                        FittingUIService.setHoverPort(null);
                    }
                } else
                {
                    FittingUIService.setHoverPort(null);
                }
            }
        }

        /// <summary>
        /// The port number is saved before the display is rebuilt, because the new instance has new
        /// port objects. The port with the same number is then looked up on the new ship and
        /// reselected, which also reloads its equipment. This assumes a port is selected when the
        /// event arrives.
        /// </summary>
        public void refreshFittingShip(object sender, GameEventArgs e)
        {
            int storedPort = FittingUIService.selectedFittingPort.portNumber;

            FittingUIService.loadFittingShip(e.ss);

            //Update Hardpoint list
            portList.updateList(null, null);

            ReplaceMe newMe = FittingUIService.replaceMeFromInt(storedPort);

            if (newMe != null)
            {
                FittingUIService.selectPort(e.ss, newMe);
            }
        }

        /// <summary>
        /// Resets the view to the Hardpoints tab and shows the mode tabs only when the selected
        /// ship has hangar capacity above zero.
        /// </summary>
        public void activateFittingArea(object sender, GameEventArgs e)
        {
            //Turn on my container, in either case
            hardpointContainer.SetActive(true);
            startMessage.SetActive(false);

            //Update Hardpoints list
            portList.updateList(null, null);

            ShipData data = FittingUIService.selectedShip.shipData;

            modeTabs.SetActive(true);
            modeTabs.GetComponent<TabButtonGroup>().activateTab("Hardpoints", false);
            modeTabs.SetActive(false);

            // Hangar rows are rebuilt for every ship; with zero capacity the list's no-items label
            // shows.
            hangarItemListController.init(FittingUIService.selectedShip.shipStock);
            if (data.hangerCapacity > 0)
            {
                modeTabs.SetActive(true);
            }
            else
            {
                modeTabs.SetActive(false);
            }
        }

        /// <summary>
        /// ItemViewService follows this component's enabled state.
        /// </summary>
        void OnEnable()
        {
            Service<ItemViewService>.GetInstance().enable();
        }

        void OnDisable()
        {
            Service<ItemViewService>.GetInstance().disable();
        }
        

        private ShipData shipData;

        /// <summary>
        /// Framing scales with the ship's menuRadius. For example, a radius of 20 gives an orbit
        /// distance of 30 and a look point 2 units above the origin.
        /// </summary>
        void updateShipView(object sender, GameEventArgs e)
        {
            ShipData shipData = Service<FittingUIService>.GetInstance().getSelectedShipData();


            this.shipData = shipData;
            shipDataArea.SetActive(true);
            shipName.text = Localize.GetText(shipData.getTranslationKey("displayName"), shipData.getDisplayName());

            Camera cam = Service<ItemViewService>.GetInstance().getCamera();

            cam.gameObject.SetActive(true);

            cam.fieldOfView = 40f;

            itemViewController.distance = shipData.menuRadius * 1.5f;
            itemViewController.lookAt = new Vector3(0, shipData.menuRadius * 0.1f, 0);

            itemViewController.rotationMomentum = -5;
            itemViewController.rotationValue = -80;

            // The selected stock's systems are refreshed before the stat list is built from the
            // ship data.
            FittingUIService.selectedShip.shipStock.GetSystems().refresh();

            statListController.init(shipData);
        }
    }
}
