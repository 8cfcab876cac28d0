using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.Console
{
    /// <summary>
    /// The in-game console's view: shows its panel while the console is visible, shows the log in
    /// a Text, and hands each line submitted in the input field to the console to run.
    /// </summary>
    public class ConsoleView : MonoBehaviour
    {
        public GameObject viewContainer;
        public Text logText;
        public InputField inputField;

        private ConsoleController console;

        private void Awake()
        {
            console = Service<ConsoleController>.GetInstance();
            console.visibilityChanged += onVisibilityChanged;
            console.logChanged += onLogChanged;
            if (inputField != null)
            {
                inputField.onSubmit.AddListener(submit);
            }

            setVisible(console.amVisible);
            if (console.log != null)
            {
                onLogChanged(console.log);
            }
        }

        private void OnDestroy()
        {
            if (console != null)
            {
                console.visibilityChanged -= onVisibilityChanged;
                console.logChanged -= onLogChanged;
            }
            if (inputField != null)
            {
                inputField.onSubmit.RemoveListener(submit);
            }
        }

        /// <summary>
        /// Runs a line as if typed into the console, then clears the input for the next one.
        /// </summary>
        public void submit(string line)
        {
            if (line == null)
            {
                return;
            }
            console.runCommandString(line);
            if (inputField != null)
            {
                inputField.text = "";
                if (console.amVisible)
                {
                    inputField.ActivateInputField();
                }
            }
        }

        /// <summary>
        /// Scenes also set the console's flag directly (the manager and the battle clear it as they
        /// start); the panel follows the flag.
        /// </summary>
        private void LateUpdate()
        {
            if (viewContainer != null && viewContainer.activeSelf != console.amVisible)
            {
                setVisible(console.amVisible);
            }
        }

        private void onVisibilityChanged(bool visible)
        {
            setVisible(visible);
        }

        private void setVisible(bool visible)
        {
            if (viewContainer != null && viewContainer.activeSelf != visible)
            {
                viewContainer.SetActive(visible);
                // The input field takes or gives up the focus as the game's other edit fields do,
                // so key shortcuts stand still while the console is typed in.
                Service<SupervisorService>.GetInstance().events.FireEditFieldActive(visible);
            }
            if (visible && inputField != null)
            {
                inputField.text = "";
                inputField.ActivateInputField();
            }
        }

        private void onLogChanged(string[] log)
        {
            if (logText != null)
            {
                logText.text = string.Join("\n", log);
            }
        }
    }
}
