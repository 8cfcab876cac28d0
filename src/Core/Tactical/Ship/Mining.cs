/*
 * Runs per-ship ore logistics: finding nearby ships to mine or unload at, moving ore from a mined
 * body to docked miners, and turning carried ore into faction funds at processing ships. Each ship
 * owns one Mining bound to its OperationsControl. The passive side drives transfers: a mineable
 * body's update pulls every ship docked at its drill sites through mineFrom, and a processing
 * ship's update calls dropTo on every ship docked at its receive ports. Both lists come from the
 * ship's SurfaceDockPoints, filtered by the docked ship's AI job and move action. All rates are
 * scaled by tickRate, so each fixed tick moves a fixed chunk of ore.
 */
using System.Collections.Generic;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship.AI;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship {

    public class Mining {
        public OperationsControl ops;
        /// <summary>
        /// Ore per time unit moved from a body to one miner; with tickRate 0.25 each tick moves 40
        /// * 0.25 = 10 ore.
        /// </summary>
        public static int oreRate = 40;
        /// <summary>
        /// Ore per time unit unloaded at a processor; each tick moves 200 * 0.25 = 50 ore and
        /// credits 50 funds.
        /// </summary>
        public static int dropRate = 200;
        public static float tickRate = 0.25F;

        /// <summary>
        /// Built with tickRate; update only runs transfers on the calls where tick returns true, so
        /// rates stay per tick rather than per frame.
        /// </summary>
        public Ticker updateTicker;
        private GameState.State state;

        /// <summary>
        /// Lets a mineable body set its surface emission once before any ore has been taken.
        /// </summary>
        private bool hasDoneFirstUpdate = false;

        public Mining(OperationsControl ops) {
            this.ops = ops;
            this.state = Service<SupervisorService>.GetInstance().match.state;
            this.updateTicker = new Ticker(Mining.tickRate);
        }

        public List<OperationsControl> getMiningShips() {
            // Unlike the other searches, this does not check for a null location first.
            var shipStocks = ShipStock.getStock(ops.databaseShip.shipStock.getLocation().activeShips);
            var paths = new List<OperationsControl>();
            for (int i = 0; i < shipStocks.Count; i++) {
                if (shipStocks[i].getGameData<ShipData>().canMine) {
                    paths.Add(shipStocks[i].ops);
                }
            }
            return paths;
        }

        /// <summary>
        /// Returns the closest ship at this ship's location that can be mined and still holds ore,
        /// or null if there is no location or no candidate. With mustHaveUnoccupiedPoints, a closer
        /// body with every drill site taken is passed over. Because distance is tested first, that
        /// farther body can still win.
        /// </summary>
        public OperationsControl getNearestMineable(bool mustHaveUnoccupiedPoints=false) {
            IList<ShipStock> shipStocks = null;
            if (ops.databaseShip.shipStock.getLocation() != null) {
                shipStocks = ShipStock.getStock(ops.databaseShip.shipStock.getLocation().activeShips);
            }
            if (shipStocks != null) {
                float nearestDistance = 0;
                OperationsControl nearestShip = null;

                for (int i = 0; i < shipStocks.Count; i++) {
                    if (shipStocks[i].getGameData<ShipData>().canBeMined &&
                        shipStocks[i].getOre() > 0) {
                        float dist = Vector3.Distance(shipStocks[i].position, ops.databaseShip.shipStock.position);
                        if (nearestShip == null || dist < nearestDistance) {
                            if (!mustHaveUnoccupiedPoints ||
                                shipStocks[i].ops.surfaceDock.hasUnusedPoints(SurfaceDockPoint.PointType.DrillSite)) {
                                nearestShip = shipStocks[i].ops;
                                nearestDistance = dist;
                            }
                        }
                    }
                }
                return nearestShip;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Same nearest search as getNearestMineable, but over ore-processing ships of this ship's
        /// own faction. It has no occupancy filter, so the result may have every receive port in
        /// use.
        /// </summary>
        public OperationsControl getNearestResourceDropoff() {
            IList<ShipStock> shipStocks = null;
            if (ops.databaseShip.shipStock.getLocation() != null) {
                shipStocks = ShipStock.getStock(ops.databaseShip.shipStock.getLocation().activeShips);
            }
            if (shipStocks != null) {
                float nearestDistance = 0;
                OperationsControl nearestShip = null;

                for (int i = 0; i < shipStocks.Count; i++) {
                    if (shipStocks[i].getGameData<ShipData>().canProcessOre &&
                        shipStocks[i].getFaction() == ops.iff.getFaction()) {
                        float dist = Vector3.Distance(shipStocks[i].position, ops.databaseShip.shipStock.position);
                        if (nearestShip == null || dist < nearestDistance) {
                            nearestShip = shipStocks[i].ops;
                            nearestDistance = dist;
                        }
                    }
                }
                return nearestShip;
            } else {
                return null;
            }
        }

        public void update() {
            // Only mineable bodies need emission, so other ships never set this flag.
            if (!hasDoneFirstUpdate && ops.shipData.canBeMined) {
                updateEmission();
                hasDoneFirstUpdate = true;
            }
            if (updateTicker.tick(true)) {
                // As a body, this ship pushes mining onto its docked miners. Emission is refreshed
                // after each miner so the glow follows the remaining ore.
                if (ops.shipData.canBeMined) {
                    // Do mining actions to anyone in mine range
                    List<OperationsControl> shipsMiningMe = getShipsMiningMe();
                    for (int i = 0; i < shipsMiningMe.Count; i++) {
                        shipsMiningMe[i].mining.mineFrom(ops);
                        updateEmission();
                    }
                }
                // As a processor, this ship pulls ore from each ship docked for dropoff; one ship
                // can play both roles in the same tick.
                if (ops.shipData.canProcessOre) {
                    // Do dropoff actions to anyone in dropoff range
                    List<OperationsControl> dockedShips = getDroppingShips();
                    for (int i = 0; i < dockedShips.Count; i++) {
                        dockedShips[i].mining.dropTo(ops);
                    }
                }
            }
        }

        /// <summary>
        /// Glow strength is the current ore over the ship data's ore value, so a body dims as it is
        /// mined.
        /// </summary>
        private void updateEmission() {
            // Update mine emission
            ops.surface.setEmission(ops.databaseShip.shipStock.getOre() / ops.databaseShip.shipData.ore);
        }

        /// <summary>
        /// Called on the miner, with the body as the argument. The transfer is trimmed to the
        /// hold's free space: with oreStorage 100 and 95 held, freeSpace is 5, so 5 ore moves
        /// instead of 10. The body loses the same amount the miner gains.
        /// </summary>
        public void mineFrom(OperationsControl mineTarget) {
            if (mineTarget.databaseShip.shipStock.getOre() > 0) {
                float oreToTransfer = Mining.oreRate * Mining.tickRate;
                // Make sure this doesn't overexceed storage.
                if (ops.databaseShip.shipStock.getOre() < ops.shipData.oreStorage) {
                    float freeSpace = ops.shipData.oreStorage - ops.databaseShip.shipStock.getOre();
                    if (freeSpace < oreToTransfer) {
                        oreToTransfer = freeSpace;
                    }
                }
                mineTarget.databaseShip.shipStock.setOre(mineTarget.databaseShip.shipStock.getOre() - oreToTransfer);
                ops.databaseShip.shipStock.setOre(ops.databaseShip.shipStock.getOre() + oreToTransfer);
                ops.surfaceDock.getAirlock(SurfaceDockPoint.PointType.Drill).activateFX();
            }
        }

        /// <summary>
        /// Called on the miner to decide whether to stop. A full hold is checked before an empty
        /// target. Either case also switches off the drill effects that mineFrom switched on.
        /// </summary>
        public bool MustEndMining(OperationsControl mineTarget) {
            if (ops.shipData.canMine) {
                if (ops.shipData.oreStorage <= ops.databaseShip.shipStock.getOre()) {
                    ops.surfaceDock.getAirlock(SurfaceDockPoint.PointType.Drill).deactivateFX();
                    Debug.Log("Hold full");
                    return true;
                } else if (mineTarget != null && mineTarget.databaseShip.shipStock.getOre() <= 0) {
                    ops.surfaceDock.getAirlock(SurfaceDockPoint.PointType.Drill).deactivateFX();
                    Debug.Log("Target empty");
                    return true;
                } else {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A null target counts as not empty.
        /// </summary>
        public bool mineTargetIsEmpty(OperationsControl mineTarget) {
            if (mineTarget != null && mineTarget.databaseShip.shipStock.getOre() <= 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Called on the carrier, with the processor as the argument. Funds go to the carrier's
        /// faction, rounded to an int, and the same amount is sent out as an ore-drop event. The
        /// ore is removed without trimming to what is left.
        /// </summary>
        public void dropTo(OperationsControl dropTarget) {
            if (ops.databaseShip.shipStock.getOre() > 0) {
                float oreToTransfer = Mining.dropRate * Mining.tickRate;
                state.factionStates.addToFunds(ops.databaseShip.shipStock.getFaction().factionId, Mathf.RoundToInt(oreToTransfer), false);
                ops.databaseShip.shipStock.setOre(ops.databaseShip.shipStock.getOre()-oreToTransfer);
                Service<SupervisorService>.GetInstance().events.FireOreDrop(ops.databaseShip.shipStock.getFaction(), Mathf.RoundToInt(oreToTransfer));
            }
        }

        /// <summary>
        /// Dropoff is done once ore reaches zero or below.
        /// </summary>
        public bool endDropoff() {
            if (ops.databaseShip.shipStock.getOre() <= 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// A ship holding a drill site counts only once its AI job is Mine and it is docked to the
        /// surface; a ship still moving in is left out.
        /// </summary>
        public List<OperationsControl> getShipsMiningMe() {
            List<SurfaceDockPoint> activeDrillSites = ops.surfaceDock.getUsedPoints(SurfaceDockPoint.PointType.DrillSite);
            List<OperationsControl> shipsMiningMe = new List<OperationsControl>();
            for (int i = 0; i < activeDrillSites.Count; i++) {
                if (activeDrillSites[i].inUseBy.aiControl.state.GetJob() == Job.Mine &&
                    activeDrillSites[i].inUseBy.aiControl.state.GetMoveAction() == MoveActions.DockedSurface) {
                    shipsMiningMe.Add(activeDrillSites[i].inUseBy);
                }
            }
            return shipsMiningMe;
        }

        /// <summary>
        /// Same filter as getShipsMiningMe, over ResourceReceive ports and the ResourceDropoff job.
        /// </summary>
        public List<OperationsControl> getDroppingShips() {
            List<SurfaceDockPoint> droppingPorts = ops.surfaceDock.getUsedPoints(SurfaceDockPoint.PointType.ResourceReceive);

            List<OperationsControl> droppingShips = new List<OperationsControl>();
            for (int i = 0; i < droppingPorts.Count; i++) {
                if (droppingPorts[i].inUseBy.aiControl.state.GetJob() == Job.ResourceDropoff &&
                    droppingPorts[i].inUseBy.aiControl.state.GetMoveAction() == MoveActions.DockedSurface) {
                    droppingShips.Add(droppingPorts[i].inUseBy);
                }
            }
            return droppingShips;
        }
    }
}
