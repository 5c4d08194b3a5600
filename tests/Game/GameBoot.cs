using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Tests.Game
{
	// Boots the game as the Start program does (its own scene set-up), on the game's Resources and a fresh data folder.
	public static class GameBoot
	{
		public static GameManager Boot(IDictionary<string, object> inspectorValues = null)
		{
			TestHost.Fresh();
			ForgetGameStatics();
			global::Start.Scene.SetFolders(Application.HostDataFolder);
			GameManager game = global::Start.Scene.LoadGame(inspectorValues);
			RunUntil(() => game.IsInitialized, 1200);
			return game;
		}

		// The game's classes keep the game, its states, the map, managers and pools in statics (one game per process): forget the last boot's,
		// also those of the closed generic classes the game's classes derive from or hold (Slot<Weapon> keeps the level's state).
		public static void ForgetGameStatics()
		{
			Type[] types = typeof(GameManager).Assembly.GetTypes();
			HashSet<Type> closed = new HashSet<Type>();
			foreach (Type held in types.Concat(types.SelectMany(t => t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)).Select(f => f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType)))
				for (Type t = held; t != null && t.Assembly == typeof(GameManager).Assembly; t = t.BaseType)
					closed.Add(t);
			foreach (Type type in closed)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
				{
					if (!type.ContainsGenericParameters && !field.IsInitOnly && !field.IsLiteral && (typeof(BaseState<GameManager>).IsAssignableFrom(field.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || typeof(Map).IsAssignableFrom(field.FieldType) || typeof(JalbeVio.XKObject).IsAssignableFrom(field.FieldType)))
					{
						field.SetValue(null, null);
					}
				}
			}
		}

		public static void RunUntil(Func<bool> done, int framesMax)
		{
			for (int i = 0; i < framesMax && !done(); ++i)
			{
				PlayerLoop.RunFrame();
			}
		}

		public static BaseState<GameManager> CurrentState(GameManager game)
		{
			return game.GetFSM().CurrentState;
		}

		// Runs frames until the game settles in state S (the fades done).
		public static bool ReachState<S>(GameManager game, int framesMax = 600) where S : BaseState<GameManager>
		{
			RunUntil(() => CurrentState(game) is S && !game.GetFSM().ChangingState, framesMax);
			return CurrentState(game) is S;
		}
	}
}
