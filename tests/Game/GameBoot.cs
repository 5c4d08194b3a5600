using System;
using System.Collections.Generic;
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
			global::Start.Scene.SetFolders(Application.HostDataFolder);
			GameManager game = global::Start.Scene.LoadGame(inspectorValues);
			RunUntil(() => game.IsInitialized, 1200);
			return game;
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
			object fsm = typeof(GameManager).GetField("m_GameFSM", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
			return ((SimpleFSM<GameManager>)fsm).CurrentState;
		}

		// Runs frames until the game settles in state S (the fades done).
		public static bool ReachState<S>(GameManager game, int framesMax = 600) where S : BaseState<GameManager>
		{
			RunUntil(() => CurrentState(game) is S && !((SimpleFSM<GameManager>)typeof(GameManager).GetField("m_GameFSM", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game)).ChangingState, framesMax);
			return CurrentState(game) is S;
		}
	}
}
