// The framework's example: does what a game's first scene would (a camera, the Main object), then runs the player loop
// in real time (60 frames a second, so that two instances talk to each other) and runs the input lines of standard input:
//   tap X Y | drag X1 Y1 X2 Y2 | key NAME | press LABEL | type TEXT | gps LAT LON | frames N | screen | quit   (as Start)
//   join [NAME]: presses the lobby's button of the game with that name (else the first game listed)
// Options: --name NAME (the player's and the hosted game's name), --remote (the players are Uninput's remote input),
//          --broadcast ADDRESS (where games are announced; default 127.0.0.1), --data DIR, --log TYPE (an XKLog type, e.g. Network)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using JalbeVio.Net;
using UnityEngine;

namespace JalbeVio.Example
{
	public static class Program
	{
		private const double c_FrameSeconds = 1.0 / 60.0;
		private static readonly ConcurrentQueue<string> s_Lines = new ConcurrentQueue<string>();
		private static volatile bool s_EndOfInput;
		private static string s_PendingJoin;
		private static int s_JoinFrames;

		public static int Main(string[] args)
		{
			string name = "Player", data = null;
			for (int i = 0; i < args.Length; ++i)
			{
				switch (args[i])
				{
					case "--name": name = args[++i]; break;
					case "--data": data = args[++i]; break;
					case "--remote": ExampleMain.RemoteInput = true; break;
					case "--broadcast": NetworkControllerUDP.BroadcastAddress = args[++i]; break;
					case "--log": XKLog.EnableLogType(args[++i], true); break;
					default: Console.Error.WriteLine("Unknown option: " + args[i]); return 2;
				}
			}

			Application.HostDataFolder = data ?? Path.Combine(AppContext.BaseDirectory, "Data", name);
			UnityEngine.Random.InitState(Environment.ProcessId);	// each instance its own random colours
			Resources.RootFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			Localization.LoadLanguage("English");
			PlayerPrefs.SetString("UserName", name);
			PlayerPrefs.SetString("GameName", name);

			// the scene
			new GameObject("Camera_Main").AddComponent<Camera>();
			if (ExampleMain.RemoteInput)
				GameObject.CreatePrimitive(PrimitiveType.Quad).name = "FeedbackPlane";	// shows the host's screenshots
			ExampleMain main = new GameObject("Main").AddComponent<ExampleMain>();

			Thread reader = new Thread(ReadInput) { IsBackground = true };
			reader.Start();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; s_Lines.Enqueue("quit"); };

			Stopwatch clock = Stopwatch.StartNew();
			long frame = 0;
			int waitFrames = 0;
			while (!PlayerLoop.QuitRequested)
			{
				if (waitFrames == 0 && !HostInput.Busy)
				{
					string line;
					if (s_Lines.TryDequeue(out line))
					{
						if (!Run(line.Trim(), main, ref waitFrames))
							break;
						waitFrames = Math.Max(waitFrames, 2);	// a press waits for an OnGUI pass
					}
					else if (s_EndOfInput)
						break;
				}
				if (s_PendingJoin != null && !HostInput.Busy)
					Join(main);
				PlayerLoop.RunFrame();
				if (waitFrames > 0)
					--waitFrames;
				++frame;
				double ahead = frame * c_FrameSeconds - clock.Elapsed.TotalSeconds;
				if (ahead > 0)
					Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			PlayerLoop.Quit();
			PlayerLoop.RunFrame();	// the leave message goes out
			return 0;
		}

		private static void ReadInput()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				s_Lines.Enqueue(line);
			s_EndOfInput = true;
		}

		// Runs one input line; false when asked to quit.
		private static bool Run(string line, ExampleMain main, ref int waitFrames)
		{
			string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				return true;
			string rest = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "tap": { float[] v = Numbers(rest); HostInput.Tap(v[0], v[1]); break; }
				case "drag": { float[] v = Numbers(rest); HostInput.Drag(v[0], v[1], v[2], v[3]); break; }
				case "key": HostInput.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
				case "press": HostInput.Press(rest); break;
				case "type": HostInput.Type(rest); break;
				case "gps": { float[] v = Numbers(rest); HostInput.SetLocation(v[0], v[1]); break; }
				case "frames": waitFrames = int.Parse(rest, CultureInfo.InvariantCulture); break;
				case "screen": PrintScreen(); break;
				case "join": s_PendingJoin = rest.Trim(); s_JoinFrames = 0; break;
				case "quit": return false;
				default: Console.WriteLine("? " + line); break;
			}
			return true;
		}

		// Presses the join button of the game (tried for a few seconds, while the lobby looks for games).
		private static void Join(ExampleMain main)
		{
			foreach (string label in main.LobbyGames())
			{
				// a game's label: locked flag, name, "(ping:.. skill:..) @ ip:port"
				if (s_PendingJoin.Length == 0 || label.Substring(1).StartsWith(s_PendingJoin + "(", StringComparison.Ordinal))
				{
					HostInput.Press(label);
					s_PendingJoin = null;
					return;
				}
			}
			if (++s_JoinFrames > 600)
			{
				ExampleMain.Say("no game " + s_PendingJoin + " in the lobby");
				s_PendingJoin = null;
			}
		}

		private static float[] Numbers(string text)
		{
			string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return Array.ConvertAll(parts, p => float.Parse(p, CultureInfo.InvariantCulture));
		}

		// The stand-in for looking at the screen: the IMGUI texts of the last frame.
		private static void PrintScreen()
		{
			Console.WriteLine("== screen ==");
			foreach (HostInput.DrawnText drawn in HostInput.LastGUITexts)
				Console.WriteLine("gui " + drawn);
			Console.WriteLine("== end ==");
		}
	}
}
