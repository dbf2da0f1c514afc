// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random random = new System.Random();

		/// <summary>
		/// A float between the two bounds, both included; the bounds may come in either order.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			float t;
			lock (random)
				t = random.NextInt64(0, (1L << 24) + 1) / (float)(1 << 24);
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		/// <summary>
		/// An int from min up to but not including max; min itself when they are equal.
		/// </summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
				return minInclusive;
			lock (random)
			{
				return minInclusive < maxExclusive
					? random.Next(minInclusive, maxExclusive)
					: random.Next(maxExclusive + 1, minInclusive + 1);
			}
		}
	}
}
