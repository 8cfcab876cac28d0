using JALNERO.Core.GBInput;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.Core
{
    /// <summary>
    /// Per-frame pointer and modifier state shared by the battle's input code; MapController calls
    /// update once a frame.
    /// </summary>
    public static class GUICentral
    {
        public static bool ctrlHeld = false;

        public static void update()
        {
            ctrlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            // Clicks over interface elements must not reach the map.
            GBInputManager.isOverGUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }
    }
}
