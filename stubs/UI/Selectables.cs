// Stand-in for UnityEngine.UI selectables: Selectable, Button, Toggle, Slider, Dropdown, InputField.
// Plain value holders that fire their events as the engine does: setters invoke onValueChanged
// when the value changes, the *WithoutNotify methods do not; Button/Toggle react to a (direct)
// OnPointerClick; InputField.SubmitText stands in for the user typing and pressing Enter.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        private bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        /// <summary>
        /// Only the interactable flag is read; Unity also returns false when a parent CanvasGroup
        /// disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }
        protected bool IsActiveAndInteractable() { return enabled && gameObject.activeInHierarchy && IsInteractable(); }

        /// <summary>Makes this the selected object (sends OnSelect to the object's ISelectHandlers).</summary>
        public virtual void Select() { EventSystem.SelectObject(gameObject); }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A left click on an active, interactable button runs onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }

        private void Press()
        {
            if (!IsActiveAndInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActiveAndInteractable()) isOn = !isOn;
        }

        public virtual void OnSubmit(BaseEventData eventData) { if (IsActiveAndInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }

        /// <summary>Clamped to minValue..maxValue (rounded when wholeNumbers), as in the engine.</summary>
        public virtual float value { get { return m_Value; } set { Set(value, true); } }

        public float normalizedValue
        {
            get { return m_MaxValue == m_MinValue ? 0f : (m_Value - m_MinValue) / (m_MaxValue - m_MinValue); }
            set { this.value = m_MinValue + (m_MaxValue - m_MinValue) * value; }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool sendCallback)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = input < lo ? lo : (input > hi ? hi : input);
            // Halves round away from zero here (2.5 gives 3); Unity's Slider uses Mathf.Round,
            // which rounds halves to the even number (2.5 gives 2).
            if (m_WholeNumbers) v = (float)Math.Round(v, MidpointRounding.AwayFromZero);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }

        /// <summary>Clamped to the option range; ignored while there are no options (as in the engine).</summary>
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            int v = input < 0 ? 0 : (input > m_Options.Count - 1 ? m_Options.Count - 1 : input);
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = (m_Value >= 0 && m_Value < m_Options.Count) ? (m_Options[m_Value].text ?? "") : "";
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>
        /// Both are empty in this stub; Unity's Dropdown opens its option list on a click or
        /// submit.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnSubmit(BaseEventData eventData) { }
    }

    public class InputField : Selectable, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";
        private bool m_Focused;

        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get { return m_Focused; } }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (m_Text == v) return;
            m_Text = v;
            if (textComponent != null) textComponent.text = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Focus is set at once here; Unity only requests activation, and isFocused turns true on a
        /// later frame.
        /// </summary>
        public void ActivateInputField() { m_Focused = true; }
        public void DeactivateInputField() { m_Focused = false; }

        /// <summary>Stand-in: the user types <paramref name="input"/> and presses Enter.</summary>
        public void SubmitText(string input)
        {
            text = input;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
            onSubmit.Invoke(m_Text);
        }

        /// <summary>
        /// No active or interactable check is made here; Unity ignores submit on an inactive or
        /// non-interactable field.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
    }
}
