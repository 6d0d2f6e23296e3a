// Stand-in for UnityEngine.Screen, SleepTimeout and Handheld (Unity engine): a 1080 x 1920 portrait phone screen
// that nothing is drawn on; vibration does nothing.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }
}
