// Stand-in for Unity's engine: Random, the engine's shared random numbers.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_Rand = new System.Random();

		// max is exclusive (max <= min gives min)
		public static int Range(int min, int max) => max <= min ? min : s_Rand.Next(min, max);

		// both ends inclusive
		public static float Range(float min, float max) => min + (max - min) * value;

		static float value => (float)(s_Rand.Next(0, 16777217) / 16777216.0);
	}
}
