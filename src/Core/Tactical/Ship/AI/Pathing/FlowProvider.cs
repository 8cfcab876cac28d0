/*
 * Builds the flow boxes for one ship, either by generating them around its extents or by
 * collecting FlowBox components already placed under it. Generated boxes form a 3 by 3 by 3 grid
 * of 27 cells, each on its own GameObject that FlowBox.init parents to the ship. The middle cell
 * becomes the only center repeller, and the eight corner cells get a narrower active angle. When
 * existing boxes are collected instead, centerRepellers stays empty.
 */
using JALNERO.Core.Tactical.Ship.AI.Pathing;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    [System.Serializable]
    public class FlowProvider
    {
        public List<FlowBox> flowBox = new List<FlowBox>();
        public List<FlowBox> centerRepellers = new List<FlowBox>();

        public FlowProvider(OperationsControl ops)
        {
            if (ops.unitPrefabInfo.autoFlowbox && ops.unitPrefabInfo.pathfindingCollider != null)
            {
                float xSize, ySize, zSize;
                FlowBox theFlowBox;
                float flowBoxBorderAmount = 2f; // how much more (i.e. x2) the flow box size is in each direction than the x.y.z size of the owner (this can be used for example to avoid going too close to another ship.)
                // Outer slabs are twice the smallest half-extent thick, so extents (2, 1, 4) give
                // 1 * 2 = 2.
                float finalSize = Mathf.Min(ops.extents.x, Mathf.Min(ops.extents.y, ops.extents.z)) * flowBoxBorderAmount;
                for (int x = 0; x < 3; x++)
                {
                    for (int y = 0; y < 3; y++)
                    {
                        for (int z = 0; z < 3; z++)
                        {
                            // Index 1 is the middle slab, which spans the full hull on that axis
                            // (extents * 2).
                            if (x != 1)
                            {
                                xSize = finalSize;
                            }
                            else
                            {
                                xSize = ops.extents.x * 2f;
                            }
                            if (y != 1)
                            {
                                ySize = finalSize;
                            }
                            else
                            {
                                ySize = ops.extents.y * 2f;
                            }
                            if (z != 1)
                            {
                                zSize = finalSize;
                            }
                            else
                            {
                                zSize = ops.extents.z * 2f;
                            }
                            GameObject flowBoxGameObj = new GameObject("FlowBox");
                            theFlowBox = flowBoxGameObj.AddComponent<FlowBox>();
                            // Each offset is the extent plus half the box size, so an outer box
                            // touches the hull. With extents (2, 1, 4), cell (2, 1, 1) gets size
                            // (2, 2, 8) at (3, 0, 0) and spans x from 2 to 4.
                            theFlowBox.init(ops, new Vector3((x - 1) * (ops.extents.x + xSize / 2f), (y - 1) * (ops.extents.y + ySize / 2f), (z - 1) * (ops.extents.z + zSize / 2f)), new Vector3(xSize, ySize, zSize));
                            flowBox.Add(theFlowBox);
                            if (x == 1 && y == 1 && z == 1)
                            {
                                // A zero ownerDirection with a 180 degree angle makes FlowBox
                                // treat this cell as active from every side and push ships
                                // straight away from it.
                                theFlowBox.ownerDirection = Vector3.zero; // reset it to make the center a repeller... 
                                theFlowBox.activeAngle = 180f;
                                centerRepellers.Add(theFlowBox);
                            }
                            if (x != 1 && y != 1 && z != 1)
                            {
                                theFlowBox.activeAngle = 45f;// ~ this is to avoid projecting my own direction further into between the two box corners...
                            }
                        }
                    }
                }
            }
            else
            {
                flowBox = ops.GetComponentsInChildren<FlowBox>().ToList();
                for (int i = 0; i < flowBox.Count; i++)
                {
                    flowBox[i].ops = ops;
                    // A hand-placed box with no assigned collider falls back to the BoxCollider on
                    // its own object.
                    if (flowBox[i].flowBoxCollider == null)
                    {
                        flowBox[i].flowBoxCollider = flowBox[i].GetComponent<BoxCollider>();
                    }
                    flowBox[i].InitManual();
                }
            }
        }
    }
}
