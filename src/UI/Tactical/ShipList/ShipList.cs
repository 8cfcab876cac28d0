/*
 * Keeps a Unity UI list of ship buttons in step with a given group of ships. UpdateList first
 * filters the ships by operating mode and button type, then puts them in the order of the ShipData
 * list stored by init, then groups them by loadout. Each group becomes either single buttons in
 * the current row grid or a stack button with a nested grid that holds its ship buttons. Buttons,
 * stacks and grids that drop out are queued in pending lists and taken down on the next Update,
 * either animated or destroyed at once. The action dictionaries filled by the two Set...Actions
 * methods are passed to each button or stack as it is created.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Interfaces;
using JALNERO.UI.Tactical;
using JALNERO.UI.Tactical.ShipList;
using JALNERO.UI.Tactical.ShipList.Grids;
using JALNERO.UI.Tactical.ShipList.Ship;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipList
{
    public class ShipList : MonoBehaviour
    {
        public GameObject shipListItemTemplate;
        public GameObject shipListStackItemTemplate;
        public Transform gridsContainer;
        public GameObject buttonGridTemplate;
        public GameObject buttonGridStackTemplate;
        /// <summary>
        /// Row-level grids in gridsContainer, reused across UpdateList calls; grids past the last
        /// one a pass uses are queued for removal.
        /// </summary>
        public List<IGrid> shipGrids = new List<IGrid>();

        /// <summary>
        /// One button per listed ship, added in CreateShipButton and dropped only in DoRemovals, so
        /// a ship queued in toRemove stays findable until the next Update.
        /// </summary>
        public Dictionary<ShipStock, ShipButton> listedShips = new Dictionary<ShipStock, ShipButton>();
        /// <summary>
        /// One stack per loadout, keyed the same way PutIntoStacks groups ships.
        /// </summary>
        public Dictionary<LoadoutData, ShipButtonStack> listedStacks = new Dictionary<LoadoutData, ShipButtonStack>();
        /// <summary>
        /// Every created button and stack is added here and removed in DoRemovals;
        /// UpdateSelectedStates refreshes each entry.
        /// </summary>
        public List<ISelectable> selectables = new List<ISelectable>();

        /// <summary>
        /// Pending removals filled by UpdateList and drained by DoRemovals, either on the next
        /// Update or at once when the list is hidden.
        /// </summary>
        List<ShipStock> toRemove = new List<ShipStock>();
        List<LoadoutData> toRemoveStacks = new List<LoadoutData>();
        /// <summary>
        /// Items still animating out, kept so UpdateList can push them to the end of their grid;
        /// entries drop out once Unity has destroyed them.
        /// </summary>
        List<ShipButton> buttonsAnimatingAway = new List<ShipButton>();
        List<ShipButtonStack> stacksAnimatingAway = new List<ShipButtonStack>();
        List<IGrid> toRemoveGrids = new List<IGrid>();
        /// <summary>
        /// Set by TriggerListUpdate and consumed by the next Update, so many requests in one frame
        /// fire a single event.
        /// </summary>
        private bool updateListRequested = false;
        /// <summary>
        /// When true, UpdateList deactivates this object whenever no ship passes filtering and
        /// reactivates it when one does.
        /// </summary>
        public bool hideGameObjectIfEmpty = true;

        /// <summary>
        /// Grid that UpdateList is currently filling; it moves to the next row grid after an open
        /// stack.
        /// </summary>
        private IGrid currentGrid;
        /// <summary>
        /// Set by init; PutInOrder drops any ship whose ShipData is not in this list, so init must
        /// run before UpdateList.
        /// </summary>
        private List<ShipData> shipDataInOrder;

        /// <summary>
        /// Holds only the delegates that were non-null in the last SetShipButtonActions call.
        /// </summary>
        private Dictionary<ItemActionTypes, System.Action<ShipStock>>
            shipButtonActions = new Dictionary<ItemActionTypes, System.Action<ShipStock>>();
        /// <summary>
        /// Holds only Primary, Secondary and Tertiary entries, as SetStackButtonActions offers no
        /// double or triple action.
        /// </summary>
        private Dictionary<ItemActionTypes, System.Action<List<ShipStock>>>
            shipStackActions = new Dictionary<ItemActionTypes, System.Action<List<ShipStock>>>();

        public enum ItemActionTypes
        {
            Primary,
            PrimaryDouble,
            PrimaryTriple,
            Secondary,
            Tertiary
        }

        /// <summary>
        /// Read by Filter: Active keeps ships that are Active or have a queued jump, while Deploy
        /// keeps ships in Hyperspace.
        /// </summary>
        public OperatingMode operatingMode = OperatingMode.Active;

        public enum OperatingMode
        {
            Active,
            Deploy
        }

        /// <summary>
        /// Templates are hidden so that only the clones made by createFromTemplate appear in the
        /// list.
        /// </summary>
        public void Awake()
        {
            shipListItemTemplate.SetActive(false);
            shipListStackItemTemplate.SetActive(false);
            buttonGridStackTemplate.gameObject.SetActive(false);
        }

        public void init(List<ShipData> orderedShipData)
        {
            shipDataInOrder = orderedShipData;
        }

        /// <summary>
        /// Queued removals run every frame before the expand event, so buttons marked in the last
        /// UpdateList are already being taken down.
        /// </summary>
        public void Update()
        {
            DoRemovals();

            if (updateListRequested)
            {
                updateListRequested = false;
                // The event always fires with 0, once per frame in which at least one update was
                // requested.
                Service<SupervisorService>.GetInstance().events.FireSelectionGroupItemExpand(0);
            }
        }

        /// <summary>
        /// With skipAnimation set, everything queued is destroyed at once; UpdateList passes true
        /// when the list is hidden or inactive in the hierarchy.
        /// </summary>
        private void DoRemovals(bool skipAnimation = false)
        {
            if (toRemove.Count > 0)
            {
                for (int i = 0; i < toRemove.Count; i++)
                {
                    // A ship queued twice or already removed is skipped, but the queue is still
                    // cleared below.
                    if (listedShips.ContainsKey(toRemove[i]))
                    {
                        ShipButton nc = listedShips[toRemove[i]];
                        selectables.Remove(nc);
                        if (!skipAnimation)
                        {
                            UIController.removeButton(listedShips[toRemove[i]].gameObject, null, listedShips[toRemove[i]].animatedPart);
                        }
                        else
                        {
                            Destroy(listedShips[toRemove[i]].gameObject);
                        }
                        listedShips.Remove(toRemove[i]);
                    }
                }
                toRemove.Clear();
            }

            if (toRemoveStacks.Count > 0)
            {
                for (int i = 0; i < toRemoveStacks.Count; i++)
                {
                    if (listedStacks.ContainsKey(toRemoveStacks[i]))
                    {
                        var removedStack = listedStacks[toRemoveStacks[i]];

                        selectables.Remove(removedStack);

                        // A stack holding one ship or none is destroyed without animation even
                        // when animation is allowed; for example, ss.Count 1 goes straight to
                        // Destroy.
                        if (!skipAnimation && removedStack.ss.Count > 1)
                        {
                            UIController.removeButton(listedStacks[toRemoveStacks[i]].gameObject, null, listedStacks[toRemoveStacks[i]].animatedPart);
                        }
                        else
                        {
                            Destroy(listedStacks[toRemoveStacks[i]].gameObject);
                        }

                        listedStacks.Remove(toRemoveStacks[i]);
                    }
                }
                toRemoveStacks.Clear();
            }

            if (toRemoveGrids.Count > 0)
            {
                for (int i = 0; i < toRemoveGrids.Count; i++)
                {
                    // Nested stack grids are never in shipGrids, so they skip this step but are
                    // still taken down below.
                    if (shipGrids.Contains(toRemoveGrids[i]))
                    {
                        shipGrids.Remove(toRemoveGrids[i]);
                    }

                    if (!skipAnimation)
                    {
                        UIController.removeButton(toRemoveGrids[i].GetTransform().gameObject, null, toRemoveGrids[i].GetTransform().gameObject);
                    }
                    else
                    {
                        Destroy(toRemoveGrids[i].GetTransform().gameObject);
                    }
                }
                toRemoveGrids.Clear();
            }
        }

        public void TriggerListUpdate()
        {
            updateListRequested = true;
        }

        /// <summary>
        /// Ship builds a row grid from buttonGridTemplate and Stack builds a nested grid from
        /// buttonGridStackTemplate; both go into gridsContainer with local layout kept.
        /// </summary>
        public IGrid CreateGrid(ShipGridType gType)
        {
            IGrid g = null;

            switch (gType)
            {
                case ShipGridType.Ship:
                    g = UIController.createFromTemplate<ShipListGrid>(buttonGridTemplate);
                    break;
                case ShipGridType.Stack:
                    g = UIController.createFromTemplate<StackListGrid>(buttonGridStackTemplate);
                    break;
            }

            g.init();
            g.GetTransform().SetParent(gridsContainer, false);
            return g;
        }

        public void UpdateList(List<ShipStock> groupShips)
        {
            // There is always at least one row grid, and it takes sibling slot 0 in
            // gridsContainer.
            if (shipGrids.Count == 0)
            {
                shipGrids.Add(CreateGrid(ShipGridType.Ship));
            }

            int currentGridIndex = 0;
            int currentSiblingIndex = 0;
            currentGrid = shipGrids[currentGridIndex];
            currentGrid.GetTransform().SetSiblingIndex(currentSiblingIndex);
            currentSiblingIndex++;

            // Filter runs before PutInOrder, so ordering only sees ships that will be shown.
            groupShips = PutInOrder(Filter(groupShips));

            Dictionary<LoadoutData, List<ShipStock>> groupedShips = PutIntoStacks(groupShips);

            // Row grids and nested stack grids share currentSiblingIndex. For example, groups A
            // (one ship), B (an open stack of three) and C (one ship) give grid0 [A, B], then B's
            // contents grid, then grid1 [C].
            bool createNewGrid = false;
            bool requiresNewGrid = false;
            int prevStackIndex = 0;

            foreach (var item in groupedShips)
            {
                // An open stack ends the current row, and the next row grid is reused or created
                // right after the stack's contents grid.
                if (createNewGrid)
                {
                    if (currentGridIndex + 1 == shipGrids.Count)
                    {
                        shipGrids.Add(CreateGrid(ShipGridType.Ship));
                    }
                    currentGrid = shipGrids[currentGridIndex + 1];
                    currentGrid.GetTransform().SetSiblingIndex(currentSiblingIndex);
                    currentSiblingIndex++;
                    createNewGrid = false;
                    prevStackIndex = 0;
                    currentGridIndex++;
                }

                // A group is shown as separate buttons when it has one ship or when its first
                // ship's ShipData asks for Single buttons; for example, three ships of a Single
                // type give three buttons and no stack.
                if (item.Value.Count == 1 || (item.Value.Count > 1 && item.Value[0].getGameData<ShipData>().uiButtonType == ShipData.UIButtonType.Single))
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        ShipButton snc = FindShipButton(item.Value[i]);
                        if (snc == null)
                        {
                            snc = CreateShipButton(item.Value[i]);
                            snc.gameObject.transform.SetParent(currentGrid.GetTransform(), false);
                        }
                        else if (snc.gameObject.transform.parent != currentGrid.GetTransform())
                        {
                            snc.gameObject.transform.SetParent(currentGrid.GetTransform(), false);
                        }
                        // prevStackIndex counts every slot in the current row grid, covering both
                        // single buttons and stack buttons, and it restarts at 0 in each new row.
                        snc.SetSiblingIndex(prevStackIndex);
                        prevStackIndex += 1;
                    }
                    
                    // update existing stack if it perchance was split again so the animation can be played on revert
                    ShipButtonStack existingStack = FindShipStack(item.Value[0].GetLoadout());
                    // The stack is only refreshed here and not shown; the removal pass below still
                    // takes it down if ss ends with fewer than two ships.
                    if (existingStack != null)
                    {
                        existingStack.setShips(item.Value);
                    }
                }
                else
                {
                    // Reset for each group and set only when the stack is new; it only gates the
                    // stack's highlight refresh below.
                    requiresNewGrid = false;

                    // find existing or create stack
                    ShipButtonStack stack = FindShipStack(item.Value[0].GetLoadout());
                    if (stack == null)
                    {
                        stack = CreateShipStack(item.Value[0].GetLoadout());
                        stack.gameObject.transform.SetParent(currentGrid.GetTransform(), false);
                        requiresNewGrid = true;
                    } else if (stack.gameObject.transform.parent != currentGrid.GetTransform())
                    {
                        stack.gameObject.transform.SetParent(currentGrid.GetTransform(), false);
                    }

                    stack.SetSiblingIndex(prevStackIndex);
                    stack.setShips(item.Value);

                    // check that the nested grid exists
                    if (stack.stackContentsGrid == null)
                    {
                        stack.stackContentsGrid = CreateGrid(ShipGridType.Stack);
                    }

                    // The contents grid takes the next sibling slot after the row grid that holds
                    // its stack button.
                    stack.stackContentsGrid.GetTransform().SetSiblingIndex(currentSiblingIndex);
                    currentSiblingIndex++;

                    // add the ships
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        ShipButton snc = FindShipButton(item.Value[i]);
                        if (snc == null)
                        {
                            snc = CreateShipButton(item.Value[i]);
                            snc.gameObject.transform.SetParent(stack.stackContentsGrid.GetTransform(), false);
                        }
                        else if (snc.gameObject.transform.parent != stack.stackContentsGrid.GetTransform())
                        {
                            snc.gameObject.transform.SetParent(stack.stackContentsGrid.GetTransform(), false);
                        }
                        // Indices restart per stack because each contents grid holds only that
                        // stack's ships.
                        snc.SetSiblingIndex(i);
                        
                        // update the hull states since it gets frozen in place due to being out of view
                        snc.updateHighlightState();
                    }

                    if (requiresNewGrid)
                    {
                        stack.updateHighlightState();
                    }
                    
                    // A stack counts as open when it is flagged expanded or its contents grid is
                    // active; either one moves later groups into a new row grid.
                    if (stack.expanded || stack.stackContentsGrid.GetTransform().gameObject.activeSelf)
                    {
                        createNewGrid = true;
                    }

                    // A stack button takes one slot in its row, however many ships it holds.
                    prevStackIndex += 1;
                }
            }

            foreach (var item in listedShips)
            {
                // A listed ship is queued when it did not pass this call's filtering; the toRemove
                // check stops a second queue entry before Update drains the list, and the button
                // is made non-interactable while it waits.
                if (!groupShips.Contains(item.Key) && !toRemove.Contains(item.Key))
                {
                    // item is not in list so is marked for removal
                    toRemove.Add(item.Key);
                    buttonsAnimatingAway.Add(item.Value);
                    item.Value.button.interactable = false;
                }
            }

            foreach (var item in listedStacks)
            {
                // A stack is dropped when its loadout vanished from the groups or its ss holds
                // fewer than two ships, such as after its group was shown as single buttons.
                if (item.Value.ss.Count < 2 || !groupedShips.ContainsKey(item.Key))
                {
                    if (!toRemoveStacks.Contains(item.Key))
                    {
                        // item is not in list so is marked for removal
                        toRemoveStacks.Add(item.Key);
                        stacksAnimatingAway.Add(item.Value);
                        item.Value.button.interactable = false;
                        if (item.Value.stackContentsGrid != null && !toRemoveGrids.Contains(item.Value.stackContentsGrid))
                        {
                            toRemoveGrids.Add(item.Value.stackContentsGrid);
                            // The contents grid goes with the stack, and the reference is cleared
                            // so the grid is queued only once.
                            item.Value.stackContentsGrid = null;
                        }
                    }
                }
            }

            // Clear up unnecessary grids
            for (int i = currentGridIndex + 1; i < shipGrids.Count; i++)
            {
                // Row grids after currentGridIndex held nothing this pass; the grid at
                // currentGridIndex is kept even if empty.
                if (!toRemoveGrids.Contains(shipGrids[i]))
                {
                    toRemoveGrids.Add(shipGrids[i]);
                }
            }

            // update visiblity, ensure if it's empty we clean up otherwise things can bug out
            if ((groupShips.Count > 0) != gameObject.activeSelf && hideGameObjectIfEmpty)
            {
                // Visibility changes only when hideGameObjectIfEmpty is set; when the list becomes
                // hidden, queued items are destroyed at once instead of waiting for Update.
                this.gameObject.SetActive(groupShips.Count > 0);
                if (!gameObject.activeSelf)
                {
                    DoRemovals(true);
                }
            }
            else if (!this.gameObject.activeInHierarchy)
            {
                DoRemovals(true);
            }

            // Unity objects compare equal to null once destroyed, so this drops items that have
            // finished animating away before the rest are moved to the end.
            buttonsAnimatingAway.RemoveAll(x => x == null);
            for (int i = 0; i < buttonsAnimatingAway.Count; ++i)
            {
                buttonsAnimatingAway[i].SetSiblingIndex(buttonsAnimatingAway[i].GetLastSiblingIndex());
            }

            stacksAnimatingAway.RemoveAll(x => x == null);
            for (int i = 0; i < stacksAnimatingAway.Count; ++i)
            {
                stacksAnimatingAway[i].SetSiblingIndex(stacksAnimatingAway[i].GetLastSiblingIndex());
            }

            // Highlight states are refreshed for all selectables, including items queued for
            // removal.
            UpdateSelectedStates();
        }

        /// <summary>
        /// Output order follows shipDataInOrder, and ships sharing one ShipData keep their input
        /// order. For example, with order [X, Y], input [Y1, X1, Y2] gives [X1, Y1, Y2]; a ship
        /// whose ShipData is not listed is dropped.
        /// </summary>
        private List<ShipStock> PutInOrder(List<ShipStock> ships)
         {
            List<ShipStock> orderedList = new List<ShipStock>();

            for (int i = 0; i < shipDataInOrder.Count; i++)
            {
                for (int j = 0; j < ships.Count; j++)
                {
                    if (ships[j].getGameData<ShipData>() == shipDataInOrder[i])
                    {
                        orderedList.Add(ships[j]);
                    }
                }
            }

            return new List<ShipStock>(orderedList);
        }

        /// <summary>
        /// Ships whose ShipData button type is None are never shown. In Active mode a ship in
        /// Hyperspace is kept only if jumpQueued is set, and in Deploy mode only Hyperspace ships
        /// pass.
        /// </summary>
        private List<ShipStock> Filter(List<ShipStock> ships)
        {
            List<ShipStock> filteredList = new List<ShipStock>();

            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].getGameData<ShipData>().uiButtonType != ShipData.UIButtonType.None)
                {
                    if ((operatingMode == OperatingMode.Active && (ships[i].getStatus() == StockItemStatus.Active || ships[i].jumpQueued)) ||
                        (operatingMode == OperatingMode.Deploy && ships[i].getStatus() == StockItemStatus.Hyperspace))
                    {
                        filteredList.Add(ships[i]);
                    }
                }
            }

            return new List<ShipStock>(filteredList);
        }

        /// <summary>
        /// Loadouts are compared with Distinct's default equality, and each ship is appended to its
        /// loadout's list in input order, so ordering from PutInOrder holds within a group.
        /// </summary>
        private Dictionary<LoadoutData, List<ShipStock>> PutIntoStacks(List<ShipStock> ships)
        {
            Dictionary<LoadoutData, List<ShipStock>> groupedShips = new Dictionary<LoadoutData, List<ShipStock>>();
            List<LoadoutData> uniqueLoadouts = ships.Select(x => x.GetLoadout()).Distinct().ToList();

            for (int i = 0; i < uniqueLoadouts.Count; i++)
            {
                groupedShips.Add(uniqueLoadouts[i], new List<ShipStock>());
            }
            for (int i = 0; i < ships.Count; i++)
            {
                groupedShips[ships[i].GetLoadout()].Add(ships[i]);
            }

            return groupedShips;
        }


        /// <summary>
        /// Returns null for a ship without a listed button, which tells UpdateList to create one.
        /// </summary>
        public ShipButton FindShipButton(ShipStock shipStock)
        {
            if (listedShips.TryGetValue(shipStock, out ShipButton snc))
            {
                return snc;
            }

            return null;
        }

        /// <summary>
        /// UpdateList uses the default, so new buttons animate in. The button is stored under the
        /// given shipStock even when init receives the stock read from the ship's
        /// OperationsControl.
        /// </summary>
        public ShipButton CreateShipButton(ShipStock shipStock, bool animate = true)
        {
            ShipButton snc = UIController.createFromTemplate<ShipButton>(shipListItemTemplate);

            snc.firstAnimateStart = animate;
            selectables.Add(snc);

            // Only an Active ship with a created game object takes the branch that reads
            // OperationsControl; every other ship is passed as given.
            if (shipStock.getStatus() == StockItemStatus.Active && shipStock.createdGameObject != null)
            {
                OperationsControl sc = shipStock.createdGameObject.GetComponent<OperationsControl>();
                snc.init(sc.databaseShip.shipStock, this);
            }
            else
            {
                snc.init(shipStock, this);
            }

            snc.SetActions(shipButtonActions);
            
            listedShips.Add(shipStock, snc);

            return snc;
        }

        public ShipButtonStack FindShipStack(LoadoutData loadout)
        {
            if (listedStacks.TryGetValue(loadout, out var s))
            {
                return s;
            }

            return null;
        }

        /// <summary>
        /// The caller is left to parent the stack and give it its ships; UpdateList does both right
        /// after creating it.
        /// </summary>
        public ShipButtonStack CreateShipStack(LoadoutData loadout)
        {
            ShipButtonStack sncs = UIController.createFromTemplate<ShipButtonStack>(shipListStackItemTemplate);

            selectables.Add(sncs);
            sncs.init(loadout, this);
            sncs.SetActions(shipStackActions);

            listedStacks.Add(loadout, sncs);

            return sncs;
        }

        /// <summary>
        /// Each selectable recomputes its own highlight; nothing is selected or cleared here.
        /// </summary>
        public void UpdateSelectedStates()
        {
            for (int i = 0; i < selectables.Count; i++)
            {
                selectables[i].updateHighlightState();
            }
        }

        /// <summary>
        /// The previous set is cleared first, so a null argument removes that action instead of
        /// keeping the old one.
        /// </summary>
        public void SetShipButtonActions(System.Action<ShipStock> primary, System.Action<ShipStock> primaryDouble,
            System.Action<ShipStock> primaryTriple, System.Action<ShipStock> secondary, System.Action<ShipStock> tertiary)
        {
            shipButtonActions.Clear();

            if (primary != null)
            {
                shipButtonActions.Add(ItemActionTypes.Primary, primary);
            }
            if (primaryDouble != null)
            {
                shipButtonActions.Add(ItemActionTypes.PrimaryDouble, primaryDouble);
            }
            if (primaryTriple != null)
            {
                shipButtonActions.Add(ItemActionTypes.PrimaryTriple, primaryTriple);
            }
            if (secondary != null)
            {
                shipButtonActions.Add(ItemActionTypes.Secondary, secondary);
            }
            if (tertiary != null)
            {
                shipButtonActions.Add(ItemActionTypes.Tertiary, tertiary);
            }
        }

        /// <summary>
        /// Works like SetShipButtonActions but only for the three action types that stacks take.
        /// </summary>
        public void SetStackButtonActions(System.Action<List<ShipStock>> primary, System.Action<List<ShipStock>> secondary,
            System.Action<List<ShipStock>> tertiary)
        {
            shipStackActions.Clear();

            if (primary != null)
            {
                shipStackActions.Add(ItemActionTypes.Primary, primary);
            }
            if (secondary != null)
            {
                shipStackActions.Add(ItemActionTypes.Secondary, secondary);
            }
            if (tertiary != null)
            {
                shipStackActions.Add(ItemActionTypes.Tertiary, tertiary);
            }
        }

        /// <summary>
        /// Averages the hull fraction over the listed buttons of the given ships. A button without h
        /// counts as full hull. For example, one ship at 50 of 100 and one without h gives
        /// (0.5 + 1) / 2 = 0.75.
        /// </summary>
        public float GetAverageHull(List<ShipStock> ships)
        {
            float ret = 0;
            // Only ships with a listed button count, so a ship missing from listedShips adds
            // nothing to either the sum or the count; if none match, 0f divided by 0 gives NaN.
            var shipButtons = listedShips.Where(item => ships.Contains(item.Key)).ToList();
            foreach (var item in shipButtons)
            {
                if (item.Value.h != null)
                {
                    ret += item.Value.h.getHull() / item.Value.h.getMaxHull();
                }
                else
                {
                    ret += 1f;
                }
            }
            return ret / shipButtons.Count;
        }
    }
}
