// Stand-in for Unity's Input, Touch and KeyCode: no device is read. The host sets the touches, the mouse and the keys
// between frames (EngineHost.SetTouches, MousePosition, SetMouseButton, SetKey); a press or release set before a
// frame is "down" or "up" during that frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        // For each held button or key, and for each released one, the frame its change belongs to.
        internal static readonly Dictionary<object, int> pressed = new Dictionary<object, int>();
        internal static readonly Dictionary<object, int> released = new Dictionary<object, int>();
        internal static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }

        public static int touchCount { get { return touchList.Length; } }

        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetMouseButtonDown(int button) { return pressed.TryGetValue(button, out int f) && f == Time.frameCount; }

        public static bool GetMouseButtonUp(int button) { return released.TryGetValue(button, out int f) && f == Time.frameCount; }

        public static bool GetKeyDown(KeyCode key) { return pressed.TryGetValue(key, out int f) && f == Time.frameCount; }

        // A change set between frames belongs to the next frame.
        internal static void Set(object control, bool down)
        {
            if (down == pressed.ContainsKey(control)) return;
            if (down) { pressed[control] = Time.frameCount + 1; released.Remove(control); }
            else { pressed.Remove(control); released[control] = Time.frameCount + 1; }
        }

        internal static void Reset()
        {
            pressed.Clear();
            released.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
