using UnityEngine;

namespace JALNERO.UI
{
    /// <summary>
    /// The pointer's current mode (what a click does) and submode, the mode the pointer would take
    /// over the item under it, and the drag state of the current press. A mode set in hold mode
    /// stays until it is changed, instead of ending when its key is released.
    /// </summary>
    public static class MousePointer
    {
        private static MouseModes mode = MouseModes.Ready;
        private static MouseSubModes submode = MouseSubModes.None;

        public static MouseModes mouseHoverMode = MouseModes.Ready;
        public static bool inHoldMode = false;
        public static bool boxSelect = false;

        public static Vector3 movementStart = Vector3.zero;
        public static Vector3 movementEnd = Vector3.zero;
        public static Vector3 movementStartCorrected = Vector3.zero;
        public static Vector3 movementEndCorrected = Vector3.zero;

        /// <summary>
        /// Sets the mode and submode; holdMode says whether the new mode is held.
        /// </summary>
        public static void SetMode(MouseModes newMode, MouseSubModes newSubmode = MouseSubModes.None, bool holdMode = false)
        {
            mode = newMode;
            submode = newSubmode;
            inHoldMode = holdMode;
        }

        public static MouseModes GetMode()
        {
            return mode;
        }

        public static MouseSubModes GetSubmode()
        {
            return submode;
        }

        /// <summary>
        /// Holds the mode, or drops back to Ready when it is already the current mode.
        /// </summary>
        public static void toggleHoldMode(MouseModes toggledMode)
        {
            if (mode == toggledMode)
            {
                SetMode(MouseModes.Ready);
            }
            else
            {
                SetMode(toggledMode, MouseSubModes.None, true);
            }
        }

        /// <summary>
        /// Keeps the current mode while a drag is in progress.
        /// </summary>
        public static void startHoldMode()
        {
            inHoldMode = true;
        }
    }
}
