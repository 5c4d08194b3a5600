// Stand-in for Unity's engine: UnityEngine.Debug (the log, written to the console), UnityException and StackTraceUtility.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// Where the log goes (the console by default; a host or a test may redirect it).
		public static Action<string> LogWriter = Console.WriteLine;

		// The game runs here as a release build would on a device.
		public static bool isDebugBuild
		{
			get { return false; }
		}

		public static void Log(object message)
		{
			Write(message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + (message == null ? "Null" : message.ToString()));
		}

		public static void LogError(object message)
		{
			Write("Error: " + (message == null ? "Null" : message.ToString()));
		}

		public static void LogException(Exception exception)
		{
			Write("Exception: " + exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				LogError("Assertion failed");
			}
		}

		// Pauses the editor: no editor here.
		public static void Break()
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		private static void Write(string line)
		{
			Action<string> writer = LogWriter;
			if (writer != null)
			{
				writer(line);
			}
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace()
		{
			return new System.Diagnostics.StackTrace(1, true).ToString();
		}
	}
}
