// Stand-in for UnityEngine.EventSystems: the pointer/drag/select handler interfaces the game
// implements, BaseEventData/PointerEventData, and a plain EventSystem (no input module, no
// raycasting: the pointer is never over UI). The game calls some handlers directly.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Use() { m_Used = true; }
        public virtual void Reset() { m_Used = false; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public int pointerId { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public bool fullyExited { get; set; }
        public bool reentered { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    /// <summary>
    /// Plain event system: tracks the selected object (sending ISelectHandler/IDeselectHandler as
    /// the engine does); the pointer is never over a UI object headless.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_Current;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        /// <summary>The active event system; null until one is enabled (or set by the start program).</summary>
        public static EventSystem current
        {
            get { return s_Current; }
            set { s_Current = value; }
        }

        public bool sendNavigationEvents = true;
        public int pixelDragThreshold = 10;
        public GameObject firstSelectedGameObject;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        /// <summary>
        /// In this stub both overloads always give false, so the pointer never counts as over UI,
        /// unlike Unity, which checks the input module's raycast results.
        /// </summary>
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A selection made from inside a select or deselect handler is dropped silently here,
            // whereas Unity also logs an error.
            if (m_SelectionGuard) return;
            if (selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            try
            {
                SendDeselect(m_CurrentSelected, pointer);
                m_CurrentSelected = selected;
                SendSelect(selected, pointer);
            }
            finally { m_SelectionGuard = false; }
        }

        internal static void SendSelect(GameObject go, BaseEventData data)
        {
            if (go == null) return;
            foreach (var h in go.GetComponents<ISelectHandler>())
                if (h != null) h.OnSelect(data);
        }

        internal static void SendDeselect(GameObject go, BaseEventData data)
        {
            if (go == null) return;
            foreach (var h in go.GetComponents<IDeselectHandler>())
                if (h != null) h.OnDeselect(data);
        }

        /// <summary>Selects through the current event system, or directly when there is none.</summary>
        internal static void SelectObject(GameObject go)
        {
            if (s_Current != null) s_Current.SetSelectedGameObject(go);
            else SendSelect(go, new BaseEventData(null));
        }

        /// <summary>
        /// When the current system is disabled, current becomes null here even if another event
        /// system is enabled, unlike Unity, which then falls back to another enabled one.
        /// </summary>
        protected virtual void OnEnable() { if (s_Current == null) s_Current = this; }
        protected virtual void OnDisable() { if (s_Current == this) s_Current = null; }
    }
}
