// Stand-in for UnityEngine.Input, KeyCode and TouchScreenKeyboard (Unity engine): there is no keyboard, mouse or
// touch screen, so nothing is ever pressed; the host acts through the components' methods instead.
namespace UnityEngine
{
    public enum KeyCode { None, Escape = 27 }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetKeyDown(KeyCode key) { return false; }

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
