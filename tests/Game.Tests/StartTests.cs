using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartReachesTheTitleMenu()
		{
			GameRun.start();
			GameRun.until(() => GameRun.state() == "GameStateTitle", 3000, "title");
			GameRun.frames(5);
			Assert.True(GameRun.shows("New Game"), GameRun.screen());
		}
	}
}
