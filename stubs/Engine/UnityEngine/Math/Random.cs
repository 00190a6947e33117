// Stand-in for UnityEngine.Random (Unity): random numbers from one shared generator.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        // The maximum is exclusive; with max below min the range is (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            return minInclusive < maxExclusive
                ? _random.Next(minInclusive, maxExclusive)
                : _random.Next(maxExclusive + 1, minInclusive + 1);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
        }
    }
}
