using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
	// The rules a played level rests on: the progression saved at a win, the credits of a capture, the end of the
	// sequences and the win timer, the defeat threshold.
	public class LevelRulesTests
	{
		[Fact]
		public void AWinAdvancesTheSavedLevelOnlyFromTheFrontierAndFlagsACityChange()
		{
			GameManager game = GameBoot.Boot(new Dictionary<string, object> { { "m_CheatAvailable", true } });
			Assert.True(GameBoot.ReachState<MainMenuState>(game));

			// Frontier: Paris level 0 won → level 1, still in Paris.
			game.SelectCity("Paris");
			Assert.True(game.OnLevelFinished());
			Assert.Equal((byte)1, LevelTests.Saved("CurrentLevelId"));
			Assert.Equal((byte)1, LevelTests.Saved("City_Paris"));
			Assert.Equal((byte)2, LevelTests.Saved("PlayerLevel"));
			Assert.False(game.HasChangeCity);

			// Paris level 1 won → level 2 is in London.
			game.SelectCity("Paris");
			Assert.True(game.OnLevelFinished());
			Assert.Equal((byte)2, LevelTests.Saved("CurrentLevelId"));
			Assert.True(game.HasChangeCity);

			// A level id moved back below the saved one (cheat) leaves the saved id alone.
			game.HasChangeCity = false;
			game.IsDebug = true;
			game.CheatSetNextLevelId(0);
			Assert.False(game.OnLevelFinished());
			Assert.Equal((byte)2, LevelTests.Saved("CurrentLevelId"));
			Assert.False(game.HasChangeCity);

			// A random (bonus) level never advances it; it only flags a city change.
			game.UseRandomLevel = true;
			Assert.False(game.OnLevelFinished());
			Assert.Equal((byte)2, LevelTests.Saved("CurrentLevelId"));
			Assert.True(game.HasChangeCity);
		}

		[Fact]
		public void ACaptureEarnsTwoCreditsForANewKindOneForAKindCapturedBeforeAndNothingTwiceInALevel()
		{
			GameManager game = GameBoot.Boot();
			game.CapturedEnemies = (byte)(1 << (int)AI.ESpriteType.Hornet);
			InGameState inGame = LevelTests.EnterFirstLevel(game);

			inGame.OnEnemyCaptured(AI.ESpriteType.SimpleHornet);
			Assert.Equal(2, inGame.CreditsEarned);
			inGame.OnEnemyCaptured(AI.ESpriteType.Hornet);
			Assert.Equal(3, inGame.CreditsEarned);
			inGame.OnEnemyCaptured(AI.ESpriteType.SimpleHornet);
			inGame.OnEnemyCaptured(AI.ESpriteType.Hornet);
			Assert.Equal(3, inGame.CreditsEarned);
			Assert.Equal((1 << (int)AI.ESpriteType.Hornet) | (1 << (int)AI.ESpriteType.SimpleHornet), inGame.EnemiesCaptured);
		}

		[Fact]
		public void TheLastSequenceEndsAtItsThresholdAndTheLevelIsWonFourSecondsLater()
		{
			GameManager game = GameBoot.Boot();
			InGameState inGame = LevelTests.EnterFirstLevel(game);
			Level level = inGame.ActiveLevel;
			GameBoot.RunUntil(() => level.CurrentSequenceId == 0, 300);

			// Above its end threshold (0) the sequence goes on; at it, being the last one, it has no next to prepare.
			Assert.True(level.CheckPowerFactorThreshold(1));
			Assert.False(level.CheckPowerFactorThreshold(0));

			level.OnSequenceFinished();
			LevelTests.Type("frames 230");
			Assert.False(level.IsFinished());
			LevelTests.Type("frames 20");
			Assert.True(level.IsFinished());
			Assert.True(GameBoot.ReachState<EndLevelWinState>(game));
		}

		[Fact]
		public void TheLevelIsLostWhenTheEatenShareReachesItsDefeatThreshold()
		{
			GameManager game = GameBoot.Boot();
			InGameState inGame = LevelTests.EnterFirstLevel(game);
			MapInGame map = inGame.MapInGame;

			// 159 of the 1064 squares are 14.9%, under the first level's 15%; the 160th reaches it.
			for (int i = 0; i < 159; i++)
			{
				map.Eat(new Vector3(Map.c_MapMinX + (i % Map.c_SquaresCountX + 0.5f) * Map.c_SquareWidth, Map.c_MapMinY + (i / Map.c_SquaresCountX + 0.5f) * Map.c_SquareHeight, 0f));
			}
			LevelTests.Type("frames 10");
			Assert.True(GameBoot.CurrentState(game) is InGameState);
			Assert.Contains("text \"14\" at (937,728) [MapEaten]", global::Start.Program.ScreenTexts());

			map.Eat(new Vector3(Map.c_MapMaxX - 1f, Map.c_MapMaxY - 1f, 0f));
			Assert.True(GameBoot.ReachState<EndLevelFailState>(game));
		}
	}
}
