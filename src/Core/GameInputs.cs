/*
 * Turns each frame's keyboard and mouse input into game actions. update re-reads the match state,
 * handles the screenshot, console and demo-reset keys, and then, unless the console is visible,
 * passes control to the campaign, cutscene, no-orders or full tactical handler according to the
 * game mode and its two flags. In tactical play the code moves MousePointer between modes, tracks
 * the drag start and end points, builds box selections and calls ShipSelection to select ships or
 * give orders. It also passes camera rotation and vertical-strafe flags to the camera script.
 * Instance fields carry drag and edit-field state from one call to the next, and the event
 * subscription made in the constructor is removed by Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Campaign;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.DFScript.Missions.Conditions;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using static JALNERO.Core.Tactical.TacticalAI.Orders;
using JALNERO.Sys;
using JALNERO.UI;
using JALNERO.UI.SystemMenus;
using UnityEngine;

namespace JALNERO.Core {
    
    
    /// <summary>
    /// Its flags persist between update calls, so a drag or rotation that starts in one call is
    /// finished in a later one; the static helpers need no instance.
    /// </summary>
    public class GameInputs {
        
        /// <summary>
        /// Fetched once when the object is built, so the same reference is used both to toggle the
        /// console and to test amVisible for the lifetime of this object.
        /// </summary>
        private ConsoleController consoleController = Service<ConsoleController>.GetInstance();
        
        /// <summary>
        /// Set by checkCameraMovementControls when GiveOrder is held and the drag passes
        /// boundingBoxDistance outside MoveDirection, and cleared on GiveOrder release. While it is
        /// set, a GiveOrder release gives no order, vertical strafe cannot start and the switch to
        /// MoveDirection is blocked.
        /// </summary>
        private bool rotationActive = false;
        
        /// <summary>Determines that the vertical scroll tool is ON.</summary>
        private bool verticalScrollActive = false;
        
        /// <summary>
        /// Overwritten with the BoxFocus state on every updateTactical call that reaches the order
        /// keys, and read right after it is written.
        /// </summary>
        private bool focusPressed = false;
        
        /// <summary>
        /// Replaced at the start of every update; updateTactical and setMouseHoverState read
        /// campaign and faction data from it, so calling them before the first update would find it
        /// unset.
        /// </summary>
        private GameState.State state;
        /// <summary>
        /// Looked up only while null and then cached. updateTacticalNoOrders, updateTactical and
        /// setMouseHoverState dereference it, so they depend on update having found it first.
        /// </summary>
        private Tactical.MapController mapController;
        /// <summary>
        /// Found on the first updateCampaign call and reused afterwards; the scroll code reads its
        /// starmap on every call.
        /// </summary>
        private ManagerController managerController;
        /// <summary>
        /// Worked out again on each updateCampaign call as the base rate, times the fast multiplier
        /// while ScrollFast is held. For example, a base of 200 and a multiplier of 3 give 600 per
        /// second, which moves the map 10 units during a 1/60 s frame.
        /// </summary>
        private float starmapCalculatedScrollRate;
        /// <summary>
        /// Mirrors the EditFieldActive event. While it is true the starmap scroll keys are ignored,
        /// so typing into a field does not also move the map.
        /// </summary>
        private bool editFieldOpen = false;

        /// <summary>
        /// Subscribes to EditFieldActive. The event keeps a reference to this object until Dispose
        /// removes the same handler.
        /// </summary>
        public GameInputs()
        {
            Service<SupervisorService>.GetInstance().events.EditFieldActive += setEditFieldFlag;
            Debug.Log("GameInput has been created.");
        }

        /// <summary>
        /// Removes the handler that the constructor added, using the same method, so that a
        /// discarded instance no longer receives edit-field events.
        /// </summary>
        public void Dispose()
        {
            Service<SupervisorService>.GetInstance().events.EditFieldActive -= setEditFieldFlag;
            
            Debug.Log("GameInput has been disposed.");
        }

        /// <summary>
        /// Applies the change in GBInputManager before firing FireInputEnableChange, so the event
        /// is raised after the new enabled state has been set.
        /// </summary>
        public void SetInputEnabled(string inputName, bool enabled)
        {
            GBInputManager.SetInputEnabled(inputName, enabled);
            
            Service<SupervisorService>.GetInstance().events.FireInputEnableChange("");
        }

        /// <summary>
        /// Copies the event's flag as it is, so the last event received decides whether starmap
        /// scrolling is blocked.
        /// </summary>
        private void setEditFieldFlag(object sender, GameEventArgsBool e)
        {
            editFieldOpen = e.setting;
        }

        /// <summary>
        /// cutsceneActive takes priority over tacticalOrdersAllowed. For example, with
        /// cutsceneActive true and tacticalOrdersAllowed false, only updateTacticalCutscene runs.
        /// Screenshot, console and demo reset are handled before the console check, so they work
        /// even while the console is open.
        /// </summary>
        public void update(bool cutsceneActive = false, bool tacticalOrdersAllowed = true)
        {
            // Refreshed first so that every handler below sees the current match state during this
            // call.
            state = Service<SupervisorService>.GetInstance().match.state;
            
            // Checked ahead of the console test, so a screenshot can be taken whether or not the
            // console is showing.
            if (GBInputManager.getUp("Screenshot"))
            {
                var path = Tactical.PhotoMode.PhotoModeController.CaptureScreenshot();
                Debug.Log($"Screenshot saved to: {path}");
            }
            
            // Handled before the amVisible test, so the console can still be closed while its
            // visibility blocks all other game input.
            if (GBInputManager.getUp("Console"))
            {
                consoleController.toggleVisibility();
            } 
            
            
            // Only in demo runs. FindObjectOfType with true also searches inactive objects, so a
            // hidden pause menu is found, and the null check skips the reset when the scene has
            // none.
            if (Service<SystemService>.GetInstance().runAsDemo() && GBInputManager.getDown("ResetGame"))
            {
                
                var quickmenu = UnityEngine.Object.FindObjectOfType<PauseMenuController>(true);
                
                if (quickmenu != null)
                {
                    quickmenu.quickResetToMenu();
                }
            }
            
            // While the console is visible, no mode handler runs and MousePointer and
            // ShipSelection are left as they are.
            if (!consoleController.amVisible)
            {
                if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
                {
                    // The lookup runs only while the cache is empty, so the scene search happens
                    // once per tactical scene and not on every call.
                    if (mapController == null)
                    {
                        mapController = UnityEngine.Object.FindObjectOfType<Tactical.MapController>();
                    }

                    // During a cutscene only the skip key is read; outside a cutscene the flag
                    // chooses between full order handling and the photo-mode-only handler.
                    if (!cutsceneActive)
                    {
                        if (tacticalOrdersAllowed)
                        {
                            updateTactical();
                        }
                        else
                        {
                            updateTacticalNoOrders();
                        }
                    }
                    else
                    {
                        updateTacticalCutscene();
                    }

                    // The move-order tips follow CursorIsDoingMoveOrder. SetActive is called only
                    // when the tips' activeSelf differs, so the GameObject is not toggled on every
                    // frame.
                    if (CursorIsDoingMoveOrder() != mapController.gameplayUiReferences.moveControlTips.activeSelf)
                    {
                        mapController.gameplayUiReferences.moveControlTips.SetActive(CursorIsDoingMoveOrder());
                    }
                }
                else if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Manager)
                {
                    // Manager mode has its own handler; any other game mode gets no mode-specific
                    // input here.
                    updateCampaign();
                }
            }
        }
        
        /// <summary>
        /// Escape fires the interrupt even while paused. The scroll keys are skipped while paused
        /// or while an edit field is open. Scrolling uses Time.unscaledDeltaTime, so its speed does
        /// not depend on the game time scale.
        /// </summary>
        public void updateCampaign()
        {
            if (managerController == null)
            {
                managerController = UnityEngine.Object.FindObjectOfType<ManagerController>();
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Service<SupervisorService>.GetInstance().events.FireInterruptKeyPress();
            }

            if (!Service<SupervisorService>.GetInstance().match.IsPaused() && !editFieldOpen)
            {
                // Starmap scroll rate with modifier
                starmapCalculatedScrollRate = managerController.starmap.starmapScrollRate;
                // The multiplier is applied to this call's copy of the base rate only, so
                // releasing ScrollFast restores the normal speed on the next call.
                if (GBInputManager.get("ScrollFast"))
                {
                    starmapCalculatedScrollRate *= managerController.starmap.starmapScrollRateFastMultiplier;
                }

                // The four directions are checked on their own, so Up with Right makes two
                // scrollBy calls that move the map diagonally, while Up with Down make two calls
                // that cancel each other out.
                if (GBInputManager.get("ScrollUp"))
                {
                    managerController.starmap.scrollBy(new Vector2(0, 1) * starmapCalculatedScrollRate * Time.unscaledDeltaTime, instant: true);
                }

                if (GBInputManager.get("ScrollDown"))
                {
                    managerController.starmap.scrollBy(new Vector2(0, -1) * starmapCalculatedScrollRate * Time.unscaledDeltaTime, instant: true);
                }

                if (GBInputManager.get("ScrollLeft"))
                {
                    managerController.starmap.scrollBy(new Vector2(-1, 0) * starmapCalculatedScrollRate * Time.unscaledDeltaTime, instant: true);
                }

                if (GBInputManager.get("ScrollRight"))
                {
                    managerController.starmap.scrollBy(new Vector2(1, 0) * starmapCalculatedScrollRate * Time.unscaledDeltaTime, instant: true);
                }
            }
        }

        /// <summary>
        /// A static pass-through to MousePointer.SetMode, so callers with no GameInputs instance
        /// can change the pointer mode.
        /// </summary>
        public static void setCampaignMouseMode(MouseModes newMouseMode)
        {
            MousePointer.SetMode(newMouseMode);
        }

        /// <summary>
        /// Writes the hover mode directly. In tactical play setMouseHoverState reassigns it at the
        /// end of every updateTactical call, so a value set here lasts only until then.
        /// </summary>
        public static void setCampaignMouseHoverMode(MouseModes newMouseMode)
        {
            MousePointer.mouseHoverMode = newMouseMode;
        }

        /// <summary>
        /// Apart from the checks made in update, Escape is the only key read during a cutscene: it
        /// fires a cutscene skip, and selection, orders and camera input are ignored.
        /// </summary>
        public void updateTacticalCutscene()
        {
            
            if (Input.GetKeyUp(KeyCode.Escape))
            {
               Service<SupervisorService>.GetInstance().events.FireCutsceneSkip();
            }
        }
        
        /// <summary>
        /// Used when orders are not allowed: only the interrupt key and the photo-mode controls are
        /// read, and no selection, order or hover logic runs.
        /// </summary>
        public void updateTacticalNoOrders()
        {
            
            // Escape fires the interrupt only outside photo mode, so while photo mode is active
            // Escape does not also raise an interrupt.
            if (Input.GetKeyUp(KeyCode.Escape) && !Tactical.MapController.IsPhotoModeActive())
            {
                Service<SupervisorService>.GetInstance().events.FireInterruptKeyPress();
            }
            
            // -- Photo Mode controls
            if (Tactical.MapController.IsPhotoModeActive())
            {
                // Either of the two inputs ends photo mode.
                if (GBInputManager.getUp("PhotoModeOn") || GBInputManager.getUp("ClosePhotoMode"))
                {
                    mapController.endPhotoMode();
                }
                if (GBInputManager.getUp("TakePhoto"))
                {
                    // Both actions run as coroutines started on the photo mode controller
                    // component, so they continue over later frames on that object.
                    mapController.gameplayUiReferences.photoModeController.StartCoroutine(mapController.gameplayUiReferences.photoModeController.TakePhoto());
                }
                if (GBInputManager.getUp("FrameAdvance"))
                {
                    mapController.gameplayUiReferences.photoModeController.StartCoroutine(mapController.gameplayUiReferences.photoModeController.FrameAdvance());
                }

                // Camera rotation and strafe stay available in photo mode; outside it this handler
                // leaves the camera flags as they are.
                checkCameraMovementControls();
            }

            
        }
        
        /// <summary>
        /// The steps run in a fixed order: global keys, order-mode keys and group keys, drag
        /// tracking, hover and click selection, order release, box drawing and box release, camera
        /// flags, the sorted box corners, and finally the hover mode. Later steps read state that
        /// earlier steps set during the same call.
        /// </summary>
        public void updateTactical()
        {
            
            if (Input.GetKeyUp(KeyCode.Escape))
            {
               Service<SupervisorService>.GetInstance().events.FireInterruptKeyPress();
            }

            // The game-speed keys are read only when the campaign data reports that it is running
            // from the editor. KeypadPlus passes 1 to setGameSpeed and KeypadMinus passes -1.
            if (state.campaign.campaignData.getRunningFromEditor())
            {
                if (Input.GetKeyUp(KeyCode.KeypadPlus))
                {
                    Service<SupervisorService>.GetInstance().match.setGameSpeed(1);
                }

                if (Input.GetKeyUp(KeyCode.KeypadMinus))
                {
                    Service<SupervisorService>.GetInstance().match.setGameSpeed(-1);
                }
            }

            if (GBInputManager.getUp("ToggleUI"))
            {
                Tactical.MapController.toggleUI();
            }

            if (GBInputManager.getUp("PhotoModeOn"))
            {
                mapController.startPhotoMode();
            }

            if (GBInputManager.getUp("IconOverlay"))
            {
                // Flips a static flag, so the overlay state is shared by all code that reads
                // MapController.iconOverlayOn.
                Tactical.MapController.iconOverlayOn = !Tactical.MapController.iconOverlayOn;
            }

            // When MoveOrderDirectionModifier is reported up outside a move order, the input is
            // disabled again. It is enabled when a move order starts in the GiveOrder Ready case
            // below.
            if (GBInputManager.getUp("MoveOrderDirectionModifier") && !CursorIsDoingMoveOrder() )
            {
                SetInputEnabled("MoveOrderDirectionModifier", false);
            }

            // -- Order Controls
            if (ShipSelection.selectedShipOps.Count > 0)
            {
                if (ShipSelection.canGiveOrders())
                {
                    // These are hold-to-use modes: holding OrderAttack switches the pointer to
                    // Attack, and releasing the key goes back to Ready unless
                    // MousePointer.inHoldMode is set. A box drag calls startHoldMode, so Attack
                    // can outlast the key until the Select release below resets it.
                    if (MousePointer.GetMode() != MouseModes.Attack && GBInputManager.get("OrderAttack"))
                    {
                        MousePointer.SetMode(MouseModes.Attack);
                    }
                    else if (MousePointer.inHoldMode == false && MousePointer.GetMode() == MouseModes.Attack && !GBInputManager.get("OrderAttack"))
                    {
                        MousePointer.SetMode(MouseModes.Ready);
                    }
                    
                    // The same hold pattern as Attack, for the mode that targets every turret on a
                    // ship.
                    if (MousePointer.GetMode() != MouseModes.AttackTurrets && GBInputManager.get("OrderAttackTurrets"))
                    {
                        MousePointer.SetMode(MouseModes.AttackTurrets);
                    }
                    else if (MousePointer.inHoldMode == false && MousePointer.GetMode() == MouseModes.AttackTurrets && !GBInputManager.get("OrderAttackTurrets"))
                    {
                        MousePointer.SetMode(MouseModes.Ready);
                    }
                    
                    //force focus to be on until keys released
                    focusPressed = GBInputManager.get("BoxFocus");
                    if (focusPressed) 
                    {
                        MousePointer.SetMode(MouseModes.Focus);
                    }
                    else if (MousePointer.GetMode() == MouseModes.Focus)
                    {
                        MousePointer.SetMode(MouseModes.Ready);
                    }

                    // Repair mode can be entered only when the selection can repair; otherwise the
                    // key is ignored and any existing Repair mode is not reverted here.
                    if (ShipSelection.canRepair())
                    {
                        if (MousePointer.GetMode() != MouseModes.Repair && GBInputManager.get("OrderRepair"))
                        {
                            MousePointer.SetMode(MouseModes.Repair);
                        }
                        else if (MousePointer.inHoldMode == false && MousePointer.GetMode() == MouseModes.Repair && !GBInputManager.get("OrderRepair"))
                        {
                            MousePointer.SetMode(MouseModes.Ready);
                        }
                    }

                    // The same hold pattern for Guard, with no capability check beyond
                    // canGiveOrders.
                    if (MousePointer.GetMode() != MouseModes.Guard && GBInputManager.get("OrderGuard"))
                    {
                        MousePointer.SetMode(MouseModes.Guard);
                    }
                    else if (MousePointer.inHoldMode == false && MousePointer.GetMode() == MouseModes.Guard && !GBInputManager.get("OrderGuard"))
                    {
                        MousePointer.SetMode(MouseModes.Ready);
                    }

                    // Docks the selection with an empty target list and QueueMethod.New.
                    if (GBInputManager.getUp("OrderDock"))
                    {
                        ShipSelection.giveOrders(new List<GameObject>(), Job.Dock, QueueMethod.New);
                    }

                    // Detonation goes ahead when the selection allows it or when cheats are
                    // enabled through DevTools.
                    if (GBInputManager.getUp("OrderDetonate"))
                    {
                        if (ShipSelection.canDetonate() || DevTools.cheatsEnable)
                        {
                            ShipSelection.detonate();
                        }
                    }
                    // -- Ship Assignment Control
                    if (GBInputManager.getUp("AssignGroup1"))
                    {
                        ShipSelection.assignSelectionGroup(1);
                    }
                    if (GBInputManager.getUp("AssignGroup2"))
                    {
                        ShipSelection.assignSelectionGroup(2);
                    }
                    if (GBInputManager.getUp("AssignGroup3"))
                    {
                        ShipSelection.assignSelectionGroup(3);
                    }
                    if (GBInputManager.getUp("AssignGroup4"))
                    {
                        ShipSelection.assignSelectionGroup(4);
                    }
                    if (GBInputManager.getUp("AssignGroup5"))
                    {
                        ShipSelection.assignSelectionGroup(5);
                    }
                    if (GBInputManager.getUp("AssignGroup6"))
                    {
                        ShipSelection.assignSelectionGroup(6);
                    }
                    if (GBInputManager.getUp("AssignGroup7"))
                    {
                        ShipSelection.assignSelectionGroup(7);
                    }
                    if (GBInputManager.getUp("AssignGroup8"))
                    {
                        ShipSelection.assignSelectionGroup(8);
                    }
                    if (GBInputManager.getUp("AssignGroup9"))
                    {
                        ShipSelection.assignSelectionGroup(9);
                    }
                    if (GBInputManager.getUp("AssignGroup10"))
                    {
                        ShipSelection.assignSelectionGroup(10);
                    }

                    if (GBInputManager.getUp("OrderDock"))
                    {
                        ShipSelection.giveOrders(new List<GameObject>(), Job.Dock, QueueMethod.New);
                    }
                }

                // SelectFocus is ignored during vertical strafe. If the pointer is over a ship
                // button whose ops is set, only the first such button's ship is focused; otherwise
                // the whole selection is focused.
                if (GBInputManager.getUp("SelectFocus") && !verticalScrollActive)
                {
                    //focus on one if hovering over button
                    if (ShipSelection.overButton.Count > 0 && ShipSelection.overButton[0].ops != null)
                    {
                        ShipSelection.cameraScript.setCameraFocus(new List<OperationsControl>(){ShipSelection.overButton[0].ops});
                    }
                    else
                    {
                        ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
                    }
                }
            }

            // -- Selected Ship Control
            if (GBInputManager.getUp("SelectGroup1"))
            {
                ShipSelection.selectSelectionGroup(1);
            }
            if (GBInputManager.getUp("SelectGroup2"))
            {
                ShipSelection.selectSelectionGroup(2);
            }
            if (GBInputManager.getUp("SelectGroup3"))
            {
                ShipSelection.selectSelectionGroup(3);
            }
            if (GBInputManager.getUp("SelectGroup4"))
            {
                ShipSelection.selectSelectionGroup(4);
            }
            if (GBInputManager.getUp("SelectGroup5"))
            {
                ShipSelection.selectSelectionGroup(5);
            }
            if (GBInputManager.getUp("SelectGroup6"))
            {
                ShipSelection.selectSelectionGroup(6);
            }
            if (GBInputManager.getUp("SelectGroup7"))
            {
                ShipSelection.selectSelectionGroup(7);
            }
            if (GBInputManager.getUp("SelectGroup8"))
            {
                ShipSelection.selectSelectionGroup(8);
            }
            if (GBInputManager.getUp("SelectGroup9"))
            {
                ShipSelection.selectSelectionGroup(9);
            }
            if (GBInputManager.getUp("SelectGroup10"))
            {
                ShipSelection.selectSelectionGroup(10);
            }

            // -- Double tap selection assignment to focus camera
            if (GBInputManager.getDoubleUp("SelectGroup1"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup2"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup3"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup4"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup5"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup6"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup7"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup8"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup9"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }
            else if (GBInputManager.getDoubleUp("SelectGroup10"))
            {
                ShipSelection.cameraScript.setCameraFocus(ShipSelection.selectedShipOps);
            }

            // -- Selection Controle

            SelectionTypes boxType;

            // Mode changes made above by the order keys happen before this snapshot, so only
            // changes made from here to the end of the method trigger the palette update at the
            // bottom.
            MouseModes oldMouseMode = MousePointer.GetMode();
            // A new press of any of the three inputs sets both points to the current mouse
            // position, so each drag starts with a distance of zero.
            if (GBInputManager.getDown("Select") ||
                GBInputManager.getDown("GiveOrder") || 
                GBInputManager.getDown("ScrollVertical2"))
            {
                MousePointer.movementStart = Input.mousePosition;
                MousePointer.movementEnd = Input.mousePosition;
            }
            // While the input is held, only the end point follows the mouse. The distance between
            // the two points is what later code compares with boundingBoxDistance to tell a click
            // from a drag. For example, (100,100) to (130,140) is a distance of 50.
            if (GBInputManager.get("Select") ||
                GBInputManager.get("GiveOrder") || 
                GBInputManager.get("ScrollVertical2"))
            {
                MousePointer.movementEnd = Input.mousePosition;
            }

            //box select hover
            if (!GBInputManager.isOverGUI)
            {
                //hover over item is possible
                if (!MousePointer.boxSelect)
                {

                    // Hover effects apply only before a box select starts; once boxSelect is set,
                    // the box-drawing block below draws the outlines.
                    switch (MousePointer.GetMode())
                    {
                        // Each check breaks out early: no pointer item, a ship with no database
                        // entry, a ship that is not selectable, or no hovered part. Only a hovered
                        // part on a selectable ship gets the HoverPart outline.
                        case MouseModes.Ready:
                            //show selection outline
                            if (!ShipSelection.getPointerItem())
                            {
                                break;
                            }

                            OperationsControl overOps = ShipSelection.getPointerItem().GetComponent<OperationsControl>();
                            boxType = SelectionTypes.Select;
                            //check valid ship
                            if (overOps.databaseShip == null || !overOps.databaseShip.shipData.isSelectable)
                            {
                                break;
                            }

                            if (GUICentral.ctrlHeld && ShipSelection.selectedShips.Count > 0)
                            {
                                boxType = SelectionTypes.Attack;
                            }

                            //special attack outline for selecting a part
                            if (ShipSelection.getPointerItemPart() == null)
                            {
                                break;
                            }

                            ShipSelection.setOutlineSinglePart(ShipSelection.getPointerItemPart(), SelectionTypes.HoverPart);
                            break;
                        // If the selection can no longer receive orders, for example because its
                        // ships were lost, a move order in progress is dropped back to Ready.
                        case MouseModes.Move:
                        case MouseModes.MoveDirection:
                            //test move order selection over button for attack order
                            if (!ShipSelection.canGiveOrders())
                            {
                                MousePointer.SetMode(MouseModes.Ready);
                            }
                            break;
                    }
                }
            
                // While Select is held, a drag past boundingBoxDistance in a move mode switches to
                // MoveVertical and keeps the submode. In any other mode the same drag starts a box
                // select and hold mode, and both calls repeat on every call while the drag stays
                // past the threshold.
                if (GBInputManager.get("Select"))
                {
                    switch (MousePointer.GetMode())
                    {
                        case MouseModes.Move:
                        case MouseModes.MoveDirection:
                            //free move enough for movesttart = "
                            if (Vector3.Distance(MousePointer.movementStart,
                                    MousePointer.movementEnd)
                                > GBInputManager.boundingBoxDistance)
                            {
                                //set to vertical move
                                MousePointer.SetMode(MouseModes.MoveVertical, MousePointer.GetSubmode());
                            }

                            break;
                        default:
                            //box select enough for move
                            if (Vector3.Distance(MousePointer.movementStart,
                                    MousePointer.movementEnd)
                                > GBInputManager.boundingBoxDistance)
                            {
                                MousePointer.boxSelect = true;
                                MousePointer.startHoldMode();
                            }

                            break;
                    }
                }

                //hold order direction with ctrl key                
                if (GBInputManager.get("GiveOrder") &&
                    MousePointer.GetMode() == MouseModes.Move && 
                    GBInputManager.get("MoveOrderDirectionModifier") &&
                    !rotationActive &&
                    Vector3.Distance(MousePointer.movementStart, MousePointer.movementEnd) > GBInputManager.boundingBoxDistance)
                {
                    MousePointer.SetMode(MouseModes.MoveDirection, MousePointer.GetSubmode());
                }

                // -- Clear Selections

                if (GBInputManager.getUp("Select") && !MousePointer.boxSelect)
                {
                    switch (MousePointer.GetMode())
                    {
                        // Clicking a ship selects it, or adds it to the selection while SelectAdd
                        // is held. Clicking empty space clears the selection unless SelectAdd is
                        // held, in which case the selection is left as it is.
                        case MouseModes.Ready:
                            if (ShipSelection.getPointerItemOps())
                            {
                                OperationsControl ops = ShipSelection.getPointerItemOps();
                                ShipSelection.selected(new List<GameObject>() { ShipSelection.getPointerItem()},
                                    GBInputManager.get("SelectAdd"));
                                break;
                            }

                            if (GBInputManager.get("SelectAdd") == false)
                            {
                                ShipSelection.selected(new List<OperationsControl>(),  false);
                            }

                            break;
                        // A click released in MoveVertical returns to Move with the same submode,
                        // so the move order in progress continues on the plane.
                        case MouseModes.MoveVertical:
                            //fail safe if single click also holding ctrl
                            MousePointer.SetMode(MouseModes.Move, MousePointer.GetSubmode());
                            break;
                        // Any other mode is cancelled to Ready. The direction modifier is disabled
                        // unless its key is still held, which leaves it available for the next
                        // order.
                        default:
                            MousePointer.SetMode(MouseModes.Ready);
                            
                            if(!GBInputManager.get("MoveOrderDirectionModifier"))
                            {
                                SetInputEnabled("MoveOrderDirectionModifier", false);
                            }
                            break;
                    }
                }

                // Triple is tested before double, so a triple click calls selectMatchingHull once,
                // with false, and not also the double-click branch with true.
                if (GBInputManager.getTripleUp("Select"))
                {
                    ShipSelection.selectMatchingHull(ShipSelection.getPointerItemOps(),false);
                }
                else if (GBInputManager.getDoubleUp("Select"))
                {
                    ShipSelection.selectMatchingHull(ShipSelection.getPointerItemOps(),true);
                }
            }

            // -- Give Orders
            if (!GBInputManager.isOverGUI || (GBInputManager.isOverGUI && ShipSelection.overButton.Count > 0))
            {
                //single ship orders
                if (GBInputManager.getUp("GiveOrder"))
                {
                    //ignore up if rotating camera
                    if (!rotationActive)
                    {
                        // An explicit pointer mode takes priority, and the hover mode is used only
                        // when the pointer is Ready. For example, a Ready pointer over an enemy
                        // with hover mode Attack takes the Attack branch, while a Guard pointer
                        // takes the Guard branch whatever the hover mode is.
                        MouseModes mode = MousePointer.mouseHoverMode;
                        if (MousePointer.GetMode() != MouseModes.Ready)
                        {
                            mode = MousePointer.GetMode();
                        }

                        //stop move vertical mode
                        MousePointer.movementEnd = Input.mousePosition;
                        //check what state mouse is in on down
                        switch (mode)
                        {
                            // A release with nothing to act on starts a two-step move. It enters
                            // Move (MoveAttack if the selection is attacking), zeroes the
                            // direction and enables the modifier, and the next GiveOrder release
                            // then reaches the Move case and issues the order.
                            case MouseModes.Ready:
                                if (ShipSelection.canGiveOrders())
                                {
                                    MousePointer.SetMode(MouseModes.Move, ShipSelection.IsAttacking() ? MouseSubModes.MoveAttack : MouseSubModes.Move);
                                    ShipSelection.moveOrderDirection = Vector3.zero;
                                    
                                    //enable direction modifier
                                    SetInputEnabled("MoveOrderDirectionModifier", true);
                                }
                                break;
                            // The pointer is reset to Ready first. A jump order to the hovered
                            // gate's jumpsTo is given only when the hovered ship is a jump gate.
                            case MouseModes.Wormhole:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (ops.databaseShip.shipData.isJumpGate)
                                    {
                                        ShipSelection.giveJumpOrders(new List<GameObject>() { ShipSelection.getPointerItem() },
                                            ops.jumpsTo, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                    }
                                }
                                break;
                            // The pointer goes back to Ready before the checks, so a
                            // non-selectable target cancels the mode without giving an order. A
                            // hovered part gets an AttackPart order; otherwise the whole ship is
                            // attacked.
                            case MouseModes.Attack:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (!ops.databaseShip.shipData.isSelectable)
                                    {
                                        break;
                                    }

                                    if (ShipSelection.getPointerItemPart() != null)
                                    {
                                        Debug.Log("part order");
                                        ShipSelection.givePartOrders(new List<ITargettablePart>() { ShipSelection.getPointerItemPart() }, Job.AttackPart, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                    }
                                    else
                                    {
                                        ShipSelection.giveOrders(new List<GameObject>() { ShipSelection.getPointerItem() },
                                            Job.Attack, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                    }
                                }
                                break;
                            // Targets every part returned by the hovered ship's
                            // assembler.getTurrets, all in one AttackPart order.
                            case MouseModes.AttackTurrets:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (!ops.databaseShip.shipData.isSelectable)
                                    {
                                        break;
                                    }

                                    Debug.Log("part orders - all turrets");
                                    ShipSelection.givePartOrders(ops.assembler.getTurrets(),Job.AttackPart, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                }
                                break;
                            // The same reset-then-check pattern as Attack, giving a single Capture
                            // order on the hovered ship.
                            case MouseModes.Capture:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (!ops.databaseShip.shipData.isSelectable)
                                    {
                                        break;
                                    }

                                    ShipSelection.giveOrders(new List<GameObject>() { ShipSelection.getPointerItem() }, Job.Capture, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                }
                                break;
                            // A hovered part gets a RepairPart order; otherwise
                            // giveShipRepairOrders is called for the hovered hull.
                            case MouseModes.Repair:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (!ops.databaseShip.shipData.isSelectable)
                                    {
                                        break;
                                    }

                                    if (ShipSelection.getPointerItemPart() != null)
                                    {
                                        Debug.Log("part order");
                                        ShipSelection.givePartOrders(new List<ITargettablePart>() { ShipSelection.getPointerItemPart() }, Job.RepairPart, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                    }
                                    else
                                    {
                                        GameObject hull = ShipSelection.getPointerItem();
                                        ShipSelection.giveShipRepairOrders(new List<GameObject>() { hull }, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                    }
                                }
                                break;
                            // Sends the selection to guard the hovered ship, with SelectAdd
                            // choosing QueueMethod.Add instead of New.
                            case MouseModes.Guard:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (!ops.databaseShip.shipData.isSelectable)
                                    {
                                        break;
                                    }

                                    ShipSelection.giveShipGuardOrders(new List<GameObject>() { ShipSelection.getPointerItem() }, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                }
                                break;
                            // Gives a Mine order on the hovered ship. The hover logic offers this
                            // mode only for ships that can be mined.
                            case MouseModes.Mine:
                                MousePointer.SetMode(MouseModes.Ready);
                                if (ShipSelection.getPointerItemOps())
                                {
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (!ops.databaseShip.shipData.isSelectable)
                                    {
                                        break;
                                    }

                                    ShipSelection.giveOrders(new List<GameObject>() { ShipSelection.getPointerItem() }, Job.Mine, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                }
                                break;
                            // Over a selectable ship, position orders are given relative to that
                            // ship; over a non-selectable ship, no order is given. Over empty
                            // space the stored position and direction are used, and a
                            // MoveBackwards submode reverses the move. Both paths then return to
                            // Ready.
                            case MouseModes.Move:
                            case MouseModes.MoveDirection:
                                if (ShipSelection.getPointerItemOps())
                                {
                                    //docking
                                    OperationsControl ops = ShipSelection.getPointerItemOps();
                                    if (ops.databaseShip.shipData.isSelectable)
                                    {
                                        ShipSelection.givePositionOrders(ops,
                                            GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                    }
                                }
                                else
                                {
                                    ShipSelection.givePositionOrders(ShipSelection.moveOrderPosition, 
                                        ShipSelection.moveOrderDirection, 
                                        GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New, 
                                        MousePointer.GetSubmode() == MouseSubModes.MoveBackwards);
                                }

                                MousePointer.SetMode(MouseModes.Ready);
                                if(!GBInputManager.get("MoveOrderDirectionModifier"))
                                {
                                    SetInputEnabled("MoveOrderDirectionModifier", false);
                                }
                                break;
                            // Reached through the hover mode while the pointer is Ready. This case
                            // does not call SetMode, so the pointer stays as it was.
                            case MouseModes.Dock:
                                ShipSelection.giveOrders(new List<GameObject>() { ShipSelection.getPointerItem() }, Job.Dock,
                                    GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                                break;
                        }
                    }
                }

            }
            
            //box orders drawing
            if (MousePointer.boxSelect)
            {
                boxType = SelectionTypes.Hover;
                if (MousePointer.GetMode() == MouseModes.Attack || MousePointer.GetMode() == MouseModes.AttackTurrets)
                {
                    if (ShipSelection.selectedShips.Count > 0)
                    {
                        boxType = SelectionTypes.Attack;
                    }
                }
                
                if (MousePointer.GetMode() == MouseModes.Focus)
                {
                    boxType = SelectionTypes.Focus;
                }

                // The box type decides which factions the box picks up: the local player only for
                // Hover, the local player's enemies for Attack, and every faction for Focus.
                // Repair and Guard boxes therefore collect only the player's own ships.
                List<Faction> hoverFactions = null;
                
                if (boxType == SelectionTypes.Hover)
                {
                    hoverFactions = new List<Faction> {state.factionStates.localPlayerFaction};
                }
                else if (boxType == SelectionTypes.Attack)
                {
                    hoverFactions = state.factionStates.factionDataCollection.getEnemies(state.factionStates.localPlayerFaction);
                }
                else if (boxType == SelectionTypes.Focus)
                {
                    hoverFactions = state.factionStates.factionDataCollection.factions;
                }

                // getBoxItems uses the sorted corners that were computed at the end of the
                // previous call. The box-release block below reads the lists stored here in the
                // same call.
                ShipSelection.pointerItemsOps = ShipSelection.getBoxItems(MousePointer.movementStartCorrected, MousePointer.movementEndCorrected, hoverFactions);
                ShipSelection.pointerItems = ShipSelection.pointerItemsOps.Select(x => x.gameObject).ToList();
                ShipSelection.setOutline(ShipSelection.pointerItems, boxType);
            }

            // Modes that are held with a key stay active after the order if their key is still
            // held, so several boxes can be dragged in a row. boxSelect is cleared for every mode,
            // including modes that have no case here.
            if (MousePointer.boxSelect && GBInputManager.getUp("Select"))
            {
                //old selection mode
                //assume get component not null
                switch (MousePointer.GetMode())
                {
                    case MouseModes.Focus:
                        ShipSelection.cameraScript.setCameraFocus(ShipSelection.pointerItemsOps);
                        MousePointer.SetMode(MouseModes.Ready);
                        break;
                    case MouseModes.Attack:
                        if (ShipSelection.selectedShips.Count > 0)
                        {
                            ShipSelection.giveOrders(ShipSelection.pointerItems, Job.Attack,
                                GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                        }

                        if (!GBInputManager.get("OrderAttack"))
                        {
                            MousePointer.SetMode(MouseModes.Ready);
                        }

                        break;
                    case MouseModes.AttackTurrets:
                        if (ShipSelection.selectedShips.Count > 0)
                        {
                            List<ITargettablePart> turrets = new List<ITargettablePart>();
                            // Null entries are skipped, and the turrets of every boxed ship are
                            // gathered into one list for a single AttackPart order.
                            for (int i = 0; i < ShipSelection.pointerItemsOps.Count; i++)
                            {
                                if (ShipSelection.pointerItemsOps[i] != null)
                                {
                                    turrets.AddRange(ShipSelection.pointerItemsOps[i].assembler.getTurrets());
                                }    
                            }
                            
                            ShipSelection.givePartOrders(turrets, Job.AttackPart, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                        }

                        if (!GBInputManager.get("OrderAttackTurrets"))
                        {
                            MousePointer.SetMode(MouseModes.Ready);
                        }

                        break;
                    case MouseModes.Repair:
                        if (ShipSelection.selectedShips.Count > 0)
                        {
                            ShipSelection.giveShipRepairOrders(ShipSelection.pointerItems, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                        }

                        if (!GBInputManager.get("OrderRepair"))
                        {
                            MousePointer.SetMode(MouseModes.Ready);
                        }

                        break;
                    case MouseModes.Guard:
                        if (ShipSelection.selectedShips.Count > 0)
                        {
                            ShipSelection.giveShipGuardOrders(ShipSelection.pointerItems, GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
                        }

                        if (!GBInputManager.get("OrderGuard"))
                        {
                            MousePointer.SetMode(MouseModes.Ready);
                        }

                        break;
                    case MouseModes.Ready:
                        ShipSelection.selected(ShipSelection.pointerItems, GBInputManager.get("SelectAdd"));
                        break;
                }

                //clear
                MousePointer.boxSelect = false;
            }
            

            // Called after the order handling, so the rotation flag that guarded this call's
            // GiveOrder release is cleared only now.
            checkCameraMovementControls();
            
            // Sorts each axis so that the start corner holds the minimum and the end corner the
            // maximum. For example, a drag from (300,50) to (100,200) gives a start of (100,50)
            // and an end of (300,200).
            if (MousePointer.movementStart.x < MousePointer.movementEnd.x)  
            {
                MousePointer.movementStartCorrected.x = MousePointer.movementStart.x;
                MousePointer.movementEndCorrected.x = MousePointer.movementEnd.x;
            }
            else
            {
                MousePointer.movementEndCorrected.x = MousePointer.movementStart.x;
                MousePointer.movementStartCorrected.x = MousePointer.movementEnd.x;
            }

            if (MousePointer.movementStart.y < MousePointer.movementEnd.y)
            {
                MousePointer.movementStartCorrected.y = MousePointer.movementStart.y;
                MousePointer.movementEndCorrected.y = MousePointer.movementEnd.y;
            }
            else
            {
                MousePointer.movementEndCorrected.y = MousePointer.movementStart.y;
                MousePointer.movementStartCorrected.y = MousePointer.movementEnd.y;
            }
            
            // Worked out last so that the next call's GiveOrder release and the Ready hover checks
            // see a hover mode matching the current pointer position.
            setMouseHoverState();
            
            // The command palette is updated only when the mode differs from the snapshot taken
            // before the drag handling.
            if (oldMouseMode != MousePointer.GetMode())
            {
                Service<SupervisorService>.GetInstance().events.FireCommandPaletteUpdate();
            }
        }

        /// <summary>
        /// Also used in photo mode. It turns held-button drags into rotation or strafe flags, fires
        /// a camera action event when each one ends, and copies both flags to the camera script.
        /// </summary>
        public void checkCameraMovementControls()
        {
            // Rotation starts once GiveOrder is held, the drag passes boundingBoxDistance, and the
            // pointer is not in MoveDirection, which keeps a direction drag from rotating the
            // camera.
            if (GBInputManager.get("GiveOrder") 
                && MousePointer.GetMode() != MouseModes.MoveDirection 
                && Vector3.Distance(MousePointer.movementStart, MousePointer.movementEnd) >
                GBInputManager.boundingBoxDistance) //input
            {
                rotationActive = true; //input
            }

            // The end point is updated on release. The Rotate action fires only if a rotation was
            // in progress, so a plain click raises no camera event.
            if (GBInputManager.getUp("GiveOrder")) //input
            {
                MousePointer.movementEnd = Input.mousePosition; //input
                if (rotationActive)
                {
                    rotationActive = false;
                    Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.Rotate);
                }
            }

            //vertical strafe -- force cancellation if rotating camera
            if (GBInputManager.get("ScrollVertical2") &&
                Vector3.Distance(MousePointer.movementStart, MousePointer.movementEnd) >
                GBInputManager.boundingBoxDistance && !rotationActive)
            {
                verticalScrollActive = true;
            }

            if (GBInputManager.getUp("ScrollVertical2"))
            {
                MousePointer.movementEnd = Input.mousePosition;
                if (verticalScrollActive)
                {
                    verticalScrollActive = false;
                    Service<SupervisorService>.GetInstance().events.FireCameraAction(null, CameraActionType.VerticalStrafe);
                }
            }

            // The flags are copied only when a camera script exists. Without one, the internal
            // flags are still kept up to date.
            if (ShipSelection.cameraScript != null)
            {
                if (rotationActive)
                {
                    ShipSelection.cameraScript.rotationOn = true;
                }
                else
                {
                    ShipSelection.cameraScript.rotationOn = false;
                }

                if (verticalScrollActive)
                {
                    ShipSelection.cameraScript.verticalMoveOn = true;
                }
                else
                {
                    ShipSelection.cameraScript.verticalMoveOn = false;
                }
            }
        }

        /// <summary>
        /// Reads the order types of the first entry in ShipSelection.selectedAbilityTracker, which
        /// must not be empty. Attack outranks repair, and repair outranks capture. For example, an
        /// ability listing both Attack and Capture gives Attack.
        /// </summary>
        public static MouseModes getMousePointerForAbility(AbilityData ability, bool forPointerItem)
        {
            // Needed only for the local player faction used in the capture check.
            GameState.State gameState = Service<SupervisorService>.GetInstance().match.state;
            
            MouseModes mode = MouseModes.Ready;

            // With forPointerItem set, each mode also needs a selectable hovered ship, and Capture
            // also needs a ship not owned by the local player. With no hovered ship the result
            // stays Ready.
            if (forPointerItem && (ShipSelection.getPointerItemOps() != null))
            {
                if ((ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.Attack) || 
                    ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.AttackPart)) &&
                    ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable)
                {
                    mode = MouseModes.Attack;
                }
                else if ((ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.RepairHull) ||
                         ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.RepairPart)) &&
                         ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable)
                {
                    mode = MouseModes.Repair;
                }
                else if (ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.Capture) &&
                         ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable &&
                         ShipSelection.getPointerItemOps().databaseShip.shipStock.getFaction() != gameState.factionStates.localPlayerFaction)
                {
                    mode = MouseModes.Capture;
                }
            }
            else if(forPointerItem == false)
            {

                // Without a pointer item the same priority is applied to the ability's order types
                // alone, with no checks on a target.
                if (ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.Attack) || 
                    ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.AttackPart))
                {
                    mode = MouseModes.Attack;
                }
                else if (ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.RepairHull) ||
                         ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.RepairPart))
                {
                    mode = MouseModes.Repair;
                }
                else if (ShipSelection.selectedAbilityTracker[0].ability.orderType.Contains(Job.Capture))
                {
                    mode = MouseModes.Capture;
                }
            }

            return mode;
        }

        /// <summary>
        /// Reads only the static MousePointer state. MoveVertical counts here even though the
        /// GiveOrder switch above has no case for it.
        /// </summary>
        public bool CursorIsDoingMoveOrder()
        {
            return MousePointer.GetMode() == MouseModes.Move || 
                   MousePointer.GetMode() == MouseModes.MoveVertical || 
                   MousePointer.GetMode() == MouseModes.MoveDirection;
        }

        /// <summary>
        /// Resets the hover mode to Ready and works it out again only while the pointer is Ready.
        /// The first matching rule wins, in this order: enemy ability, wormhole, capture, mine,
        /// attack, repair, dock, move.
        /// </summary>
        private void setMouseHoverState()
        {
            MousePointer.mouseHoverMode = MouseModes.Ready;
            if (MousePointer.GetMode() == MouseModes.Ready)
            {
                // A tracked ability aimed at enemies replaces the ordinary hover rules, even when
                // no ships are selected.
                if (ShipSelection.selectedAbilityTracker.Count > 0 && ShipSelection.selectedAbilityTracker[0].ability.appliesTo == AbilityData.AppliesTo.Enemy)
                {
                    //handle abilities pretty much like regular orders
                    MousePointer.mouseHoverMode = getMousePointerForAbility(ShipSelection.selectedAbilityTracker[0].ability, true);
                }
                else if (ShipSelection.selectedShips.Count > 0 && ShipSelection.getPointerItemOps())
                {
                    //not on a mission - mission gross condition
                    if (ShipSelection.getPointerItemOps().databaseShip.shipData.isJumpGate &&
                        ShipSelection.getPointerItemOps().jumpsTo != null &&
                        (mapController.currentMission != null &&
                         mapController.currentMission.enterableWormholes.Contains(ShipSelection.getPointerItemOps().jumpsTo)
                         || (mapController.currentMission == null || ShipSelection.getPointerItemOps().jumpsTo.isUsable)) &&
                        (mapController.currentMission == null || 
                         mapController.currentMission.missionData.wormholeExitAvailable))
                    {
                        MousePointer.mouseHoverMode = MouseModes.Wormhole;
                    }
                    else if (ShipSelection.getPointerItemOps().databaseShip.shipStock.getFaction() != state.factionStates.localPlayerFaction &&
                             ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable &&
                             ShipSelection.getPointerItemOps().surfaceDock.getAirlock(SurfaceDockPoint.PointType.Pad) != null && 
                             ShipSelection.getPointerItemOps().databaseShip.shipStock.commandDockingMode != CommandDockingModes.None && ShipSelection.canCapture() && ShipSelection.canGiveOrders())
                    {
                        MousePointer.mouseHoverMode = MouseModes.Capture;
                    }
                    else if (ShipSelection.getPointerItemOps().shipData.canBeMined && ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable && ShipSelection.canMine() && ShipSelection.canGiveOrders())
                    {
                        MousePointer.mouseHoverMode = MouseModes.Mine;
                    }
                    else if (state.factionStates.localPlayerFaction.hasEnemy(ShipSelection.getPointerItemOps().databaseShip.shipStock.getFaction().factionId) &&
                             ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable &&
                             ShipSelection.canGiveOrders() &&
                             ShipSelection.canAttack())
                    {
                        MousePointer.mouseHoverMode = MouseModes.Attack;
                    }
                    else if (ShipSelection.getPointerItemOps().databaseShip.shipStock.getFaction() == state.factionStates.localPlayerFaction &&
                             (!ShipSelection.getPointerItemOps().databaseShip.shipStock.isHullRepaired() ||
                              !ShipSelection.getPointerItemOps().databaseShip.shipStock.arePartsRepaired() ||
                              ( ShipSelection.getPointerItemPart() != null && ShipSelection.getPointerItemPart().getHullObject() != null && !ShipSelection.getPointerItemPart().getHullObject().stockHull.isHullRepaired())) &&
                             ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable &&
                             ShipSelection.canGiveOrders() &&
                             ShipSelection.canRepair())
                    {
                        MousePointer.mouseHoverMode = MouseModes.Repair;
                    }
                    else if (ShipSelection.containsFightersAlliedWith(state.factionStates.localPlayerFaction) &&
                             ShipSelection.getPointerItemOps().databaseShip.shipStock.getFaction() == state.factionStates.localPlayerFaction &&
                             ShipSelection.getPointerItemOps().isCarrier()&&
                             ShipSelection.canGiveOrders())
                    {
                        MousePointer.mouseHoverMode = MouseModes.Dock;
                    }
                    else if (ShipSelection.getPointerItemOps().databaseShip.shipData.isSelectable)
                    {
                        //selectable means it has positional orders
                        //check if we're inside selection box
                        if (ShipSelection.areSelected(new List<GameObject> { ShipSelection.getPointerItemOps().gameObject }) == 0 &&
                            ShipSelection.canGiveOrders())
                        {
                            MousePointer.mouseHoverMode = MouseModes.Move;
                        }
                    }
                }
            } 
        }

    }
}
