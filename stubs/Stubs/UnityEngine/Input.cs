// Stand-in for UnityEngine's Input (headless): keys, buttons, mouse and axes whose state the start program sets
// through UnityEngine.Headless.HeadlessInput; a press or release shows in GetKeyDown/GetKeyUp during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        internal sealed class States<T>
        {
            readonly HashSet<T> held = new HashSet<T>();
            readonly HashSet<T> pendingDown = new HashSet<T>(), pendingUp = new HashSet<T>();
            HashSet<T> down = new HashSet<T>(), up = new HashSet<T>();

            public bool Held(T key) { lock (held) return held.Contains(key); }
            public bool Down(T key) { lock (held) return down.Contains(key); }
            public bool Up(T key) { lock (held) return up.Contains(key); }

            public void Set(T key, bool pressed)
            {
                lock (held)
                {
                    if (pressed && held.Add(key)) pendingDown.Add(key);
                    if (!pressed && held.Remove(key)) pendingUp.Add(key);
                }
            }

            public void BeginFrame()
            {
                lock (held)
                {
                    down = new HashSet<T>(pendingDown);
                    up = new HashSet<T>(pendingUp);
                    pendingDown.Clear();
                    pendingUp.Clear();
                }
            }
        }

        internal static readonly States<KeyCode> keys = new States<KeyCode>();
        internal static readonly States<string> buttons = new States<string>();
        internal static readonly States<int> mouseButtons = new States<int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector2 pendingScroll;

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => keys.Held(key);
        public static bool GetKeyDown(KeyCode key) => keys.Down(key);
        public static bool GetKeyUp(KeyCode key) => keys.Up(key);
        /// <summary>
        /// An unknown button name gives false in this stub, unlike Unity, which throws an
        /// ArgumentException for a button not set up in the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttons.Down(buttonName);
        public static bool GetMouseButton(int button) => mouseButtons.Held(button);
        public static bool GetMouseButtonDown(int button) => mouseButtons.Down(button);
        public static bool GetMouseButtonUp(int button) => mouseButtons.Up(button);

        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            lock (axes) return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        /// <summary>Makes the presses and releases since the last frame visible for this one.</summary>
        internal static void BeginFrame()
        {
            keys.BeginFrame();
            buttons.BeginFrame();
            mouseButtons.BeginFrame();
            lock (axes)
            {
                mouseScrollDelta = pendingScroll;
                pendingScroll = Vector2.zero;
            }
        }
    }
}
