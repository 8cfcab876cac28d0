using JALNERO.Core.Tactical;
using JALNERO.UI.Buttons;
using JALNERO.UI.Tactical;
using UnityEngine;
using UnityEngine.Events;

namespace Player
{
    /// <summary>
    /// The battle HUD's speed controls as the tactical scene holds them: the speed toggle and the
    /// tactical pause button each carry a shortcut label that presses them on their key
    /// (ToggleSpeed, TacticalPause).
    /// </summary>
    public static class SpeedControls
    {
        public static void wire(GameObject root)
        {
            GameUIReferences hud = root.GetComponentInChildren<GameUIReferences>(true);
            if (hud == null)
                return;
            GameSpeedController speed = Wiring.add<GameSpeedController>("gameSpeedController", hud.gameObject);
            hud.gameSpeedController = speed;
            speed.gameSpeedContainer = Wiring.node("gameSpeedContainer", speed.gameObject);
            speed.pauseButton = Wiring.node("pauseButton", speed.gameObject);
            shortcut(speed.gameSpeedContainer, "ToggleSpeed", speed.handleButtonPress);
            shortcut(speed.pauseButton, "TacticalPause", speed.handleTacticalPausePress);
        }

        static void shortcut(GameObject button, string input, UnityAction press)
        {
            ShortcutDisplayer label = Wiring.add<ShortcutDisplayer>("shortcut", button);
            label.shortcut = input;
            label.onInputDetected = new UnityEvent();
            label.onInputDetected.AddListener(press);
        }
    }
}
