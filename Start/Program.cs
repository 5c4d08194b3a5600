// The host program: loads the scene, then runs the player loop and reads input lines from standard input.
//   tap X Y | drag X1 Y1 X2 Y2 | key NAME | press LABEL | type TEXT | gps LAT LON | frames N | screen | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Start
{
	public static class Program
	{
		private const int c_InputFramesMax = 120;

		public static int Main(string[] args)
		{
			string dataFolder = null;
			string scene = null;
			Dictionary<string, object> inspector = new Dictionary<string, object>();
			for (int i = 0; i < args.Length; ++i)
			{
				switch (args[i])
				{
					case "--data": dataFolder = args[++i]; break;
					case "--cheat": inspector["m_CheatAvailable"] = true; break;
					case "--scene": scene = args[++i]; break;
					default: Console.Error.WriteLine("Unknown option: " + args[i]); return 2;
				}
			}

			Scene.SetFolders(dataFolder);
			if (scene == null)
			{
				Scene.LoadGame(inspector);
			}
			else if (Scene.LoadDeveloperScene(scene) == null)
			{
				Console.Error.WriteLine("Unknown scene: " + scene);
				return 2;
			}

			string line;
			while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
			{
				if (!Run(line.Trim()))
				{
					break;
				}
			}
			PlayerLoop.Quit();
			return 0;
		}

		// Runs one input line; false when the host is asked to quit.
		public static bool Run(string line)
		{
			string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return true;
			}
			string rest = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "tap": { float[] v = Numbers(rest); HostInput.Tap(v[0], v[1]); break; }
				case "drag": { float[] v = Numbers(rest); HostInput.Drag(v[0], v[1], v[2], v[3]); break; }
				case "key": HostInput.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
				case "press": HostInput.Press(rest); break;
				case "type": HostInput.Type(rest); break;
				case "gps": { float[] v = Numbers(rest); HostInput.SetLocation(v[0], v[1]); return true; }
				case "frames": RunFrames(int.Parse(rest, CultureInfo.InvariantCulture)); return true;
				case "screen": PrintScreen(); return true;
				case "quit": return false;
				default: Console.WriteLine("? " + line); return true;
			}
			for (int i = 0; i < c_InputFramesMax && HostInput.Busy && !PlayerLoop.QuitRequested; ++i)
			{
				PlayerLoop.RunFrame();
			}
			PlayerLoop.RunFrame();
			return true;
		}

		private static void RunFrames(int count)
		{
			for (int i = 0; i < count && !PlayerLoop.QuitRequested; ++i)
			{
				PlayerLoop.RunFrame();
			}
		}

		private static float[] Numbers(string text)
		{
			string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return Array.ConvertAll(parts, p => float.Parse(p, CultureInfo.InvariantCulture));
		}

		// The stand-in for looking at the screen: every active object that shows text, with its position
		// (tk2d units, equal to screen pixels on the 1024x768 screen), then the IMGUI texts of the last frame.
		public static void PrintScreen()
		{
			Console.WriteLine("== screen ==");
			foreach (string entry in ScreenTexts())
			{
				Console.WriteLine(entry);
			}
			Console.WriteLine("== end ==");
		}

		public static List<string> ScreenTexts()
		{
			List<string> lines = new List<string>();
			foreach (tk2dTextMesh text in UnityEngine.Object.FindObjectsOfType(typeof(tk2dTextMesh)))
			{
				if (!string.IsNullOrEmpty(text.text) && IsShown(text))
				{
					Vector3 p = text.transform.position;
					lines.Add(string.Format(CultureInfo.InvariantCulture, "text \"{0}\" at ({1:0},{2:0}) [{3}]", text.text.Replace("\n", "\\n"), p.x, p.y, text.name));
				}
			}
			foreach (HostInput.DrawnText drawn in HostInput.LastGUITexts)
			{
				lines.Add("gui " + drawn);
			}
			return lines;
		}

		private static bool IsShown(Component c)
		{
			Renderer renderer = c.GetComponent<Renderer>();
			return renderer == null || renderer.enabled;
		}
	}
}
