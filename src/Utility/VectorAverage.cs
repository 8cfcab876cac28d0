/*
 * Returns the arithmetic mean of a list of 3D or 2D vectors by summing them and dividing by the
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    public class VectorAverage
    {
        public static Vector3 get(List<Vector3> vectors)
        {
            Vector3 total = Vector3.zero;
            for (int i = 0; i < vectors.Count; i++)
            {
                total = total + vectors[i];
            }
            // An empty list returns zero and a single vector is returned unchanged. Example:
            // (2,0,0) and (4,2,0) sum to (6,2,0), giving (3,1,0).
            if (vectors.Count > 1)
            {
                total = total / vectors.Count;
            }
            return total;
        }

        public static Vector2 get(List<Vector2> vectors)
        {
            Vector2 total = Vector2.zero;
            for (int i = 0; i < vectors.Count; i++)
            {
                total = total + vectors[i];
            }
            if (vectors.Count > 1)
            {
                total /= vectors.Count;
            }
            return total;
        }
    }
}
