// Stand-in for UnityEngine.Input, KeyCode and TouchScreenKeyboard (Unity engine): there is no keyboard, mouse or
// touch screen; the host acts through the components' methods instead, and may press a key (the phone's back
// button, Escape) for one frame.
namespace UnityEngine
{
    public enum KeyCode { None, Escape = 27 }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        static KeyCode pressed;
        static int pressedFrame = -1;

        /// <summary>The host presses a key: GetKeyDown answers true for it during the next frame.</summary>
        public static void Press(KeyCode key)
        {
            pressed = key;
            pressedFrame = Time.frameCount;
        }

        public static bool GetKeyDown(KeyCode key) { return key == pressed && Time.frameCount == pressedFrame; }

        public static bool GetMouseButtonDown(int button) { return false; }

        public static bool GetMouseButtonUp(int button) { return false; }
    }

    /// <summary>The on-screen keyboard of an input field; the stand-in's is never done.</summary>
    public class TouchScreenKeyboard
    {
        public bool done { get; internal set; }
        public bool wasCanceled { get; internal set; }
    }
}
