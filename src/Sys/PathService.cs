/*
 * Builds 3D occupancy grids for each ship type by running physics box checks against the
 * pathfinding collider layer, with one grid per clearance radius. CreateGridSizes works out six
 * radii between a floor of at least 40 and the largest moving ship's radius. It calls CreateGrid
 * for each radius and stores the results in the shared grids dictionary, keyed by ship data and
 * rounded radius. GetGrids reads that cache and returns null until CreateGridSizes has run for
 * that ship.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Export.UnitPrefab;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JALNERO.Sys {
    public class PathService : Service<PathService> {
        /// <summary>
        /// Created lazily by CreateGridSizes; the inner key is the rounded-up clearance radius the
        /// grid was sampled for.
        /// </summary>
        public Dictionary<ShipData, Dictionary<int, GridData>> grids;

        public Dictionary<int, GridData> GetGrids(ShipData sd) {
            if ( grids != null && grids.ContainsKey(sd) ) {
                return grids[sd];
            }

            return null;
        }

        public void CreateGridSizes(UnitPrefabInfo unit) {
            var minExtent = GetMaxRadius();
            var maxExtent = Mathf.Max(40, GetMinRadius());
            Debug.Log(maxExtent);
            const int sizes = 6;
            var size = new int();
            var sd = GameDataGlobal.find<ShipData>(unit.prefabName);
            if ( grids == null ) {
                grids = new Dictionary<ShipData, Dictionary<int, GridData>>();
            }

            if ( !grids.ContainsKey(sd) ) {
                grids.Add(sd, new Dictionary<int, GridData>());
            } else {
                // Clearing an existing entry replaces a ship's grids instead of adding to them, so
                // sizes from an earlier run do not linger.
                grids[sd].Clear();
            }

            for ( int i = 0; i < sizes; i++ ) {
                // i/sizes runs from 0 to 5/6, so minExtent itself is never reached; for example,
                // 40 to 100 gives 40, 50, 60, 70, 80 and 90. If two sizes round to the same value,
                // Add throws because dictionary keys must be unique.
                size = Mathf.CeilToInt(Mathf.Lerp(maxExtent, minExtent, (float)i / (float)sizes));
                grids[sd].Add(size, CreateGrid(unit, size));
            }
        }

        public GridData CreateGrid(UnitPrefabInfo unit, int forShipRadius) {
            var grid = new GridData();
            // CheckBox takes half-extents, so this box is exactly one cell wide (cellSize is 2 *
            // forShipRadius).
            var cellSize = new Vector3(forShipRadius, forShipRadius, forShipRadius);
            // Cells per axis is the ship's diameter divided by the cell width, rounded up; a
            // radius of 250 with forShipRadius 40 gives ceil(500 / 80) = 7.
            var cellCount =
                Mathf.CeilToInt(GameDataGlobal.find<ShipData>(unit.prefabName).radius * 2f /
                                (forShipRadius * 2));
            grid.cells = new GridData.Cell[cellCount, cellCount, cellCount];
            grid.cellSize = forShipRadius * 2;
            grid.otherShipRadius = forShipRadius;
            grid.gridRadius = GameDataGlobal.find<ShipData>(unit.prefabName).radius;
            for ( var k = 0; k < cellCount; k++ ) {
                for ( var j = 0; j < cellCount; j++ ) {
                    for ( var i = 0; i < cellCount; i++ ) {
                        // Each box centre starts at -gridRadius on every axis, the same layout
                        // GetOriginOffset uses; a hit on any collider, triggers included, gives
                        // cost 1, and otherwise cost 0.
                        if ( Physics.CheckBox(
                            new Vector3(i * grid.cellSize - grid.gridRadius,
                                j * grid.cellSize - grid.gridRadius, k * grid.cellSize - grid.gridRadius),
                            cellSize, Quaternion.identity, GameManager.layers.pathfindingColliders,
                            QueryTriggerInteraction.Collide) ) {
                            grid.cells[i, j, k] = new GridData.Cell();
                            grid.cells[i, j, k].cost = 1;
                        } else {
                            grid.cells[i, j, k] = new GridData.Cell();
                            grid.cells[i, j, k].cost = 0;
                        }
                    }
                }
            }


            return grid;
        }

        /// <summary>
        /// First() throws if no ship has a positive movement speed.
        /// </summary>
        private float GetMaxRadius() => ShipData.list.Values.Where(x =>
            x.flightCharacteristics.movementSpeed > 0).OrderByDescending(x => x.radius).First().radius;

        private float GetMinRadius() => ShipData.list.Values.Where(x =>
            x.flightCharacteristics.movementSpeed > 0 &&
            x.weightClass != WeightClass.Missile).OrderBy(x => x.radius)
            .First().radius;


        public class GridData {
            public Cell[,,] cells;
            public int cellSize;
            public float otherShipRadius, gridRadius;

            /// <summary>
            /// Turns cell indices back into the local position used when the cell was sampled.
            /// </summary>
            public Vector3 GetOriginOffset(int x, int y, int z) {
                return new Vector3(x * cellSize - gridRadius, y * cellSize - gridRadius,
                    z * cellSize - gridRadius);
            }

            public List<Vector3> GetOccupiedNeighbours(int x, int y, int z) {
                List<Vector3> offsets = new List<Vector3>();
                offsets.Add(new Vector3(x + 1, y, z));
                offsets.Add(new Vector3(x - 1, y, z));
                offsets.Add(new Vector3(x, y + 1, z));
                offsets.Add(new Vector3(x, y - 1, z));
                offsets.Add(new Vector3(x, y, z - 1));
                offsets.Add(new Vector3(x, y, z + 1));
                return null;
            }

            public class Cell {
                public int cost;
            }
        }
    }
}
