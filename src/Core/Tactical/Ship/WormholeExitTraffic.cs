/*
 * Arranges ships waiting to leave through a wormhole into layers stacked along the wormhole's
 * local z axis. Each layer's depth is 2.2 times the radius of the ship that opened it, and a ship
 * only joins a layer whose depth matches its own, at an in-plane offset that overlaps no occupant.
 * When no such slot is found a new layer is appended and all layers are re-sorted and re-stacked.
 * addToQueueIfNotPresent and removeFromQueue keep jumpOutQueuedUsers and the layer dictionaries in
 * step, and getJumpOutPosition adds a ship's offset to its layer's zPosition to give a
 * wormhole-local point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

namespace JALNERO.Core.Tactical.Ship
{
    public class WormholeExitTraffic
    {
        WormholeTraffic wormholeTraffic;
        OperationsControl ops;
        List<OperationsControl> jumpOutQueuedUsers = new List<OperationsControl>();
        List<JumpOutLayer> jumpOutLayers = new List<JumpOutLayer>();

        float radiusMultiplierForDepth = 2.2f;

        public WormholeExitTraffic(WormholeTraffic wormholeTraffic)
        {
            this.wormholeTraffic = wormholeTraffic;
            this.ops = wormholeTraffic.ops;
        }

        /// <summary>
        /// Dictionary.Add throws if the ship already holds a slot, so callers go through
        /// addToQueueIfNotPresent, which checks the queue first.
        /// </summary>
        public void findJumpOutPosition(OperationsControl otherOps)
        {
            JumpOutLayer newJumpOutLayer = null;
            if (jumpOutLayers.Count == 0)
            {
                newJumpOutLayer = addNewJumpOutLayer(otherOps);
                newJumpOutLayer.jumpOutPositions.Add(otherOps, Vector3.zero);
                return;
            }

            bool otherOpsPlaced = false;
            Vector3 testPos = Vector3.zero;
            float testLimit = 150.0f;
            List<Vector3> checkVectors;
            bool placedInLayer = false;
            float layerDistance = 0.0f;

            // Every layer is scanned, but once the ship is placed the remaining layers are
            // skipped, so the first matching layer with room wins.
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                //right depth.
                if (!otherOpsPlaced && Mathf.Approximately(jumpOutLayers[i].zDepth, otherOps.radius * radiusMultiplierForDepth))
                {
                    checkVectors = new List<Vector3>() { Vector3.zero };
                    layerDistance = 0.0f;

                    // Candidate rings widen by 1.1 radii until the distance reaches 150. Example:
                    // radius 10 tests rings at 0, 11, 22 up to 143, fourteen in all, before giving
                    // up on this layer.
                    while (layerDistance < testLimit && !otherOpsPlaced)
                    {
                        if (jumpOutLayers[i].jumpOutPositions.Count == 0)
                        {
                            otherOpsPlaced = true;
                        }
                        else
                        {
                            for (int k = 0; k < checkVectors.Count; k++)
                            {
                                placedInLayer = false;
                                foreach (KeyValuePair<OperationsControl, Vector3> kp in jumpOutLayers[i].jumpOutPositions)
                                {
                                    // A candidate is rejected when it lies closer to an occupant
                                    // than the two radii added together.
                                    if (Vector3.Distance(checkVectors[k], kp.Value) < otherOps.radius + kp.Key.radius)
                                    {
                                        placedInLayer = true;
                                        break;
                                    }
                                }

                                if (!placedInLayer)
                                {
                                    otherOpsPlaced = true;
                                    testPos = checkVectors[k];
                                    newJumpOutLayer = jumpOutLayers[i];
                                    break;
                                }
                            }
                        }

                        if (!otherOpsPlaced)
                        {
                            layerDistance = layerDistance + (otherOps.radius * 1.1f);
                            checkVectors = wormholeTraffic.getCheckVectors(layerDistance,otherOps.radius);
                        }
                    }
                }
            }

            if (otherOpsPlaced)
            {
                newJumpOutLayer.jumpOutPositions.Add(otherOps, testPos);
            }
            else
            {
                // The new layer is appended at the back; reorderJumpLayers then moves it by ETA
                // and rewrites every zPosition.
                newJumpOutLayer = addNewJumpOutLayer(otherOps);
                newJumpOutLayer.jumpOutPositions.Add(otherOps, Vector3.zero);
                reorderJumpLayers();
            }
        }

        /// <summary>
        /// Sorts the layers by their slowest ETA and recomputes their positions in sequential order.
        /// </summary>
        private void reorderJumpLayers()
        {
            // Sorting is descending, so index 0 holds the layer with the largest slowestEta.
            float currentZ;

            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                // The owning ops transform serves as the wormhole when slot positions are
                // converted to world space.
                jumpOutLayers[i].updateEta(ops.myTransform);
            }

            jumpOutLayers.Sort(delegate (JumpOutLayer x, JumpOutLayer y) {
                return y.slowestEta.CompareTo(x.slowestEta);
            });

            currentZ = 0.0f;
            for (int i=0; i < jumpOutLayers.Count; i++)
            {
                // Each layer is centred in its own span. Example: depths 22 then 44 give z 11 and
                // 22 + 22 = 44.
                jumpOutLayers[i].zPosition = new Vector3(0, 0, currentZ + (jumpOutLayers[i].zDepth * 0.5f));
                currentZ = currentZ + jumpOutLayers[i].zDepth;
            }

        }

        /// <summary>
        /// Only creates and appends the layer; the caller still adds the ship's entry. Example:
        /// existing depth 22 and a new ship of radius 5 give depth 11 and z 22 + 5.5 = 27.5.
        /// </summary>
        public JumpOutLayer addNewJumpOutLayer(OperationsControl otherOps)
        {
            float currentZ = 0.0f;
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                currentZ = currentZ + jumpOutLayers[i].zDepth;
            }

            JumpOutLayer newJumpOutLayer = new JumpOutLayer();
            newJumpOutLayer.zDepth = otherOps.radius * radiusMultiplierForDepth;
            newJumpOutLayer.zPosition = new Vector3(0, 0, currentZ + (newJumpOutLayer.zDepth * 0.5f));
            jumpOutLayers.Add(newJumpOutLayer);

            return newJumpOutLayer;
        }

        public Vector3 getJumpOutPosition(OperationsControl otherOps)
        {
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                if (jumpOutLayers[i].jumpOutPositions.ContainsKey(otherOps))
                {
                    return jumpOutLayers[i].jumpOutPositions[otherOps] + jumpOutLayers[i].zPosition;
                }
            }

            // A ship that holds no slot gets Vector3.zero.
            return Vector3.zero;
        }

        public void addToQueueIfNotPresent(OperationsControl otherOps)
        {
            //Final Check.
            dropDestroyedUsers();

            if (!jumpOutQueuedUsers.Contains(otherOps))
            {
                jumpOutQueuedUsers.Add(otherOps);
                findJumpOutPosition(otherOps);
            }
        }

        public void removeFromQueue(OperationsControl otherOps)
        {
            //Final Check.
            dropDestroyedUsers();

            if (jumpOutQueuedUsers.Contains(otherOps))
            {
                jumpOutQueuedUsers.Remove(otherOps);
                removeFromLayer(otherOps);
            }
        }

        // Destroyed ships leave the queue and free their layer slots.
        void dropDestroyedUsers()
        {
            // OperationsControl compares equal to null once destroyed through Unity's overloaded
            // ==, yet still works as a dictionary key by reference, so its slot can be found and
            // removed. The ToList snapshot is taken before RemoveAll changes the queue.
            foreach (OperationsControl gone in jumpOutQueuedUsers.Where(u => u == null).ToList())
                removeFromLayer(gone);
            jumpOutQueuedUsers.RemoveAll(item => item == null);
        }

        public void removeFromLayer(OperationsControl otherOps)
        {
            int removalSlot = -1;
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                if (jumpOutLayers[i].jumpOutPositions.ContainsKey(otherOps))
                {
                    jumpOutLayers[i].jumpOutPositions.Remove(otherOps);
                    // A layer left empty is dropped so later layers close the gap.
                    if (jumpOutLayers[i].jumpOutPositions.Count == 0)
                        removalSlot = i;
                }
            }

            if (removalSlot > -1)
            {
                removeLayer(removalSlot);
            }
        }

        /// <summary>
        /// Later layers slide back by the removed depth but keep their order. Example: depths 22,
        /// 11, 44 at z 11, 27.5, 55; removing slot 1 moves the last to 44. Writing zPosition.z in
        /// place works because JumpOutLayer is a class, so the list holds references.
        /// </summary>
        public void removeLayer(int layerSlot)
        {
            float depthToRemove = 0.0f;
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                if (i == layerSlot)
                {
                    depthToRemove = jumpOutLayers[i].zDepth;
                }

                if (i > layerSlot)
                {
                    jumpOutLayers[i].zPosition.z = jumpOutLayers[i].zPosition.z - depthToRemove;
                }
            }

            jumpOutLayers.RemoveAt(layerSlot);

        }

        public int getQueuePosition(OperationsControl otherOps)
        {
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                if (jumpOutLayers[i].jumpOutPositions.ContainsKey(otherOps))
                {
                    return i;
                }
            }

            // Returns 0 both for a ship in the first layer and for a ship in no layer.
            return 0;
        }

        /// <summary>
        /// True only when the ship sits in layer 0, the layer with the largest ETA after a reorder.
        /// </summary>
        public bool inJumpPosition(OperationsControl otherOps)
        {
            for (int i = 0; i < jumpOutLayers.Count; i++)
            {
                if ((i == 0) && jumpOutLayers[i].jumpOutPositions.ContainsKey(otherOps))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the queue in joining order: the start offset is the first ship's radius, each ship
        /// ahead adds 2.2 times its radius and the given ship adds its own radius. Example: radii
        /// 10, 5, 8 with the third as target give 10 + 22 + 11 + 8 = 51. An empty queue gives 0.
        /// </summary>
        public float getQueueDistance(OperationsControl otherOps)
        {
            float distanceFromStart = 0.0f;
            bool pastOurShip = false;

            if(jumpOutQueuedUsers.Count > 0)
            {
                // The start offset uses the first queued ship's radius; each step uses that ship's own.
                distanceFromStart = distanceFromStart + (jumpOutQueuedUsers[0].radius);
            }

            for (int i = 0; i < jumpOutQueuedUsers.Count; i++)
            {
                if(!pastOurShip)
                {
                    distanceFromStart = distanceFromStart + (jumpOutQueuedUsers[i].radius);
                }

                if (jumpOutQueuedUsers[i] == otherOps)
                {
                    pastOurShip = true;
                }

                if (!pastOurShip)
                {
                    distanceFromStart = distanceFromStart + (jumpOutQueuedUsers[i].radius*1.2f);
                }
            }

            return distanceFromStart;
        }

        public class JumpOutLayer
        {
            public float zDepth;
            public Vector3 zPosition;
            /// <summary>
            /// Largest time any occupant needs to reach its slot, set by updateEta and used as the
            /// sort key.
            /// </summary>
            public float slowestEta;

            public void updateEta(Transform wormhole)
            {
                // Each ETA is distance over movement speed; the layer keeps the largest, and an
                // empty layer stays at 0.
                slowestEta = 0.0f;
                float thisEta;
                foreach (KeyValuePair<OperationsControl, Vector3> kp in jumpOutPositions)
                {
                    // Distance over speed to the ship's slot, which is local to the wormhole, as
                    // Pather's marker is translated.
                    thisEta = Vector3.Distance(kp.Key.myTransform.position, wormhole.position + wormhole.rotation * (kp.Value + zPosition)) / kp.Key.databaseShip.shipData.flightCharacteristics.movementSpeed;

                    if (thisEta > slowestEta)
                    {
                        slowestEta = thisEta;
                    }
                }
            }

            /// <summary>
            /// Maps each ship to its offset inside the layer plane, before zPosition is added.
            /// </summary>
            public Dictionary<OperationsControl, Vector3> jumpOutPositions = new Dictionary<OperationsControl, Vector3>();

        }

    }


}
