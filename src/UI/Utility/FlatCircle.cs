using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.Utility
{
    /// <summary>
    /// Evenly spaced points on a circle, for drawing rings and for placing items in a ring.
    /// </summary>
    public static class FlatCircle
    {
        /// <summary>
        /// The plane the circle is laid out in before it is rotated.
        /// </summary>
        public enum Plane { xz, xy }

        /// <summary>
        /// Points used for a plain drawn ring.
        /// </summary>
        private const int ringSegments = 36;

        /// <summary>
        /// A closed ring in the xz plane around c: ringSegments + 1 points, the last equal to the
        /// first, for drawing.
        /// </summary>
        public static List<Vector3> getCoords(Vector3 c, float r)
        {
            List<Vector3> coords = getCoords(c, r, Vector3.zero, ringSegments, Plane.xz);
            coords.Add(coords[0]);
            return coords;
        }

        /// <summary>
        /// count points spaced 360/count degrees apart, starting on the +x axis, in the given plane
        /// around c, then turned by the Euler angles euler about c. Example: count 4, r 10, no
        /// rotation, xz gives (10,0,0), (0,0,10), (-10,0,0), (0,0,-10) added to c.
        /// </summary>
        public static List<Vector3> getCoords(Vector3 c, float r, Vector3 euler, int count, Plane plane)
        {
            List<Vector3> coords = new List<Vector3>();
            if (count <= 0)
            {
                return coords;
            }
            Quaternion rotation = Quaternion.Euler(euler);
            float step = 2f * Mathf.PI / count;
            for (int i = 0; i < count; i++)
            {
                float a = step * i;
                Vector3 offset = plane == Plane.xz
                    ? new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r)
                    : new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0f);
                coords.Add(c + rotation * offset);
            }
            return coords;
        }

        /// <summary>
        /// count points spaced 360/count degrees apart around c in 2D, starting on the +x axis,
        /// turned by euler (only the z angle acts in 2D).
        /// </summary>
        public static List<Vector2> getCoords2d(Vector2 c, float r, Vector3 euler, int count)
        {
            List<Vector2> coords = new List<Vector2>();
            List<Vector3> coords3 = getCoords(Vector3.zero, r, euler, count, Plane.xy);
            for (int i = 0; i < coords3.Count; i++)
            {
                coords.Add(new Vector2(c.x + coords3[i].x, c.y + coords3[i].y));
            }
            return coords;
        }
    }
}
