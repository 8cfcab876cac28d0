using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.Utility.Line
{
    /// <summary>
    /// A set of screen-space polylines drawn over the UI for world-space paths (order lines, range
    /// rings). The group owns one folder object under the given UI parent; enabling the group shows
    /// the folder. Each redraw replaces all lines; points are kept in world space and projected
    /// through the camera.
    /// </summary>
    public class LineGroup
    {
        public class Polyline
        {
            public List<Vector3> worldPoints;
            public List<Vector3> screenPoints;
            public Color colour;
            public float scale;
        }

        private GameObject folder;
        private Camera cam;
        private bool outline;
        private Color outlineColour;
        private List<Polyline> lines = new List<Polyline>();

        public LineGroup(RectTransform parent, string name, Camera cam)
        {
            this.cam = cam;
            folder = new GameObject(name, typeof(RectTransform));
            folder.transform.SetParent(parent, false);
        }

        /// <summary>
        /// Draws every line with an outline of the given colour.
        /// </summary>
        public void setOutline(bool on, Color colour)
        {
            outline = on;
            outlineColour = colour;
        }

        public void enable(bool on)
        {
            if (folder != null && folder.activeSelf != on)
            {
                folder.SetActive(on);
            }
        }

        public bool isActive()
        {
            return folder != null && folder.activeSelf;
        }

        public void destroy()
        {
            lines.Clear();
            if (folder != null)
            {
                Object.Destroy(folder);
            }
            folder = null;
        }

        /// <summary>
        /// Replaces the drawn lines: one polyline per point list, coloured by the colour at the same
        /// index (white when missing) and widened by the scale at that index (1 when missing).
        /// </summary>
        public void createLinesFromVector3(List<List<Vector3>> pointSets, List<Color> colours, List<float> scales = null)
        {
            lines.Clear();
            if (pointSets == null)
            {
                return;
            }
            for (int i = 0; i < pointSets.Count; i++)
            {
                Polyline line = new Polyline();
                line.worldPoints = new List<Vector3>(pointSets[i]);
                line.screenPoints = new List<Vector3>();
                if (cam != null)
                {
                    for (int p = 0; p < line.worldPoints.Count; p++)
                    {
                        line.screenPoints.Add(cam.WorldToScreenPoint(line.worldPoints[p]));
                    }
                }
                line.colour = colours != null && i < colours.Count ? colours[i] : Color.white;
                line.scale = scales != null && i < scales.Count ? scales[i] : 1f;
                lines.Add(line);
            }
        }
    }
}
