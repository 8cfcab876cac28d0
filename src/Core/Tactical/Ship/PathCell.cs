using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// The cells around a pathfinding cell on the horizontal plane.
    /// </summary>
    public class PathCell
    {
        /// <summary>
        /// The eight unit directions to the neighbouring cells: the four sides, then the four
        /// diagonals.
        /// </summary>
        public static List<Vector3> getSurroundingVectors()
        {
            return new List<Vector3>
            {
                Vector3.forward,
                Vector3.right,
                Vector3.back,
                Vector3.left,
                (Vector3.forward + Vector3.right).normalized,
                (Vector3.back + Vector3.right).normalized,
                (Vector3.back + Vector3.left).normalized,
                (Vector3.forward + Vector3.left).normalized
            };
        }
    }
}
