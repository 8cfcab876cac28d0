using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Editor gizmo helpers (drawn from OnDrawGizmos*; nothing is drawn headless).
    /// </summary>
    public static class DebugDisplay
    {
        /// <summary>
        /// Outlines a box collider's world bounds in the colour, at the given opacity.
        /// </summary>
        public static void DrawBoxCollider(Color color, BoxCollider boxCollider, float alpha)
        {
            if (boxCollider == null)
            {
                return;
            }

            Gizmos.color = new Color(color.r, color.g, color.b, alpha);
            Gizmos.DrawWireCube(boxCollider.bounds.center, boxCollider.bounds.size);
        }
    }
}
