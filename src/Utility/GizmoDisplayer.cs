using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Keeps named debug markers (points and one box) from code that has no gizmo callback of its
    /// own, such as the pathfinder. Only the latest position per name is kept; drawing them is left
    /// to the editor.
    /// </summary>
    public static class GizmoDisplayer
    {
        public static Dictionary<string, Vector3> points = new Dictionary<string, Vector3>();
        public static Vector3 cubeCentre = Vector3.zero;
        public static Vector3 cubeSize = Vector3.zero;

        public static void gizmoPoint(Vector3 position, string name)
        {
            points[name ?? ""] = position;
        }

        public static void gizmoCube(Vector3 centre, Vector3 size)
        {
            cubeCentre = centre;
            cubeSize = size;
        }
    }
}
