// Stand-in for Unity's engine: the screen and device settings (a 1024x768 landscape screen unless the host sets another size).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Screen
	{
		private static int s_Width = 1024;
		private static int s_Height = 768;

		public static int width { get { return s_Width; } }

		public static int height { get { return s_Height; } }

		public static float dpi { get; set; } = 96f;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	// The phone's activity spinner: nothing to show here.
	public static class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
		{
		}

		public static void StartActivityIndicator()
		{
		}

		public static void StopActivityIndicator()
		{
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class ScreenCapture
	{
		// Nothing is rendered: the capture is a blank (black) PNG of the screen's size. A relative path is taken under persistentDataPath.
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			Texture2D shot = new Texture2D(Screen.width, Screen.height);
			Color[] black = new Color[Screen.width * Screen.height];
			for (int i = 0; i < black.Length; i++)
				black[i] = new Color(0f, 0f, 0f, 1f);
			shot.SetPixels(black);
			File.WriteAllBytes(path, shot.EncodeToPNG());
		}
	}
}

namespace UnityEngine.Rendering
{
	public static class SplashScreen
	{
		// No engine splash is shown here.
		public static bool isFinished { get { return true; } }
	}
}

namespace UnityEngine.Profiling
{
	// No profiler is attached; the memory figures are the .NET runtime's.
	public static class Profiler
	{
		public static bool enabled { get; set; }

		public static long usedHeapSizeLong { get { return GC.GetTotalMemory(false); } }

		public static long GetMonoHeapSizeLong()
		{
			return GC.GetGCMemoryInfo().HeapSizeBytes;
		}

		public static long GetMonoUsedSizeLong()
		{
			return GC.GetTotalMemory(false);
		}

		public static long GetTotalAllocatedMemoryLong()
		{
			return GC.GetTotalMemory(false);
		}

		public static long GetTotalReservedMemoryLong()
		{
			return GC.GetGCMemoryInfo().TotalCommittedBytes;
		}

		public static long GetTotalUnusedReservedMemoryLong()
		{
			return Math.Max(0L, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false));
		}
	}
}
