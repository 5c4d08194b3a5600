// The host's part of the game's first scene: the root objects the game finds by name, and the
// GameManager object with its inspector values. Unity loads these from the scene file; here they are made in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Start
{
	public static class Scene
	{
		public static readonly string[] CameraNames = { "Camera_Main", "Camera_Map", "Camera_GUI", "Camera_Grab" };

		// The game's Resources folder, found from the program's folder or the current one.
		public static string FindResourcesFolder()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "001_CalsaRa", "Resources");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "001_CalsaRa", "Resources");
		}

		public static void SetFolders(string dataFolder)
		{
			Resources.RootFolder = FindResourcesFolder();
			if (dataFolder != null)
			{
				Application.HostDataFolder = dataFolder;
			}
			// Google's static-map and geocoding services: the stand-in proxy answers every request of WWW.
			WWW.ProxyAddress = GoogleMaps.GoogleMapsProxy.Start();
		}

		// The game's scene: CoreSystems, GameAnalytics (the SDK's settings object), the four orthographic cameras over the 1024x768 tk2d screen, and GameManager.
		public static GameManager LoadGame(IDictionary<string, object> inspectorValues)
		{
			new GameObject("CoreSystems");
			new GameObject("GameAnalytics");
			foreach (string name in CameraNames)
			{
				AddCamera(name);
			}

			// Unity sets the serialized values before Awake: the object wakes once they are set.
			GameObject managerObject = new GameObject("GameManager");
			managerObject.SetActive(false);
			GameManager manager = managerObject.AddComponent<GameManager>();
			if (inspectorValues != null)
			{
				foreach (KeyValuePair<string, object> value in inspectorValues)
				{
					typeof(GameManager).GetField(value.Key, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(manager, value.Value);
				}
			}
			managerObject.SetActive(true);
			return manager;
		}

		// A developer scene: its one script on its own object ("EatingMap": EatingMapMain, "FireFX": FireFXSetupScript), under a main camera; null for another name.
		public static MonoBehaviour LoadDeveloperScene(string scene)
		{
			new GameObject("CoreSystems");
			AddCamera(CameraNames[0]);
			GameObject go = new GameObject(scene);
			switch (scene)
			{
				case "EatingMap": return go.AddComponent<EatingMapMain>();
				case "FireFX": return go.AddComponent<FireFXSetupScript>();
				default: return null;
			}
		}

		private static void AddCamera(string name)
		{
			GameObject go = new GameObject(name);
			go.transform.position = new Vector3(512f, 384f, -10f);
			Camera camera = go.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 384f;
		}
	}
}
