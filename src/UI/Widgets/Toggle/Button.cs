/*
 * Holds a toggle, its label and two check sprites, and shows a status by handing them to
 * ToggleLib, which sets it without raising the toggle's change event.
 */
using JALNERO.Core;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Widgets.Toggle
{
    /// <summary>
    /// A named three-state toggle button (see ToggleLib).
    /// </summary>
    public class Button : MonoBehaviour
    {
        public Text nameText;
        public UnityEngine.UI.Toggle toggle;
        public Sprite check;
        public Sprite halfCheck;

        public void setStatus(ShipSelection.ButtonStatus status)
        {
            ToggleLib.setStatus(status, toggle, check, halfCheck);
        }
    }
}
