// Stand-in for Unity's engine: UnityEngine.Time, a fixed 1/60 s step so that runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		internal const float c_Step = 1f / 60f;

		private static float s_TimeScale = 1f;
		internal static bool s_InFixedUpdate;

		public static float deltaTime
		{
			get { return s_InFixedUpdate ? fixedDeltaTime : c_Step * s_TimeScale; }
		}

		public static float time { get; private set; }

		public static float realtimeSinceStartup { get; private set; }

		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime
		{
			get { return 1f / 3f; }
		}

		internal static void Advance()
		{
			frameCount++;
			time += c_Step * s_TimeScale;
			realtimeSinceStartup += c_Step;
		}

		internal static void Reset()
		{
			frameCount = 0;
			time = 0f;
			realtimeSinceStartup = 0f;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
			s_InFixedUpdate = false;
		}
	}
}
