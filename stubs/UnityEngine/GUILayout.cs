// Stand-in for UnityEngine.GUILayout (Unity engine): the immediate-mode debug GUI draws nothing and is never clicked.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static bool Button(string text) { return false; }
    }
}
