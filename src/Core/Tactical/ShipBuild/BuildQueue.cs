/*
 * Queues ship builds at a shipyard and pays for them gradually from the local player's funds. Each
 * entry holds a loadout and a count. BuildQueue.update advances only the head entry each frame,
 * then drops every entry whose count has reached zero and raises a build-queue change event. Each
 * time the head entry has paid one ship's cost, it creates that ship in hyperspace, adds it to the
 * queue's fleet and requests its deployment. Both classes export and import their state, and the
 * fleet is saved by its reference name.
 */
using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.BuildManagerStateData;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.ShipBuild {
    public class BuildQueue : IGameState<BuildQueueStateData> {
        public List<BuildQueueItem> buildQueueItems;
        /// <summary>
        /// Reused on each update to collect finished entries. Removing them inside the index loop
        /// would skip the entry that follows.
        /// </summary>
        private List<BuildQueueItem> itemsToRemove = new List<BuildQueueItem>();
        public StarFleet buildQueueFleet;
        public ShipStock shipStock;
        public Match gs;
        public Match match;


        public BuildQueue(ShipStock shipStock) {
            match = Service<SupervisorService>.GetInstance().match;
            this.shipStock = shipStock;
            this.buildQueueItems = new List<BuildQueueItem>();
            this.gs = Service<SupervisorService>.GetInstance().match;
            // Ships go to the local player's fleet when the shipyard's faction is that player's
            // ally, and otherwise to the shipyard faction's own fleet. BuildQueueItem.update makes
            // the same choice for the new ship's owner.
            if (match.state.factionStates.localPlayerFaction.hasAlly(shipStock.getFaction().factionId)) {
                this.buildQueueFleet = match.state.getTacticalSystem().GetFleet(match.state.factionStates.localPlayerFaction, StockItemStatus.Null);
            }
            else {
                this.buildQueueFleet = match.state.getTacticalSystem().GetFleet(shipStock.getFaction(), StockItemStatus.Null);
            }
        }

        public void addItem(LoadoutData loadoutData) {
            bool inc = false;
            // Repeated orders for the same prefab and loadout are merged into the last entry as an extra
            // count. Only the tail is checked, so identical ships that are not adjacent stay as
            // separate entries.
            if (buildQueueItems.Count > 0 && buildQueueItems[buildQueueItems.Count - 1].shipData.prefabName == loadoutData.shipPresetData.shipPrefabName && buildQueueItems[buildQueueItems.Count - 1].loadoutData == loadoutData) {
                buildQueueItems[buildQueueItems.Count - 1].addCount();
                inc = true;
            }
            if (!inc) {
                BuildQueueItem bqi = new BuildQueueItem(loadoutData, this);
                buildQueueItems.Add(bqi);
            }
            Service<GameEvents>.GetInstance().FireBuildQueueChange(shipStock);
        }

        /// <summary>
        /// Moving an entry to index 0 makes it the one update funds next. The previous head keeps
        /// its cashSpent and resumes when it is back at the front.
        /// </summary>
        public void bringToTop(BuildQueueItem item) {
            this.buildQueueItems.Remove(item);
            this.buildQueueItems.Insert(0, item);
            Service<GameEvents>.GetInstance().FireBuildQueueChange(shipStock);
        }

        public bool isCurrentItem(BuildQueueItem item) {
            if (buildQueueItems.Count > 0 && buildQueueItems[0] == item)
                return true;
            return false;
        }

        public BuildQueueStateData exportStateData() {
            BuildQueueStateData d = new BuildQueueStateData();
            d.buildQueueFleet = buildQueueFleet.GetRefName();
            for (int i = 0; i < buildQueueItems.Count; i++) {
                d.buildQueueItemStateData.Add(buildQueueItems[i].exportStateData());
            }
            return d;
        }

        public void importStateData(BuildQueueStateData bqsd) {
            // The fleet is looked up by name among the tactical system's fleets. Items are
            // appended to the existing list, so this expects a newly constructed queue.
            buildQueueFleet = StarFleet.FindByRefName(match.state.getTacticalSystem().GetFleets(null, true, true), bqsd.buildQueueFleet);
            for (int i = 0; i < bqsd.buildQueueItemStateData.Count; i++) {
                // The constructor sets a count of 1 and looks up the ship data. importStateData
                // then overwrites these with the saved values.
                BuildQueueItem bqi = new BuildQueueItem(bqsd.buildQueueItemStateData[i].loadoutData, this);
                bqi.importStateData(bqsd.buildQueueItemStateData[i]);
                buildQueueItems.Add(bqi);
            }
        }

        public void update() {
            if (this.buildQueueItems.Count > 0) {
                itemsToRemove.Clear();
                // Only the head entry makes progress, so builds run one entry at a time in queue
                // order. The scan below also catches entries further down whose count was
                // cancelled down to zero.
                this.buildQueueItems[0].update();
                for (int i = 0; i < this.buildQueueItems.Count; i++) {
                    if (this.buildQueueItems[i].isFinished()) {
                        itemsToRemove.Add(this.buildQueueItems[i]);
                    }
                }
                for (int i = 0; i < itemsToRemove.Count; i++) {
                    this.buildQueueItems.Remove(itemsToRemove[i]);
                }
                if (itemsToRemove.Count > 0) {
                    Service<GameEvents>.GetInstance().FireBuildQueueChange(shipStock);
                }
            }
        }

        internal void Dispose() {
            // The fleet is disbanded only when it is empty, so ships already built into it are
            // kept.
            if (buildQueueFleet.ships.Count == 0) buildQueueFleet.Disband();
        }
    }

    public class BuildQueueItem : IGameState<BuildQueueStateData.BuildQueueItemStateData> {
        public ShipData shipData;
        public LoadoutData loadoutData;
        public float cashSpent;
        public int buildCount;
        public BuildQueue buildQueue;

        LoadoutManager loadoutManager;

        public Match match;

        public BuildQueueItem(LoadoutData loadoutData, BuildQueue buildQueue) {
            match = Service<SupervisorService>.GetInstance().match;
            this.loadoutData = loadoutData;
            this.shipData = GameDataGlobal.find<ShipData>(loadoutData.shipPresetData.shipPrefabName);
            this.buildQueue = buildQueue;
            this.buildCount = 1;
            this.loadoutManager = Service<SupervisorService>.GetInstance().match.state.loadoutManager;
        }

        public void addCount() {
            this.buildCount++;
        }

        /// <summary>
        /// Removes one unit. Money already put into the unit in progress is refunded, rounded down,
        /// only when the last unit is cancelled. For example, with a count of 2 and 37.6 spent, the
        /// first cancel gives no refund and the second returns 37.
        /// </summary>
        public void cancel() {
            buildCount--;
            if (buildCount == 0) {
                buildQueue.gs.state.factionStates.addToFunds(buildQueue.gs.state.factionStates.localPlayerFaction.factionId, Mathf.FloorToInt(cashSpent), false);
                cashSpent = 0;
            }
        }

        public void bringToTop() {
            buildQueue.bringToTop(this);
        }

        public bool isCurrentItem() {
            return buildQueue.isCurrentItem(this);
        }

        public void update() {
            if (buildCount > 0) {
                int cost = loadoutManager.GetPresetCost(loadoutData.shipPresetData);
                // Despite its name, costPerSecond is this frame's share: cost / (buildTime /
                // multiplier) * deltaTime. For example, cost 100, buildTime 20, multiplier 2 and
                // deltaTime 0.02 give 0.2. It is then capped at what the current ship still needs.
                float costPerSecond = cost / (shipData.buildTime / buildQueue.shipStock.shipyard.getBuildMultipleTimeHere()) * Time.deltaTime;
                float remainingCost = cost - cashSpent;
                if (costPerSecond > remainingCost) costPerSecond = remainingCost;
                // Funds are charged in whole units. The floored amount already spent is added
                // back, cashSpent grows, and the new floor is deducted. With cashSpent 10.4 and
                // 0.8 this frame, 10 is returned and 11 taken, a net charge of 1. If funds do not
                // exceed this frame's share, nothing is charged and progress stalls.
                if (buildQueue.gs.state.factionStates.getFunds(buildQueue.gs.state.factionStates.localPlayerFaction.factionId) > costPerSecond) {
                    buildQueue.gs.state.factionStates.addToFunds(buildQueue.gs.state.factionStates.localPlayerFaction.factionId, Mathf.FloorToInt(cashSpent), false);
                    //count as spent so can unspend
                    this.cashSpent += costPerSecond;
                    buildQueue.gs.state.factionStates.addToFunds(buildQueue.gs.state.factionStates.localPlayerFaction.factionId, 0 - Mathf.FloorToInt(cashSpent), false);
                }

                if (cashSpent >= cost) {
                    cashSpent -= cost;
                    buildCount--;
                    //Build Ship
                    ShipStock ss;
                    if (match.state.factionStates.localPlayerFaction.hasAlly(buildQueue.shipStock.getFaction().factionId)) {
                        ss = new ShipStock(loadoutData, match.state.factionStates.localPlayerFaction, match.state.getTacticalSystem(), match.state, "", false);
                    }
                    else {
                        ss = new ShipStock(loadoutData, buildQueue.shipStock.getFaction(), match.state.getTacticalSystem(), match.state, "", false);

                    }
                    // The new ship starts in hyperspace, is marked as arriving from the shipyard's
                    // location, and gets a deploy request once it is added to the fleet.
                    ss.setStatus(StockItemStatus.Hyperspace);
                    ss.arrivedFrom = buildQueue.shipStock.getLocation();
                    buildQueue.buildQueueFleet.Add(ss, false);
                    Debug.Log("BUILT TO FLEET: " + buildQueue.buildQueueFleet.location.name + " " + buildQueue.buildQueueFleet.GetFaction().name);
                    Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(ss);
                }
            }
        }

        public float getCompletionAmount() {
            // Fraction of the current ship that is paid for, e.g. 30 spent of a 120 cost gives
            // 0.25. It covers one ship, not the whole count.
            return (float)cashSpent / (float)loadoutManager.GetPresetCost(loadoutData.shipPresetData);
        }

        public bool isFinished() {
            return buildCount == 0;
        }

        public BuildQueueStateData.BuildQueueItemStateData exportStateData() {
            return new BuildQueueStateData.BuildQueueItemStateData() {
                shipData = shipData.getPrefabName(),
                loadoutData = loadoutData,
                cashSpent = cashSpent,
                buildCount = buildCount
            };
        }
        public void importStateData(BuildQueueStateData.BuildQueueItemStateData bqisd) {
            // Ship data is looked up again by prefab name, because export stores only the name.
            this.shipData = GameDataGlobal.find<ShipData>(bqisd.shipData);
            this.loadoutData = bqisd.loadoutData;
            this.cashSpent = bqisd.cashSpent;
            this.buildCount = bqisd.buildCount;
        }
    }
}
