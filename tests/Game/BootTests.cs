using System.Globalization;
using Xunit;

namespace Tests.Game
{
	public class BootTests
	{
		[Fact]
		public void GameLeavesTheSplashForTheMainMenu()
		{
			GameManager game = GameBoot.Boot();

			Assert.True(game.IsInitialized);
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
		}

		[Fact]
		public void GameBootsOnADeviceWhoseLocaleWritesDecimalsWithAComma()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
			try
			{
				GameManager game = GameBoot.Boot();

				Assert.True(GameBoot.ReachState<MainMenuState>(game));
				Assert.Equal(0.15f, game.CurrentLevel.EatenPercentDefeat); // the first level's "0.15" of WorldSC
				Assert.Equal(1.5f, game.EnemyStats.GetWeightOf(AI.ESpriteType.FishStick));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
