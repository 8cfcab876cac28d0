/*
 * Writes text to whichever of a legacy Text or a TextMeshProUGUI the object uses, finding the
 * component itself when neither is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.Animation
{
    public class TextSetter : MonoBehaviour
    {
        public TextMeshProUGUI textComponentTM;
        public Text textComponent;
        private bool usingTm;
        private bool selfInitComplete;

		private Color _color;
		public Color color
		{
			get
			{
				return _color;
			}
			set{
				_color = value;
			}
		}

		public void OnEnable()
		{
			if (!selfInitComplete)
			{
				selfInit();
			}
		}

		/// <summary>
		/// Text is preferred: it is looked up first, and when both fields are set it decides
		/// usingTm. setText calls this too, because it may run before OnEnable has ever fired.
		/// </summary>
		private void selfInit()
		{
			if (textComponent == null && textComponentTM == null)
			{
				textComponent = gameObject.GetComponent<Text>();
				if (textComponent == null)
				{
					textComponentTM = gameObject.GetComponent<TextMeshProUGUI>();
				}
			}
			if (textComponent != null)
			{
				usingTm = false;
			}
			else if (textComponentTM != null)
			{
				usingTm = true;
			}
			selfInitComplete = true;
		}

        public void setText(string newText)
        {
			if (!selfInitComplete)
			{
				selfInit();
			}

			if (usingTm)
			{
				textComponentTM.text = newText;
			}
			else
			{
				textComponent.text = newText;
			}
        }
    }
}
