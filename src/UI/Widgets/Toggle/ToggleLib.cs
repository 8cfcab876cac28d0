using JALNERO.Core;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Widgets.Toggle
{
    /// <summary>
    /// Three-state toggles: On (checked), Off (unchecked) and Half (checked with the half-check
    /// sprite), used when a mixed selection is partly on. The state is read back from the toggle and
    /// its check mark sprite.
    /// </summary>
    public static class ToggleLib
    {
        /// <summary>
        /// Half while the check mark shows the half sprite (also just after a click on a half
        /// toggle), otherwise On or Off from the toggle.
        /// </summary>
        public static ShipSelection.ButtonStatus getStatus(UnityEngine.UI.Toggle toggle, Sprite check, Sprite half)
        {
            Image mark = findCheckMark(toggle, check, half);
            if (mark != null && half != null && mark.sprite == half)
            {
                return ShipSelection.ButtonStatus.Half;
            }
            return toggle.isOn ? ShipSelection.ButtonStatus.On : ShipSelection.ButtonStatus.Off;
        }

        /// <summary>
        /// Shows the status without raising the toggle's change event.
        /// </summary>
        public static void setStatus(ShipSelection.ButtonStatus status, UnityEngine.UI.Toggle toggle, Sprite check, Sprite half)
        {
            Image mark = findCheckMark(toggle, check, half);
            switch (status)
            {
                case ShipSelection.ButtonStatus.On:
                    if (mark != null) mark.sprite = check;
                    toggle.SetIsOnWithoutNotify(true);
                    break;
                case ShipSelection.ButtonStatus.Half:
                    if (mark != null) mark.sprite = half;
                    toggle.SetIsOnWithoutNotify(true);
                    break;
                case ShipSelection.ButtonStatus.Off:
                    if (mark != null) mark.sprite = check;
                    toggle.SetIsOnWithoutNotify(false);
                    break;
            }
        }

        /// <summary>
        /// The check mark is the toggle's child image showing the check or half sprite; failing
        /// that, its last child image other than the background.
        /// </summary>
        private static Image findCheckMark(UnityEngine.UI.Toggle toggle, Sprite check, Sprite half)
        {
            Image[] images = toggle.GetComponentsInChildren<Image>(true);
            Image fallback = null;
            for (int i = 0; i < images.Length; i++)
            {
                if (images[i].gameObject == toggle.gameObject || images[i] == (Object)toggle.targetGraphic)
                {
                    continue;
                }
                if (images[i].sprite != null && (images[i].sprite == check || images[i].sprite == half))
                {
                    return images[i];
                }
                fallback = images[i];
            }
            return fallback;
        }
    }
}
