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
	}
}
