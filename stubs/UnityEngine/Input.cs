// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Mouse, touches, keys and tilt, as the host set them for this frame.</summary>
    public static class Input
    {
        internal static readonly bool[] buttonHeld = new bool[3];
        internal static readonly bool[] buttonDown = new bool[3];
        internal static readonly bool[] buttonUp = new bool[3];
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static Touch[] touchList = new Touch[0];

        /// <summary>In screen pixels, y up from the bottom (GUI points have y down from the top).</summary>
        public static Vector3 mousePosition { get; internal set; }

        public static Vector3 acceleration { get; internal set; }

        public static string inputString { get; internal set; }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < 3 && buttonHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < 3 && buttonDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < 3 && buttonUp[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return keysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        internal static void Reset()
        {
            for (int i = 0; i < 3; i++)
                buttonHeld[i] = buttonDown[i] = buttonUp[i] = false;
            keysHeld.Clear();
            keysDown.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
            acceleration = new Vector3(0f, 0f, -1f);
            inputString = string.Empty;
        }
    }

    /// <summary>
    /// Unity's Touch also carries deltaPosition, deltaTime, tapCount and more, but this one has
    /// only a finger id, a position and a phase.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    /// <summary>
    /// Only some of Unity's key codes are here, at Unity's values; keys such as Insert or the shift
    /// and control keys have no member.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
        Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287,
        F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }
}
