/*
 * Keeps the tactical view's ship selection as static state and turns player input into selection
 * changes, outlines, hover tracking and orders. selectedShips is the primary list.
 * updateSelectionLists derives selectedShipOps and the local-player subset from it, then fires
 * selection events, and most query and order methods read those derived lists. update prunes
 * destroyed or null ships, recomputes the average position and mouse-plane hits, resets temporary
 * outlines to the selection highlight, and refreshes the hovered ship and part through
 * setPointerItems. init must run first, because it builds the mouse planes, the order line group
 * and the ten selection groups that the group methods index.
 */
using JALNERO.Core;
using JALNERO.Core.Tactical;
using Formations = JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.TacticalAI;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Starmap;
using JALNERO.UI.Common;
using JALNERO.UI.Utility.Line;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core
{
    /// <summary>
    /// Every member is static, so there is one selection shared by every caller. init rebuilds the
    /// planes, the line group and the selection groups, but it does not clear selectedShips.
    /// </summary>
    public class ShipSelection
    {
        /// <summary>
        /// init looks this up on the main camera. GetOnScreen reads its Camera, so selecting by
        /// matching hull needs init to have run while a main camera existed.
        /// </summary>
        public static CameraPosition cameraScript;

        /// <summary>
        /// Primary selection list. After changing it, call updateSelectionLists (or go through
        /// selected) so the derived ops lists and the UI events stay in step with it.
        /// </summary>
        public static List<GameObject> selectedShips = new List<GameObject>();
        /// <summary>
        /// updateSelectionLists rebuilds this from selectedShips in the same order. It includes
        /// ships of every faction, so display queries and turret controls read it, while most
        /// orders use the player list.
        /// </summary>
        public static List<OperationsControl> selectedShipOps = new List<OperationsControl>();
        /// <summary>
        /// Subset of selectedShipOps whose stock faction is the match's local player faction.
        /// Orders, AI settings and the button checks read this list, so commands reach only the
        /// local player's ships.
        /// </summary>
        public static List<OperationsControl> selectedShipOpsPlayer = new List<OperationsControl>();
        /// <summary>
        /// selected(List&lt;AbilityTracker&gt;) replaces this, and every ship selection clears it.
        /// While it holds entries, giveOrders keeps selected ships as valid targets.
        /// </summary>
        public static List<AbilityTracker> selectedAbilityTracker = new List<AbilityTracker>();

        /// <summary>
        /// Ships and parts that setOutlineSingle or setOutlineSinglePart gave a temporary outline.
        /// update turns all of them off and clears the list, so such outlines last only until the
        /// next update.
        /// </summary>
        private static List<IHighlightable> tempOutlinedItems = new List<IHighlightable>();
        /// <summary>
        /// Mean world position of selectedShips, written by updateSelectionPositions. It stays at
        /// the origin when nothing is selected.
        /// </summary>
        public static Vector3 averageSelectionPosition = Vector3.zero;
        /// <summary>
        /// Point where the mouse ray meets the horizontal plane y = 0. It keeps its last value when
        /// the ray misses or when the command UI has the mouse.
        /// </summary>
        public static Vector3 mousePlaneIntersect = Vector3.zero;
        /// <summary>
        /// Point where the mouse ray meets the vertical plane z = 0. It follows the same update
        /// rules as mousePlaneIntersect.
        /// </summary>
        public static Vector3 mouseYPlaneIntersect = Vector3.zero;
        public static Vector3 moveOrderPosition = Vector3.zero;
        public static Vector3 moveOrderDirection = Vector3.zero;
        /// <summary>
        /// The hovered ship object and its OperationsControl, set by setPointerItems. The previous
        /// pair is kept so the ship UI manager can be told which ship the mouse left.
        /// </summary>
        private static GameObject pointerItem = null;
        private static OperationsControl pointerItemOps = null;
        /// <summary>
        /// The hovered targetable part. It is looked up only for world hits closer than 500 units
        /// and is cleared whenever the pointer is over the GUI.
        /// </summary>
        private static ITargettablePart pointerItemPart = null;
        private static GameObject previousPointerItem = null;
        private static OperationsControl previousPointerItemOps = null;
        public static List<OperationsControl> pointerItemsOps;
        public static List<GameObject> pointerItems;
        public static GBInput.GBInputManager inputManager;
        public static Plane mousePlane;
        public static Plane mouseYPlane;
        private static List<Stances> stancesList = null;
        /// <summary>
        /// -1 marks the mask as not yet built. getSelectionMask fills it on first use and returns
        /// the cached value after that.
        /// </summary>
        private static int layerMaskSelection = -1;
        /// <summary>
        /// Ship stocks under the UI buttons the mouse is over. setPointerItems reads only the first
        /// entry, and only while the pointer is over the GUI.
        /// </summary>
        public static List<GameState.Stock.ShipStock> overButton = new List<GameState.Stock.ShipStock>();

        /// <summary>
        /// init creates this only when the game UI panel exists, so it can be null.
        /// </summary>
        public static JALNERO.UI.Utility.Line.LineGroup lines;
        /// <summary>
        /// Scratch state for update: the number of ships that left the selection in this call, and
        /// the destroyed ships to remove. update resets both at its start.
        /// </summary>
        private static int selectedRemoveCount = 0;
        private static List<OperationsControl> shipsToDeselect = new List<OperationsControl>();
        private static OperationsControl selectedShipOpsCurrent;

        //Selection Groups
        public static Dictionary<int, List<OperationsControl>> selectionGroups;

        // Control Button Status Markers
        public enum ButtonStatus
        {
            /// <summary>
            /// Off means no selected ship has the setting, Half means some do, and On means all do.
            /// The getters also return On for an empty selection, because both counters stay at
            /// zero.
            /// </summary>
            Off,
            Half,
            On
        }

        //Button Values
        public static void setHull(int percent, bool includeParts = false)
        {
            // Converts the whole-number percentage to a fraction. For example, 25 gives 0.25, so a
            // ship with 800 max hull is set to 200. Nothing clamps the value here, so 150 asks
            // setHull for 1.5 times the maximum.
            float percentCalc = percent / 100.0f;

            // Applies to every selected ship, including ships that the local player does not own.
            for (var i = 0; i < selectedShipOps.Count; ++i)
            {
                // Without parts, only the ship stock's own hull is set.
                if (includeParts == false)
                {
                    selectedShipOps[i].databaseShip.shipStock.setHull(selectedShipOps[i].databaseShip.shipStock.getMaxHull() * percentCalc);
                }
                else
                {
                    // With parts, every IHasHull under the ship gets the same fraction of its own
                    // maximum. This includes one on the ship object itself, because
                    // GetComponentsInChildren also searches that object.
                    IHasHull[] hullablesInChildren = selectedShipOps[i].GetComponentsInChildren<IHasHull>();

                    foreach (IHasHull hullable in hullablesInChildren)
                    {
                        Hull h = hullable.getHullObject();
                        h.stockHull.setHull(h.getMaxHull() * percentCalc);
                    }
                }
            }
        }

        public static void setFaction(int factionId, bool isCapture = false)
        {
            // Looks the faction up by id in the campaign's faction data.
            var faction = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.campaignPackage.factionData.getById(factionId);

            // An id with no matching faction leaves the selection unchanged. Otherwise every
            // selected ship of any owner is switched, with isCapture passed through.
            if (faction != null)
            {
                for (var i = 0; i < selectedShipOps.Count; ++i)
                {
                    selectedShipOps[i].iff.setFaction(faction, true, true, isCapture);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one selected player ship allows new orders; an empty player
        /// selection gives false. The loop does not stop early. canRepair, canAttack and
        /// HasMixedWeaponRanges below use the same any-of pattern with a different stock check.
        /// </summary>
        public static bool canGiveOrders()
        {
            if (selectedShipOpsPlayer.Count > 0)
            {
                bool isGoodToGo = false;

                for (var i = 0; i < selectedShipOpsPlayer.Count; ++i)
                {
                    if (selectedShipOpsPlayer[i].databaseShip.shipStock.allowNewOrders) isGoodToGo = true;
                }

                return isGoodToGo;
            }

            return false;
        }

        public static bool canRepair()
        {
            if (selectedShipOpsPlayer.Count > 0)
            {
                bool isGoodToGo = false;

                for (var i = 0; i < selectedShipOpsPlayer.Count; ++i)
                {
                    if (selectedShipOpsPlayer[i].databaseShip.shipStock.canRepair()) isGoodToGo = true;
                }

                return isGoodToGo;
            }

            return false;
        }

        public static bool canAttack()
        {
            if (selectedShipOpsPlayer.Count > 0)
            {
                bool isGoodToGo = false;

                for (var i = 0; i < selectedShipOpsPlayer.Count; ++i)
                {
                    if (selectedShipOpsPlayer[i].databaseShip.shipStock.canAttack()) isGoodToGo = true;
                }

                return isGoodToGo;
            }

            return false;
        }

        /// <summary>
        /// Returns true when any one selected player ship reports mixed weapon ranges on its own.
        /// Ranges are not compared across ships.
        /// </summary>
        public static bool HasMixedWeaponRanges()
        {
            if (selectedShipOpsPlayer.Count > 0)
            {
                bool isGoodToGo = false;

                for (var i = 0; i < selectedShipOpsPlayer.Count; ++i)
                {
                    if (selectedShipOpsPlayer[i].databaseShip.shipStock.HasMixedWeaponRanges()) isGoodToGo = true;
                }

                return isGoodToGo;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds both ops lists from selectedShips and keeps its order. Every entry must still
        /// carry an OperationsControl, because the faction check reads through ops. update removes
        /// null objects before it calls this.
        /// </summary>
        private static void updateSelectionLists()
        {
            selectedShipOps.Clear();
            selectedShipOpsPlayer.Clear();

            for (var i = 0; i < selectedShips.Count; ++i)
            {
                OperationsControl ops = selectedShips[i].GetComponent<OperationsControl>();
                selectedShipOps.Add(ops);

                // A ship counts as the player's only while its stock faction equals the local
                // player faction. A ship whose faction changes therefore moves between lists only
                // on the next rebuild.
                if (ops.databaseShip.shipStock.getFaction() == Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
                {
                    selectedShipOpsPlayer.Add(ops);
                }
            }

            // Both events fire after the lists are rebuilt, so listeners see the new selection.
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireSelectionChange();
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireCommandPaletteUpdate();
        }


        public static void init()
        {
            if (GameManager.mainCamera != null)
            {
                cameraScript = GameManager.mainCamera.GetComponent<CameraPosition>();
            }

            // mousePlane is the horizontal plane through the origin with its normal pointing up.
            // mouseYPlane is the vertical plane z = 0 with its normal pointing forward.
            // updateSelectionPositions intersects the mouse ray with both.
            mousePlane = new Plane(Vector3.up, Vector3.zero);
            mouseYPlane = new Plane(Vector3.forward, Vector3.zero);

            if (GameManager.gameUIPanel != null)
            {
                // Needs the main camera as well as the UI panel. The cast throws if the panel's
                // transform is not a RectTransform.
                lines = new LineGroup((RectTransform)GameManager.gameUIPanel.transform, "Selection/Order Lines", GameManager.mainCamera.GetComponent<Camera>());
            }

            // Keys 1 to 10 exist after this, which is why the group methods index the dictionary
            // without checking. Any other index throws KeyNotFoundException.
            selectionGroups = new Dictionary<int, List<OperationsControl>>();
            for (var i = 1; i < 11; ++i)
            {
                selectionGroups.Add(i, new List<OperationsControl>());
            }
        }

        /// <summary>
        /// Replaces group index with the current player selection. First, every selected player
        /// ship is removed from all ten groups, so reassigning ships moves them instead of listing
        /// them twice. For example, if A is in group 3 and is assigned to 5, it leaves 3. Then only
        /// ships for which isAssignedToOwn(Squadron) is true are stored; selected can add the rest
        /// of each squadron when the group is chosen again.
        /// </summary>
        public static void assignSelectionGroup(int index)
        {
            selectionGroups[index].Clear();

            for (var i = 1; i < 11; ++i)
            {
                for (var x = 0; x < selectedShipOpsPlayer.Count; ++x)
                {
                    selectionGroups[i].Remove(selectedShipOpsPlayer[x]);
                }
            }

            for (var x = 0; x < selectedShipOpsPlayer.Count; ++x)
            {
                if (selectedShipOpsPlayer[x].formationNode.isAssignedToOwn(Formations.FormationType.Squadron))
                {
                    selectionGroups[index].Add(selectedShipOpsPlayer[x]);
                }
            }

            Debug.Log("Group " + index + " assigned");
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireSelectionGroupChange();
        }



        public static void selectSelectionGroup(int index)
        {
            // Ships destroyed in the engine compare equal to null and are pruned before selecting.
            // selected then also drops ships whose stock is destroyed, and it replaces the current
            // selection because additive mode is off.
            selectionGroups[index].RemoveAll(item => item == null);
            selected(selectionGroups[index]);
            Debug.Log("Group " + index + " selected");
        }

        public static List<OperationsControl> getSelectionGroup(int index)
        {
            // Prunes destroyed entries the same way. The returned list is the stored group itself,
            // not a copy, so any change the caller makes alters the group.
            selectionGroups[index].RemoveAll(item => item == null);
            return selectionGroups[index];
        }

        /// <summary>
        /// Returns the lowest group number from 1 to 10 that holds ops, or -1 when ops is in none.
        /// </summary>
        public static int findSelectionGroup(OperationsControl ops)
        {
            for (int i = 1; i < 11; ++i)
            {
                if (selectionGroups[i].Contains(ops))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Restores groups from saved data by resolving each saved ref name back to a live ship. An
        /// entry whose ships list is null leaves its group as it was. Names that no longer resolve,
        /// or that resolve to a stock with no OperationsControl, are skipped. A saved id outside 1
        /// to 10 throws, because the dictionary only has those keys.
        /// </summary>
        public static void importSelectionGroups(List<JALNERO.Core.Data.GameState.StateData.TacticalStateData.SelectionGroupStateData> sgsd)
        {
            GameState.Stock.ShipStock shipS = null;
            OperationsControl ops = null;

            for (var x = 0; x < sgsd.Count; ++x)
            {
                if (sgsd[x].ships != null)
                {
                    selectionGroups[sgsd[x].id].Clear();

                    for (var i = 0; i < sgsd[x].ships.Count; ++i)
                    {
                        shipS = GameState.Stock.ShipStock.findByRefName(sgsd[x].ships[i]);

                        if (shipS != null)
                        {
                            ops = shipS.ops;

                            if (ops != null)
                            {
                                selectionGroups[sgsd[x].id].Add(ops);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes every group, empty ones included, as lists of ship ref names.
        /// importSelectionGroups can read this back.
        /// </summary>
        public static List<JALNERO.Core.Data.GameState.StateData.TacticalStateData.SelectionGroupStateData> exportSelectionGroups()
        {
            List<JALNERO.Core.Data.GameState.StateData.TacticalStateData.SelectionGroupStateData> sgsd = new List<JALNERO.Core.Data.GameState.StateData.TacticalStateData.SelectionGroupStateData>();

            JALNERO.Core.Data.GameState.StateData.TacticalStateData.SelectionGroupStateData stateData;
            foreach (KeyValuePair<int, List<OperationsControl>> sg in selectionGroups)
            {
                stateData = new JALNERO.Core.Data.GameState.StateData.TacticalStateData.SelectionGroupStateData();
                stateData.id = sg.Key;

                for (var i = 0; i < sg.Value.Count; ++i)
                {
                    stateData.ships.Add(sg.Value[i].databaseShip.shipStock.refName);
                }

                sgsd.Add(stateData);
            }

            return sgsd;
        }

        /// <summary>
        /// Removes the active members' game objects from selectedShips and rebuilds the derived
        /// lists. Members with any other status are left where they are.
        /// </summary>
        public static void deselectSquadron(JALNERO.Core.Tactical.Ship.Squadron squadron)
        {
            // Deselect the units
            for (var i = 0; i < squadron.members.Count; ++i)
            {
                var m = squadron.members[i];

                if (m.getStatus() == GameState.Stock.StockItemStatus.Active)
                {
                    selectedShips.Remove(m.createdGameObject);
                }
            }

            updateSelectionLists();
        }

        /// <summary>
        /// Stores a copy of the trackers, so later changes to the caller's list do not alter the
        /// selection.
        /// </summary>
        public static void selected(List<AbilityTracker> abilityTrackers)
        {
            selectedAbilityTracker = new List<AbilityTracker>(abilityTrackers);
        }

        /// <summary>
        /// Converts ships to their game objects, drops those whose stock is destroyed, and hands
        /// the rest to the GameObject overload.
        /// </summary>
        public static void selected(List<OperationsControl> items, bool additiveMode = false)
        {
            List<GameObject> h = new List<GameObject>();

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].databaseShip.shipStock.isDestroyed() == false)
                {
                    h.Add(items[i].gameObject);
                }
            }

            selected(h, additiveMode);
        }

        /// <summary>
        /// Does the same for ship stocks, and also skips stocks that have no spawned
        /// OperationsControl.
        /// </summary>
        public static void selected(List<GameState.Stock.ShipStock> items, bool additiveMode = false)
        {
            List<GameObject> h = new List<GameObject>();

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].ops != null && items[i].isDestroyed() == false)
                {
                    h.Add(items[i].ops.gameObject);
                }
            }

            selected(h, additiveMode);
        }

        /// <summary>
        /// Central selection path. It filters the candidates, turns off the old highlights,
        /// replaces or extends selectedShips, expands squadrons, refreshes the fighter modes of
        /// carriers, rebuilds the derived lists and highlights the result.
        /// </summary>
        public static void selected(List<GameObject> items, bool additiveMode = false)
        {
            selectedAbilityTracker.Clear();
            List<OperationsControl> carriers = new List<OperationsControl>();
            List<OperationsControl> newSelections = new List<OperationsControl>();

            for (int i = 0; i < items.Count; ++i)
            {
                OperationsControl ops = items[i].GetComponent<OperationsControl>();

                // A candidate must carry OperationsControl, be marked selectable in its ship data,
                // and not be destroyed.
                if (ops != null && ops.databaseShip.shipData.isSelectable && ops.databaseShip.shipStock.isDestroyed() == false)
                {
                    // A ship in a squadron stock passes only once that squadron is launched. Ships
                    // with no squadron always pass.
                    if ((ops.databaseShip.shipStock.squadron != null && ops.databaseShip.shipStock.squadron.isLaunched()) || ops.databaseShip.shipStock.squadron == null)
                    {
                        newSelections.Add(ops);
                    }
                }
            }

            // Old highlights go off before the list changes, because only the rebuilt
            // selectedShipOps get highlightOn afterwards.
            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                selectedShipOps[i].highlightOff();
            }

            if (additiveMode == false)
            {
                // Non-additive mode starts from a fresh empty list. Additive mode keeps the
                // current ships and adds to them.
                selectedShips = new List<GameObject>();
            }

            if (newSelections.Count > 0)
            {
                // Auto-select the other members of each selected ship's squadron
                List<OperationsControl> childFighterOpsToAdd = new List<OperationsControl>();

                // Adds the other ships of each candidate's squadron formation. For example,
                // clicking A in a squadron of A, B and C adds B and C, so newSelections ends with
                // three ships. This applies to launched squadron stocks, and to ships with no
                // squadron stock whose squadron formation has ships.
                for (var i = 0; i < newSelections.Count; ++i)
                {
                    if ((newSelections[i].databaseShip.shipStock.squadron != null && newSelections[i].databaseShip.shipStock.squadron.isLaunched()) || (newSelections[i].databaseShip.shipStock.squadron == null && newSelections[i].formationNode.getAssignedFormation(Formations.FormationType.Squadron).ships.Count > 0))
                    {
                        List<OperationsControl> thisSquadronsShips = newSelections[i].formationNode.getAssignedFormation(Formations.FormationType.Squadron).ships;

                        for (var s = 0; s < thisSquadronsShips.Count; ++s)
                        {
                            if (!newSelections.Contains(thisSquadronsShips[s]))
                            {
                                childFighterOpsToAdd.Add(thisSquadronsShips[s]);
                            }
                        }
                    }
                }

                for (var i = 0; i < childFighterOpsToAdd.Count; ++i)
                {
                    newSelections.Add(childFighterOpsToAdd[i]);
                }

                // Two or more ships are all added. A single ship toggles: in additive mode,
                // clicking an already selected ship removes it and turns its highlight off. In
                // non-additive mode the list was just emptied, so the single ship is added.
                if (newSelections.Count > 1)
                {
                    for (int i = 0; i < newSelections.Count; ++i)
                    {
                        selectedShips.Add(newSelections[i].gameObject);
                    }
                }
                else if (newSelections.Count == 1)
                {

                    if (selectedShips.Contains(newSelections[0].gameObject))
                    {
                        selectedShips.Remove(newSelections[0].gameObject);
                        newSelections[0].highlightOff();
                    }
                    else
                    {
                        selectedShips.Add(newSelections[0].gameObject);
                    }
                }

                // Collects each distinct carrier that the new ships were launched from, and each
                // carrier then runs carrierFighterModes.
                if (newSelections.Count > 1)
                {
                    for (int i = 0; i < newSelections.Count; ++i)
                    {
                        if (newSelections[i].launchedFrom != null && !carriers.Contains(newSelections[i].launchedFrom))
                        {
                            carriers.Add(newSelections[i].launchedFrom);
                        }
                    }
                }
                else if (newSelections.Count == 1)
                {
                    if (newSelections[0].launchedFrom != null)
                    {
                        carriers.Add(newSelections[0].launchedFrom);
                    }
                }
            }

            // Sort out carrier fighter modes
            if (carriers.Count > 0)
            {
                foreach (OperationsControl carrier in carriers)
                {
                    carrier.carrierFighterModes();
                }
            }

            // Rebuilding here, before highlighting, means highlightOn reaches exactly the ships
            // now in selectedShips, including ships kept from an additive selection.
            updateSelectionLists();

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                selectedShipOps[i].highlightOn(getOutlineColor(SelectionTypes.Select));
            }

            // The event carries this call's filtered candidates plus their added squadron members,
            // not the whole selection.
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireShipsSelected(newSelections);
        }

        /// <summary>
        /// Counts how many currently selected objects appear in items. For example, a selection of
        /// A, B and C with items B, C and D gives 2.
        /// </summary>
        public static int areSelected(List<GameObject> items)
        {
            int r = 0;

            foreach (GameObject go in selectedShips)
            {
                if (items.Contains(go)) r += 1;
            }

            return r;
        }
        /// <summary>
        /// Does the same for ops, checked against selectedShipOps.
        /// </summary>
        public static int areSelected(List<OperationsControl> items)
        {
            int r = 0;

            foreach (OperationsControl go in selectedShipOps)
            {
                if (items.Contains(go)) r += 1;
            }

            return r;
        }

        private static Vector3 currentPositionAverage = Vector3.zero;

        /// <summary>
        /// Averages the selected ships' positions. Division happens only with two or more ships,
        /// because with one ship the sum already is its position, and with none the average stays
        /// at the origin. For example, ships at x 0 and x 10 give x 5.
        /// </summary>
        private static void updateSelectionPositions()
        {
            currentPositionAverage = Vector3.zero;

            for (int i = 0; i < selectedShips.Count; ++i)
            {
                currentPositionAverage += selectedShips[i].transform.position;
            }

            if (selectedShips.Count > 1)
            {
                currentPositionAverage /= (float)selectedShips.Count;
            }

            averageSelectionPosition = currentPositionAverage;

            // The plane hits update only while the command UI is not using the mouse and a camera
            // tagged as main exists. Otherwise the previous intersections stay.
            if (JALNERO.Core.Tactical.UI.CommandUI.CommandUIController.mouseBusy == false && Camera.main != null)
            {
                mousePositionRay = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));

                mouseRayDistance = 0;

                // Raycast returns false when the ray is parallel to the plane or the plane lies
                // behind it, and the stored intersect is then left unchanged.
                if (mousePlane.Raycast(mousePositionRay, out mouseRayDistance))
                {
                    mousePlaneIntersect = mousePositionRay.GetPoint(mouseRayDistance);
                }

                if (mouseYPlane.Raycast(mousePositionRay, out mouseRayDistance))
                {
                    mouseYPlaneIntersect = mousePositionRay.GetPoint(mouseRayDistance);
                }
            }
        }

        private static Ray mousePositionRay;
        private static float mouseRayDistance = 0;

        public static LayerMask getSelectionMask()
        {
            // Builds the mask for the Default and MouseOver layers once and keeps its int value.
            // LayerMask converts to and from int.
            if (layerMaskSelection == -1) layerMaskSelection = LayerMask.GetMask("Default", "MouseOver");

            return layerMaskSelection;
        }

        /// <summary>
        /// Decides which ship the pointer hovers over and tells the ship UI manager. Over the GUI,
        /// the hovered ship comes from overButton. Otherwise it comes from a scene lookup under the
        /// mouse.
        /// </summary>
        public static void setPointerItems(bool editorMode = false)
        {
            if (GBInput.GBInputManager.isOverGUI)
            {
                // Only the first button entry counts, and only if its ship is spawned. A different
                // ship moves the current pair into the previous pair.
                if (overButton.Count > 0 && overButton[0].ops != null)
                {
                    if (overButton[0].ops != pointerItemOps)
                    {
                        previousPointerItem = pointerItem;
                        previousPointerItemOps = pointerItemOps;
                        pointerItem = overButton[0].ops.gameObject;
                        pointerItemOps = overButton[0].ops;
                    }
                }
                else if (pointerItemOps != null)
                {
                    previousPointerItem = pointerItem;
                    previousPointerItemOps = pointerItemOps;
                    pointerItem = null;
                    pointerItemOps = null;
                }

                // Parts are only hovered in the world, so the part is cleared while the pointer is
                // over the GUI.
                pointerItemPart = null;

                // In this branch, exit and enter notifications go out on every call while the
                // pointer is over the GUI, not only when the hovered ship changes. Exit goes to
                // whichever previous ship was last recorded.
                if (GameManager.shipUIManager != null)
                {
                    if (previousPointerItem != null)
                    {
                        GameManager.shipUIManager.mouseExit(previousPointerItemOps);
                    }

                    if (pointerItem != null)
                    {
                        GameManager.shipUIManager.mouseEnter(pointerItemOps);
                    }
                }
            }
            else
            {
                GameObject pointerTarget;
                float pointerRange;

                // Finds the object under the mouse on the selection layers, and its distance.
                PointerItem.find(Input.mousePosition, null, getSelectionMask(), out pointerTarget, out pointerRange);

                OperationsControl pointerTargetOps = null;
                GameObject hoveredItem = null;

                if (pointerTarget != null)
                {
                    // In play, a hit counts only if it sits under a ship with OperationsControl. A
                    // hit on anything else is treated as no hit.
                    if (editorMode == false)
                    {
                        pointerTargetOps = pointerTarget.GetComponentInParent<OperationsControl>();

                        if (pointerTargetOps == null)
                        {
                            hoveredItem = null;
                            pointerTarget = null;
                        }
                        else
                        {
                            hoveredItem = pointerTargetOps.gameObject;
                        }
                    }
                    else
                    {
                        // In editor mode, hits resolve to the unit prefab root instead.
                        // pointerTargetOps stays null here, so pointerItemOps is null in editor
                        // mode even when an item is hovered.
                        JALNERO.Export.UnitPrefab.UnitPrefabInfo unitPrefabInfo = pointerTarget.GetComponentInParent<JALNERO.Export.UnitPrefab.UnitPrefabInfo>();

                        if (unitPrefabInfo == null)
                        {
                            hoveredItem = null;
                            pointerTarget = null;
                        }
                        else
                        {
                            hoveredItem = unitPrefabInfo.gameObject;
                        }
                    }
                }

                // In the world branch, notifications fire only when the hovered object changes.
                // The old pair moves into the previous pair first.
                if (hoveredItem != pointerItem)
                {
                    previousPointerItem = pointerItem;
                    previousPointerItemOps = pointerItemOps;
                    pointerItem = hoveredItem;

                    if (pointerItem != null)
                    {
                        pointerItemOps = pointerTargetOps;
                    }
                    else
                    {
                        pointerItemOps = null;
                    }

                    if (GameManager.shipUIManager != null)
                    {
                        if (previousPointerItem != null)
                        {
                            GameManager.shipUIManager.mouseExit(previousPointerItemOps);
                        }

                        if (pointerItem != null)
                        {
                            GameManager.shipUIManager.mouseEnter(pointerItemOps);
                        }
                    }
                }

                // Parts are looked up only for hits nearer than 500. A farther hit leaves
                // pointerItemPart as it was.
                if (pointerTarget != null && pointerRange < 500)
                {
                    ITargettablePart p = PointerItem.findPart(pointerTarget);

                    if (p != null)
                    {
                        pointerItemPart = p;
                    }
                    else
                    {
                        pointerItemPart = null;
                    }
                }

                // No hit clears the whole pointer state. If a ship was hovered before, its exit
                // notification already went out above, because the null hoveredItem differed from
                // it.
                if (pointerTarget == null)
                {
                    pointerItem = null;
                    pointerItemOps = null;
                    pointerItemPart = null;
                }
            }
        }

        public static ITargettablePart getPointerItemPart()
        {
            return pointerItemPart;
        }

        public static GameObject getPointerItem()
        {
            return pointerItem;
        }

        public static OperationsControl getPointerItemOps()
        {
            return pointerItemOps;
        }

        /// <summary>
        /// Removes one ship from all three lists directly, without rebuilding them or firing
        /// selection events. update follows its calls with updateSelectionLists.
        /// </summary>
        public static void Deselect(OperationsControl ops)
        {
            selectedShipOps.Remove(ops);
            selectedShips.Remove(ops.gameObject);
            selectedShipOpsPlayer.Remove(ops);
        }

        /// <summary>
        /// Maintains the selection on each call, and the order of steps matters. Pruning comes
        /// before the rebuild, so updateSelectionLists works on live objects. Positions come from
        /// the pruned list. Temporary outlines are turned off before selection highlights are
        /// reapplied, so a ship that is both hovered and selected ends with the selection colour.
        /// </summary>
        public static void update()
        {
            selectedRemoveCount = 0;
            shipsToDeselect.Clear();

            // Destroyed ships are collected first and removed after the loop, because removing
            // inside the loop would shift the indices being walked.
            for (var i = 0; i < selectedShipOps.Count; ++i)
            {
                if (selectedShipOps[i].databaseShip.shipStock.isDestroyed())
                {
                    selectedRemoveCount++;
                    shipsToDeselect.Add(selectedShipOps[i]);
                }
            }

            for (var i = 0; i < shipsToDeselect.Count; ++i)
            {
                Deselect(shipsToDeselect[i]);
            }

            // RemoveAll with == null uses Unity's overloaded equality for GameObject and
            // OperationsControl, so objects already destroyed in the engine are removed too. Only
            // the count from selectedShips is added, because the ops lists are rebuilt from it.
            selectedRemoveCount += selectedShips.RemoveAll(item => item == null);
            selectedShipOps.RemoveAll(item => item == null);
            selectedShipOpsPlayer.RemoveAll(item => item == null);

            // Casting to Component makes the null check use Unity's equality. A plain interface
            // comparison would not catch destroyed objects.
            tempOutlinedItems.RemoveAll(item => (Component)item == null);

            // The derived lists and events are refreshed only if something left the selection.
            if (selectedRemoveCount > 0)
            {
                updateSelectionLists();
            }

            updateSelectionPositions();

            // De-select everything
            for (int i = 0; i < tempOutlinedItems.Count; ++i)
            {
                tempOutlinedItems[i].highlightOff();
            }

            // Re-select the chosen ships
            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                // Reapplies the selection colour to every selected ship, including ones whose
                // temporary outline was just turned off.
                selectedShipOpsCurrent = selectedShipOps[i];

                selectedShipOpsCurrent.highlightOn(getOutlineColor(SelectionTypes.Select));
            }

            // Because the list is cleared here, hover and order outlines must be set again after
            // each update to stay visible.
            tempOutlinedItems.Clear();

            // Pointer hover is refreshed last, always in non-editor mode.
            setPointerItems();
        }

        /// <summary>
        /// Outlines each object through its OperationsControl, so every object in the list must
        /// carry one.
        /// </summary>
        public static void setOutline(List<GameObject> pointerItems, SelectionTypes st)
        {
            for (int i = 0; i < pointerItems.Count; ++i)
            {
                setOutlineSingle(pointerItems[i].GetComponent<OperationsControl>(), st);
            }
        }

        /// <summary>
        /// Maps an outline type to a colour. Attack is red and Move is green, both opaque. Select
        /// is white at 0.35 alpha, Hover is white at 0.15, and HoverPart is yellow at 0.85. Any
        /// other type, including None, gets opaque white.
        /// </summary>
        private static Color getOutlineColor(SelectionTypes st)
        {
            Color col = Color.white;

            switch (st)
            {
                case SelectionTypes.Attack:
                    col = Color.red;
                    break;
                case SelectionTypes.Move:
                    col = Color.green;
                    break;
                case SelectionTypes.Select:
                    col = Color.white;
                    col.a = 0.35f;
                    break;
                case SelectionTypes.Hover:
                    col = Color.white;
                    col.a = 0.15f;
                    break;
                case SelectionTypes.HoverPart:
                    col = Color.yellow;
                    col.a = 0.85f;
                    break;
            }

            return col;
        }

        /// <summary>
        /// None turns the outline off and removes the ship from tempOutlinedItems. Any other type
        /// outlines the ship and records it, so update can turn the outline off again.
        /// </summary>
        public static void setOutlineSingle(OperationsControl ops, SelectionTypes st)
        {
            Color col = getOutlineColor(st);

            if (st == SelectionTypes.None)
            {
                ops.highlightOff();
                tempOutlinedItems.Remove(ops);
            }
            else
            {
                ops.highlightOn(col);

                tempOutlinedItems.Add(ops);
            }
        }

        /// <summary>
        /// Works like setOutlineSingle for a part. The part must also implement IHighlightable,
        /// because both branches cast to it.
        /// </summary>
        public static void setOutlineSinglePart(ITargettablePart part, SelectionTypes st)
        {
            Color col = getOutlineColor(st);

            if (st == SelectionTypes.None)
            {
                ((IHighlightable)part).highlightOff();
                tempOutlinedItems.Remove((IHighlightable)part);
            }
            else
            {
                ((IHighlightable)part).highlightOn(col);

                tempOutlinedItems.Add((IHighlightable)part);
            }
        }

        /// <summary>
        /// Returns ships of the given factions whose screen position lies in the box. start and end
        /// are screen coordinates. Callers pass ordered corners, start the lower-left and end the
        /// upper-right, so the box has no negative width or height.
        /// </summary>
        public static List<OperationsControl> getBoxItems(Vector3 start, Vector3 end, List<JALNERO.Core.Data.Faction> includeFactions)
        {
            GameObject g;
            List<OperationsControl> items = new List<OperationsControl>();
            OperationsControl itemOps;
            Vector3 sPos;
            // The rect takes its width and height from end minus start. For example, start (100,
            // 50) and end (300, 200) give a box 200 wide and 150 high.
            float sX = start.x, sY = start.y, wX = end.x - start.x, wY = end.y - start.y;
            Rect selectionBox = new Rect(sX, sY, wX, wY);

            List<OperationsControl> boxItems = new List<OperationsControl>();
            for (int i = 0; i < includeFactions.Count; ++i)
            {
                // The candidates are all ships of the listed factions, gathered before any screen
                // test.
                items.AddRange(IFFManager.getFactionOps(includeFactions[i]));
            }

            // Cache camera to use transform
            Transform ct = GameManager.mainCamera.transform;

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i] != null)
                {
                    g = items[i].gameObject;
                    itemOps = items[i];

                    // A positive z in camera space keeps only ships in front of the camera. Points
                    // behind it still project to screen coordinates that could fall inside the
                    // box.
                    if (itemOps.databaseShip.shipData.isSelectable && (ct.InverseTransformPoint(g.transform.position).z > 0f))
                    {
                        sPos = GameManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(g.transform.position);
                        // Rect.Contains with a Vector3 checks only x and y, so the depth of the
                        // screen point plays no part.
                        if (selectionBox.Contains(sPos))
                        {
                            boxItems.Add(itemOps);
                        }
                    }
                }
            }

            return boxItems;
        }

        /// <summary>
        /// Drops targets that are themselves selected, so ships are not ordered onto their own
        /// group. When ability trackers are selected, every target is kept.
        /// </summary>
        public static void giveOrders(List<GameObject> target, Job jobType, Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            List<GameObject> tgts = new List<GameObject>();

            // Remove selected ships from the target list
            for (int i = 0; i < target.Count; ++i)
            {
                if (!selectedShips.Contains(target[i]) || selectedAbilityTracker.Count > 0)
                {
                    tgts.Add(target[i]);
                }
            }

            // Only selected player ships for which isAssignedToOwn(Squadron) is true receive the
            // order.
            List<OperationsControl> squadronLeaders = selectedShipOpsPlayer.Where(x => x.formationNode.isAssignedToOwn(Formations.FormationType.Squadron)).ToList();

            Orders.giveOrders(squadronLeaders, tgts, jobType, queueMethod);

            // Fire Event - broadcasts the new order
            if (jobType == Job.Attack)
            {
                // Attack and Capture each have their own event. Every other job goes out as a
                // general order with its job type. All three events report the filtered ships and
                // targets.
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireAttackOrderGiven(squadronLeaders, tgts);
            }
            else if (jobType == Job.Capture) // Capture Targeting
            {
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireCaptureOrderGiven(squadronLeaders, tgts);
            }
            else // General Job
            {
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(squadronLeaders, tgts, jobType);
            }
        }

        /// <summary>
        /// Splits the selected player miners that own a squadron node. Those for which
        /// MustEndMining(null) is true get the nearest-dropoff order, and the rest get the
        /// mine-nearest order. Both calls run even when a list is empty.
        /// </summary>
        public static void giveMineNearestOrders(Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            List<OperationsControl> minersCancelling = new List<OperationsControl>();
            List<OperationsControl> squadronMiners = new List<OperationsControl>();

            for (var s = 0; s < selectedShipOpsPlayer.Count; ++s)
            {
                if (selectedShipOpsPlayer[s].databaseShip.shipData.canMine && selectedShipOpsPlayer[s].formationNode.isAssignedToOwn(Formations.FormationType.Squadron))
                {
                    if (selectedShipOpsPlayer[s].mining.MustEndMining(null))
                    {
                        minersCancelling.Add(selectedShipOpsPlayer[s]);
                    }
                    else
                    {
                        squadronMiners.Add(selectedShipOpsPlayer[s]);
                    }
                }
            }

            Orders.giveMineNearestOrder(squadronMiners, queueMethod);
            Orders.giveResourceDropoffNearestOrder(minersCancelling, queueMethod);
        }

        public static void giveShipRepairOrders(List<GameObject> target, Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            List<ITargettablePart> subTargets = null;

            for (int i = 0; i < target.Count; ++i)
            {
                // Selected ships are skipped as repair targets.
                if (!selectedShips.Contains(target[i]))
                {
                    // Parts whose hull object is not the target's own object count as separate
                    // repair targets, alongside the RepairHull order for the target itself.
                    ITargettablePart[] parts = target[i].GetComponentsInChildren<ITargettablePart>();
                    subTargets = new List<ITargettablePart>();

                    for (var z = 0; z < parts.Length; ++z)
                    {
                        Hull h = parts[z].getHullObject();

                        if (h != null && h.gameObject != target[i])
                        {
                            subTargets.Add(parts[z]);
                        }
                    }

                    // From the second target index on, orders are queued behind earlier ones
                    // instead of replacing them. The check uses i, so it switches even when target
                    // 0 was skipped for being selected.
                    if (i > 0)
                    {
                        queueMethod = Orders.QueueMethod.Add;
                    }

                    // A target with no separate parts gets no orders at all, not even the hull
                    // repair.
                    if (subTargets.Count > 0)
                    {
                        for (int ss = 0; ss < selectedShipOpsPlayer.Count; ++ss)
                        {
                            // Only give order to squadron members to prevent redundancy
                            if (selectedShipOpsPlayer[ss].formationNode.isAssignedToOwn(Formations.FormationType.Squadron))
                            {
                                Orders.giveOrders(new List<OperationsControl> { selectedShipOpsPlayer[ss] }, new List<GameObject> { target[i] }, Job.RepairHull, queueMethod);

                                if (subTargets.Count > 0)
                                {
                                    // After each ship, the part list rotates. For example, with
                                    // parts A, B and C and two ships, the first ship is given A,
                                    // B, C and the second B, C, A, so each ship starts on a
                                    // different part.
                                    Orders.givePartOrders(new List<OperationsControl> { selectedShipOpsPlayer[ss] }, subTargets, Job.RepairPart, Orders.QueueMethod.Add);

                                    // Shuffle this along the array
                                    ITargettablePart tg = subTargets[0];
                                    subTargets.RemoveAt(0);
                                    subTargets.Add(tg);
                                }
                            }
                        }
                    }
                }
            }

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOps, target, Job.RepairHull);

            // The part event reports the subTargets of the last target processed, with its
            // rotation applied.
            if (subTargets != null && subTargets.Count > 0)
            {
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOps, subTargets, Job.RepairPart);
            }

        }

        /// <summary>
        /// Guard orders go out per target index. Each ship that owns a squadron node guards the
        /// entry at that index of a rotating copy of the target list.
        /// </summary>
        public static void giveShipGuardOrders(List<GameObject> target, Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            List<GameObject> tgts = new List<GameObject>();

            // Remove selected ships from the target list
            for (int i = 0; i < target.Count; ++i)
            {
                if (!selectedShips.Contains(target[i]))
                {
                    tgts.Add(target[i]);
                }
            }

            // Traced with targets X and Y and ships S1 and S2. At i = 0, S1 guards X, the copy
            // rotates to Y, X, and S2 guards Y. At i = 1, a fresh copy X, Y gives S1 Y and, after
            // rotation, S2 X, both queued with Add.
            for (var i = 0; i < tgts.Count; ++i)
            {
                if (!selectedShips.Contains(tgts[i]))
                {
                    if (i > 0)
                    {
                        queueMethod = Orders.QueueMethod.Add;
                    }

                    List<GameObject> tgt = new List<GameObject>(tgts);

                    for (int ss = 0; ss < selectedShipOpsPlayer.Count; ++ss)
                    {
                        // Only give order to squadron members to prevent redundancy
                        if (selectedShipOpsPlayer[ss].formationNode.isAssignedToOwn(Formations.FormationType.Squadron))
                        {
                            Orders.giveOrders(new List<OperationsControl> { selectedShipOpsPlayer[ss] }, new List<GameObject> { tgt[i] }, Job.Guard, queueMethod);

                            GameObject go = tgt[0];
                            tgt.RemoveAt(0);
                            tgt.Add(go);
                        }
                    }
                }
            }

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOpsPlayer, target, Job.Guard);
        }

        public static void givePartOrders(List<ITargettablePart> target, Job jobType, Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            // Part orders go only to ships that own a squadron node. Both events list every
            // selected player ship.
            Orders.givePartOrders(selectedShipOpsPlayer.Where(x => x.formationNode.isAssignedToOwn(Formations.FormationType.Squadron)).ToList(), target, jobType, queueMethod);

            // Fire Event - broadcasts the new order
            if (jobType == Job.AttackPart)
            {
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireAttackOrderGiven(selectedShipOpsPlayer, target);
            }
            else
            {
                Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOpsPlayer, target, jobType);
            }
        }

        public static void givePositionOrders(OperationsControl target, Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            // Passes the target's position at call time and a zero direction, so the ship target
            // is not tracked any further here.
            Orders.givePositionOrders(selectedShipOpsPlayer.Where(x => x.formationNode.isAssignedToOwn(Formations.FormationType.Squadron)).ToList(), target.transform.position, Vector3.zero, queueMethod);

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireMoveOrderGiven(selectedShipOpsPlayer, new List<GameObject> { target.gameObject });
        }

        public static void givePositionOrders(Vector3 position, Vector3 direction, Orders.QueueMethod queueMethod = Orders.QueueMethod.New, bool backwards = false)
        {
            // Forwards the position, direction and backwards flag to Orders for ships that own a
            // squadron node. The event carries no target objects.
            Orders.givePositionOrders(selectedShipOpsPlayer.Where(x => x.formationNode.isAssignedToOwn(Formations.FormationType.Squadron)).ToList(), position, direction, queueMethod, backwards);

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireMoveOrderGiven(selectedShipOpsPlayer, null);
        }

        public static void giveJumpOrders(List<GameObject> target, StarSystem jumpDestination, Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            // Sends the jump to ships that own a squadron node, and reports it as a general Jump
            // order.
            Orders.giveJumpOrders(selectedShipOpsPlayer.Where(x => x.formationNode.isAssignedToOwn(Formations.FormationType.Squadron)).ToList(), target, jumpDestination, queueMethod);

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOpsPlayer, target, Job.Jump);
        }

        public static void giveRetreatOrders(Orders.QueueMethod queueMethod = Orders.QueueMethod.New)
        {
            // Retreat goes to every selected player ship, not only ships that own a squadron node,
            // and is reported as a Jump job with an empty target list.
            Orders.giveRetreatOrders(selectedShipOpsPlayer, queueMethod);

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOpsPlayer, new List<GameObject>(), Job.Jump);
        }

        public static void giveStopOrders()
        {
            // Stop also goes to every selected player ship, and is reported as Job.None with no
            // targets.
            Orders.giveStopOrders(selectedShipOpsPlayer);

            // Fire Event - broadcasts the new order
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.FireGeneralOrderGiven(selectedShipOpsPlayer, new List<GameObject>(), Job.None);
        }

        public static List<FormationShapes> getFormation()
        {
            // Returns the distinct shapes of formations owned by selected player ships. One entry
            // means a shared shape, several mean mixed shapes, and none means no selected ship
            // owns a formation.
            List<FormationShapes> fShape = new List<FormationShapes>();

            for (int i = 0; i < selectedShipOpsPlayer.Count; ++i)
            {
                if (selectedShipOpsPlayer[i].formationNode.isAssignedToOwn(Formations.FormationType.Formation))
                {
                    FormationShapes f = selectedShipOpsPlayer[i].formationNode.getMyFormation(Formations.FormationType.Formation).getShape();

                    if (!fShape.Contains(f))
                    {
                        fShape.Add(f);
                    }
                }
            }

            return fShape;
        }

        public static void setFormation(FormationShapes formationShape)
        {
            // Sets the shape on each formation owned by a selected player ship. Ships that only
            // belong to someone else's formation are left alone.
            for (int i = 0; i < selectedShipOpsPlayer.Count; ++i)
            {
                if (selectedShipOpsPlayer[i].formationNode.isAssignedToOwn(Formations.FormationType.Formation))
                {
                    selectedShipOpsPlayer[i].formationNode.getMyFormation(Formations.FormationType.Formation).setShape(formationShape);
                }
            }
        }

        public static bool getLaunch()
        {
            // Returns true as soon as any selected player ship has a non-empty launch queue.
            foreach (OperationsControl launcher in selectedShipOpsPlayer)
            {
                if (launcher.hangar.getLaunchQueueLength() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static void setLaunch()
        {
            foreach (OperationsControl launcher in selectedShipOpsPlayer)
            {
                // Triggers launch on ships that have at least one launch point. Other ships are
                // skipped.
                if (launcher.hangar.launchPoints.Count > 0)
                {
                    launcher.hangar.launch();
                }
            }
        }

        public static void setSubsystemPriority(AIControl.SubsystemPriorities fMode)
        {
            List<OperationsControl> carriers = new List<OperationsControl>();

            // After each ship's priority is set, every distinct carrier of the selected launched
            // ships runs carrierFighterModes. Null carriers are skipped.
            foreach (OperationsControl o in selectedShipOpsPlayer)
            {
                o.aiControl.setSubsystemPriority(fMode);

                if (o.launchedFrom != null && !carriers.Contains(o.launchedFrom))
                {
                    carriers.Add(o.launchedFrom);
                }
            }

            // Sort out carrier fighter modes
            foreach (OperationsControl carrier in carriers)
            {
                if (carrier != null)
                {
                    carrier.carrierFighterModes();
                }
            }
        }

        public static List<AIControl.SubsystemPriorities> getSubsystemPriority()
        {
            // Returns the distinct priorities in first-seen order. More than one entry means the
            // selection is mixed.
            List<AIControl.SubsystemPriorities> subsystemToggles = new List<AIControl.SubsystemPriorities>();

            for (int i = 0; i < selectedShipOpsPlayer.Count; ++i)
            {
                AIControl.SubsystemPriorities priority = selectedShipOpsPlayer[i].aiControl.getSubsystemPriority();

                if (!subsystemToggles.Contains(priority))
                {
                    subsystemToggles.Add(priority);
                }
            }

            return subsystemToggles;
        }

        public static void setEnemyPriority(AIControl.EnemyPriorities fMode)
        {
            List<OperationsControl> carriers = new List<OperationsControl>();

            foreach (OperationsControl o in selectedShipOpsPlayer)
            {
                // Applies the enemy priority to every selected player ship.
                o.aiControl.setEnemyPriority(fMode);

                if (o.launchedFrom != null && !carriers.Contains(o.launchedFrom))
                {
                    carriers.Add(o.launchedFrom);
                }
            }
        }

        public static List<AIControl.EnemyPriorities> getEnemyPriority()
        {
            // Returns the distinct enemy priorities in first-seen order. More than one entry means
            // the selection is mixed.
            List<AIControl.EnemyPriorities> enemyToggles = new List<AIControl.EnemyPriorities>();

            for (int i = 0; i < selectedShipOpsPlayer.Count; ++i)
            {
                AIControl.EnemyPriorities priority = selectedShipOpsPlayer[i].aiControl.getEnemyPriority();

                if (!enemyToggles.Contains(priority))
                {
                    enemyToggles.Add(priority);
                }
            }

            return enemyToggles;
        }

        public static void setManeouverBehaviour(ManeouverBehaviours mb)
        {
            foreach (OperationsControl o in selectedShipOpsPlayer)
            {
                o.aiControl.setManeouverBehaviour(mb);
            }
        }

        /// <summary>
        /// Returns Maneouver when every selected ship uses it, or when nothing is selected.
        /// Otherwise it returns the behaviour of the last ship that differs from Maneouver. It
        /// reads all selected ships, not just the player's.
        /// </summary>
        public static ManeouverBehaviours getManeouverBehaviour()
        {
            ManeouverBehaviours mb = ManeouverBehaviours.Maneouver;
            ManeouverBehaviours testMb = ManeouverBehaviours.Maneouver;

            foreach (OperationsControl o in selectedShipOps)
            {
                var returnVal = o.aiControl.getManeouverBehaviour();

                if (returnVal != testMb)
                {
                    mb = returnVal;
                }
            }

            return mb;
        }

        public static ButtonStatus getManeouverBehaviourManeouver()
        {
            int maneouverCounter = 0;
            int otherCounter = 0;

            // Counts over all selected ships. For example, two ships on Maneouver and one on
            // another behaviour give Half, and all three on another behaviour give Off.
            foreach (var item in selectedShipOps)
            {
                var firingStatus = item.aiControl.getManeouverBehaviour();

                if (firingStatus == ManeouverBehaviours.Maneouver)
                {
                    maneouverCounter++;
                }
                else
                {
                    otherCounter++;
                }
            }

            ButtonStatus bs = ButtonStatus.On;

            if (maneouverCounter > 0 && otherCounter > 0)
            {
                bs = ButtonStatus.Half;
            }
            else if (otherCounter > 0)
            {
                bs = ButtonStatus.Off;
            }

            return bs;
        }

        public static void setWeaponBehaviour(WeaponBehaviours wb)
        {
            foreach (OperationsControl o in selectedShipOpsPlayer)
            {
                o.aiControl.setWeaponBehaviour(wb);
            }
        }

        public static ButtonStatus getWeaponBehaviourFireAtWill()
        {
            int farwCounter = 0;
            int otherCounter = 0;

            // FireAtWill uses the same counting. For example, three ships on FireAtWill and one
            // holding fire give Half.
            foreach (var item in selectedShipOps)
            {
                var firingStatus = item.aiControl.getWeaponBehaviour();

                if (firingStatus == WeaponBehaviours.FireAtWill)
                {
                    farwCounter++;
                }
                else
                {
                    otherCounter++;
                }
            }

            ButtonStatus bs = ButtonStatus.On;

            if (farwCounter > 0 && otherCounter > 0)
            {
                bs = ButtonStatus.Half;
            }
            else if (otherCounter > 0)
            {
                bs = ButtonStatus.Off;
            }

            return bs;
        }

        public static void SetAttackRangeMode(AttackRangeMode arm)
        {
            foreach (OperationsControl o in selectedShipOpsPlayer)
            {
                o.aiControl.SetAttackRangeMode(arm);
            }
        }

        public static ButtonStatus GetAttackRangeIsMax()
        {
            int maxRangeCounter = 0;
            int otherCounter = 0;

            // Max range uses the same counting over all selected ships. An empty selection gives
            // On.
            foreach (var item in selectedShipOps)
            {
                var firingStatus = item.aiControl.GetAttackRangeMode();

                if (firingStatus == AttackRangeMode.MaxRange)
                {
                    maxRangeCounter++;
                }
                else
                {
                    otherCounter++;
                }
            }



            ButtonStatus bs = ButtonStatus.On;

            if (maxRangeCounter > 0 && otherCounter > 0)
            {
                bs = ButtonStatus.Half;
            }
            else if (otherCounter > 0)
            {
                bs = ButtonStatus.Off;
            }

            return bs;
        }

        public static void SetStance(Stances newStance)
        {
            foreach (OperationsControl o in selectedShipOpsPlayer)
            {
                o.aiControl.SetStance(newStance);
            }
        }

        public static void SetNextStance(Stances currentStance)
        {
            // Cycles Balanced to Aggressive, Aggressive to Defensive, and Defensive back to
            // Balanced. Any other stance value changes nothing.
            switch (currentStance)
            {
                case Stances.Balanced:
                    {
                        SetStance(Stances.Aggressive);
                        break;
                    }
                case Stances.Aggressive:
                    {
                        SetStance(Stances.Defensive);
                        break;
                    }
                case Stances.Defensive:
                    {
                        SetStance(Stances.Balanced);
                        break;
                    }
            }
        }

        public static List<Stances> GetActiveStances()
        {
            List<Stances> stances = new List<Stances>();

            //Get all different stances used
            foreach (OperationsControl o in selectedShipOps)
            {
                // Collects the distinct stances stored on the ship stocks of all selected ships,
                // in first-seen order.
                if (!stances.Contains(o.databaseShip.shipStock.AIStance))
                {
                    stances.Add(o.databaseShip.shipStock.AIStance);
                }
            }

            return stances;
        }
        public static Stances GetLowestStance()
        {
            List<Stances> stances = GetActiveStances();
            //Get lowest enumerated stance value
            Stances lowestStance = Stances.Balanced;
            // Finds the smallest stance by its underlying enum value. The first entry seeds the
            // comparison, and an empty selection returns Balanced.
            for (int i = 0; i < stances.Count; i++)
            {
                //Initialize to first value
                if (i == 0)
                {
                    lowestStance = stances[i];
                }
                else
                {
                    //Compare against current known lowest value
                    if (stances[i] < lowestStance)
                    {
                        lowestStance = stances[i];
                    }
                }
            }

            return lowestStance;
        }

        public static List<Stances> GetStancesAsList()
        {
            if (stancesList == null)
            {
                // Builds the list of every Stances value once and caches it. The same list
                // instance is returned each time, so callers must not modify it.
                stancesList = Enum.GetValues(typeof(Stances)).OfType<Stances>().ToList();
            }

            return stancesList;
        }

        public static bool IsAttacking()
        {
            foreach (OperationsControl o in selectedShipOps)
            {
                // Returns true if any selected ship's active goal has an Attack job. Ships with no
                // active goal are skipped.
                if (o.aiControl.GetActiveGoal() != null &&
                    o.aiControl.GetActiveGoal().activeJob.jobQueueItem.job == Job.Attack)
                {
                    return true;
                }
            }

            return false;
        }

        public static List<TurretData> getTurrets()
        {
            List<TurretData> turretList = new List<TurretData>();

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                // Collects the distinct turret data across every turret controller of every
                // selected ship.
                for (int q = 0; q < selectedShipOps[i].turretControllers.Length; ++q)
                {
                    if (!turretList.Contains(selectedShipOps[i].turretControllers[q].getTurretData()))
                    {
                        turretList.Add(selectedShipOps[i].turretControllers[q].getTurretData());
                    }
                }
            }

            return turretList;
        }

        public static Dictionary<bool, List<TurretData>> getTurretsByStatus()
        {
            Dictionary<bool, List<TurretData>> returnDict = new Dictionary<bool, List<TurretData>>();
            returnDict.Add(true, new List<TurretData>());
            returnDict.Add(false, new List<TurretData>());

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                // Sorts turret data by controller state. A data entry appears under both keys when
                // some controllers using it are on and others are off.
                for (int q = 0; q < selectedShipOps[i].turretControllers.Length; ++q)
                {
                    if (!selectedShipOps[i].turretControllers[q].isOn())
                    {
                        if (!returnDict[false].Contains(selectedShipOps[i].turretControllers[q].getTurretData()))
                        {
                            returnDict[false].Add(selectedShipOps[i].turretControllers[q].getTurretData());
                        }
                    }
                    else
                    {
                        if (!returnDict[true].Contains(selectedShipOps[i].turretControllers[q].getTurretData()))
                        {
                            returnDict[true].Add(selectedShipOps[i].turretControllers[q].getTurretData());
                        }
                    }
                }
            }

            return returnDict;
        }

        public static void setTurretStatus(TurretData td, bool status)
        {
            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                for (int q = 0; q < selectedShipOps[i].turretControllers.Length; ++q)
                {
                    // Switches every controller using td on all selected ships. Each controller
                    // must be a TurretController, or the cast throws.
                    TurretController t = (TurretController)selectedShipOps[i].turretControllers[q];

                    if (t.getTurretData() == td)
                    {
                        t.setOn(status);
                    }
                }
            }
        }

        public static void setAllTurretStatus(bool status)
        {
            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                for (int q = 0; q < selectedShipOps[i].turretControllers.Length; ++q)
                {
                    // Sets the status on every controller of every selected ship, whatever its
                    // turret data.
                    TurretController t = (TurretController)selectedShipOps[i].turretControllers[q];
                    t.setOn(status);
                }
            }
        }

        public static bool containsFightersAlliedWith(Faction f)
        {
            bool ret = false;

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                // Returns true if any selected ship's IFF faction equals f exactly and the ship
                // flies in Fighter mode.
                if (selectedShipOps[i].iff.faction == f && selectedShipOps[i].databaseShip.shipData.flightMode == FlightModes.Fighter)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public static bool canCapture()
        {
            bool ret = false;

            Faction localPlayer = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                // canCapture, canMine, canDetonate and canMove scan every selected ship but count
                // only those owned by the local player, so each result matches a scan of
                // selectedShipOpsPlayer.
                if (selectedShipOps[i].databaseShip.shipData.canCapture && selectedShipOps[i].databaseShip.shipStock.getFaction() == localPlayer)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public static bool canMine()
        {
            bool ret = false;

            Faction localPlayer = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                if (selectedShipOps[i].databaseShip.shipData.canMine && selectedShipOps[i].databaseShip.shipStock.getFaction() == localPlayer)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public static bool canDetonate()
        {
            bool ret = false;

            Faction localPlayer = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                if (selectedShipOps[i].databaseShip.shipData.canDetonate && selectedShipOps[i].databaseShip.shipStock.getFaction() == localPlayer)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public static bool canMove()
        {
            bool ret = false;

            Faction localPlayer = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;

            for (int i = 0; i < selectedShipOps.Count; ++i)
            {
                // A ship counts as able to move when its movement speed is above zero.
                if (selectedShipOps[i].databaseShip.shipData.flightCharacteristics.movementSpeed > 0 && selectedShipOps[i].databaseShip.shipStock.getFaction() == localPlayer)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public static void selectMatchingHull(OperationsControl itemOps, bool requireLoadoutMatch)
        {
            if (itemOps != null && itemOps.databaseShip != null)
            {
                // Acts only when the given ship belongs to the local player. With
                // requireLoadoutMatch it compares loadout presets, otherwise hull data. Both
                // searches cover the star system the ship is in.
                if (itemOps.databaseShip.shipStock.getFaction() == Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
                {
                    if (requireLoadoutMatch)
                    {
                        selectMatchingHull(itemOps.databaseShip.shipStock.GetLoadout(), itemOps.databaseShip.shipStock.getLocation());
                    }
                    else
                    {
                        selectMatchingHull(itemOps.databaseShip.shipStock.getGameData<ShipData>(), itemOps.databaseShip.shipStock.getLocation());
                    }
                }
            }
        }

        public static void selectMatchingHull(ShipData shipData, StarSystem location)
        {
            List<OperationsControl> matchingShips = new List<OperationsControl>();

            // Scans the location's active ships and keeps spawned player ships with the same
            // ShipData. The matches are limited to ships visible to the camera, and are added to
            // the selection if the SelectAdd input is held.
            IList<GameState.Stock.ShipStock> ss = GameState.Stock.ShipStock.getStock(location.activeShips);
            for (var i = 0; i < ss.Count; ++i)
            {
                if (ss[i].ops != null)
                {
                    if (ss[i].ops.databaseShip.shipStock.getFaction() == Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
                    {
                        if (ss[i].getGameData<ShipData>() == shipData)
                        {
                            matchingShips.Add(ss[i].ops);
                        }
                    }
                }
            }

            selected(GetOnScreen(matchingShips), GBInput.GBInputManager.get("SelectAdd"));
        }

        public static void selectMatchingHull(LoadoutData loadoutToMatch, StarSystem location, bool onScreenOnly = true)
        {
            List<OperationsControl> matchingShips = new List<OperationsControl>();

            IList<GameState.Stock.ShipStock> ss = GameState.Stock.ShipStock.getStock(location.activeShips);
            for (var i = 0; i < ss.Count; ++i)
            {
                if (ss[i].ops != null)
                {
                    if (ss[i].ops.databaseShip.shipStock.getFaction() == Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
                    {
                        // Loadouts match when their ship preset data matches. With onScreenOnly
                        // false, matches anywhere in the system are selected.
                        if (ss[i].GetLoadout().shipPresetData.Matches(loadoutToMatch.shipPresetData))
                        {
                            matchingShips.Add(ss[i].ops);
                        }
                    }
                }
            }

            if (onScreenOnly)
            {
                selected(GetOnScreen(matchingShips), GBInput.GBInputManager.get("SelectAdd"));
            }
            else
            {
                selected(matchingShips, GBInput.GBInputManager.get("SelectAdd"));
            }
        }

        private static List<OperationsControl> GetOnScreen(List<OperationsControl> ships)
        {
            List<OperationsControl> filteredShips = new List<OperationsControl>();

            // Uses the camera found in init, so cameraScript must be set before this runs.
            Camera cam = cameraScript.GetComponent<Camera>();

            for (var i = 0; i < ships.Count; ++i)
            {
                if (ships[i].amVisibleOnCamera(cam))
                {
                    filteredShips.Add(ships[i]);
                }
            }

            return filteredShips;
        }

        public static void detonate()
        {
            for (int i = 0; i < selectedShipOpsPlayer.Count; ++i)
            {
                Hull h = selectedShipOpsPlayer[i].getHullObject();
                if (h != null)
                {
                    // Schedules each selected player ship's hull to be destroyed at the current
                    // map time plus a random offset between 0 and 1, so a group detonation is
                    // spread out rather than simultaneous.
                    h.destroyAt = Service<JALNERO.Core.Tactical.MapClockService>.GetInstance().getMapTime() + UnityEngine.Random.Range(0f, 1f);
                }
            }
        }
    }
}
