/*
 * Drives the game to its title state, marks the tutorial scenario completed in the profile and
 * waits, within a bound, for the store to report the tutorial achievement unlocked while
 * "defender" stays locked; the achievements screen must then show the unlocked icon and not the
 * locked one.
 */
using DawnOfMan;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	public class AchievementTests
	{
		[Fact]
		public void AnAchievementThatTheGameUnlocksIsReportedUnlockedByTheStore()
		{
			GameRun.start();
			GameRun.until(() => GameRun.state() == "GameStateTitle", 3000, "title");
			Assert.False(GameApi.Instance.isAchievementUnlocked("tutorial"));
			// what the tutorial's last milestone records; the title ticks the achievements
			Profile.Instance.completeScenario("tutorial", GameModeType.Normal);
			GameRun.until(() => GameApi.Instance.isAchievementUnlocked("tutorial"), 20, "tutorial achievement");
			Assert.False(GameApi.Instance.isAchievementUnlocked("defender"));

			GameRun.click("icon_achievements");
			Assert.True(GameRun.shows("icon_achievement_tutorial"), GameRun.screen());
			Assert.False(GameRun.shows("icon_achievement_tutorial_locked"), GameRun.screen());
		}
	}
}
