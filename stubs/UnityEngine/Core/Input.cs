// Stand-in for UnityEngine.Input and KeyCode: no device; keys, mouse buttons, axes, mouse position and
// typed text come from state the harness sets (UnityEngine.StandIn.PlayerLoop.PressKey/HoldKey/
// ReleaseKey/SetMousePosition/SetAxis/TypeText) and change at frame starts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// BeginFrame clears the down and up sets and releases keys queued for release or auto-release
    /// into the up set. It then moves queued presses into the held set, adding a key to the down
    /// set only if it was not already held, and marks presses made without hold for auto-release at
    /// the next frame start. It also moves the typed text into inputString. The query methods only
    /// read these sets, so a key pressed without hold reads as down on one frame and up on the
    /// next.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
        Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119,
        X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        internal static readonly List<KeyValuePair<KeyCode, bool>> s_PressQueue = new List<KeyValuePair<KeyCode, bool>>();  // key, hold
        internal static readonly List<KeyCode> s_ReleaseQueue = new List<KeyCode>();
        internal static readonly HashSet<KeyCode> s_AutoRelease = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_MouseScrollDelta;
        internal static string s_TypedQueue = "";
        internal static string s_InputString = "";

        // Called by the frame driver at the start of each frame.
        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in s_AutoRelease)
                if (s_Held.Remove(k)) s_Up.Add(k);
            s_AutoRelease.Clear();
            foreach (KeyCode k in s_ReleaseQueue)
                if (s_Held.Remove(k)) s_Up.Add(k);
            s_ReleaseQueue.Clear();
            foreach (KeyValuePair<KeyCode, bool> p in s_PressQueue)
            {
                if (s_Held.Add(p.Key)) s_Down.Add(p.Key);
                if (!p.Value) s_AutoRelease.Add(p.Key);
            }
            s_PressQueue.Clear();
            s_InputString = s_TypedQueue;
            s_TypedQueue = "";
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        /// <summary>
        /// An unknown key name gives false here, unlike Unity, which throws an ArgumentException.
        /// </summary>
        public static bool GetKey(string name) { KeyCode k; return TryKey(name, out k) && GetKey(k); }
        public static bool GetKeyDown(string name) { KeyCode k; return TryKey(name, out k) && GetKeyDown(k); }
        public static bool GetKeyUp(string name) { KeyCode k; return TryKey(name, out k) && GetKeyUp(k); }
        static bool TryKey(string name, out KeyCode k)
        {
            k = KeyCode.None;
            if (string.IsNullOrEmpty(name)) return false;
            if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
            {
                char c = char.ToLowerInvariant(name[0]);
                k = (KeyCode)(int)c;
                return true;
            }
            return Enum.TryParse(name.Replace(" ", ""), true, out k);
        }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// An axis name that is not set gives 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
        }
        /// <summary>
        /// Returns the stored value just as GetAxis does; Unity smooths GetAxis and leaves
        /// GetAxisRaw unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }
        /// <summary>
        /// Always false here, as is GetButtonUp; Unity reports the frame on which a virtual button
        /// is pressed or released.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return s_MouseScrollDelta; } }
        /// <summary>
        /// Fixed values here, where Unity reports the platform's actual mouse and touch support.
        /// </summary>
        public static bool mousePresent { get { return true; } }
        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
        public static string inputString { get { return s_InputString; } }
        public static int touchCount { get { return 0; } }
        public static bool touchSupported { get { return false; } }
    }
}
