/*
 * Drives the loadout side of the fitting screen. It keeps the chosen ship stock, spawns a display
 * copy of that ship in the shared item-view camera, and offers the loadouts saved for the ship's
 * prefab and the local player's faction. setSelectedShip is the main path: it finds the matching
 * saved loadout, rebuilds the view, refreshes the loadout list, hands the display ship to
 * FittingUIService, and then shows the loadout column, plus the hangar editor when the ship has
 * hangar capacity. Choosing a loadout settles its cost difference into the faction's funds and
 * reconfigures the ship. The controller also acts as the hub displayer for picking the star system
 * where ships are managed, storing that choice in ManagerService and announcing it by event.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.UI.CampaignManager.Fitting;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.UI.CampaignManager.Fitting.Loadouts;
using UnityEngine.UI;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Starmap;
using JALNERO;
using JALNERO.UI.CampaignManager;
using JALNERO.Core.Common;
using JALNERO.UI.Common.Starmap;
using JALNERO.UI.Animation;
using JALNERO.Core.Events.Args;
using JALNERO.UI.Common.ItemView;
using JALNERO.Core.GBInput;

namespace JALNERO.UI.CampaignManager.LoadoutEditor
{
    public class LoadoutSelectorController : MonoBehaviour, IFittingShipSelectionController, IHubDataDisplayer
    {
        public ItemViewController itemViewController;
        public GameObject loadoutColumn;

        public ShipInfo shipInfo;
        public TextPrinter shipName;

        public LoadoutListController loadoutListController;

        public GameObject hangarEditor;
        public HangarFittingListController hangarItemListController;

        public TextPrinter systemName;
        public GameObject systemNameDivider;
        /// <summary>
        /// Ship stock being fitted. It persists while the object is disabled, so OnEnable reselects
        /// it unless it was destroyed in the meantime.
        /// </summary>
        private ShipStock selectedShip;
        /// <summary>
        /// Display-only model built from selectedShip by loadShip and replaced on every rebuild.
        /// </summary>
        private OperationsControl displayingShip;
        private List<LoadoutData> loadouts;
        private LoadoutData selectedLoadoutData;

        /// <summary>
        /// Port components found on the current display model. It starts as an empty array, so
        /// getSelectedShipPorts does not return null before the first load.
        /// </summary>
        private ReplaceMe[] selectedShipPorts = new ReplaceMe[0];


        private Color turretOutlineColor = Color.cyan;
        private Color turretHoverColor = Color.yellow;

        private Color turretOutlineHighlighColor1 = Color.white;
        private Color turretOutlineHighlighColor2 = Color.grey;
        private SupervisorService supervisor;
        private LoadoutManager loadoutManager;

        /// <summary>
        /// Every panel is hidden first and only reappears through updateFittingSystem and
        /// setSelectedShip, so an enable with no usable ship leaves those panels hidden. The
        /// selection-change event fired here also closes an open starmap picker.
        /// </summary>
        public void OnEnable()
        {
            supervisor = SupervisorService.GetInstance();
            loadoutManager = SupervisorService.GetInstance().match.state.loadoutManager;
            loadoutListController.init(this, false);
            this.hangarEditor.SetActive(false);
            this.shipInfo.gameObject.SetActive(false);
            this.systemName.gameObject.SetActive(false);
            this.systemNameDivider.SetActive(false);
            this.loadoutColumn.SetActive(false);
            // Must run before getSelectedShip, so a ship destroyed while the screen was closed is
            // dropped rather than displayed again.
            checkSelectedShip();
            SupervisorService.GetInstance().events.FireManagerFittingSystemSelectionChange();
            updateFittingSystem();
            if (getSelectedShip() != null)
            {
                setSelectedShip(getSelectedShip());
            }
            else
            {
                Debug.Log("It was null");
            }
        }

        private void checkSelectedShip()
        {
            if (selectedShip != null && selectedShip.isDestroyed())
            {
                selectedShip = null;
            }
        }

        private void Start()
        {
            // Paired with the removal in OnDestroy. Subscribing in Start rather than OnEnable
            // keeps the handler attached while the object is disabled, which is why
            // refreshFittingShip checks activeSelf.
            SupervisorService.GetInstance().events.PortFitting += refreshFittingShip;
        }

        private void OnDestroy()
        {
            SupervisorService.GetInstance().events.PortFitting -= refreshFittingShip;
        }

        private void updateFittingSystem()
        {
            if (ManagerService.GetInstance().getShipManageSystem() != null)
            {
                this.systemNameDivider.SetActive(true);
                this.systemName.gameObject.SetActive(true);
                systemName.setText(ManagerService.GetInstance().getShipManageSystem().name);
            }
            else
            {
                this.systemNameDivider.SetActive(false);
                this.systemName.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reads FittingUIService.selectedShip, so it must run after selectShip has been given the
        /// display ship, as setSelectedShip does. The sender and args are not used, which is why
        /// direct calls can pass nulls.
        /// </summary>
        public void activateFittingArea(object sender, GameEventArgs e)
        {
            ShipData shipData = FittingUIService.selectedShip.shipData;
            this.loadoutColumn.SetActive(true);
            // A ship with hangerCapacity 0 gets no hangar editor.
            if (shipData.hangerCapacity > 0)
            {
                this.hangarEditor.SetActive(true);
                this.hangarItemListController.init(FittingUIService.selectedShip.shipStock);
            }
            else
            {
                this.hangarEditor.SetActive(false);
            }
        }

        private void Update()
        {
            if (GBInputManager.isOverGUI)
            {
                return;
            }
        }

        public void refreshFittingShip(object sender, GameEventArgs e)
        {
            if (gameObject.activeSelf)
            {
                loadShip();
            }
        }

        /// <summary>
        /// Relabels the ship and rebuilds the display model, then frames it: for a menuRadius of 20
        /// the camera sits 30 units away, looking at a point 2 units up. The info panel is filled
        /// from the new display ship's stock, so loadShip has to run first.
        /// </summary>
        private void updateShipView()
        {
            shipName.text = this.selectedShip.getGameData<ShipData>().displayName + " Mk" + selectedShip.getUpgradeLevel();
            loadShip();
            Camera camera = ItemViewService.GetInstance().getCamera();
            camera.gameObject.SetActive(true);
            camera.fieldOfView = 40;
            itemViewController.distance = selectedShip.getGameData<ShipData>().menuRadius * 1.5f;
            itemViewController.lookAt = new Vector3(0f, selectedShip.getGameData<ShipData>().menuRadius * .1f, 0);
            itemViewController.rotationMomentum = -5;
            itemViewController.rotationValue = -80;
            this.shipInfo.gameObject.SetActive(true);
            shipInfo.populateShipData(this.displayingShip.databaseShip.shipStock);
        }

        public OperationsControl loadShip()
        {
            Debug.Log("Loading...");
            // The previous display ship is torn down first, so only one model is ever in the view;
            // its stock is the selected ship itself, which stays.
            if (displayingShip != null)
            {
                displayingShip.preDestroy(false);
            }

            // The prefab is loaded by the ship's prefab name and spawned at the origin. The model
            // is then built from the selected stock, assembled from the stock it now holds, and
            // switched into display mode before the item view takes it.
            GameObject gameObject = Instantiate(Resources.Load(selectedShip.getGameData<ShipData>().prefabName), Vector3.zero, Quaternion.identity) as GameObject;
            OperationsControl operationsControl = gameObject.GetComponent<OperationsControl>();
            operationsControl.unitPrefabInfo.prefabName = selectedShip.getGameData<ShipData>().prefabName;
            operationsControl.createFromStock(selectedShip, false);
            operationsControl.assembler.assemble(operationsControl.databaseShip.shipStock, false);
            operationsControl.setDisplayMode(true);
            ItemViewService.GetInstance().setItem(gameObject);
            operationsControl.setCamera(ItemViewService.GetInstance().getCamera());
            this.displayingShip = operationsControl;
            // Cached for getSelectedShipPorts and refreshed on every rebuild, since the old
            // model's ports go away with it.
            selectedShipPorts = displayingShip.gameObject.GetComponentsInChildren<ReplaceMe>();
            return operationsControl;
        }

        public void setSelectedShip(ShipStock ship)
        {
            this.selectedShip = ship;

            // Only loadouts for this ship's prefab and the local player's faction are offered.
            loadouts = loadoutManager.GetLoadouts(
               this.selectedShip.getGameData<ShipData>().prefabName,
               supervisor.match.state.factionStates.localPlayerFaction
           );

            bool isLoadout = false;
            if (this.selectedShip.loadoutData != null)
            {
                // The ship's current preset is compared with each saved loadout. The loop does not
                // break, so if several loadouts match, the last one in the list is selected.
                for (int i = 0; i < loadouts.Count; i++)
                {
                    LoadoutData loadoutElement = loadouts[i];
                    if (SupervisorService.GetInstance().match.state.loadoutManager.Compare(loadoutElement.shipPresetData, this.selectedShip.loadoutData.shipPresetData))
                    {
                        isLoadout = true;
                        selectedLoadoutData = loadoutElement;
                    }
                }
            }

            // No match, or a ship with no loadout data, clears any loadout left over from a
            // previous ship.
            if (!isLoadout)
            {
                this.selectedLoadoutData = null;
                Debug.Log("Selecting null loadout...");

            }

            updateShipView();
            loadoutListController.updateList(null, null);
            // Must follow updateShipView, so the fitting service receives the freshly built
            // display ship that activateFittingArea then reads.
            FittingUIService.GetInstance().selectShip(displayingShip);
            activateFittingArea(null, null);
        }

        public ShipStock getSelectedShip()
        {
            return this.selectedShip;
        }
        public void setSelectedLoadout(LoadoutData loadoutData)
        {
            this.selectedLoadoutData = loadoutData;
            // The cost difference is measured against the ship's preset before
            // configureFromLoadout replaces it. The result is added to the faction's funds as is,
            // so its sign decides whether funds rise or fall.
            int refundAmount = this.supervisor.match.state.loadoutManager.GetCostDifference(this.getSelectedShip().getShipPreset(), loadoutData);
            Faction faction = this.getSelectedShip().getFaction();
            this.supervisor.match.state.factionStates.addToFunds(faction.factionId, refundAmount, false);
            this.getSelectedShip().configureFromLoadout(loadoutData);
            updateShipView();
        }

        public LoadoutData getSelectedLoadout()
        {
            return this.selectedLoadoutData;
        }

        public ReplaceMe[] getSelectedShipPorts()
        {
            return this.selectedShipPorts;
        }

        /// <summary>
        /// This controller does not track port selection or hover: the setters do nothing and the
        /// getters return null.
        /// </summary>
        public void setSelectedPort(ReplaceMe port)
        {
        }

        public ReplaceMe getSelectedPort()
        {
            return null;
        }

        /// <summary>
        /// Casts without checking, so an item that is not a StarSystem throws InvalidCastException.
        /// </summary>
        public void PrimaryAction(object item)
        {
            this.selectStarSystem((StarSystem)item);
        }

        /// <summary>
        /// The system is stored in ManagerService, not in this controller, so getSelectedStarSystem
        /// and updateFittingSystem read it back from there. The event lets listeners such as the
        /// starmap selector button close the map.
        /// </summary>
        public void selectStarSystem(StarSystem starSystem)
        {
            ManagerService.GetInstance().setShipManageSystem(starSystem);
            updateFittingSystem();

            SupervisorService.GetInstance().events.FireManagerFittingSystemSelectionChange();
        }

        public void registerChange()
        {
        }

        public StarSystem getSelectedStarSystem()
        {
            return ManagerService.GetInstance().getShipManageSystem();
        }

        public void refreshSelectedHub()
        {
        }

        public void secondaryAction(StarSystem starSystem)
        {

        }

        public void setHoverPort(ReplaceMe port)
        {
        }

        public ReplaceMe getHoverPort()
        {
            return null;
        }

        /// <summary>
        /// Returns a new empty list on each call, because this displayer exposes no fleets.
        /// </summary>
        public List<StarFleet> getSelectedFleets()
        {
            return new List<StarFleet>();
        }

        public void PointerEnterHub(StarSystem starSystem)
        {

        }

        public void PointerExitHub(StarSystem starSystem)
        {

        }
    }
}
