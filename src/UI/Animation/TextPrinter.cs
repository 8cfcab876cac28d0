using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Animation
{
    /// <summary>
    /// Types text into a legacy Text or a TextMeshProUGUI on the same object, a few characters per
    /// frame, over printTime seconds of unscaled time. The full text can be read back through
    /// text at once, while it is still being printed. Rich-text tags are never cut in half.
    /// </summary>
    public class TextPrinter : MonoBehaviour
    {
        public Text textComponent;
        public TextMeshProUGUI textComponentTM;

        /// <summary>
        /// Seconds to print a whole text.
        /// </summary>
        public float printTime = 0.4f;

        private string fullText = "";
        private bool printing;
        private float printStartedAt;
        private bool selfInitComplete;
        private bool written;

        /// <summary>
        /// The whole text; setting it prints it like setText.
        /// </summary>
        public string text
        {
            get { return fullText; }
            set { setText(value); }
        }

        public Color color
        {
            get
            {
                selfInit();
                if (textComponent != null)
                {
                    return textComponent.color;
                }
                if (textComponentTM != null)
                {
                    return textComponentTM.color;
                }
                return Color.white;
            }
            set
            {
                selfInit();
                if (textComponent != null)
                {
                    textComponent.color = value;
                }
                if (textComponentTM != null)
                {
                    textComponentTM.color = value;
                }
            }
        }

        /// <summary>
        /// Starts printing newText from its first character. Setting the text already shown (or
        /// being printed) does not restart the print. On an inactive object the text is shown whole.
        /// </summary>
        public void setText(string newText)
        {
            if (newText == null)
            {
                newText = "";
            }
            if (written && newText == fullText)
            {
                return;
            }
            fullText = newText;

            if (!gameObject.activeInHierarchy || printTime <= 0f || fullText.Length == 0)
            {
                setTextInstant(fullText);
                return;
            }

            printing = true;
            printStartedAt = Time.unscaledTime;
            write("");
        }

        /// <summary>
        /// Shows newText whole at once, ending any print in progress.
        /// </summary>
        public void setTextInstant(string newText)
        {
            fullText = newText == null ? "" : newText;
            printing = false;
            write(fullText);
        }

        private void Update()
        {
            if (!printing)
            {
                return;
            }

            float fraction = (Time.unscaledTime - printStartedAt) / printTime;
            if (fraction >= 1f)
            {
                printing = false;
                write(fullText);
                return;
            }

            write(fullText.Substring(0, cutPoint(fullText, Mathf.CeilToInt(fullText.Length * fraction))));
        }

        /// <summary>
        /// A text left half printed when the object is switched off is completed.
        /// </summary>
        private void OnDisable()
        {
            if (printing)
            {
                printing = false;
                write(fullText);
            }
        }

        /// <summary>
        /// Moves a cut that falls inside a rich-text tag to the end of that tag.
        /// </summary>
        private static int cutPoint(string s, int cut)
        {
            if (cut >= s.Length)
            {
                return s.Length;
            }
            int open = s.LastIndexOf('<', cut > 0 ? cut - 1 : 0);
            if (open >= 0)
            {
                int close = s.IndexOf('>', open);
                if (close >= cut)
                {
                    return close + 1;
                }
            }
            return cut;
        }

        private void selfInit()
        {
            if (selfInitComplete)
            {
                return;
            }
            if (textComponent == null && textComponentTM == null)
            {
                textComponent = GetComponent<Text>();
                if (textComponent == null)
                {
                    textComponentTM = GetComponent<TextMeshProUGUI>();
                }
            }
            selfInitComplete = true;
        }

        private void write(string shown)
        {
            selfInit();
            written = true;
            if (textComponent != null)
            {
                textComponent.text = shown;
            }
            else if (textComponentTM != null)
            {
                textComponentTM.text = shown;
            }
        }
    }
}
