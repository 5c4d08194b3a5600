// Stand-in for Unity's engine: Random, the global random generator, over System.Random with a settable seed.
// The seed starts fixed (0), so that runs repeat; InitState re-seeds it.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static readonly object s_Lock = new object();
		private static System.Random s_Random = new System.Random(0);

		public static void InitState(int seed)
		{
			lock (s_Lock)
			{
				s_Random = new System.Random(seed);
			}
		}

		// In [0, 1].
		public static float value
		{
			get
			{
				lock (s_Lock)
				{
					return (float)s_Random.NextDouble();
				}
			}
		}

		// In [min, max], both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// In [min, max): max excluded; min when they are equal; in (max, min] when max < min.
		public static int Range(int min, int max)
		{
			lock (s_Lock)
			{
				if (min < max) return (int)(min + (long)(s_Random.NextDouble() * ((long)max - min)));
				if (min > max) return (int)(min - (long)(s_Random.NextDouble() * ((long)min - max)));
				return min;
			}
		}
	}
}
