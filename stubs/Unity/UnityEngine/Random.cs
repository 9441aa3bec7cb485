// Stand-in for UnityEngine.Random (engine core): random numbers from a shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static System.Random s_Random = new System.Random();

        /// <summary>
        /// A float between min and max, both included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            lock (s_Lock)
                return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }

        /// <summary>
        /// An int from min up to but not including max; min itself when max is not above it.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
                return minInclusive;

            lock (s_Lock)
                return s_Random.Next(minInclusive, maxExclusive);
        }

        /// <summary>Starts the shared generator again from the given seed.</summary>
        public static void InitState(int seed)
        {
            lock (s_Lock)
                s_Random = new System.Random(seed);
        }

        /// <summary>A point inside the sphere of radius 1, evenly spread.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                lock (s_Lock)
                {
                    while (true)
                    {
                        var p = new Vector3((float)s_Random.NextDouble() * 2f - 1f, (float)s_Random.NextDouble() * 2f - 1f, (float)s_Random.NextDouble() * 2f - 1f);
                        if (p.sqrMagnitude <= 1f)
                            return p;
                    }
                }
            }
        }
    }
}
