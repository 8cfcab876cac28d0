/*
 * Stretches an Image between two points, from and to, as a right-angled connector drawn with one
 * of four corner sprites. Awake finds the parent CanvasScaler and records its scale, Start caches
 * the RectTransform, and each Update rebuilds the rectangle from the two points. Points that are
 * not flagged as UI coordinates are multiplied by the canvas scale first. The rectangle's size is
 * divided back by that scale, and the sprite is picked from stalkType and the direction from one
 * point to the other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting
{

    public class DiagramLine : MonoBehaviour
    {

        /// <summary>
        /// Corner sprites that Update assigns to lineImage; which corner is used depends on
        /// stalkType and on the relative placement of from and to.
        /// </summary>
        public Sprite diagramLineTL;
        public Sprite diagramLineTR;
        public Sprite diagramLineBL;
        public Sprite diagramLineBR;

        public Image lineImage;
        public Vector2 from;
        public Vector2 to;
        public RectTransform rt;
        /// <summary>
        /// Picks the sprite table in Update: the Vertical and Horizontal branches map the same four
        /// directions to different corners.
        /// </summary>
        public StalkTypes stalkType;
        /// <summary>
        /// When true, from is used as it is; when false, it is multiplied by the canvas scale
        /// before use. toIsFromUi does the same for to.
        /// </summary>
        public bool fromIsFromUi;
        public bool toIsFromUi;
        private CanvasScaler canvasScaler;

        Canvas canvas;

        bool cScalerFound;
        /// <summary>
        /// Scale of the CanvasScaler's transform, or (1,1,1) when there is none; only the x
        /// component is read.
        /// </summary>
        Vector3 cScale;
        float fromx;
        float fromy;
        float tox;
        float toy;
        float finalX;
        float finalY;
        float width;
        float height;

        public enum StalkTypes
        {
            Vertical,
            Horizontal
        }

        void Awake()
        {
            canvas = GetComponentInParent<Canvas>().rootCanvas;

            // With no CanvasScaler above this object, cScale stays at 1, so the multiply and
            // divide steps in Update leave values unchanged.
            canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
            if (canvasScaler != null)
            {

                cScalerFound = true;
                cScale = canvasScaler.transform.localScale;
            }
            else
            {
                cScalerFound = false;
                cScale = new Vector3(1, 1, 1);
            }
        }

        void Start()
        {
            // Update writes through rt every frame, so it must be set before the first Update
            // runs.
            rt = (RectTransform) transform;
        }

        void Update()
        {

            // Re-read every frame so a change in the canvas scale, such as after a resolution
            // change, is picked up.
            if (cScalerFound)
            {
                cScale = canvasScaler.transform.localScale;
            }

            if (fromIsFromUi)
            {
                fromx = from.x;
                fromy = from.y;
            }
            else
            {
                // Both axes are multiplied by cScale.x.
                fromx = from.x * cScale.x;
                fromy = from.y * cScale.x;
            }

            if (toIsFromUi)
            {
                tox = to.x;
                toy = to.y;
            }
            else
            {
                tox = to.x * cScale.x;
                toy = to.y * cScale.x;
            }


            // The rectangle starts at the smaller coordinate and spans the difference. Example:
            // scaled from (200,100) and to (80,160) give finalX 80 and width 120, then finalY 100
            // and height 60.
            if (tox < fromx)
            {
                finalX = tox;
                width = fromx - tox;
            }
            else
            {
                finalX = fromx;
                width = tox - fromx;
            }

            if (toy < fromy)
            {
                finalY = toy;
                height = fromy - toy;
            }
            else
            {
                finalY = fromy;
                height = toy - fromy;
            }

            // A floor of 3 keeps a visible stroke when both points share an x or a y.
            if (width < 3)
            {
                width = 3;
            }

            if (height < 3)
            {
                height = 3;
            }

            // When to lies left of or below from, the rectangle's start is moved 2 units past to,
            // which gives finalX 82 in the example above.
            if (tox < fromx)
            {
                finalX = tox + 2;
            }

            if (toy < fromy)
            {
                finalY = toy + 2;
            }

            rt.position = new Vector3(finalX, finalY, 0);
            // position is set in world space; localPosition is then rewritten only to force the
            // local z to 0.
            rt.localPosition = new Vector3(rt.localPosition.x, rt.localPosition.y, 0);
            // The size is divided by the scale because sizeDelta is measured in the canvas's own
            // units. The example becomes (60,30) when cScale.x is 2.
            rt.sizeDelta = new Vector2(width * (1f / cScale.x), height * (1f / cScale.x));

            // Vertical and Horizontal lines use different corners for the same direction. With
            // from (200,100) and to (80,160), a Vertical line rises to the left and gets
            // diagramLineTR, while a Horizontal one gets diagramLineBL.
            if (stalkType == StalkTypes.Vertical)
            {
                // Vertical:
                if (fromy < toy)
                {
                    if (fromx < tox)
                    {
                        // From bottom left to top right.
                        lineImage.sprite = diagramLineTL;
                    }
                    else
                    {
                        // From bottom right to top left.                    
                        lineImage.sprite = diagramLineTR;
                    }
                }
                else
                {
                    if (fromx < tox)
                    {
                        // From top left to bottom right.  
                        lineImage.sprite = diagramLineBL;
                    }
                    else
                    {
                        // From top right to bottom left.                    
                        lineImage.sprite = diagramLineBR;
                    }
                }
            }
            else if (stalkType == StalkTypes.Horizontal)
            {
                // Horizontal:
                if (fromx < tox)
                {
                    if (fromy < toy)
                    {
                        // From bottom left to top right.
                        lineImage.sprite = diagramLineBR;
                    }
                    else
                    {
                        // From top left to bottom right.
                        lineImage.sprite = diagramLineTR;
                    }
                }
                else
                {
                    if (fromy < toy)
                    {
                        // From bottom right to top left.
                        lineImage.sprite = diagramLineBL;
                    }
                    else
                    {
                        // From top right to bottom left.                    
                        lineImage.sprite = diagramLineTL;
                    }
                }
            }
        }
    }
}
