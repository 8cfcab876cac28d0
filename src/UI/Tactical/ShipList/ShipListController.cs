/*
 * Keeps the tactical ship list in step with the match: one SelectionGroupUI per selection group,
 * each fed the player's ships that belong to it. init must run before Start, because Start builds
 * the group panels from selectionGroupManager and shipDataInOrder and then calls updateList, which
 * reads match and the lists created in init. Events about ships arriving, leaving, being
 * destroyed, changing faction, grouping or deploy requests all funnel into updateList, while
 * selection and rank events only refresh existing buttons. Button clicks come back through the
 * action callbacks wired in createSelectionGroups.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.Tactical.ShipList
{
    // This is the class managing information updates in the ship list window.
    public class ShipListController : MonoBehaviour
    {
        // The ship button template that will be used to create buttons when a new ship enters the fray.
        public GameObject selectionGroupItemTemplate;

        /// <summary>
        /// Filled once by createSelectionGroups; updateList and UpdateListForGroup look panels up
        /// here by group, so a group missing from this map would make those lookups throw.
        /// </summary>
        public Dictionary<SelectionGroup, SelectionGroupUI> listedSelectionGroups =
            new Dictionary<SelectionGroup, SelectionGroupUI>();

        SelectionGroupManager selectionGroupManager;

        /// <summary>
        /// Every ShipData sorted by weight class, then by localized name; built in init and handed
        /// to each group panel.
        /// </summary>
        List<ShipData> shipDataInOrder;
        /// <summary>
        /// Ships found in groups 1 to 10 during the latest updateList, used to work out which ships
        /// are ungrouped.
        /// </summary>
        List<ShipStock> shipsInSelectionGroups;
        /// <summary>
        /// Active plus hyperspace player ships gathered by the latest updateList.
        /// </summary>
        List<ShipStock> playerShips;
        Match match;

        public void init(SelectionGroupManager selectionGroupManager)
        {
            this.selectionGroupManager = selectionGroupManager;

            shipsInSelectionGroups = new List<ShipStock>();
            playerShips = new List<ShipStock>();

            match = Service<SupervisorService>.GetInstance().match;

            // Generate an ordered list of ShipData for sorting within ShipLists
            initShipDataInOrder();
        }

        void Start()
        {
            // Each subscription here has a matching removal in OnDestroy; keep the two lists in
            // step or a destroyed controller keeps receiving events.
            Service<SupervisorService>.GetInstance().events.DeployQueueAddRequest += handleDeployRequest;

            Service<SupervisorService>.GetInstance().events.ShipLeave += updateList;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += updateList;
            Service<SupervisorService>.GetInstance().events.NewShip += updateList;
            Service<SupervisorService>.GetInstance().events.SelectionChange += updateSelectedStates;
            Service<SupervisorService>.GetInstance().events.SelectionGroupChange += updateList;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += updateListFactionChange;
            Service<SupervisorService>.GetInstance().events.RankChange += updateRank;

            Service<SupervisorService>.GetInstance().events.SelectionGroupItemExpand += updateListGroup;

            selectionGroupItemTemplate.SetActive(false);

            // Panels must exist before updateList, which looks them up by group.
            createSelectionGroups();
            // Manually call the ship list updater after creating the list to make sure nothing was missed.
            updateList(null, null);
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.DeployQueueAddRequest -= handleDeployRequest;

            Service<SupervisorService>.GetInstance().events.ShipLeave -= updateList;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= updateList;
            Service<SupervisorService>.GetInstance().events.NewShip -= updateList;
            Service<SupervisorService>.GetInstance().events.SelectionChange -= updateSelectedStates;
            Service<SupervisorService>.GetInstance().events.SelectionGroupChange -= updateList;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= updateListFactionChange;
            Service<SupervisorService>.GetInstance().events.RankChange -= updateRank;

            Service<SupervisorService>.GetInstance().events.SelectionGroupItemExpand -= updateListGroup;
        }

        #region ShipButton Actions

        // Ship Buttons
        public void OnShipButtonPrimaryAction(ShipStock ship)
        {
            // Selects this ship's game object, passing the current SelectAdd input state to
            // ShipSelection; ship.ops must be set for this to work.
            ShipSelection.selected(new List<GameObject>() { ship.ops.gameObject }, GBInputManager.get("SelectAdd"));
        }

        /// <summary>
        /// Double and triple clicks both select by matching hull and differ only in the flag
        /// passed.
        /// </summary>
        public void OnShipButtonPrimaryActionDouble(ShipStock ship)
        {
            ShipSelection.selectMatchingHull(ship.ops, true);
        }

        public void OnShipButtonPrimaryActionTriple(ShipStock ship)
        {
            ShipSelection.selectMatchingHull(ship.ops, false);
        }

        public void OnShipButtonSecondaryAction(ShipStock ship) { }

        public void OnShipButtonTertiaryAction(ShipStock ship) { }

        #endregion ShipButton Actions

        #region StackButton Actions

        // Stack Buttons
        public void OnStackButtonPrimaryAction(List<ShipStock> ships)
        {
            // Stack buttons pass every ship in the stack at once, with the same SelectAdd state as
            // single buttons.
            ShipSelection.selected(ships, GBInputManager.get("SelectAdd"));
        }

        public void OnStackButtonSecondaryAction(List<ShipStock> ships) { }

        public void OnStackButtonTertiaryAction(List<ShipStock> ships) { }

        #endregion StackButton Actions

        /// <summary>
        /// A ship's rank shows both on its own button and on the stack for its loadout, and the
        /// ship may be listed in any group, so every group is checked for both.
        /// </summary>
        void updateRank(object sender, GameEventArgsShipStock e)
        {
            foreach (var group in listedSelectionGroups)
            {
                if (group.Value.shipList.listedShips.ContainsKey(e.source))
                {
                    group.Value.shipList.listedShips[e.source].shipButtonInfo.initRank(e.source.veterancyData);
                }

                var loadout = e.source.GetLoadout();
                if (group.Value.shipList.listedStacks.ContainsKey(loadout))
                {
                    group.Value.shipList.listedStacks[loadout].UpdateRankIcon();
                }
            }
        }

        // Creates a ship list for each selection group.
        public void createSelectionGroups()
        {
            for (int i = 0; i < selectionGroupManager.selectionGroups.Count; i++)
            {
                // Create the ship list control structure.
                SelectionGroupUI listedSelectionGroup =
                    UIController.createFromTemplate<SelectionGroupUI>(selectionGroupItemTemplate, false, false);

                // Assign the ship list to the controller.
                listedSelectionGroup.init(selectionGroupManager.selectionGroups[i], shipDataInOrder);

                // Set Actions
                listedSelectionGroup.GetShipList().SetShipButtonActions(
                    OnShipButtonPrimaryAction,
                    OnShipButtonPrimaryActionDouble,
                    OnShipButtonPrimaryActionTriple,
                    OnShipButtonSecondaryAction,
                    OnShipButtonTertiaryAction);

                listedSelectionGroup.GetShipList().SetStackButtonActions(
                    OnStackButtonPrimaryAction,
                    OnStackButtonSecondaryAction,
                    OnStackButtonTertiaryAction);

                listedSelectionGroups.Add(selectionGroupManager.selectionGroups[i], listedSelectionGroup);
            }
        }

        /// <summary>
        /// Buckets ships by WeightClass in the enum's value order, then sorts each bucket by
        /// localized display name; e.g. two ships of one class named "Beta" and "Alpha" come out
        /// Alpha, Beta. The whole ShipData.list is scanned once for every weight class.
        /// </summary>
        void initShipDataInOrder()
        {
            List<ShipData> dataListByWeightClass = new List<ShipData>();
            shipDataInOrder = new List<ShipData>();

            // Sort the ships by weight class (main things like capital ships)
            foreach (WeightClass weightClass in System.Enum.GetValues(typeof(WeightClass)))
            {
                dataListByWeightClass.Clear();

                // Find all of the ships of that weight class and put them in a list
                foreach (KeyValuePair<string, ShipData> data in ShipData.list)
                {
                    if (data.Value.weightClass == weightClass)
                    {
                        dataListByWeightClass.Add(data.Value);
                    }
                }

                shipDataInOrder.AddRange(dataListByWeightClass.OrderBy(o => Localize.GetText(o.getTranslationKey("displayName"), o.displayName)).ToList());
            }
        }

        /// <summary>
        /// The event argument is ignored; passing null forces a full rebuild without the missile
        /// check.
        /// </summary>
        public void updateListGroup(object sender, GameEventArgsInt e)
        {
            updateList(null, null);
        }

        public void updateListFactionChange(object sender, GameEventArgsChangeFaction e)
        {
            updateList(null, null);
        }

        public void handleDeployRequest(object sender, GameEventArgsShipStock e)
        {
            updateList(null, null);
        }

        /// <summary>
        /// Rebuilds every group's contents from scratch. Missiles reported by events are ignored,
        /// but null arguments (the manual calls) always rebuild; e.g. a frigate arriving triggers a
        /// rebuild, a missile arriving does not.
        /// </summary>
        public void updateList(object sender, GameEventArgsOps e)
        {
            if (e == null || e.source == null || e.source.databaseShip.shipStock.getGameData<ShipData>().weightClass != WeightClass.Missile)
            {
                playerShips.Clear();
                playerShips.AddRange(ShipStock.getStock(match.state.getTacticalSystem().activePlayerShips));
                playerShips.AddRange(ShipStock.getStock(match.state.getTacticalSystem().hyperspacePlayerShips));

                shipsInSelectionGroups.Clear();

                // Groups 1 to 10 are read by number, so selectionGroups needs an entry at each of
                // those indexes for the lookup in UpdateListForGroup.
                for (int i = 1; i <= 10; i++)
                {
                    shipsInSelectionGroups.AddRange(UpdateListForGroup(i));
                }

                var ungroupedShips = new List<ShipStock>();

                // Any player ship not found in a numbered group goes to the unassigned panel, so
                // each listed ship appears in at least one panel.
                for (int i = 0; i < playerShips.Count; i++)
                {
                    if (!shipsInSelectionGroups.Contains(playerShips[i]))
                    {
                        ungroupedShips.Add(playerShips[i]);
                    }
                }

                listedSelectionGroups[selectionGroupManager.unassignedGroup].shipList.UpdateList(ungroupedShips);
            }
        }

        public List<ShipStock> UpdateListForGroup(int i)
        {
            // Group members come from ShipSelection, so the panel mirrors whatever the selection
            // system holds for group i; the same list is returned for the ungrouped calculation.
            List<ShipStock> items = ShipSelection.getSelectionGroup(i).Select(x => x.databaseShip.shipStock).ToList();
            listedSelectionGroups[selectionGroupManager.selectionGroups[i]].shipList.UpdateList(items);

            return items;
        }

        /// <summary>
        /// Only refreshes highlight state on existing buttons; no buttons are added or removed.
        /// </summary>
        void updateSelectedStates(object sender, GameEventArgs e)
        {
            foreach (var group in listedSelectionGroups)
            {
                group.Value.shipList.UpdateSelectedStates();
            }
        }
    }
}
