/*
 * Picks a free spawn position for a ship stock before it is placed in the scene. Without a point
 * of interest, findPosition uses physics overlap queries on the pathfinding layer and hops along
 * +x past each overlapping ship it has not yet visited. With one, findPositionForPoi tests plain
 * distances against the location's active ships and, if the target spot is taken, walks an outward
 * square spiral in steps of the ship's diameter. The sweep indices and the aligned direction list
 * are static, so all instances share them and they carry over between placements.
 */
using JALNERO.Core.Data.Ship;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.GameState.Stock.Item.Ship
{
    public class Positioner
    {
        private ShipStock shipStock;
        private GameObject positionerHelper;
        /// <summary>
        /// Left, up, right, down: stepping through this order turns the spiral a quarter turn each
        /// time.
        /// </summary>
        private static List<Vector3> vectorOrder = new List<Vector3>() { Vector3.left, Vector3.up, Vector3.right, Vector3.down };
        private static int currentSweepDirectionIndex = 0;
        private static int startSweepDirectionIndex = 0;
        /// <summary>
        /// Set by setPoiVectorAlignment before the spiral starts; holds either the world axes or
        /// the wormhole's own axes, in the same order.
        /// </summary>
        private static List<Vector3> vectorOrderPoiAligned;

        public Positioner(ShipStock shipStock)
        {
            this.shipStock = shipStock;
        }

        public void findPosition()
        {
            // findPositionForPoi also clears the stored point of interest, so it is used for one
            // placement only.
            if (shipStock.spawnPointOfInterest != null)
            {
                findPositionForPoi();
                return;
            }
            Vector3 finalPosition = shipStock.position;
            bool emptyLocationFound = false;
            List<ShipStock> checkedShips = new List<ShipStock>();
            // The ship itself is marked as checked, so its own collider, if present, never sends
            // the search elsewhere.
            checkedShips.Add(shipStock);
            float shipStockRadius = shipStock.getGameData<ShipData>().radius;
            Vector3 checkPosition = shipStock.position;
            do
            {
                List<ShipStock> atCheckPosition = getAtPosition(checkPosition, shipStockRadius);
                bool foundUncheckedShip = false;
                for (int i = 0; i < atCheckPosition.Count; i++)
                {
                    if (!checkedShips.Contains(atCheckPosition[i]) && !foundUncheckedShip)
                    {
                        checkPosition = atCheckPosition[i].position;
                        // Moves the probe along +x from the first unvisited overlapping ship by
                        // 1.5 times the combined radii; for example, radii 10 and 20 put it 45
                        // units to that ship's right.
                        checkPosition.x += (atCheckPosition[i].getGameData<ShipData>().radius + shipStockRadius) * 1.5f;
                        checkedShips.Add(atCheckPosition[i]);
                        foundUncheckedShip = true;
                    }
                }

                // The probe is accepted when no unvisited ship overlaps it, even if an already
                // visited ship still does.
                if (!foundUncheckedShip)
                {
                    emptyLocationFound = true;
                    finalPosition = checkPosition;
                }
            } while (!emptyLocationFound);
            shipStock.position = finalPosition;
        }

        public static List<ShipStock> getAtPosition(Vector3 suppliedPosition, float suppliedRadius = 0f)
        {
            List<ShipStock> foundShips = new List<ShipStock>();
            // Each hit collider is mapped to the ShipStock of its parent OperationsControl;
            // colliders without one are ignored, and a ship with several colliders in range is
            // added once per collider.
            Collider[] hitColliders = Physics.OverlapSphere(suppliedPosition, suppliedRadius, GameManager.layers.pathfindingColliders);
            foreach (Collider hitCollider in hitColliders)
            {
                JALNERO.Core.Tactical.Ship.OperationsControl opsControl =  hitCollider.gameObject.GetComponentInParent<JALNERO.Core.Tactical.Ship.OperationsControl>();
                if (opsControl != null)
                {
                    foundShips.Add(opsControl.databaseShip.shipStock);
                }
            }
            for (int i = 0; i < foundShips.Count; i++)
            {
                // Logs the prefab name of every ship found.
                UnityEngine.Debug.Log(foundShips[i].getGameData<ShipData>().getPrefabName());
            }
            return foundShips;
        }

        /**
         * Checks if a sphere at the supplied position and radius intersects with something physical
         * Returns true if it does
         */
        public static bool isPositionObstructed(Vector3 suppliedPosition, float suppliedRadius = 0f)
        {
            return Physics.CheckSphere(suppliedPosition, suppliedRadius, GameManager.layers.pathfindingColliders);
        }

        public static bool isPositionObstructedNoPhysics(Vector3 suppliedPosition, float suppliedRadius, IList<ShipStock> suppliedShips) {
            for (int i = 0; i < suppliedShips.Count; ++i) {
                // Counts as obstructed when the distance between centres is less than the sum of
                // the radii; exactly touching is free. No physics query is involved, only stock
                // positions.
                if (Vector3.Distance(suppliedShips[i].position, suppliedPosition) < suppliedRadius + suppliedShips[i].getGameData<ShipData>().radius) {
                    return true;
                }
            }

            return false;
        }

        public void findPositionForPoi() {
            var ships = ShipStock.getStock(shipStock.getLocation().activeShips);
            var myRadius = shipStock.getGameData<ShipData>().radius;
            var suppliedPoi = shipStock.spawnPointOfInterest;
            // Cleared before use, so the next findPosition call falls back to the x-axis search.
            shipStock.spawnPointOfInterest = null;
            Vector3 finalPosition = suppliedPoi.item.position;

            if (suppliedPoi.interestType == Tactical.Map.PointOfInterest.InterestType.HostileWormhole) {
                // A hostile wormhole spawn sits at a quarter of the wormhole's position vector,
                // three quarters of the way back toward the world origin. The second rotation
                // assignment overrides the first, turning the wormhole's rotation 180 degrees
                // about y.
                finalPosition = suppliedPoi.item.position * 0.25f;
                shipStock.rotation = suppliedPoi.item.rotation;
                shipStock.rotation = Quaternion.Euler( suppliedPoi.item.rotation.eulerAngles.x,
                                                        suppliedPoi.item.rotation.eulerAngles.y + 180, 
                                                        suppliedPoi.item.rotation.eulerAngles.z);
            }

            if (!isPositionObstructedNoPhysics(finalPosition, myRadius, ships)) {
                shipStock.position = finalPosition;
            } else {
                this.setPoiVectorAlignment(suppliedPoi);

                int stepsTaken = 0;
                // The spiral makes runs of 1, 1, 2, 2, 3, 3… steps and turns after each run. Each
                // step covers one diameter (2 × radius), so the candidate spots form growing rings
                // around the blocked point.
                int turnsTaken = 0;
                int runLength = 1;
                // The start direction comes from its own static counter, which advances once per
                // spiral, so consecutive placements begin their spirals in different directions.
                Vector3 direction = getNextSweepStartDirection();
                do {
                    for (int i = 0; i < runLength; ++i) {
                        finalPosition = finalPosition + (direction * (myRadius * 2));
                        if (!isPositionObstructedNoPhysics(finalPosition, myRadius, ships))
                        {
                            shipStock.position = finalPosition;
                            return;
                        }
                        ++stepsTaken;
                    }

                    direction =  getNextPoiAlignedSweepDirection();
                    ++turnsTaken;
                    if (turnsTaken % 2 == 0)
                    {
                        ++runLength;
                    }
                } while (stepsTaken < 500);

                shipStock.position = finalPosition;
            }
        } //findPositionForPoi ()

        private void setPoiVectorAlignment(Tactical.Map.PointOfInterest poi) {
            if (poi.interestType == Tactical.Map.PointOfInterest.InterestType.HostileWormhole) {
                // A temporary GameObject with the wormhole's position and rotation supplies its
                // local axes, and is destroyed once the list is built.
                positionerHelper = new GameObject("Positioner helper");
                positionerHelper.transform.position = poi.item.position;
                positionerHelper.transform.rotation = poi.item.rotation;
                vectorOrderPoiAligned = new List<Vector3>() { -positionerHelper.transform.right, positionerHelper.transform.up, positionerHelper.transform.right, -positionerHelper.transform.up };
                UnityEngine.Object.Destroy(positionerHelper);
            } else {
                vectorOrderPoiAligned = vectorOrder;
            }
        } //setPoiVectorAlignment ()

        private Vector3 getNextSweepDirection()
        {
            currentSweepDirectionIndex++;
            if (currentSweepDirectionIndex > vectorOrder.Count - 1)
            {
                currentSweepDirectionIndex = 0;
            }
            return vectorOrder[currentSweepDirectionIndex];
        }

        private Vector3 getNextPoiAlignedSweepDirection() {
            // Advances the same static index as getNextSweepDirection; both lists have four
            // entries, so the wrap bound holds for either.
            currentSweepDirectionIndex++;
            if (currentSweepDirectionIndex > vectorOrder.Count - 1) {
                currentSweepDirectionIndex = 0;
            }
            return vectorOrderPoiAligned[currentSweepDirectionIndex];
        }

        private Vector3 getNextSweepStartDirection()
        {
            startSweepDirectionIndex++;
            if (startSweepDirectionIndex > vectorOrder.Count - 1)
            {
                startSweepDirectionIndex = 0;
            }
            return vectorOrder[startSweepDirectionIndex];
        }
    }
}
