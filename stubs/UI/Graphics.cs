// Stand-in for UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage, Text (legacy),
// and UnityEngine.UI.Extensions.UICircle. Plain value holders: nothing is drawn.
using System;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>The RectTransform of this object (null when the object has a plain Transform).</summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // No fading headless: the end state is applied at once.
            var c = color; c.a = alpha; color = c;
        }
        /// <summary>
        /// Both cross-fades set color itself at once in this stub; Unity fades the CanvasRenderer's
        /// colour over the duration and leaves the Graphic's color as it was.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var c = targetColor; if (!useAlpha) c.a = color.a; color = c;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
        private Sprite m_OverrideSprite;
        public Type type { get; set; } = Type.Simple;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        /// <summary>Clamped to 0..1 as in the engine.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get; set; } = 14;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>Circle primitive (a Graphic); stores its shape settings only.</summary>
    public class UICircle : UnityEngine.UI.MaskableGraphic
    {
        public int ArcSteps { get; set; } = 100;
        public float Arc { get; set; } = 1f;
        public bool Fill { get; set; } = true;
        public float Thickness { get; set; } = 5f;
        public int Padding { get; set; }
    }
}
