using System.Collections;
using System.Collections.Generic;
using System.IO;
using JalbeVio;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
	// Options, credits, cheat screens, tutorial pages, saves across starts and analytics, driven by the host's input lines.
	public class OptionsSavesTests
	{
		private static GameManager Options(bool cheat = false)
		{
			GameManager game = GameBoot.Boot(cheat ? new Dictionary<string, object> { { "m_CheatAvailable", true } } : null);
			Reach<MainMenuState>(game);
			Input("tap 512 220");
			Reach<OptionsMenuState>(game);
			return game;
		}

		// The state settled and its menu touchable (after its fade in).
		private static void Reach<S>(GameManager game) where S : BaseState<GameManager>
		{
			Assert.True(GameBoot.ReachState<S>(game));
			Input("frames 60");
		}

		private static void Input(params string[] lines)
		{
			foreach (string line in lines)
			{
				global::Start.Program.Run(line);
			}
		}

		private static bool Shown(string text)
		{
			return global::Start.Program.ScreenTexts().Exists(l => l.Contains(text));
		}

		private static byte LevelId(GameManager game)
		{
			return (byte)typeof(GameManager).GetField("m_CurrentLevelId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game);
		}

		private static object Saved(string key)
		{
			return Singleton<SaveManager>.Instance.GetValue(key);
		}

		[Fact]
		public void SoundIsToggledFromOptions()
		{
			GameManager game = Options();

			Input("tap 512 460");

			Assert.False(game.IsSoundEnabled);
			Assert.True(Shown("\"Sound: Off\""));
		}

		[Fact]
		public void DeleteSaveIsDeclinedThenAccepted()
		{
			GameManager game = Options();
			game.PlayerCoins = 5;

			Input("tap 512 360", "tap 632 274");
			Assert.Equal(5, game.PlayerCoins);

			Input("tap 512 360", "tap 392 274");
			Assert.Equal(0, game.PlayerCoins);
			Assert.Equal((byte)0, Saved("PlayerCoins"));
			Assert.Equal(1, game.PlayerLevel);
		}

		[Fact]
		public void CreditsAreShownAndClosed()
		{
			Options();

			Input("tap 512 560", "frames 2");
			Assert.True(Shown("Thank you for playing!"));

			Input("press Back", "frames 2");
			Assert.False(Shown("Thank you for playing!"));
		}

		[Fact]
		public void CheatScreensShowOnlyWithCheats()
		{
			GameManager game = Options(true);

			Input("tap 512 260", "frames 2", "press +", "press", "press Back", "frames 2");

			Assert.True(game.IsDebug);
			Assert.Equal(2, game.PlayerLevel);
			Assert.Equal((byte)1, LevelId(game));
			Assert.True(game.DebugShowAllCities);

			game = Options();
			Input("tap 512 260", "frames 2");
			Assert.False(game.IsDebug);
			Assert.False(Shown("Activate Cheat"));
			Assert.Null(GameObject.Find("Cheat GUI"));
		}

		[Fact]
		public void TutorialPageOpensFromTheUpgradesTreeAndCloses()
		{
			GameManager game = GameBoot.Boot();
			Reach<MainMenuState>(game);
			Input("tap 512 420");
			Reach<UpgradesTreeState>(game);

			Input("tap 320 655");
			Assert.True(TutorialManager.Instance.TutoDisplayed);
			Assert.True(Shown("Southern Cross"));

			Input("tap 512 100");
			Assert.False(TutorialManager.Instance.TutoDisplayed);
		}

		// A level entered and both wagons started (the earth map's route to it is the level jobs' part).
		private static GameManager Level(bool cheat)
		{
			GameManager game = GameBoot.Boot(cheat ? new Dictionary<string, object> { { "m_CheatAvailable", true } } : null);
			Reach<MainMenuState>(game);
			game.GetFSM().ChangeState<InGameState>();
			Reach<InGameState>(game);
			Input("frames 60", "tap 1010 384", "frames 10", "tap 512 10", "frames 60");
			return game;
		}

		[Fact]
		public void DebugScreenInALevelFinishesIt()
		{
			GameManager game = Level(true);
			game.IsDebug = true;

			Input("key Escape", "frames 2");
			Assert.True(Shown("\"Kill all the remaining enemies\""));

			Input("press Finish the level");
			Assert.True(GameBoot.ReachState<EndLevelWinState>(game));
		}

		[Fact]
		public void InGameTutorialShowsAPageItsBackClosesItThenEscapeLeaves()
		{
			Level(false);
			Input("tap 1000 20", "frames 30", "tap 960 600", "frames 2");
			Assert.True(TouchManager.Instance.IsTutorialMode);

			Input("tap 100 740", "frames 2");
			Assert.True(TutorialManager.Instance.TutoDisplayed);

			Input("tap 512 100", "frames 2");
			Assert.False(TutorialManager.Instance.TutoDisplayed);
			Assert.True(TouchManager.Instance.IsTutorialMode);

			Input("key Escape", "frames 2");
			Assert.False(TouchManager.Instance.IsTutorialMode);
		}

		[Fact]
		public void ProgressIsKeptAfterQuitAndANewStart()
		{
			GameManager game = Options();
			string data = Application.HostDataFolder;
			game.PlayerCoins = 7;
			Input("tap 512 460");
			PlayerLoop.Quit();

			TestHost.Fresh();
			global::Start.Scene.SetFolders(data);
			game = global::Start.Scene.LoadGame(null);
			GameBoot.RunUntil(() => game.IsInitialized, 1200);

			Assert.Equal(7, game.PlayerCoins);
			Assert.False(game.IsSoundEnabled);
		}

		[Fact]
		public void EveryLevelWonIsKeptAfterQuitAndANewStart()
		{
			GameManager game = GameBoot.Boot();
			Reach<MainMenuState>(game);
			string data = Application.HostDataFolder;
			for (int i = 0; i < game.LevelsCount; ++i)
			{
				game.SelectCity(game.CurrentLevel.LevelCity.MarkerDatas.CityId);
				Assert.True(game.OnLevelFinished());
			}
			Assert.True(game.HasFinishedAllLevels);
			PlayerLoop.Quit();

			TestHost.Fresh();
			global::Start.Scene.SetFolders(data);
			game = global::Start.Scene.LoadGame(null);
			GameBoot.RunUntil(() => game.IsInitialized, 1200);

			Assert.True(game.HasFinishedAllLevels);
			Assert.Equal((byte)game.LevelsCount, LevelId(game));
		}

		[Fact]
		public void AnalyticsEventsReachTheService()
		{
			List<string> log = new List<string>();
			GameManager game = GameBoot.Boot();
			Reach<MainMenuState>(game);
			Debug.LogWriter = log.Add;
			try
			{
				game.PlayerCoins = 3;
				Input("tap 512 420");
				Reach<UpgradesTreeState>(game);
				Input("tap 730 555", "tap 392 274");
			}
			finally
			{
				Debug.LogWriter = System.Console.WriteLine;
			}

			Assert.Contains("[Analytics] CustomEvent CoinsEarned {Coins=3}", log);
			Assert.Contains("[Analytics] CustomEvent CoinsUsed {Coins=1}", log);
			Assert.Contains("[Analytics] CustomEvent EquipUpgrade {Name=LaserFire, Level=1}", log);
			Assert.Contains("[GameAnalytics] ResourceEvent Source Coins amount=3 itemType= itemId=", log);
		}

		// ---- Rules ----

		private static SaveFile NewSave(int fileRevision, int coinsRevision)
		{
			SaveFile file = new SaveFile("Rules", SaveFile.EOutputMode.Encrypted, fileRevision);
			file.AddPatternEntry("Coins", (byte)0, coinsRevision);
			file.AddPatternEntry("Attempts", (short)0, 0);
			file.AddPatternEntry("Score", 0, 0);
			file.AddPatternEntry("Mission", string.Empty, 0);
			file.AddPatternEntry("Places", new ArrayList(), 0);
			file.Reference = "Rules";
			file.Initialize();
			return file;
		}

		[Fact]
		public void SaveKeysKeepTheirTypesAndRevisionsResetThem()
		{
			TestHost.Fresh();
			SaveFile file = NewSave(1, 0);
			file.SetValue("Coins", (byte)9);
			file.SetValue("Attempts", (short)3);
			file.SetValue("Score", 1234);
			file.SetValue("Mission", "Paris");
			file.SetValue("Places", new ArrayList { new Hashtable { { "Latitude", 48.5 } } });
			file.WriteSave();
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "Rules.bin")));

			file = NewSave(1, 0);
			Assert.Equal((byte)9, file.GetValue("Coins"));
			Assert.Equal((short)3, file.GetValue("Attempts"));
			Assert.Equal(1234, file.GetValue("Score"));
			Assert.Equal("Paris", file.GetValue("Mission"));
			Assert.Equal(48.5, (double)((Hashtable)((ArrayList)file.GetValue("Places"))[0])["Latitude"]);

			// A key's revision changed: that key alone goes back to its default.
			file = NewSave(1, 1);
			Assert.Equal((byte)0, file.GetValue("Coins"));
			Assert.Equal(1234, file.GetValue("Score"));

			// The file's revision changed: everything goes back to the defaults.
			file = NewSave(2, 1);
			Assert.Equal(0, file.GetValue("Score"));
			Assert.Equal(string.Empty, file.GetValue("Mission"));
		}

		[Fact]
		public void DebugModeWritesNothingAndLeavingItReloadsTheSaves()
		{
			GameManager game = GameBoot.Boot();
			string path = Path.Combine(Application.persistentDataPath, "Saves", "MainSave.bin");
			byte[] before = File.ReadAllBytes(path);

			game.IsDebug = true;
			game.PlayerLevel = 5;
			game.PlayerCoins = 9;
			Singleton<SaveManager>.Instance.WriteSaves();
			Assert.Equal(before, File.ReadAllBytes(path));

			game.IsDebug = false;
			Assert.Equal(1, game.PlayerLevel);
			Assert.Equal(0, game.PlayerCoins);
			game.IsSoundEnabled = false;
			Singleton<SaveManager>.Instance.WriteSaves();
			Assert.NotEqual(before, File.ReadAllBytes(path));
		}

		[Fact]
		public void SoundToggleStopsAndRestartsTheMusicAndIsSaved()
		{
			GameManager game = Options();
			System.Reflection.FieldInfo music = typeof(SoundConfig).GetField("m_CurrentMusic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Assert.NotNull(music.GetValue(game.SoundConfig));

			Input("tap 512 460", "frames 300");
			Assert.Null(music.GetValue(game.SoundConfig));
			Assert.Equal((byte)0, Saved("SoundEnabled"));

			Input("tap 512 460");
			Assert.NotNull(music.GetValue(game.SoundConfig));
			Assert.Equal((byte)1, Saved("SoundEnabled"));
			Assert.True(Shown("\"Sound: On\""));
		}

		[Fact]
		public void CheatLevelStaysWithinTheLevels()
		{
			GameManager game = Options(true);
			Input("tap 512 260", "frames 2", "press -");
			for (int i = 0; i <= game.LevelsCount; ++i)
			{
				Input("press +");
			}
			Input("press Back", "frames 2");

			Assert.Equal(game.LevelsCount, game.PlayerLevel);
			Assert.Equal((byte)(game.LevelsCount - 1), LevelId(game));

			Input("tap 512 260", "frames 2");
			for (int i = 0; i <= game.LevelsCount; ++i)
			{
				Input("press -");
			}
			Input("press Back", "frames 2");
			Assert.Equal(1, game.PlayerLevel);
		}
	}
}
