using JALNERO.Console;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The console panel as the scenes hold it: the log text and the input field sit inside the
    /// panel (viewContainer) that the view shows while the console is visible.
    /// </summary>
    public static class ConsoleWiring
    {
        public static void wire(GameObject root)
        {
            foreach (ConsoleView view in root.GetComponentsInChildren<ConsoleView>(true))
            {
                view.viewContainer = Wiring.node("ConsolePanel", view.gameObject, false);
                view.logText = Wiring.add<Text>("ConsoleLog", view.viewContainer);
                view.inputField = Wiring.add<InputField>("ConsoleInput", view.viewContainer);
            }
        }
    }
}
