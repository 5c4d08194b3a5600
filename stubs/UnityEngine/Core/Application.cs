// Stand-in for Unity's engine: UnityEngine.Application (paths under a host data folder, platform, quit).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private static string s_HostDataFolder;

		// Set by the host: the folder that holds the persistent data (saves, PlayerPrefs) and the cache. Default: "Data" beside the program.
		public static string HostDataFolder
		{
			get { return s_HostDataFolder ?? Path.Combine(AppContext.BaseDirectory, "Data"); }
			set { s_HostDataFolder = value; }
		}

		public static string persistentDataPath
		{
			get { return EnsureFolder(Path.Combine(HostDataFolder, "persistent")); }
		}

		// The folder that holds the game's Resources folder, as the project's Assets folder does in the editor.
		public static string dataPath
		{
			get { return Path.GetDirectoryName(Path.GetFullPath(Resources.RootFolder)); }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		// The host may say which platform it plays (a Linux standalone player by default).
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static string productName
		{
			get { return "CalsaRa"; }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		// Asks the host to end the run (the host then calls PlayerLoop.Quit()).
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			PlayerLoop.QuitRequested = true;
		}

		private static string EnsureFolder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
