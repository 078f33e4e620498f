// Stand-in for Unity's Random (UnityEngine): seedable engine random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>Seeds the generator (the tests' seed hook).</summary>
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>A float in [0,1].</summary>
        public static float value => (float)rng.NextDouble();

        /// <summary>A float between min and max; the bounds may come in either order.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int in [min,max), or in (max,min] when max is below min.</summary>
        public static int Range(int min, int max)
        {
            if (min <= max)
                return min == max ? min : rng.Next(min, max);
            return min - rng.Next(min - max);
        }
    }
}
