// Stand-in for the Unity engine's Random (UnityEngine): seedable with InitState.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_random = new System.Random();

        public static void InitState(int seed) => s_random = new System.Random(seed);
        public static float value => (float)s_random.NextDouble();
        public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);
        // The max is exclusive for ints, as in Unity.
        public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }
}
