/*
 * Holds the outfitting screen's selection state in static fields: the ship on display, its fitting
 * ports, the chosen port and the equipment item shown for that port. loadFittingShip instantiates
 * and assembles the ship, makes it the selection, gathers its ports and outlines them. selectPort
 * then pulses the chosen port, selects the turret or module attached at its number, and sets
 * camera goals that spinItem eases toward each frame. Equipment picked from data becomes a
 * temporary Market-status stock item, and flushDisplayItem destroys it before the next selection
 * replaces it. Selection changes fire fitting events on the supervisor's event hub so listening UI
 * can refresh.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core;
using UnityEngine;
using JALNERO.Core.Events;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Data;
using JALNERO.UI.Common.ItemView;
using JALNERO.Core.Database;
using JALNERO.UI.Widgets.Tabs;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Stock.Manager;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.Core.GBInput;
using JALNERO.UI.Common.FighterBuildList;
using TMPro;
using UnityEngine.UI;
using JALNERO.UI.CampaignManager.LoadoutEditor;
using JALNERO.UI.Interfaces;

namespace JALNERO.UI.CampaignManager.Fitting
{
    /// <summary>
    /// All state is static and shared by every caller; the instance methods required by
    /// IShipSelectController read and write the same static fields.
    /// </summary>
    public class FittingUIService : Service<FittingUIService>, IShipSelectController
    {

        //---List of Fitting turrets to display.
        public static ReplaceMe[] selectedFittingShipPorts = new ReplaceMe[0];

        //---Currently selected port
        public static OperationsControl selectedOps;
        /// <summary>
        /// Null means no port is chosen, which spinItem takes as the cue to spin the ship instead
        /// of framing a port.
        /// </summary>
        public static ReplaceMe selectedFittingPort;

        //--Currently selected ship
        public static DatabaseShip selectedShip;

        //---Currently selected ship data

        public static ShipData selectedShipData;

        //---Currently selected Equipment item
        public static StockItemAttachable selectedEquipment;

        //---Currently selected Equipment data
        public static GameData selectedEquipmentData;

        public static Loadout selectedLoadout;

        /// <summary>
        /// The port currently tinted with the hover colour; setHoverPort compares against it so
        /// highlights change only when the pointer reaches a different port.
        /// </summary>
        private static ReplaceMe hoverPort = null;

        //---Fitting colors for turret selection
        public static Color turretOutlineColor = Color.cyan;
        /// <summary>
        /// The two pulse colours and the rate are passed unchanged to highlightOnPulse for the
        /// selected port.
        /// </summary>
        public static Color turretHoverColor = Color.yellow;
        public static Color turretOutlineHighlighColor1 = Color.white;
        public static Color turretOutlineHighlighColor2 = Color.grey;
        public static float turretOutlineHighlighColorRate = 0.5f;

        //---Camera Framing Values
        private static Vector3 basicTargetPosition = Vector3.zero;
        /// <summary>
        /// selectPort writes these camera goals and spinItem eases toward them each frame;
        /// basicTargetPosition above holds the per-axis signs and keeps them between selections.
        /// </summary>
        private static Vector3 targetPosition;
        private static Vector3 targetLookPosition;
        private static Vector3 lookPosition = Vector3.zero;

        /// <summary>
        /// Shows an owned module, or nothing when ms is null, as the selected equipment. Any
        /// temporary item is flushed first, and the new selection is returned to the caller.
        /// </summary>
        public static StockItemAttachable selectModule(ModuleStock ms)
        {
            flushDisplayItem();
            selectedEquipment = ms;
            if(ms != null)
            {
                selectedEquipmentData = ms.getGameData<ModuleData>();
            }
            else
            {
                selectedEquipmentData = null;
            }
                
            Service<SupervisorService>.GetInstance().events.FireFittingTurretSelectionChange();
            return selectedEquipment;
        }

        /// <summary>
        /// Same sequence as the module overload, with the data read as TurretData.
        /// </summary>
        public static StockItemAttachable selectTurret(TurretStock ts)
        {
            flushDisplayItem();
            selectedEquipment = ts;
            if(ts != null)
            {
                selectedEquipmentData = ts.getGameData<TurretData>();
            }
            else
            {
                selectedEquipmentData = null;
            }
            
            Service<SupervisorService>.GetInstance().events.FireFittingTurretSelectionChange();
            return selectedEquipment;
        }

        /// <summary>
        /// Creates a new module stock item for the local player's faction from the data's prefab
        /// name, so a module can be shown without an existing stock entry.
        /// </summary>
        public static void selectModule(ModuleData moduleData)
        {
            Match m = Service<SupervisorService>.GetInstance().match;
            flushDisplayItem();
            selectedEquipment = new ModuleStock(moduleData.prefabName, m.state.factionStates.localPlayerFaction, m.state);
            // The Market status is what flushDisplayItem checks, so this item is destroyed on the
            // next selection change; items with any other status are kept.
            selectedEquipment.setStatus(StockItemStatus.Market);
            selectedEquipmentData = moduleData;
            Service<SupervisorService>.GetInstance().events.FireFittingTurretSelectionChange();
        }

        /// <summary>
        /// Turret counterpart of the data-based selectModule, with the same Market tagging.
        /// </summary>
        public static void selectTurret(TurretData turretData)
        {
            Match m = Service<SupervisorService>.GetInstance().match;
            flushDisplayItem();
            selectedEquipment = new TurretStock(turretData.prefabName, m.state.factionStates.localPlayerFaction, m.state);
            selectedEquipment.setStatus(StockItemStatus.Market);
            selectedEquipmentData = turretData;
            Service<SupervisorService>.GetInstance().events.FireFittingTurretSelectionChange();
        }

        /// <summary>
        /// Clears the selection after flushing any temporary item and still fires the change event,
        /// so listeners can show an empty port.
        /// </summary>
        public static void selectEmpty()
        {
            Match m = Service<SupervisorService>.GetInstance().match;

            flushDisplayItem();
            selectedEquipment = null;
            selectedEquipmentData = null;
            Service<SupervisorService>.GetInstance().events.FireFittingTurretSelectionChange();
        }

        /// <summary>
        /// Destroys the current item only when it has Market status. It leaves the fields set,
        /// because every caller in this class assigns selectedEquipment right afterward.
        /// </summary>
        public static void flushDisplayItem()
        {
            if (selectedEquipment != null && selectedEquipment.getStatus() == StockItemStatus.Market)
            {
                selectedEquipment.destroy();
            }
        }

        /// <summary>
        /// Applies a steady colour to each IVisiblePart under start that is also IHighlightable and
        /// skips the rest. It serves both to outline all ports and to return a single port to its
        /// plain outline.
        /// </summary>
        public static void highlightFittings(Color c ,GameObject start)
        {
            IVisiblePart[] parts = start.GetComponentsInChildren<IVisiblePart>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] is IHighlightable)
                {
                    ((IHighlightable)parts[i]).highlightOn(c);
                }
            }
            
        }

        /// <summary>
        /// Same traversal as highlightFittings, but starts a pulse between c and c2 at the given
        /// rate.
        /// </summary>
        public static void highlightFittingsPulse(Color c, Color c2, float rate, GameObject start)
        {
            IVisiblePart[] parts = start.GetComponentsInChildren<IVisiblePart>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] is IHighlightable)
                {
                    ((IHighlightable)parts[i]).highlightOnPulse(c, c2, rate);
                }
            }

        }

        /// <summary>
        /// Does nothing when no port is selected or the port's GameObject is gone.
        /// </summary>
        public static void highlightSelectedPort()
        {
            if (selectedFittingPort != null && selectedFittingPort.gameObject != null)
            {
                FittingUIService.highlightFittingsPulse(FittingUIService.turretOutlineHighlighColor1, FittingUIService.turretOutlineHighlighColor2, FittingUIService.turretOutlineHighlighColorRate, selectedFittingPort.gameObject);
            }
        }

        /// <summary>
        /// Runs only when the hovered port changes. The old port goes back to the plain outline, or
        /// back to the pulse if it is the selected port, so hovering never leaves the selection
        /// unmarked. The new port then gets the hover colour. For example, moving from selected
        /// port A to port B re-pulses A and turns B yellow; passing null only restores the old
        /// port.
        /// </summary>
        public static void setHoverPort(ReplaceMe newHoverPort)
        {
            if (newHoverPort != hoverPort)
            {
                if (hoverPort != null)
                {
                    if (hoverPort != selectedFittingPort)
                    {
                        FittingUIService.highlightFittings(turretOutlineColor, hoverPort.gameObject);
                    } else
                    {
                        highlightSelectedPort();
                    }
                    
                }

                if (newHoverPort != null)
                {
                    FittingUIService.highlightFittings(turretHoverColor, newHoverPort.gameObject);
                }

                hoverPort = newHoverPort;
            }
        }

        /// <summary>
        /// Restores the previous port's outline, pulses the new port, selects the equipment
        /// attached at its number, then computes camera goals. A null port only clears the
        /// highlight; the equipment and camera goals stay as they were.
        /// </summary>
        public static void selectPort(ShipStock onShip, ReplaceMe fittingPort)
        {
            //Unhighlight old item
            if (selectedFittingPort != null)
            {
                highlightFittings(turretOutlineColor, selectedFittingPort.gameObject);
            }

            //Set new highlights
            selectedFittingPort = fittingPort;
            highlightSelectedPort();

            //Focus on the new item.
            if (fittingPort != null)
            {
                // Ports of any other subsystem type leave the equipment selection unchanged but
                // still drive the camera below.
                if(fittingPort.subsystemType == SubsystemTypes.Turret)
                {
                    selectTurret(onShip.getAttachment<TurretStock>(fittingPort.portNumber));
                    Debug.Log("Reselected (turret): " + selectedFittingPort.portNumber);
                } else if(fittingPort.subsystemType == SubsystemTypes.Module)
                {
                    selectModule(onShip.getAttachment<ModuleStock>(fittingPort.portNumber));
                    Debug.Log("Reselected (module): " + selectedFittingPort.portNumber);
                }
                

                // Puts the displayed ship back at the origin with no rotation, undoing spinItem's
                // turning, so the port's world position below is read against a fixed ship.
                GameObject display = Service<ItemViewService>.GetInstance().getItem();
                display.transform.eulerAngles = new Vector3(0, 0, 0);
                display.transform.position = new Vector3(0, 0, 0);
                
                //determine which direction to go to:
                //Step 1: Determine camera view vector, do this by basic normal.
                //---keep track of old vector
                Vector3 oldTarget = new Vector3(basicTargetPosition.x, basicTargetPosition.y, basicTargetPosition.z);

                //---Z axis
                if (fittingPort.transform.position.z > 0f)
                {
                    // Each axis takes the sign of the port's world coordinate, and an exact zero
                    // keeps the previous sign. For example, a port at (2, 0, -3) after previous
                    // signs (1, 1, 1) gives (1, 1, -1).
                    basicTargetPosition.z = 1f;
                } else if (fittingPort.transform.position.z < 0f)
                {
                    basicTargetPosition.z = -1f;
                }

                //---X axis
                if (fittingPort.transform.position.x > 0f)
                {
                    basicTargetPosition.x = 1f;
                } else if (fittingPort.transform.position.x < 0f)
                {
                    basicTargetPosition.x = -1f;
                }

                //---Y axis
                if (fittingPort.transform.position.y > 0f)
                {
                    basicTargetPosition.y = 1f;
                } else if (fittingPort.transform.position.y < 0f)
                {
                    basicTargetPosition.y = -1f;
                }

                //---Local Ship Y axis

                //Step 1.2: Account for local Y axis.
                Vector3 localYAxis = fittingPort.transform.TransformDirection(onShip.ops.transform.up);
                // The Y sign is overridden by the sign of the ship's up vector transformed through
                // the port's transform. The position-based Y survives only when that y is exactly
                // zero.
                if (localYAxis.y > 0f)
                {
                    basicTargetPosition.y = 1f;
                } else if (localYAxis.y < 0f)
                {
                    basicTargetPosition.y = -1f;
                }

                // True when both the X and the Z sign change in one selection, which means the
                // camera moves around to another side of the ship.
                bool stayVertical = false;
                //Are we moving horizontally
                if(oldTarget.x != basicTargetPosition.x && oldTarget.z != basicTargetPosition.z)
                {
                    //if so, and we're not moving to the top or bottom, we want to just slant the Y, and NOT ORBIT
                    stayVertical = true;
                }

                //Step 3: Take look vector, scale it up to world space.
                targetPosition = Vector3.Scale(basicTargetPosition, onShip.ops.mesh.bounds.extents * 1.5f);
            
                //Step 3.2: Account for Stay Vertical
                if (stayVertical)
                {
                    // targetPosition is the sign vector scaled by 1.5 times the mesh extents; for
                    // example, signs (1, 1, -1) with extents (4, 2, 10) give (6, 3, -15). In this
                    // case the camera's X is set to the goal at once and it is turned toward the
                    // ship, leaving spinItem to ease the other axes.
                    Transform camTransform = Service<ItemViewService>.GetInstance().getCamera().transform;
                    Vector3 camCurrent = camTransform.position;
                    camCurrent.x = targetPosition.x;
                    camTransform.position = camCurrent;
                    
                    camTransform.LookAt(onShip.ops.transform);
                }

                //Basic Idea: We don't hard set the camera here, we instead set the conditions for the Update function to change the the camera to.
                targetLookPosition = selectedFittingPort.transform.position;
            }
        }

        /// <summary>
        /// Points the selection at a ship that is already built, without rebuilding the display or
        /// firing an event, unlike the ShipStock overload.
        /// </summary>
        public void selectShip(OperationsControl ops)
        {
            selectedShip = ops.databaseShip;
            selectedOps = ops;
            selectedShipData = ops.databaseShip.shipData;
        }

        /// <summary>
        /// Selecting by ship data is not supported here; it logs an error and leaves the selection
        /// unchanged.
        /// </summary>
        public void selectShip(ShipData shipData)
        {
            Debug.LogError("Outfitting UI service cannot select ship by data.");
        }

        /// <summary>
        /// The event fires after loadFittingShip because listeners such as OutfittingController
        /// read the static fields it has just set.
        /// </summary>
        public void selectShip(ShipStock shipStock)
        {
            loadFittingShip(shipStock);

            //Fire the event information out to any UI so that it can update to reflect changes.
            Service<SupervisorService>.GetInstance().events.FireFittingShipSelectionChange();
        }

        public ShipData getSelectedShipData()
        {
            return selectedShipData;
        }

        public ShipStock getSelectedShip()
        {
            return selectedShip.shipStock;
        }

        /// <summary>
        /// Instantiates the ship prefab from Resources at the origin, assembles it from the stock,
        /// wraps the stock in a new DatabaseShip and gives it the item-view camera. It then makes
        /// the ship the selection, collects its ports, hands it to ItemViewService as the displayed
        /// item and outlines every port. selectedFittingPort is left as it was; callers reselect a
        /// port by number afterward.
        /// </summary>
        public static OperationsControl loadFittingShip(ShipStock shipStock)
        {
            ItemViewService viewService = Service<ItemViewService>.GetInstance();
            ShipData data = shipStock.getGameData<ShipData>();

            GameObject createdDisplay = GameObject.Instantiate(Resources.Load(data.prefabName), Vector3.zero, Quaternion.identity) as GameObject;
            OperationsControl ops = createdDisplay.GetComponent<OperationsControl>();
            ops.unitPrefabInfo.prefabName = data.prefabName;

            ops.assembler.assemble(shipStock);
            ops.databaseShip = new DatabaseShip(shipStock);
            
            ops.setCamera(viewService.getCamera());
            
            selectedShip = ops.databaseShip;
            selectedOps = ops;
            selectedShipData = selectedShip.shipData;

            // Collected after assembly from the new instance, so replaceMeFromInt searches this
            // ship's ports.
            selectedFittingShipPorts = selectedOps.gameObject.GetComponentsInChildren<ReplaceMe>();

            viewService.setItem(createdDisplay);

            highlightFittings(turretOutlineColor, selectedOps.gameObject);

            return ops;
        }

        /// <summary>
        /// Per-frame camera step. With a ship but no port, the display turns 45 degrees per second
        /// about its own Y axis. With a port, the camera and its look point close part of their gap
        /// each call. Unscaled time keeps this running when the time scale is zero.
        /// </summary>
        public static void spinItem()
        {
            GameObject item = Service<ItemViewService>.GetInstance().getItem();
            Camera cam = Service<ItemViewService>.GetInstance().getCamera();

            //Basic Spin if nothing's selected
            if(selectedOps != null && selectedFittingPort == null)
            {
                if (item != null)
                {
                    item.transform.Rotate(new Vector3(0, 45, 0) * Time.unscaledDeltaTime, Space.Self);
                }

            } else if(selectedOps != null && selectedFittingPort != null)
            {

                // Using deltaTime as t closes about 1/60 of the remaining gap per frame at 60 fps,
                // which gives an ease-out approach.
                cam.transform.position = Vector3.Lerp(cam.transform.position, targetPosition, Time.unscaledDeltaTime);
                // The look point is eased separately from the position, so the view turns smoothly
                // instead of snapping to the new port.
                lookPosition = Vector3.Lerp(lookPosition, targetLookPosition, Time.unscaledDeltaTime);
                cam.transform.LookAt(lookPosition);
            }
        }

        /// <summary>
        /// The display is swapped at selectedFittingPort, not at the port matching portNumber, so
        /// the selected port is expected to be the one being fitted. The ship is the loadout
        /// editor's design, so nothing is charged: the loadout's cost is paid when a ship is built
        /// or refitted with it.
        /// </summary>
        public static void attachItem(IGameDataAttachable item, int portNumber, ShipStock toShip)
        {
            //Creates the desired stock item.
            Transactions transaction = new Transactions(Service<SupervisorService>.GetInstance().match.state);
            // The stock item returned here is the one swapped into the display below.
            StockItemAttachable sia = transaction.doAttachablePurchase(item, toShip, portNumber, false);

            // Listeners are told the selection changed before the display is updated.
            Service<SupervisorService>.GetInstance().events.FireFittingTurretSelectionChange();

            
            // The display swap runs only when the ship has a built GameObject.
            if(toShip.createdGameObject != null)
            {//Add effect to local for updated display.
                OperationsControl ops = toShip.createdGameObject.GetComponentInChildren<OperationsControl>();
                ops.assembler.swapAttachable(selectedFittingPort, sia, toShip);
                // The ship is reassembled after the swap so the new attachment shows on the
                // instance.
                ops.assembler.assemble(null, false);
            }
        }

        /// <summary>
        /// Returns the first port whose number matches, searching the selected ship's ports when
        /// none are given, or null when nothing matches. This finds the equivalent port on a
        /// rebuilt ship, because port objects from the previous instance do not carry over.
        /// </summary>
        public static ReplaceMe replaceMeFromInt(int portNum, ReplaceMe[] ports = null)
        {
            if (ports == null)
            {
                ports = selectedFittingShipPorts;
            }
            
            for (int i = 0; i < ports.Length; i++)
            {
                if (ports[i].portNumber == portNum)
                {
                    return ports[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Design selection is not supported by this controller; both design members throw.
        /// </summary>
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
