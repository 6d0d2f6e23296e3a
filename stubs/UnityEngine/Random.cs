// Stand-in for UnityEngine.Random (Unity engine): System.Random behind Unity's calls.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>An int from min (inclusive) to max (exclusive); min when max is not above it.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (random) return random.Next(min, max);
        }
    }
}
