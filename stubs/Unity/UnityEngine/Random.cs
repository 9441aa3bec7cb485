// Stand-in for UnityEngine.Random (engine core): random numbers from a shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_Random = new System.Random();

        /// <summary>
        /// A float between min and max, both included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            lock (s_Random)
                return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }

        /// <summary>
        /// An int from min up to but not including max; min itself when max is not above it.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
                return minInclusive;

            lock (s_Random)
                return s_Random.Next(minInclusive, maxExclusive);
        }
    }
}
