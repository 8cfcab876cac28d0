using System.Collections.Generic;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.Fleets
{
    /// <summary>
    /// The planned routes of fleets on the starmap: for each shown fleet, a chain of line segments
    /// from its location through the systems of its path. Star-system coordinates become UI
    /// positions as (coords + margin) * scale, the same placement the hubs use.
    /// </summary>
    public class RouteLines
    {
        public static Color routeCol = new Color(1f, 1f, 1f, 0.8f);
        public static float lineWidth = 3f;

        private GameObject container;
        private float scale;
        /// <summary>
        /// The margin in model units (unscaled).
        /// </summary>
        private Vector2 margin;

        private Dictionary<StarFleet, List<GameObject>> routes = new Dictionary<StarFleet, List<GameObject>>();

        /// <param name="scaledMargin">The display margin in scaled UI pixels (StarmapUI.getDisplayMargin).</param>
        public RouteLines(GameObject container, float scale, Vector2 scaledMargin)
        {
            this.container = container;
            this.scale = scale;
            this.margin = scale != 0f ? scaledMargin / scale : scaledMargin;
        }

        /// <summary>
        /// A new map scale; the shown routes are redrawn at it.
        /// </summary>
        public void setScale(float newScale)
        {
            scale = newScale;
            List<StarFleet> shown = new List<StarFleet>(routes.Keys);
            for (int i = 0; i < shown.Count; i++)
            {
                showRoute(shown[i]);
            }
        }

        /// <summary>
        /// Draws (or redraws) the route of the fleet; a fleet without a path shows none.
        /// </summary>
        public void showRoute(StarFleet fleet)
        {
            removeRoute(fleet);

            Path path = fleet.GetPath();
            if (path == null || path.nodes == null || path.nodes.Count == 0 || fleet.location == null)
            {
                return;
            }

            List<Vector2> points = new List<Vector2>();
            points.Add(fleet.location.coords);
            for (int i = 0; i < path.nodes.Count; i++)
            {
                StarSystem node = path.nodes[i] as StarSystem;
                if (node != null && node.coords != points[points.Count - 1])
                {
                    points.Add(node.coords);
                }
            }

            List<GameObject> segments = new List<GameObject>();
            for (int i = 1; i < points.Count; i++)
            {
                GameObject segment = Links.createSegment(container, "Route " + fleet.GetName() + " " + i);
                Links.placeSegment(segment, toUI(points[i - 1]), toUI(points[i]), lineWidth);
                segments.Add(segment);
            }
            routes.Add(fleet, segments);
        }

        public void removeRoute(StarFleet fleet)
        {
            List<GameObject> segments;
            if (routes.TryGetValue(fleet, out segments))
            {
                for (int i = 0; i < segments.Count; i++)
                {
                    if (segments[i] != null)
                    {
                        Object.Destroy(segments[i]);
                    }
                }
                routes.Remove(fleet);
            }
        }

        public void clear()
        {
            List<StarFleet> shown = new List<StarFleet>(routes.Keys);
            for (int i = 0; i < shown.Count; i++)
            {
                removeRoute(shown[i]);
            }
        }

        private Vector3 toUI(Vector2 coords)
        {
            return new Vector3((coords.x + margin.x) * scale, (coords.y + margin.y) * scale, 0f);
        }
    }
}
