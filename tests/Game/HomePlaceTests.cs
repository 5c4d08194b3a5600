using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalsaRa;
using JalbeVio;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
	// Issue 8: home places from the Connect menu (J4) and the bonus mission at a home marker (J9).
	public class HomePlaceTests
	{
		private static void Run(params string[] lines)
		{
			foreach (string line in lines)
				global::Start.Program.Run(line);
		}

		// Runs frames until the home place window shows this message.
		private static bool ShowsMessage(string textId, string arg = null)
		{
			string text = arg == null ? Localization.GetLocalizedText(textId) : string.Format(Localization.GetLocalizedText(textId), arg);
			Func<bool> shown = () => HostInput.LastGUITexts.Any(t => t.Kind == "Label" && t.Text == text);
			GameBoot.RunUntil(shown, 600);
			return shown();
		}

		// Boots on a fresh data folder, with the home places of an earlier test forgotten, and opens the Connect menu.
		private static GameManager BootToConnectMenu(bool secondPlaceUnlocked)
		{
			HomePlace.AllHomePlaces = null;
			GameManager game = GameBoot.Boot();
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
			game.CreateDefaultHomePlace();
			if (secondPlaceUnlocked)
				HomePlace.AllHomePlaces.Add(new HomePlace("Home place 2")); // as EndLevelWinState does after the 5th level
			Run("frames 60", "tap 512 320");
			Assert.True(GameBoot.ReachState<ConnectMenuState>(game));
			Run("frames 60");
			return game;
		}

		// Quits as Start does, then starts again on the same data folder.
		private static GameManager Restart()
		{
			PlayerLoop.Quit();
			string data = Application.HostDataFolder;
			TestHost.Fresh();
			HomePlace.AllHomePlaces = null;
			global::Start.Scene.SetFolders(data);
			GameManager game = global::Start.Scene.LoadGame(null);
			GameBoot.RunUntil(() => game.IsInitialized, 1200);
			return game;
		}

		[Fact]
		public void TwoHomePlacesAreSetByCoordinatesAndByAddressAndListedAfterARestart()
		{
			BootToConnectMenu(true);

			Run("tap 512 600", "press Give coordinates", "tap 400 565", "type 43.6", "tap 400 511", "type 1.44", "press Use these coordinates", "press Done", "frames 5");
			Run("tap 512 500", "tap 400 565", "type 48,2", "press Use this address");
			Assert.True(ShowsMessage("AddressSuccess"));
			Run("type 43.601,1.44", "press Use this address");
			Assert.True(ShowsMessage("AddressClose"));
			Run("type nowhere", "press Use this address");
			Assert.True(ShowsMessage("AddressFail"));
			Run("tap 400 619", "type Office", "press Set the name", "press Done", "frames 5");

			GameManager game = Restart();
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
			Run("frames 60", "tap 512 320");
			Assert.True(GameBoot.ReachState<ConnectMenuState>(game));
			List<HomePlace> places = HomePlace.AllHomePlaces;
			Assert.Equal(new[] { "Home", "Office" }, places.Select(p => p.Name));
			Assert.Equal(new[] { 43.6, 1.44, 48.0, 2.0 }, new[] { places[0].Latitude, places[0].Longitude, places[1].Latitude, places[1].Longitude });
			Assert.Contains(global::Start.Program.ScreenTexts(), t => t.StartsWith("text \"Office\""));
		}

		[Fact]
		public void ABonusMissionIsPlayedFromAHomeMarkerAndWon()
		{
			HomePlace.AllHomePlaces = new List<HomePlace> { new HomePlace("Home", 41.9, 12.5) };
			GameManager game = GameBoot.Boot();
			EnterEarthMapWithHomeAtRome(game);
			Run("tap 570 328", "frames 100", "tap 624 134");
			Assert.True(GameBoot.ReachState<UpgradesTreeState>(game));
			Run("frames 60", "tap 160 668");
			Assert.True(GameBoot.ReachState<InGameState>(game, 1200));
			Assert.IsType<LevelRandom>(game.CurrentLevel);

			Run("frames 600", "tap 1000 384", "tap 512 20");
			Assert.True(GameBoot.ReachState<EndLevelWinState>(game, 6000));
			Assert.Equal(1, game.PlayerCoins);
			Assert.InRange(game.Score, 100, 200); // the bonus mission's 100 points and the city kept
			Assert.Equal(string.Format("0#{0}#0;", (long)SystemExtensions.TotalSeconds(DateTime.Today)), SaveManager.Instance.GetValue("HomeMission"));

			Run("frames 60", "tap 730 100");
			Assert.True(GameBoot.ReachState<EarthMapState>(game, 1200));
			Run("frames 60", "tap 570 328", "frames 100");
			Assert.False(((MarkerPlayerHome)UnityEngine.Object.FindObjectsOfType(typeof(MarkerPlayerHome)).Single()).IsEnabled);
			Assert.Null(typeof(EarthMapState).GetField("m_MarkerTouched", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.GetState<EarthMapState>()));
		}

		// The rules these rest on.

		[Fact]
		public void HomePlacesKeepTheirPositionsThroughSaveAndLoadAndAPlaceNotYetLocatedStaysSo()
		{
			HomePlace.AllHomePlaces = null;
			GameBoot.Boot();
			HomePlace.AllHomePlaces = new List<HomePlace> { new HomePlace("Home", 43.6, 1.44), new HomePlace("Home place 2"), new HomePlace("Gone", 1, 1) };
			HomePlace.Save();
			HomePlace.AllHomePlaces.RemoveAt(2);
			HomePlace.Save();

			HomePlace.AllHomePlaces = null;
			HomePlace.Load();
			List<HomePlace> places = HomePlace.AllHomePlaces;
			Assert.Equal(new[] { "Home", "Home place 2" }, places.Select(p => p.Name));
			Assert.True(places[0].Located);
			Assert.Equal(43.6, places[0].Latitude);
			Assert.Equal(1.44, places[0].Longitude);
			Assert.False(places[1].Located);

			places[1].SetPosition(5, 5);
			places.Add(new HomePlace("Extra", 2, 2));
			HomePlace.Load();
			Assert.Equal(2, places.Count);
			Assert.False(places[1].Located);
		}

		[Fact]
		public void TheDevicePositionIsRefusedWithin1KmOfAnotherPlaceAndTakenFartherAway()
		{
			BootToConnectMenu(true);
			Run("tap 512 500", "press Use where I am");
			Assert.True(ShowsMessage("GPSFail", "Disabled"));

			Run("gps 46.0036 -1.2139", "press Use where I am"); // 400 m north of Home
			Assert.True(ShowsMessage("AddressClose"));
			Assert.False(HomePlace.AllHomePlaces[1].Located);

			Run("gps 46.02 -1.2139", "press Use where I am"); // 2.2 km north
			Assert.True(ShowsMessage("AddressSuccess"));
			Assert.Equal(46.02, HomePlace.AllHomePlaces[1].Latitude, 4);
		}

		// The earth map's home markers (Home is set at Rome, away from the Paris city marker).
		private static MarkerPlayerHome EnterEarthMapWithHomeAtRome(GameManager game)
		{
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
			Run("frames 60", "tap 512 520");
			Assert.True(GameBoot.ReachState<EarthMapState>(game));
			Run("frames 60");
			return (MarkerPlayerHome)UnityEngine.Object.FindObjectsOfType(typeof(MarkerPlayerHome)).Single();
		}

		[Fact]
		public void AHomeMarkerWonIsRefusedUntilACityMissionIsWon()
		{
			HomePlace.AllHomePlaces = new List<HomePlace> { new HomePlace("Home", 41.9, 12.5) };
			GameManager game = GameBoot.Boot();
			EarthMapState earth = game.GetState<EarthMapState>();
			MarkerPlayerHome marker = EnterEarthMapWithHomeAtRome(game);
			long today = (long)SystemExtensions.TotalSeconds(DateTime.Today);
			earth.MarkerTouched(marker);
			Run("frames 60");
			earth.ButtonGoTouched();
			Assert.True(marker.HasBeenPlayedToday && game.UseRandomLevel);
			Assert.True(GameBoot.ReachState<UpgradesTreeState>(game));
			Assert.Equal(string.Format("0#{0}#1;", today), SaveManager.Instance.GetValue("HomeMission"));

			earth.OnWinMission();
			Assert.False(marker.IsEnabled);
			Assert.Equal(1, game.BonusMissionCount);
			Assert.Equal(string.Format("0#{0}#0;", today), SaveManager.Instance.GetValue("HomeMission"));

			Run("key Escape");
			marker = EnterEarthMapWithHomeAtRome(game);
			Assert.False(marker.IsEnabled);
			earth.MarkerTouched(marker);
			Run("frames 60");
			Assert.Null(typeof(EarthMapState).GetField("m_MarkerTouched", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(earth));

			earth.ResetAllBonusMissions(); // what a city mission won does (MarkerCity.OnWinMission)
			Assert.Equal(string.Format("0#{0}#1;", today), SaveManager.Instance.GetValue("HomeMission"));
		}

		private static Sequence[] Sequences(Level level)
		{
			return (Sequence[])typeof(Level).GetField("m_Sequences", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
		}

		[Fact]
		public void TheRandomLevelBuildsItsSequencesFromThePlayerLevel()
		{
			GameManager game = GameBoot.Boot();
			game.PlayerLevel = 5;
			game.UseRandomLevel = true;
			Level level = game.CurrentLevel;
			Vector3 middle = Constants.SCREEN_MIDDLE;
			for (int run = 0; run < 20; ++run)
			{
				level.PrepareLevel();
				Sequence[] sequences = Sequences(level);
				Assert.Equal(5, sequences.Length);
				for (int s = 0; s < sequences.Length; ++s)
				{
					Spawner.SSpawnerDatas[] spawners = sequences[s].SpawnersDatas;
					int count = spawners.Length;
					Assert.Equal(count, spawners.Select(d => d.Position).Distinct().Count());
					Assert.All(spawners, d => Assert.True(Math.Abs(d.Position.x - middle.x) % 256 == 0 && Math.Abs(d.Position.y - middle.y) % 192 == 0 && Math.Abs(d.Position.x - middle.x) <= 256 && Math.Abs(d.Position.y - middle.y) <= 192));
					Assert.All(spawners, d => Assert.InRange(d.PowerFactor * count, 6 * 5 + s - count, 14 * 5 * (s + 1)));
					Assert.All(spawners, d => Assert.Equal(level.PossibleEnemies, d.SwarmDatas.Select(w => w.EnemyType)));
					Assert.Equal(spawners.Sum(d => d.PowerFactor / 3), sequences[s].EndThreshold);
				}
			}
		}

		[Fact]
		public void EnemiesAndTheDefeatThresholdFollowThePlayerLevel()
		{
			GameManager game = GameBoot.Boot();
			game.UseRandomLevel = true;
			Level level = game.CurrentLevel;
			AI.ESpriteType h = AI.ESpriteType.Hornet, sh = AI.ESpriteType.SimpleHornet, rot = AI.ESpriteType.Rot, fs = AI.ESpriteType.FishStick, cr = AI.ESpriteType.Cricket, hm = AI.ESpriteType.HornetMother;
			var expected = new (byte level, float defeat, AI.ESpriteType[] enemies)[]
			{
				(1, 0.3f, new[] { sh, cr }),
				(4, 0.4f, new[] { sh, cr }),
				(5, 0.4f, new[] { h, sh, fs, cr }),
				(12, 0.6f, new[] { h, sh, rot, fs, cr }),
				(15, 0.6f, new[] { h, sh, rot, fs, cr, hm }),
				(40, 0.85f, new[] { h, sh, rot, fs, cr, hm }),
			};
			foreach (var e in expected)
			{
				game.PlayerLevel = e.level;
				level.PrepareLevel();
				Assert.Equal(e.defeat, level.EatenPercentDefeat, 4);
				Assert.Equal(e.enemies, level.PossibleEnemies);
			}
		}
	}
}
