/*
 * Runs a shipyard's single build order: one ship type and loadout preset, built a given number of
 * times in sequence. Progress is counted in turns from the order's currentBuildStartedTurn,
 * against a turn count derived from buildTime, speed buffs and turnTime. updateBuildOrder turns a
 * finished unit into an active ShipStock, places it in a fleet and advances the order through
 * nextBuildOrder. Location, faction and cost policy come from virtual members that throw here, so
 * only a subclass that overrides them can run these calculations.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JALNERO.Core.Starmap;
using JALNERO.Core.GameState.Stock.Interfaces;

using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data.GameState;

namespace JALNERO.Core.GameState.Stock.Shipyards
{
    public class GenericShipyard : IShipyard
    {
        /// <summary>
        /// Never assigned in this class. A subclass must set it before configureFromState,
        /// setBuildOrder or any progress calculation runs, because all of them read it.
        /// </summary>
        protected State state;
        /// <summary>
        /// True only after the updateBuildOrder call that finished a unit; the next call that does
        /// not finish one clears it.
        /// </summary>
        protected bool buildJustCompleted = false;

        public StockBuildOrder buildOrder;
        /// <summary>
        /// Both counts start equal. nextBuildOrder lowers only buildOrderCount, while
        /// cancelBuildOrder lowers both.
        /// </summary>
        public int initialBuildOrderCount;
        public int buildOrderCount;
        public StarSystem rallyPoint;


        public void configureFromState(ShipyardStateData shipStateData)
        {
            // An empty prefab name in the saved data stands for no order. A restored order gets
            // this shipyard's state through hydrate, because its resetTurnStart reads state.turn.
            if(shipStateData.stockBuildOrder.buildItemPrefabName != "")
            {
                this.buildOrder = shipStateData.stockBuildOrder;
                this.buildOrder.hydrate(this.state);
                this.initialBuildOrderCount = shipStateData.stockBuildOrderInitialCount;
                this.buildOrderCount = shipStateData.stockBuildOrderCount;
            }
            else
            {
                this.buildOrder = null;
            }

            // -1 is the saved marker for no faction, matching getData.
            if (shipStateData.factionId != -1)
            {
                this.setFaction(state.factionStates.factionDataCollection.getById(shipStateData.factionId));
            }
            else
            {
                this.setFaction(null);
            }

            this.SetRallyPoint(state.starMap.findByRefName(shipStateData.rallyPoint));
        }

        public ShipyardStateData getData()
        {
            ShipyardStateData passData = new ShipyardStateData();

            // A null order or rally point leaves that field at whatever ShipyardStateData starts
            // with.
            if(this.buildOrder != null)
            {
                passData.stockBuildOrder = this.buildOrder;
            }
            passData.stockBuildOrderCount = this.buildOrderCount;
            passData.stockBuildOrderInitialCount = this.initialBuildOrderCount;

            if (this.GetRallyPoint() != null)
            {
                passData.rallyPoint = this.GetRallyPoint().refName;
            }

            if (this.getFaction() != null)
            {
                passData.factionId = this.getFaction().factionId;
            }
            else
            {
                passData.factionId = -1;
            }

            return passData;
        }


        public void SetRallyPoint(StarSystem location)
        {
            this.rallyPoint = location;
        }

        public StarSystem GetRallyPoint()
        {
            return this.rallyPoint;
        }

        public bool setBuildOrder(string buildItemPrefabName, LoadoutData loadout, int count)
        {
            // Only one order can exist at a time; while one exists the call is refused and returns
            // false. The order stores loadout.shipPresetData.Clone() rather than the loadout's own
            // preset object.
            if(this.buildOrder == null)
            {
                this.buildOrder = new StockBuildOrder(buildItemPrefabName, loadout.refName, loadout.shipPresetData.Clone(), state);
                this.buildOrderCount = count;
                this.initialBuildOrderCount = count;
                return true;
            }
            else
            {
                return false;
            }
        }

        public StockBuildOrder getBuildOrder()
        {
            return this.buildOrder;
        }

        public int getBuildOrderRemainingCount()
        {
            return this.buildOrderCount;
        }

        public int getBuildOrderInitialCount()
        {
            return this.initialBuildOrderCount;
        }

        public void nextBuildOrder()
        {
            // Finishing a unit leaves one fewer remaining, restarts the clock at the current turn
            // and fires the build start event. Example: count 2 becomes 1 and building continues;
            // at the next completion it becomes 0, and the order is cleared below right after the
            // restart and event.
            if(this.buildOrderCount > 0)
            {
                this.buildOrderCount--;
                this.buildOrder.resetTurnStart();
                SupervisorService.GetInstance().events.FireShipyardBuildStart(this);
            }
            if(this.buildOrderCount == 0)
            {
                this.buildOrder = null;
            }
        }

        /// <summary>
        /// Refunds the full price of one unit, regardless of progress: its loadout's cost where the
        /// purchase paid it, else its tradeCost. Both counts drop, so the build shows one fewer
        /// ordered unit.
        /// </summary>
        public void cancelBuildOrder()
        {
            if (this.buildOrderCount > 0)
            {
                this.initialBuildOrderCount--;
                this.buildOrderCount--;
                state.factionStates.addToFunds(this.getFaction().factionId, this.includeLoadoutCosts() ? state.loadoutManager.GetPresetCost(this.buildOrder.shipPresetData) : this.buildOrder.getBuildShipData().tradeCost, false);
            }
            // Cancelling the last remaining unit leaves no order.
            if (this.buildOrderCount == 0)
            {
                this.buildOrder = null;
            }
        }

        public void setBuildOrderNull()
        {
            // Drops the order with no refund, unlike cancelBuildOrder.
            this.buildOrderCount = 0;
            this.buildOrder = null;
        }

        public int getOrderBuildTimeHere()
        {
            // buildTime divided by the speed multiple, rounded up. Example: buildTime 30 with a
            // multiple of 1.5 gives 20.
            return Mathf.CeilToInt(  (float)GameDataGlobal.find<ShipData>(this.buildOrder.buildItemPrefabName).buildTime / this.getBuildMultipleTimeHere()  );
        }

        public float getBuildMultipleTimeHere()
        {
            // Starts at 1 and adds the buildSpeedBuff of the location effect and of the modules.
            // Example: buffs of 0.2 and 0.3 give 1.5.
            return 1 + state.factionStates.getLocationEffect(this.getFaction(), this.getLocation()).buildSpeedBuff + this.getStrategicEffectFromModules().buildSpeedBuff;
        }

        public void completeBuildProgress()
        {
            if (this.buildOrder != null)
            {
                // Moves the start turn back by the full build length. getBuildProgress then
                // reaches exactly 1, and the next updateBuildOrder completes the unit unless power
                // is lacking.
                int buildTurns = Mathf.CeilToInt(  (float)this.getOrderBuildTimeHere() / state.gameOptions.turnTime  );
                this.buildOrder.currentBuildStartedTurn = state.turn - buildTurns;
            }
        }

        public float getTurnProgressAmount()
        {
            // Fraction of one unit gained per turn. Example: build time 20 with turnTime 10 needs
            // 2 turns, so each turn adds 0.5.
            return 1f / Mathf.CeilToInt(  (float)this.getOrderBuildTimeHere() / state.gameOptions.turnTime  );
        }

        public float getBuildProgress()
        {
            if (this.buildOrder == null)
            {
                return 0;
            }
            else
            {
                int buildTurns = Mathf.CeilToInt(  (float)this.getOrderBuildTimeHere() / state.gameOptions.turnTime  );
                int currentTurn = state.turn - this.buildOrder.currentBuildStartedTurn;

                // A unit started this turn reports no progress. Example: with 2 build turns, one
                // elapsed turn gives 0.5 and two give 1, which updateBuildOrder treats as
                // complete.
                if(currentTurn == 0)
                {
                    return 0f;
                }

                return (float)currentTurn / (float)buildTurns;
            }
        }

        public int getBuildTurnsRemaining()
        {
            if (this.buildOrder == null)
            {
                return 0;
            }
            else
            {
                int buildTurns = Mathf.CeilToInt(  (float)this.getOrderBuildTimeHere() / state.gameOptions.turnTime  );
                int currentTurn = state.turn - this.buildOrder.currentBuildStartedTurn;
                return (buildTurns - currentTurn);
            }
        }

        public int getBuildProtomatterCost()
        {
            if (this.buildOrder != null)
            {
                ShipData sd = GameDataGlobal.find<ShipData>(this.buildOrder.buildItemPrefabName);
                int buildTurnsRemaining = this.getBuildTurnsRemaining();
                int buildTurns = Mathf.CeilToInt((float)this.getOrderBuildTimeHere() / state.gameOptions.turnTime);
                int currentTurn = state.turn - this.buildOrder.currentBuildStartedTurn;
                // Scales 6% of the ship's tradeCost by the unfinished fraction and rounds up.
                // Example: tradeCost 1000, 2 build turns and 1 elapsed give ceil(0.5 × 60) = 30.
                return Mathf.CeilToInt((1f - ((float)currentTurn / (float)buildTurns)) * (sd.tradeCost * 0.06f));
            }
            else
            {
                return 0;
            }
        }

        public int getBuildTurnsRemainingOverall()
        {
            if (this.buildOrder == null)
            {
                return 0;
            }
            else
            {
                // Multiplies one unit's turns by buildOrderCount, which still counts the unit in
                // progress, then subtracts that unit's elapsed turns. Example: 3 remaining at 2
                // turns each with 1 elapsed gives 5.
                int buildTurns = (Mathf.CeilToInt((float)this.getOrderBuildTimeHere() / state.gameOptions.turnTime) * this.buildOrderCount);
                int currentTurn = state.turn - this.buildOrder.currentBuildStartedTurn;
                return (buildTurns - currentTurn);
            }
        }

        public ShipStock updateBuildOrder()
        {
            // Without enough power, each call shifts the start turn one later, cancelling one turn
            // of progress.
            if (this.hasEnoughPowerForBuild() == false && this.buildOrder != null)
            {
                this.buildOrder.currentBuildStartedTurn++;
            }
            else if (this.getBuildProgress() >= 1f)
            {
                // getBuildProgress is 0 without an order, so this branch always has one. The new
                // ship takes the order's preset and this shipyard's faction and location.
                ShipStock newShip = new ShipStock(this.getBuildOrder().getShipPresetData(), this.getFaction(), this.getLocation(), state, "", false);

                // set loadout
                LoadoutData passbackLoadout = state.loadoutManager.Get(this.getBuildOrder().loadoutRefName);
                if (passbackLoadout != null)
                {
                    newShip.loadoutData = passbackLoadout;
                }

                // set hangar launch mode
                if(this.getFaction().isAi)
                {
                    newShip.setHangarLaunchMode(state.factionStates.GetDefaultHangarLaunchMode(this.getFaction().factionId));
                }

                newShip.setStatus(StockItemStatus.Active);

                StarFleet fleet;
                // Stations join the location's main station fleet and ignore the rally point.
                // Other ships with a rally point get a new fleet, which starts a journey only if
                // the path, requested for the local player faction, has nodes and the fleet can
                // hyperspace. Without such a path, or without a rally point, they join the
                // faction's active fleet here.
                if (newShip.getGameData<ShipData>().isStation)
                {
                    fleet = this.getLocation().GetMainStationFleet(this.getFaction());
                }
                else if (this.rallyPoint != null)
                {
                    Path rallyPath = SupervisorService.GetInstance().match.state.starMap.getPathTo(this.getLocation(), this.rallyPoint, SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction);
                    if (rallyPath != null && rallyPath.nodes.Count > 0)
                    {
                        fleet = new StarFleet(this.getLocation(), this.getFaction());
                        fleet.SetAsRallyPointFleet(true);
                        fleet.Add(newShip, true);
                        if (fleet.CanHyperspace() == true)
                        {
                            fleet.SetJourney(rallyPath);
                        }
                    }
                    else // fallback if rally path is broken
                    {
                        fleet = this.getLocation().GetFleet(this.getFaction(), StockItemStatus.Active);
                        fleet.Add(newShip, true);
                    }
                }
                else
                {
                    fleet = this.getLocation().GetFleet(this.getFaction(), StockItemStatus.Active);
                    fleet.Add(newShip, true);
                }

                // Advances the order before the completion event fires, so listeners see the
                // lowered count or a cleared order.
                this.nextBuildOrder();
                this.buildJustCompleted = true;

                if (newShip.getGameData<ShipData>().isStation)
                {
                    SupervisorService.GetInstance().events.FireStarmapHubChange(this.getLocation());
                }

                SupervisorService.GetInstance().events.FireShipyardBuildComplete(this, newShip);
                return newShip;
            }
            this.buildJustCompleted = false;
            return null;
        }

        public bool isBuildCompleted()
        {
            return this.buildJustCompleted;
        }


        /// <summary>
        /// These members throw NotSupportedException here and must be overridden. getData,
        /// cancelBuildOrder and the build time, progress and completion calls all reach getFaction,
        /// getLocation or includeLoadoutCosts.
        /// </summary>
        public virtual List<ModuleStock> getShipyardModules()
        {
            throw new NotSupportedException();
        }

        public virtual List<BuildData> getBuildData(bool includeUnpowered = true)
        {
            throw new NotSupportedException();
        }

        public virtual StarSystem getLocation()
        {
            throw new NotSupportedException();
        }

        public virtual Faction getFaction()
        {
            throw new NotSupportedException();
        }

        public virtual Sprite getImage()
        {
            throw new NotSupportedException();
        }

        public virtual void setFaction(Faction newFaction)
        {
            throw new NotSupportedException();
        }

        public virtual bool includeConfirmStep()
        {
            throw new NotSupportedException();
        }

        public virtual bool includeLoadoutCosts()
        {
            throw new NotSupportedException();
        }

        public virtual float getRadiusViewModifier()
        {
            return 4.5f;
        }

        public virtual float getHeightViewModifier()
        {
            return 0.35f;
        }

        public virtual float getViewAngle()
        {
            return -80f;
        }

        /// <summary>
        /// The defaults give no module buff and always enough power, so builds run at the
        /// location's rate without stalling.
        /// </summary>
        public virtual StrategicEffect getStrategicEffectFromModules()
        {
            return new StrategicEffect();
        }

        public virtual bool isDestroyed()
        {
            return false;
        }

        public virtual bool hasEnoughPowerForBuild()
        {
            return true;
        }
    }
}
