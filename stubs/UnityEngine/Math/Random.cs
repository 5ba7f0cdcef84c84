// Stand-in for Unity's Random: computes for real with a shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_rng = new System.Random();
        private static int s_seed = System.Environment.TickCount;

        // Setting the seed restarts the sequence, so the same seed gives the same numbers.
        public static int seed
        {
            get { return s_seed; }
            set { s_seed = value; s_rng = new System.Random(value); }
        }

        // Float range: both ends included (t is drawn from 0..1 inclusive).
        public static float Range(float min, float max)
        {
            float t = s_rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
            return min + (max - min) * t;
        }

        // Int range: max excluded; min when the range is empty.
        public static int Range(int min, int max) => max <= min ? min : s_rng.Next(min, max);
    }
}
