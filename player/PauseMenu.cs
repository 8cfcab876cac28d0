using JALNERO.Core.Campaign;
using JALNERO.Core.Tactical;
using JALNERO.UI.SystemMenus;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The pause menu as the manager and battle scenes hold it: its panel with a resume button and
    /// a button back to the title menu, each with its label. It hides itself as it wakes, and Escape opens it.
    /// </summary>
    public static class PauseMenu
    {
        public static void wire(GameObject root)
        {
            if (root.GetComponentInChildren<ManagerController>(true) == null && root.GetComponentInChildren<MapController>(true) == null)
                return;
            PauseMenuController menu = Wiring.add<PauseMenuController>("PauseMenuController", root);
            button("resumeButton", "Resume", menu.gameObject).onClick.AddPersistentListener(menu.resume);
            button("quitToMenuButton", "Quit to menu", menu.gameObject).onClick.AddPersistentListener(menu.quickResetToMenu);
        }

        static Button button(string name, string label, GameObject parent)
        {
            Button button = Wiring.add<Button>(name, parent);
            Wiring.add<Text>("label", button.gameObject).text = label;
            return button;
        }
    }
}
