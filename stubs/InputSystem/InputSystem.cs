// Stands in for UnityEngine.InputSystem (InputSystem.onAfterUpdate, Mouse.current, controls) and
// UnityEngine.InputSystem.LowLevel (InputState.Change, InputUpdateType), and for
// UnityEngine.Analytics.Analytics. Plain: there is no device; a control keeps the last value
// written to it, and analytics events go nowhere.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>Never raised: no input update runs headless.</summary>
        public static event Action onAfterUpdate
        {
            add { s_AfterUpdate += value; }
            remove { s_AfterUpdate -= value; }
        }

        private static Action s_AfterUpdate;
    }

    public abstract class InputControl
    {
        public string name { get; internal set; } = "";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;

        public TValue ReadValue() { return m_Value; }
    }

    public class Vector2Control : InputControl<Vector2> { }

    public class ButtonControl : InputControl<float>
    {
        public bool isPressed { get { return m_Value > 0.5f; } }
        /// <summary>
        /// These two are always false in this stub, so code that waits for a press or release edge
        /// never runs. The Input System gives true in the frame the button went down or came up.
        /// </summary>
        public bool wasPressedThisFrame { get { return false; } }
        public bool wasReleasedThisFrame { get { return false; } }
    }

    public class InputDevice
    {
    }

    /// <summary>A plain mouse: always present, never moved by a device.</summary>
    public class Mouse : InputDevice
    {
        private static Mouse s_Current = new Mouse();

        public static Mouse current { get { return s_Current; } }

        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton" };

        /// <summary>Moves the stored pointer position only.</summary>
        public void WarpCursorPosition(Vector2 position) { this.position.m_Value = position; }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum InputUpdateType
    {
        None = 0,
        Dynamic = 1,
        Fixed = 2,
        BeforeRender = 4,
        Editor = 8,
        Manual = 16,
        Default = Dynamic | Fixed | Editor
    }

    public static class InputState
    {
        /// <summary>Writes the value into the control.</summary>
        public static void Change<TState>(InputControl<TState> control, TState state, InputUpdateType updateType = InputUpdateType.None)
            where TState : struct
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            control.m_Value = state;
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2
    }

    /// <summary>Sends nothing.</summary>
    public static class Analytics
    {
        public static bool enabled { get; set; }

        /// <summary>
        /// Both overloads return AnalyticsDisabled whatever enabled holds. The Unity service
        /// returns Ok when it accepts the event.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.AnalyticsDisabled; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }

        public static AnalyticsResult FlushEvents() { return AnalyticsResult.AnalyticsDisabled; }
    }
}
