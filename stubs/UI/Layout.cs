// Stand-in for UnityEngine.UI layout and canvas helpers: LayoutRebuilder (no-op), LayoutElement,
// LayoutGroup/HorizontalLayoutGroup, ScrollRect, CanvasScaler, GraphicRaycaster; and
// UnityEngine.RectOffset (the layout padding). No layout is computed: components store values.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        private RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value ?? new RectOffset(); } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ScrollRect : MonoBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        private float m_Horizontal;
        private float m_Vertical;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>Nothing scrolls by itself headless, so this stays what was last set (zero by default).</summary>
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public float horizontalNormalizedPosition { get { return m_Horizontal; } set { SetNormalized(value, m_Vertical); } }
        public float verticalNormalizedPosition { get { return m_Vertical; } set { SetNormalized(m_Horizontal, value); } }
        public Vector2 normalizedPosition { get { return new Vector2(m_Horizontal, m_Vertical); } set { SetNormalized(value.x, value.y); } }

        /// <summary>
        /// Here the event fires at once and the values are kept just as given. In Unity the setters
        /// move the content, the normalized position is read back from the content and view bounds,
        /// and onValueChanged is sent later in LateUpdate.
        /// </summary>
        private void SetNormalized(float h, float v)
        {
            if (h == m_Horizontal && v == m_Vertical) return;
            m_Horizontal = h; m_Vertical = v;
            onValueChanged.Invoke(new Vector2(h, v));
        }

        public void StopMovement() { velocity = Vector2.zero; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
    }

    /// <summary>Plain: no UI raycasts are made headless.</summary>
    public class GraphicRaycaster : MonoBehaviour
    {
        public bool ignoreReversedGraphics { get; set; } = true;
    }
}
