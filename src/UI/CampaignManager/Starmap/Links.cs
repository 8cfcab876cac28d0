using System.Collections.Generic;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap
{
    /// <summary>
    /// The link lines between star-system hubs. One line per pair of linked systems (either
    /// order), drawn as a thin stretched rect between the two hub positions in the links
    /// container. Hubs show and place their own links; the network status icons recolour them.
    /// </summary>
    public class Links
    {
        public static Color lineCol = new Color(1f, 1f, 1f, 0.35f);
        public static Color lineColNetworked = new Color(0.35f, 0.8f, 1f, 0.8f);
        public static Color lineColNetworkedBad = new Color(1f, 0.3f, 0.2f, 0.8f);

        /// <summary>
        /// Line thickness in UI pixels.
        /// </summary>
        public static float lineWidth = 2f;

        /// <summary>
        /// Whether the lines are clipped by UI masks (all modes except the campaign map).
        /// </summary>
        public bool setAsMaskable = false;

        public class Link
        {
            public StarSystem a;
            public StarSystem b;
            public GameObject line;
            public Color colour = lineCol;
        }

        private GameObject container;
        private List<Link> links = new List<Link>();

        public Links(GameObject container)
        {
            this.container = container;
        }

        /// <summary>
        /// Removes every line.
        /// </summary>
        public void clear()
        {
            for (int i = 0; i < links.Count; i++)
            {
                if (links[i].line != null)
                {
                    Object.Destroy(links[i].line);
                }
            }
            links.Clear();
        }

        /// <summary>
        /// Creates the line between a and b on first use, places it between the two UI positions
        /// and shows or hides it.
        /// </summary>
        public void showLink(StarSystem a, StarSystem b, Vector3 from, Vector3 to, bool visible)
        {
            Link link = findLink(a, b);
            if (link == null)
            {
                if (!visible)
                {
                    return;
                }
                link = new Link();
                link.a = a;
                link.b = b;
                link.line = createSegment(container, "Link " + a.refName + " - " + b.refName);
                links.Add(link);
            }
            placeSegment(link.line, from, to, lineWidth);
            if (link.line.activeSelf != visible)
            {
                link.line.SetActive(visible);
            }
        }

        /// <summary>
        /// Changes the colour of the line between a and b (either order); a pair with no line yet
        /// keeps the colour for when it is created.
        /// </summary>
        public void RevealNewColor(StarSystem a, StarSystem b, Color colour)
        {
            Link link = findLink(a, b);
            if (link == null)
            {
                link = new Link();
                link.a = a;
                link.b = b;
                link.line = createSegment(container, "Link " + a.refName + " - " + b.refName);
                link.line.SetActive(false);
                links.Add(link);
            }
            link.colour = colour;
        }

        private Link findLink(StarSystem a, StarSystem b)
        {
            for (int i = 0; i < links.Count; i++)
            {
                if ((links[i].a == a && links[i].b == b) || (links[i].a == b && links[i].b == a))
                {
                    return links[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A new, empty line object under the container.
        /// </summary>
        public static GameObject createSegment(GameObject container, string name)
        {
            GameObject segment = new GameObject(name, typeof(RectTransform));
            if (container != null)
            {
                segment.transform.SetParent(container.transform, false);
            }
            return segment;
        }

        /// <summary>
        /// Stretches a line object from one local UI point to another: centred between them, as
        /// long as their distance, turned to their direction.
        /// </summary>
        public static void placeSegment(GameObject segment, Vector3 from, Vector3 to, float width)
        {
            RectTransform rt = (RectTransform)segment.transform;
            Vector2 delta = new Vector2(to.x - from.x, to.y - from.y);
            rt.localPosition = new Vector3((from.x + to.x) / 2f, (from.y + to.y) / 2f, 0f);
            rt.sizeDelta = new Vector2(delta.magnitude, width);
            rt.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
        }
    }
}
