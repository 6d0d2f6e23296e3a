// Stand-in for UnityEngine.Time (Unity engine): the frame loop's clock, advanced by Engine.Tick.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }
    }
}
