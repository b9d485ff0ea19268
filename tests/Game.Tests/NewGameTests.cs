/*
 * Plays through new games and saves as a player would and checks the results. A new game must have
 * generated terrain with relief, banks, trees, detail, painted textures and a deposit, eight
 * residents, and game time that advances. The tutorial must reach its first goal, and a quicksave
 * must come back both through Continue and from the Load list.
 */
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class NewGameTests
	{
		[Fact]
		public void NewGameRunsOnGeneratedTerrain()
		{
			GameRun.start();
			GameRun.newGame();
			GeneratedTerrain terrain = TerrainManager.CurrentInstance.getTerrain();
			float[,] heights = terrain.getHeightmap();
			// Flat ground would give a spread near zero; more than 0.01 between the highest and
			// lowest samples counts as relief.
			Assert.True(heights.Cast<float>().Max() - heights.Cast<float>().Min() > 0.01f, "the heightmap is flat");
			Assert.NotEmpty(terrain.getBanks());
			Assert.NotEmpty(terrain.getTreeInstances());
			// Only the first detail layer is checked, for any cell with painted density.
			Assert.Contains(terrain.getDetails()[0].Cast<int>(), density => density > 0);
			Assert.True(terrain.getAlphamap().Cast<float>().Any(alpha => alpha > 0), "no textures painted");
			Assert.Contains(Enumerable.Range(0, TerrainManager.CurrentInstance.getMinableCount()), i => TerrainManager.CurrentInstance.getMinable(i).isDeposit());
			Assert.Equal(8, EntityManager.CurrentInstance.getResidentCount());

			double time = EventManager.CurrentInstance.getGameTimeElapsed();
			GameRun.frames(200);
			Assert.True(EventManager.CurrentInstance.getGameTimeElapsed() > time, "game time stands still");
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void TutorialShowsItsFirstGoal()
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("Tutorial"), 3000, "title");
			GameRun.click("Tutorial");
			GameRun.untilPlaying();
			GameRun.frames(10);
			Assert.Equal("tutorial", Scenario.CurrentInstance.getId());
			Assert.True(GoalManager.CurrentInstance.anyPendingGoals());
			Assert.True(GameRun.shows("Move the camera"), GameRun.screen());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void ContinueAndLoadBringBackTheSavedGame()
		{
			GameRun.start();
			GameRun.newGame();
			SaveTests.quickSave();
			// The name is read after saving, so it identifies the saved game when Continue and
			// Load bring it back.
			string settlement = SettlementManager.CurrentInstance.getSettlementName();
			SaveTests.quitToTitle();
			GameRun.click("Continue");
			GameRun.untilPlaying();
			Assert.Equal(settlement, SettlementManager.CurrentInstance.getSettlementName());

			SaveTests.quitToTitle();
			GameRun.click("Load");
			// The record must equal the text exactly, unlike the containment test in click, and
			// the large frame limit leaves the listing time to appear.
			GameRun.until(() => GUI.Recorded.Any(r => r.Text == "quicksave"), 1000000, "the save listed");
			GameRun.click("quicksave");
			GameRun.untilPlaying();
			Assert.Equal(settlement, SettlementManager.CurrentInstance.getSettlementName());
			Assert.Equal(8, EntityManager.CurrentInstance.getResidentCount());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
