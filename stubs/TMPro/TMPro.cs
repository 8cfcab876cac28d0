// Stand-in for TMPro (TextMeshPro): TMP_Text / TextMeshProUGUI / TextMeshPro text holders (Graphics),
// TMP_InputField (text field with the same event behaviour as UnityEngine.UI.InputField, plus the
// stand-in SubmitText), TMP_SpriteAsset and TMP_FontAsset (plain assets). Nothing is drawn;
// <sprite=…> and other rich-text tags stay in the stored text.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Asset : UnityEngine.Object { }
    public class TMP_SpriteAsset : TMP_Asset { }
    public class TMP_FontAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public virtual void SetText(string sourceText) { text = sourceText; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool richText { get; set; } = true;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        /// <summary>
        /// Empty here, so no mesh or text info is produced, whereas in TextMeshPro this call
        /// regenerates the text mesh at once.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = "";
        private bool m_Focused;

        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        public TMP_Text textComponent { get; set; }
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

        public void ActivateInputField() { m_Focused = true; }
        public void DeactivateInputField() { m_Focused = false; }

        public override void OnSelect(BaseEventData eventData) { m_Focused = true; onSelect.Invoke(m_Text); }
        public override void OnDeselect(BaseEventData eventData) { m_Focused = false; onDeselect.Invoke(m_Text); }

        /// <summary>Stand-in: the user types <paramref name="input"/> and presses Enter.</summary>
        public void SubmitText(string input)
        {
            text = input;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
            onSubmit.Invoke(m_Text);
        }

        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
    }
}
