// Stand-in for Unity's engine: Random, the global random generator, over System.Random with a settable seed.
// The seed starts fixed (0), so that runs repeat; InitState or seed re-seeds it.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static readonly object s_Lock = new object();
		private static int s_Seed;
		private static System.Random s_Random = new System.Random(0);

		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		public static void InitState(int seed)
		{
			lock (s_Lock)
			{
				s_Seed = seed;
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

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float radius = MathF.Sqrt(value);
				return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = MathF.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(MathF.Cos(angle) * r, MathF.Sin(angle) * r, z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				return onUnitSphere * MathF.Cbrt(value);
			}
		}
	}
}
