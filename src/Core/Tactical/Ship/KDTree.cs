using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// A 3D k-d tree over a fixed set of points (mesh vertices), for nearest-point lookups. Each
    /// node splits on x, y, z in turn; FindNearest returns the index of the nearest point in the
    /// array the tree was made from.
    /// </summary>
    public class KDTree
    {
        private KDTree[] lr;
        private Vector3 pivot;
        private int pivotIndex;
        private int axis;

        public static KDTree MakeFromPoints(Vector3[] points)
        {
            if (points == null || points.Length == 0)
            {
                return null;
            }

            int[] indices = new int[points.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }
            return MakeFromPointsInner(0, 0, points.Length - 1, points, indices);
        }

        private static KDTree MakeFromPointsInner(int depth, int stIndex, int enIndex, Vector3[] points, int[] indices)
        {
            KDTree root = new KDTree();
            root.axis = depth % 3;
            int splitPoint = FindPivotIndex(points, indices, stIndex, enIndex, root.axis);

            root.pivotIndex = indices[splitPoint];
            root.pivot = points[root.pivotIndex];
            root.lr = new KDTree[2];

            int leftEndIndex = splitPoint - 1;
            if (leftEndIndex >= stIndex)
            {
                root.lr[0] = MakeFromPointsInner(depth + 1, stIndex, leftEndIndex, points, indices);
            }

            int rightStartIndex = splitPoint + 1;
            if (rightStartIndex <= enIndex)
            {
                root.lr[1] = MakeFromPointsInner(depth + 1, rightStartIndex, enIndex, points, indices);
            }

            return root;
        }

        /// <summary>
        /// Sorts the index range on the axis and returns the middle position, so left holds the
        /// lower half and right the upper half.
        /// </summary>
        private static int FindPivotIndex(Vector3[] points, int[] indices, int stIndex, int enIndex, int axis)
        {
            int count = enIndex - stIndex + 1;
            int[] part = new int[count];
            System.Array.Copy(indices, stIndex, part, 0, count);
            System.Array.Sort(part, (a, b) =>
            {
                int c = points[a][axis].CompareTo(points[b][axis]);
                return c != 0 ? c : a.CompareTo(b);
            });
            System.Array.Copy(part, 0, indices, stIndex, count);
            return stIndex + count / 2;
        }

        public int FindNearest(Vector3 pt)
        {
            float bestSqDist = float.MaxValue;
            int bestIndex = -1;
            Search(pt, ref bestSqDist, ref bestIndex);
            return bestIndex;
        }

        private void Search(Vector3 pt, ref float bestSqSoFar, ref int bestIndex)
        {
            float mySqDist = (pivot - pt).sqrMagnitude;
            if (mySqDist < bestSqSoFar)
            {
                bestSqSoFar = mySqDist;
                bestIndex = pivotIndex;
            }

            float planeDist = pt[axis] - pivot[axis];
            int selector = planeDist <= 0 ? 0 : 1;

            if (lr[selector] != null)
            {
                lr[selector].Search(pt, ref bestSqSoFar, ref bestIndex);
            }

            // The other side can only hold a nearer point when the splitting plane is nearer than
            // the best found so far.
            selector = (selector + 1) % 2;
            float sqPlaneDist = planeDist * planeDist;
            if (lr[selector] != null && bestSqSoFar > sqPlaneDist)
            {
                lr[selector].Search(pt, ref bestSqSoFar, ref bestIndex);
            }
        }
    }
}
