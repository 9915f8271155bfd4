// Part of the headless stand-in of Unity: how the start program acts as the user's keyboard, mouse and gamepad.
// Changes made between frames show in UnityEngine.Input from the next frame on.
namespace UnityEngine.Headless
{
    public static partial class HeadlessInput
    {
        /// <summary>A key, with the virtual button that Unity's default input manager binds to it (Return: "Submit",
        /// Escape: "Cancel").</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            Input.keys.Set(key, pressed);
            string button = key == KeyCode.Return ? "Submit" : key == KeyCode.Escape ? "Cancel" : null;
            if (button != null) SetButton(button, pressed);
        }

        /// <summary>A virtual button of Unity's input manager, e.g. "Submit" or "Cancel".</summary>
        public static void SetButton(string buttonName, bool pressed) => Input.buttons.Set(buttonName, pressed);

        public static void SetMouseButton(int button, bool pressed) => Input.mouseButtons.Set(button, pressed);

        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

        public static void SetAxis(string axisName, float value)
        {
            // Clamped even for mouse-delta axes such as "Mouse X", which Unity leaves unclamped.
            lock (Input.axes) Input.axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        }

        public static void Scroll(Vector2 delta)
        {
            lock (Input.axes) Input.pendingScroll += delta;
        }
    }
}
