using JalbeVio;
using Xunit;

namespace Tests.Game
{
	// A campaign level from the main menu, on typed input as Start reads it: the earth map, the level played, won or lost.
	public class LevelTests
	{
		internal static void Type(params string[] lines)
		{
			foreach (string line in lines)
			{
				global::Start.Program.Run(line);
			}
		}

		internal static object Saved(string key)
		{
			return SaveManager.Instance.GetValue(key);
		}

		// Main menu → world map → the city marker → its Go button → upgrades tree (the taps given there) → back to the game → both lasers started.
		internal static InGameState EnterFirstLevel(GameManager game, params string[] inTree)
		{
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
			Type("frames 60", "tap 512 520");
			Assert.True(GameBoot.ReachState<EarthMapState>(game));
			Type("frames 30", "tap 512 384", "frames 60");
			Assert.Contains("text \"Mission 1\\nThe city falls when 15.00% of it is eaten.\" at (624,594) [ContentText]", global::Start.Program.ScreenTexts());
			Type("tap 624 134");
			Assert.True(GameBoot.ReachState<UpgradesTreeState>(game));
			Type("frames 30");
			Type(inTree);
			Type("tap 160 668");
			Assert.True(GameBoot.ReachState<InGameState>(game, 1200));
			Type("frames 60", "tap 1000 384", "frames 30", "tap 512 20", "frames 30");
			return game.GetState<InGameState>();
		}

		[Fact]
		public void CrossedLasersWinTheFirstLevelAndTheRewardsAreSaved()
		{
			GameManager game = GameBoot.Boot();
			EnterFirstLevel(game);

			// The lasers cross on the vortex: every hornet dies as it comes out, and the level is won.
			Assert.True(GameBoot.ReachState<EndLevelWinState>(game, 2400));
			Assert.Contains("text \"Victory!\" at (512,630) [Win Text]", global::Start.Program.ScreenTexts());
			Assert.Equal((byte)2, Saved("PlayerCoins"));
			Assert.Equal(300, Saved("TotalScore"));
			Assert.Equal((byte)1, Saved("City_Paris"));
			Assert.Equal((byte)2, Saved("PlayerLevel"));
			Assert.Equal((byte)1, Saved("CurrentLevelId"));

			Type("frames 30", "tap 730 100");
			Assert.True(GameBoot.ReachState<EarthMapState>(game));
		}

		[Fact]
		public void LasersAsideLetTheHornetsEatTheCityAndTheLevelIsLostThenRetried()
		{
			GameManager game = GameBoot.Boot();
			InGameState inGame = EnterFirstLevel(game);

			// Both lasers pushed to the far corner: the hornets eat the city until 15% of it is gone.
			Type("drag 1020 384 1020 0", "drag 512 20 1010 20");
			Assert.True(GameBoot.ReachState<EndLevelFailState>(game, 40000));
			Assert.True(inGame.MapInGame.EatenSquaresPercent >= 0.15f);
			Assert.Contains("text \"Mission failed! Keep more than 85% of the city.\" at (512,484) [Mission failed! Keep more than {0}% of the city.]", global::Start.Program.ScreenTexts());
			Assert.Equal((short)1, Saved("LevelAttempt1"));
			Assert.Equal((byte)0, Saved("CurrentLevelId"));

			// Retry offers an ad first (a coin for watching); No replays the level.
			Type("frames 30", "tap 730 100", "frames 30", "tap 632 274");
			Assert.True(GameBoot.ReachState<InGameState>(game, 1200));
			Assert.Equal(0f, inGame.MapInGame.EatenSquaresPercent);

			// The pause button, then Yes, leaves the level for the main menu.
			Type("tap 20 748", "frames 10", "tap 392 274");
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
		}

		[Fact]
		public void EscapePausesTheLevelWhichStandsStillUntilNoResumesItToItsEnd()
		{
			GameManager game = GameBoot.Boot();
			InGameState inGame = EnterFirstLevel(game);

			Type("frames 300", "key Escape", "frames 10");
			float paused = inGame.LastSessionGameTime;
			Type("frames 1200");
			Assert.Contains("text \"Leave the mission?\" at (512,434) [Message]", global::Start.Program.ScreenTexts());
			Assert.True(GameBoot.CurrentState(game) is InGameState);
			Assert.Equal(paused, inGame.LastSessionGameTime);

			Type("tap 632 274", "frames 10");
			Assert.DoesNotContain("text \"Leave the mission?\" at (512,434) [Message]", global::Start.Program.ScreenTexts());
			Assert.True(GameBoot.ReachState<EndLevelWinState>(game, 2400));
		}
	}
}
