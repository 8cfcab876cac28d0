/*
 * Drives the loadout editor. It keeps the chosen saved loadout alongside an editable clone, builds
 * a 3D preview ship for the selected hull configured from that clone, and lets the player pick
 * ports by clicking the preview or the port list. setSelectedLoadout clones the data and calls
 * shipHullSelected, which rebuilds the preview through updateShipView and loadShip and then
 * refreshes stats and lists. Fitting events copy the preview ship's preset back into the clone.
 * Dirty state comes from comparing the clone's preset with the saved one, and saveLoadout copies
 * the clone's preset back. Event handlers are attached in OnEnable and detached in OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GBInput;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Animation;
using JALNERO.UI.CampaignManager.Components.ShipHullList;
using JALNERO.UI.CampaignManager.Fitting;
using JALNERO.UI.CampaignManager.Fitting.Equipment;
using JALNERO.UI.CampaignManager.Fitting.Loadouts;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.UI.Common;
using JALNERO.UI.Common.BarStats;
using JALNERO.UI.Common.ItemView;
using JALNERO.UI.Interfaces;
using TMPro;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Database;
using Supervisor = JALNERO.Core.Supervisor;
using Campaign = JALNERO.Core.Campaign;

namespace JALNERO.UI.CampaignManager.LoadoutEditor
{
    public class LoadoutEditorController : MonoBehaviour, IFittingShipSelectionController
    {
        public Campaign.ManagerController campaignManager;
        public ItemViewController itemViewController;
        public StatListController statListController;
        public TextPrinter designName;
        public ShipButtonLarge hullButton;
        public LoadoutListController loadoutListController;
        public ShipHullListController shipHullListController;
        public EquipmentArea equipmentArea;
        public PortList portList;
        public EquipmentList equipmentList;
        public Equipped equippedInfo;

        public TMP_InputField nameField;

        public GameObject hangarPreviewContainer;
        public HangarPreviewButtonController hangarPreviewButtonController;
        public HangarFittingListController hangarFittingListController;

        public GameObject activeBin;
        public GameObject disabledBin;
        public GameObject defaultLoadoutIcon;
        
        public GameObject missingTechLoadoutIcon;
        public TextPrinter createButtonText;

        /// <summary>
        /// Hull whose prefab loadShip instantiates; null means no preview ship and an empty stat
        /// list.
        /// </summary>
        private ShipData selectedHull;
        /// <summary>
        /// The spawned preview ship, or null. It is replaced on every loadShip, and getSelectedShip
        /// reads its stock.
        /// </summary>
        private OperationsControl displayingShip = default;

        private List<LoadoutData> loadouts;

        /// <summary>
        /// The stored loadout as listed. Edits go to selectedLoadoutDataEditableCopy and reach this
        /// object only through saveLoadout, except for the name and deletion.
        /// </summary>
        private LoadoutData selectedLoadoutData;
        private LoadoutData selectedLoadoutDataEditableCopy;

        //Controller has been told to select a fitting port, either by clicking the 3d scene or the 2d ui
        private ReplaceMe selectedPort;
        //Controller has been told to hover over fitting port (by mousing 2d or 3d or passthrough models in 3d scene)
        private ReplaceMe hoverPort;

        private Supervisor.SupervisorService supervisor;
        private LoadoutManager loadoutManager;

        public GameObject dirtyIcon;

        public UnityEngine.Localization.LocalizedStringTable strategicStringTable;
        
        private bool designIsDirty = false;
        
        /// <summary>
        /// Port components of the current preview ship, refreshed by loadShip. It is an empty
        /// array, never null, when there is no ship.
        /// </summary>
        private ReplaceMe[] selectedShipPorts = new ReplaceMe[0];
    
        /// <summary>
        /// Colour passed to highlightFittings each time a hull is selected.
        /// </summary>
        private Color turretOutlineColor = Color.cyan;

        public void OnEnable()
        {
            // Cached first because the selection, stat and save methods read supervisor and
            // loadoutManager.
            supervisor = Service<Supervisor.SupervisorService>.GetInstance();
            loadoutManager = supervisor.match.state.loadoutManager;

            // The child views get this controller before the first loadout is selected, so they
            // can call back into it during that selection.
            portList.init(this);
            equipmentList.init(this);
            equippedInfo.init(this);

            equipmentArea.tidyEquipmentArea(null, null);
            
            loadoutListController.init(this, true);
            loadoutListController.selectFirstLoadout();

            shipHullListController.updateList(null, null);

            dirtyIcon.SetActive(false);
            
            // Both handlers rebuild data from the preview ship, so they are attached only while
            // the editor is enabled.
            Service<Supervisor.SupervisorService>.GetInstance().events.PortFitting += refreshFittingShip;
            Service<Supervisor.SupervisorService>.GetInstance().events.HangarFitting += handleFittingShipHangarChange;
        }

        public void OnDisable()
        {
            // Destroys the preview ship so it does not stay in the item view after the editor
            // closes.
            if (displayingShip != default)
            {
                ClearLoadedShip();
            }
            
            Service<Supervisor.SupervisorService>.GetInstance().events.PortFitting -= refreshFittingShip;
            Service<Supervisor.SupervisorService>.GetInstance().events.HangarFitting -= handleFittingShipHangarChange;
        }

        void Start()
        {

        }

        void OnDestroy()
        {

        }

        void Update()
        {
            GameObject _portHit;
            float _distance;

            // Picking runs only when the pointer is not over the GUI. It ray-casts into the item
            // view camera with the ship selection mask, then finds the port component above the
            // part that was hit.
            if (GBInputManager.isOverGUI == false)
            {
                PointerItem.find(itemViewController.getCoordinatesFromScreen(Input.mousePosition), Service<ItemViewService>.GetInstance().getCamera(), (int)ShipSelection.getSelectionMask(), out _portHit, out _distance);
                if ((UnityEngine.Object) _portHit != default(UnityEngine.Object))
                {
                    ITargettablePart part = PointerItem.findPart(_portHit);
                    if (part != null)
                    {
                        var controller = part.getGameObject().GetComponentInParent<ReplaceMe>();
                        // Calls the service directly, so the hoverPort field changes only through
                        // setHoverPort.
                        FittingUIService.setHoverPort(controller);
                        // A port is selected only on mouse release with no drag in progress, so
                        // rotating the preview by dragging does not change the selection.
                        if (Input.GetMouseButtonUp(0) && itemViewController.dragInProgress == 0)
                        {
                            setSelectedPort(controller);
                            portList.updateSelectedStates();
                        }

                        // Returning here keeps the hover on the hit port; any miss falls through
                        // and clears the hover.
                        return;
                    }
                }

                FittingUIService.setHoverPort(null);
            }
        }

        public void updateCreateButtonText()
        {
            if (selectedHull == null)
            {
                return;
            }
            Debug.Log(selectedHull.getDisplayName());
            // The localized entry is a format string whose {0} becomes the selected hull's display
            // name.
            createButtonText.setText(string.Format(strategicStringTable.GetTable()
                .GetEntry("newBlankLoadoutFromHull").LocalizedValue,
                selectedHull.getDisplayName()));
            
        }

        /// <summary>
        /// Handles PortFitting. It reads FittingUIService.selectedFittingPort.portNumber, so it
        /// needs a port to be selected when the event fires.
        /// </summary>
        public void refreshFittingShip(object sender, GameEventArgs e)
        {
            // Only the port number is kept, because loadShip destroys the ship and its port
            // components; the new component with the same number is found after the rebuild.
            var currentPort = FittingUIService.selectedFittingPort.portNumber;
            loadouts =
                loadoutManager.GetLoadouts(getSelectedShip().getGameData<ShipData>().prefabName,
                    supervisor.match.state.factionStates.localPlayerFaction);

            // The fitting was applied to the preview ship, so its preset is copied into the clone
            // before loadShip rebuilds the ship from that clone.
            this.selectedLoadoutDataEditableCopy.shipPresetData = this.getSelectedShip().getShipPreset();
            loadShip();

            portList.updateList(null, null);

            var portToSelect = FittingUIService.replaceMeFromInt(currentPort, selectedShipPorts);

            if(portToSelect != null) {
                Debug.Log("SELECT: " + portToSelect);
                setSelectedPort(portToSelect);
                portList.updateSelectedStates();
            }
            
            Debug.Log("---" + portToSelect);
            Debug.Log("---" + FittingUIService.selectedFittingPort);

            loadoutListController.updateSelectedStates();
            
            // The dirty flag compares only the presets: any difference between the clone and the
            // stored loadout shows the dirty icon.
            setDirty(!selectedLoadoutDataEditableCopy.shipPresetData.Matches(selectedLoadoutData.shipPresetData));
            
            updateStats();
        }

        /// <summary>
        /// Handles HangarFitting. Unlike a port fitting it updates the clone and the stats without
        /// rebuilding the preview ship.
        /// </summary>
        private void handleFittingShipHangarChange(object sender, GameEventArgs e)
        {
            this.selectedLoadoutDataEditableCopy.shipPresetData = this.getSelectedShip().getShipPreset();
            this.updateStats();
            
            setDirty(!selectedLoadoutDataEditableCopy.shipPresetData.Matches(selectedLoadoutData.shipPresetData));
        }

        public void setDirty(bool isDirty)
        {
            dirtyIcon.SetActive(isDirty);
            designIsDirty = isDirty;
        }

        /// <summary>
        /// Rebuilds everything that depends on the hull: the preview ship, the loadout list, the
        /// highlights, the hull button and the hangar area. A null shipData clears the preview.
        /// </summary>
        public void shipHullSelected(ShipData shipData)
        {
            if (this.selectedHull != shipData)
            {
                this.selectedHull = shipData;
            }
            
            // The comparison is against the editable copy's hull. When the hull
            // differs, the copy starts with an empty preset for the new hull, so fittings from
            // another hull are not carried over.
            if (this.selectedHull != null && this.selectedHull.prefabName != this.selectedLoadoutDataEditableCopy.shipPresetData.shipPrefabName)
            {
                Debug.Log("New hull, clearing preset data: " + this.selectedHull.prefabName + " vs " + this.selectedLoadoutDataEditableCopy.shipPresetData.shipPrefabName);
                this.selectedLoadoutDataEditableCopy.shipPresetData = new ShipPresetData();
                this.selectedLoadoutDataEditableCopy.shipPresetData.shipPrefabName = shipData.prefabName;
            }

            updateShipView();

            loadoutListController.updateList(null, null);
            highlightFittings(turretOutlineColor);
            hullButton.init(shipData, null);
            updateHangarArea();

            // With no hull, the hull button's tutorial highlight and selected image are turned on
            // to prompt the player to choose one.
            if (this.selectedHull == null)
            {
                hullButton.getTutorialElement().highlightOn();
                hullButton.selectedImage.gameObject.SetActive(true);
            }
            else
            {
                hullButton.getTutorialElement().highlightOff();
                hullButton.selectedImage.gameObject.SetActive(false);
            }
        }

        void updateHangarArea()
        {
            // The hangar section is shown only when a preview ship exists and its hull's
            // hangerCapacity is above zero.
            if (getSelectedShip() != null && getSelectedShip().getGameData<ShipData>().hangerCapacity > 0)
            {
                hangarPreviewContainer.SetActive(true);
                hangarPreviewButtonController.init(getSelectedShip());
                hangarFittingListController.init(getSelectedShip());
            }
            else
            {
                hangarPreviewContainer.SetActive(false);
            }
        }

        private void updateShipView()
        {
            loadShip();

            if (this.selectedHull != null)
            {
                Camera _cam = Service<ItemViewService>.GetInstance().getCamera();
                _cam.gameObject.SetActive(true);
                _cam.fieldOfView = 40;

                // The camera is framed from the hull's menuRadius. Example: a radius of 20 gives a
                // distance of 30 and a look-at point of (0,2,0).
                itemViewController.distance = this.selectedHull.menuRadius * 1.5f;
                itemViewController.lookAt = new Vector3(0, this.selectedHull.menuRadius * 0.1f, 0);

                itemViewController.rotationMomentum = -5f;
                itemViewController.rotationValue = -80;

                // is ManagerController the best place to do this or can we set it up during the mono init?
                if (supervisor.match.state.loadoutManager.IsDefault(this.selectedLoadoutData))
                {
                    // A default loadout's name comes from the stored data, and any other loadout's
                    // name comes from the clone.
                    designName.text = supervisor.match.state.loadoutManager.GetName(this.selectedLoadoutData, this.selectedHull);
                }
                else
                {
                    designName.text = supervisor.match.state.loadoutManager.GetName(this.selectedLoadoutDataEditableCopy, this.selectedHull);
                }

            }

            updateStats();
            portList.updateList(null, null);
        }

        /// <summary>
        /// Builds the stat list for the preview hull: base hull stats, then preset cost, then DPS
        /// with the damage modifier, then background info. With no hull the list is emptied.
        /// </summary>
        private void updateStats()
        {
            if (this.selectedHull != null)
            {
                // Reads displayingShip, so it relies on loadShip having built a ship whenever
                // selectedHull is set.
                this.statListController.init(this.displayingShip.databaseShip.shipStock.getGameData<ShipData>(),
                    new[] { "default" });
                this.statListController.append(new List<StatData>()
                {
                    new StatData()
                    {
                        icon = Service<IconService>.GetInstance().getStatIcon("resources-64"),
                        name = Localize.GetTranslatedText("cost", strategicStringTable, "Cost"),
                        stringValue = supervisor.match.state.loadoutManager
                            .GetPresetCost(this.selectedLoadoutDataEditableCopy.shipPresetData).ToString(),
                        statType = StatData.StatType.Item
                    }
                });

                // DPS and the damage modifier are rounded to one decimal place. A modifier of 1.3
                // gives change 0.3 and the text "+30%". A modifier of 0.8 gives "-20%", where the
                // minus sign comes from the number itself. A modifier of 1 shows "+0%".
                float _currentDps =
                    (float) Math.Round(this.selectedLoadoutDataEditableCopy.shipPresetData.GetDps(null), 1);
                float _dmgMod = (float) Math.Round(this.selectedLoadoutDataEditableCopy.shipPresetData
                    .GetDamageBuff(), 1); 
                this.statListController.append(new List<StatData>()
                {
                    new StatData()
                    {
                        icon = Service<IconService>.GetInstance().getStatIcon("damage"),
                        name = Localize.GetTranslatedText("damagePerSecond", strategicStringTable, "Damage per second"),
                        stringValue = _currentDps.ToString(),
                        value = _currentDps,
                        change = _dmgMod - 1,
                        stringChange = (_dmgMod >= 1f ? "+" : "") + String.Format("{0:0.##}", ((decimal)_dmgMod - 1) * 100) + "%",
                        statType = StatData.StatType.Item
                    }
                });
                
                if (supervisor.match.state.loadoutManager.IsDefault(this.selectedLoadoutData))
                {
                    designName.text = supervisor.match.state.loadoutManager.GetName(this.selectedLoadoutData, this.selectedHull);
                }
                else
                {
                    designName.text = supervisor.match.state.loadoutManager.GetName(this.selectedLoadoutDataEditableCopy, this.selectedHull);
                }

                this.statListController.append(this.displayingShip.databaseShip.shipStock.getGameData<ShipData>(),
                    new[] { "backgroundInfo" });
            }
            else
            {
                this.statListController.init(new List<StatData>());
            }
        }

        /// <summary>
        /// Expects displayingShip to be set; each caller checks it first. The ship's stock is torn
        /// down before its GameObject is destroyed.
        /// </summary>
        public void ClearLoadedShip()
        {
            this.displayingShip.preDestroy(false);
            this.displayingShip.databaseShip.shipStock.destroy();
            Destroy(this.displayingShip.gameObject);
            this.displayingShip = null;
        }

        /// <summary>
        /// Always discards the previous preview. It then instantiates the hull prefab from
        /// Resources, configures its stock from the editable clone, assembles it and sets the local
        /// player's faction. Finally it hands the ship to the item view and caches its ports.
        /// </summary>
        public OperationsControl loadShip()
        {
            Debug.Log("Loading...");
            if (this.displayingShip != default)
            {
                ClearLoadedShip();
            }

            if (this.selectedHull != null)
            {
                GameObject _shipToDisplay = Instantiate(Resources.Load(this.selectedHull.prefabName), Vector3.zero,
                    Quaternion.identity) as GameObject;
                OperationsControl ops = _shipToDisplay.GetComponent<OperationsControl>();
                ops.unitPrefabInfo.prefabName = this.selectedHull.prefabName;
                ops.createFromNothing(false, true);
                ops.databaseShip.shipStock.configureFromLoadout(this.selectedLoadoutDataEditableCopy);
                ops.assembler.assemble(ops.databaseShip.shipStock, false);
                ops.databaseShip.shipStock.setFaction(supervisor.match.state.factionStates.localPlayerFaction);
                Service<ItemViewService>.GetInstance().setItem(_shipToDisplay);
                ops.setCamera(Service<ItemViewService>.GetInstance().getCamera());
                this.displayingShip = ops;
                this.selectedShipPorts = this.displayingShip.gameObject.GetComponentsInChildren<ReplaceMe>();

                return ops;
            }

            // Without a hull the item view is emptied and the port array is reset to empty, so
            // later port lookups find nothing.
            Service<ItemViewService>.GetInstance().setItem(null);
            this.displayingShip = null;
            this.selectedShipPorts = new ReplaceMe[0];

            return null;
        }

        /// <summary>
        /// The order matters: shipHullSelected replaces displayingShip, and the new ship is what
        /// FittingUIService receives.
        /// </summary>
        public void setSelectedShip(ShipStock ship)
        {
            this.shipHullSelected(ship.getGameData<ShipData>());
            Service<FittingUIService>.GetInstance().selectShip(this.displayingShip);

            equippedInfo.clear();
        }

        /// <summary>
        /// Returns the preview ship's stock, or null when no hull is selected. Most fitting code
        /// reaches the ship through this method.
        /// </summary>
        public ShipStock getSelectedShip()
        {
            if (this.displayingShip != default)
            {
                return this.displayingShip.databaseShip.shipStock;
            }

            return null;
        }

        /// <summary>
        /// The new name is written to both the stored loadout and the clone, so it takes effect
        /// without saveLoadout and does not affect the dirty check.
        /// </summary>
        public void setSelectedLoadoutName()
        {
            selectedLoadoutData.displayName = nameField.text;
            selectedLoadoutDataEditableCopy.displayName = nameField.text;
            designName.text = selectedLoadoutData.displayName;
            hideNameForm();
        }

        public void hideNameForm()
        {
            this.nameField.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Default loadouts cannot be renamed, so the form stays hidden for them.
        /// </summary>
        public void showNameForm()
        {
            if (!supervisor.match.state.loadoutManager.IsDefault(this.selectedLoadoutData)) {
                this.nameField.gameObject.SetActive(true);
                this.nameField.text = supervisor.match.state.loadoutManager.GetName(this.selectedLoadoutData, this.selectedHull);
                this.nameField.ActivateInputField();
            }
        }

        public void setSelectedLoadout(LoadoutData loadoutData)
        {
            this.selectedLoadoutData = loadoutData;
            
            //Clone this preset so we can interact with it in the editor and then ask the player if they want to overwrite the preset they started with when they save
            this.selectedLoadoutDataEditableCopy = loadoutData.Clone();
            
            Debug.Log("Setting selected loadout:" + loadoutData.shipPresetData.shipPrefabName);
            // An empty prefab name means the loadout has no hull yet, which clears the preview.
            if (loadoutData.shipPresetData.shipPrefabName != "")
            {
                this.shipHullSelected(GameDataGlobal.find<ShipData>(loadoutData.shipPresetData.shipPrefabName));
            }
            else
            {
                this.shipHullSelected(null);
            }

            shipHullListController.updateSelectedStates(null, null);
            setDirty(!selectedLoadoutDataEditableCopy.shipPresetData.Matches(selectedLoadoutData.shipPresetData));

            // active unless it's the default for this hull
            if (supervisor.match.state.loadoutManager.IsDefault(this.selectedLoadoutData))
            {
                activeBin.SetActive(false);
                disabledBin.SetActive(true);
                defaultLoadoutIcon.SetActive(true);
            }
            else
            {
                activeBin.SetActive(true);
                disabledBin.SetActive(false);
                defaultLoadoutIcon.SetActive(false);
            }

            // Shows the missing-tech icon when the stored preset needs tech the local faction has
            // not unlocked.
            missingTechLoadoutIcon.SetActive(!supervisor.match.state.tech.PresetIsUnlocked(supervisor.match.state.factionStates.localPlayerFaction, this.selectedLoadoutData.shipPresetData));
            updateCreateButtonText();
            
            // Fired last, so listeners such as EquipmentArea see the new loadout and the new
            // preview ship.
            Service<Supervisor.SupervisorService>.GetInstance().events.FireFittingShipSelectionChange();
        }

        public LoadoutData getSelectedLoadout()
        {
            return this.selectedLoadoutData;
        }

        public void highlightFittings(Color c)
        {
            if (this.displayingShip != default)
            {
                IVisiblePart[] _highlightables = this.displayingShip.gameObject.GetComponentsInChildren<IVisiblePart>();
                for (int counter = 0; counter < _highlightables.Length; counter++)
                {
                    // Only parts that also implement IHighlightable are outlined; other visible
                    // parts are skipped.
                    if (_highlightables[counter] is IHighlightable)
                    {
                        ((IHighlightable) _highlightables[counter]).highlightOn(c);
                    }
                }
            }
        }

        public ReplaceMe[] getSelectedShipPorts()
        {
            return this.selectedShipPorts;
        }

        /// <summary>
        /// Accepts null to clear the selection, as EquipmentArea.close does. The service is updated
        /// before the event fires, so handlers read the new port.
        /// </summary>
        public void setSelectedPort(ReplaceMe port)
        {
            this.selectedPort = port;
            FittingUIService.selectPort(this.getSelectedShip(), port);
            Service<Supervisor.SupervisorService>.GetInstance().events.FireFittingPortSelectionChange();
            equippedInfo.updateSelf();
        }

        public ReplaceMe getSelectedPort()
        {
            return this.selectedPort;
        }

        public void saveLoadout()
        {
            // The preset is cloned so that later edits to the editable copy do not change the
            // saved loadout. The dirty check that follows therefore normally clears the icon.
            this.selectedLoadoutData.shipPresetData = this.selectedLoadoutDataEditableCopy.shipPresetData.Clone();
            loadoutListController.updateList(null, null);
            setDirty(!selectedLoadoutDataEditableCopy.shipPresetData.Matches(selectedLoadoutData.shipPresetData));
            missingTechLoadoutIcon.SetActive(!supervisor.match.state.tech.PresetIsUnlocked(this.supervisor.match.state.factionStates.localPlayerFaction, this.selectedLoadoutData.shipPresetData));
            Service<Supervisor.SupervisorService>.GetInstance().events.FireLoadoutSave(this.selectedLoadoutData);
        }

        public void removeLoadout()
        {
            supervisor.match.state.loadoutManager.DeleteLoadout(this.selectedLoadoutData);
            loadoutListController.updateList(null, null);

            // The hull is read from the loadout that was just deleted, so the editor moves to that
            // hull's default loadout, or to the first loadout when there is none.
            LoadoutData ld = loadoutManager.GetDefaultLoadout(this.selectedLoadoutData.shipPresetData.shipPrefabName,
                this.supervisor.match.state.factionStates.localPlayerFaction);
            
            if(ld != null)
                loadoutListController.selectLoadout(ld);
            else
                loadoutListController.selectFirstLoadout();
        }

        /// <summary>
        /// Updates both FittingUIService and the local field that getHoverPort returns.
        /// </summary>
        public void setHoverPort(ReplaceMe port)
        {
            FittingUIService.setHoverPort(port);
            this.hoverPort = port;
        }

        public ReplaceMe getHoverPort()
        {
            return this.hoverPort;
        }
    }
}
