using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Tests
{
	// Gives each test a fresh player loop, an empty data folder and, when asked, a Resources folder of its own.
	public static class TestHost
	{
		public static string Fresh()
		{
			PlayerLoop.Reset();
			UnityEngine.Random.InitState(0); // each test draws the same numbers, whichever ran before
			WWW.ProxyAddress = null; // the game's boot (Start.Scene.SetFolders) sets its stand-in proxy again
			JalbeVio.Net.NetworkManager.CreateNetworkController = JalbeVio.Net.NetworkManager.DefaultNetworkCtrlCreation; // the game turns networking off
			// The framework's singletons outlive the objects the reset destroyed: start them anew.
			((System.Collections.Hashtable)typeof(JalbeVio.SingletonConstructor).GetField("s_InstanceTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			// So are the behaviour singletons (GameManager and the like): forget the destroyed instances.
			foreach (Type t in typeof(GameManager).Assembly.GetTypes().Concat(typeof(JalbeVio.Finder).Assembly.GetTypes()))
				for (Type b = t.BaseType; b != null; b = b.BaseType)
					if (b.IsGenericType && !b.ContainsGenericParameters && b.GetGenericTypeDefinition() == typeof(JalbeVio.MonoBehaviourPersistantSingleton<>))
						foreach (FieldInfo f in b.GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
							f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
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
