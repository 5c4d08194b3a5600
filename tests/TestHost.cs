using System;
using System.IO;
using UnityEngine;

namespace Tests
{
	// Gives each test a fresh player loop, an empty data folder and, when asked, a Resources folder of its own.
	public static class TestHost
	{
		public static string Fresh()
		{
			PlayerLoop.Reset();
			string root = Path.Combine(Path.GetTempPath(), "calsara-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			Application.HostDataFolder = Path.Combine(root, "data");
			Resources.RootFolder = Path.Combine(root, "Resources");
			return Resources.RootFolder;
		}

		public static void WriteResource(string path, string content)
		{
			string file = Path.Combine(Resources.RootFolder, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, content);
		}
	}
}
