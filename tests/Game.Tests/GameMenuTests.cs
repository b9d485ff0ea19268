/*
 * Four tests, each starting through GameRun, cover the autosave, the game menu's hold and resume,
 * cancelled and completed quits, the save dialog's overwrite prompt, and game over in a scenario
 * with no adults. gameTime reads the elapsed game time; the tests read it before and after a run
 * of frames to tell a held game from a running one. save drives the menu's save panel and is used
 * twice in a row for the overwrite check.
 */
using System.IO;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game menu, the save dialog, the autosave, quitting to the title and game over.
	public class GameMenuTests
	{
		private static double gameTime()
		{
			return EventManager.CurrentInstance.getGameTimeElapsed();
		}

		[Fact]
		public void AutosaveIsWrittenByTheClock()
		{
			GameRun.start();
			GameRun.newGame();
			// the autosave counts real time, so it comes while the game is paused too
			GameRun.key(KeyCode.Space);
			// The limit is counted in frames; the message names the saved file.
			GameRun.until(() => GameRun.shows("Game saved: autosave.sav"), 40000, "the autosave");
			// After this wait the autosave must be the only save file.
			Assert.Equal(new[] { "autosave.sav" }, SavegameManager.Instance.getFiles());
			SavegameMetadata metadata = new SavegameMetadata();
			metadata.load(GameUtil.getSavesFolder() + "/autosave.sav");
			Assert.Equal("continental_dawn", metadata.ScenarioId);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void GameMenuHoldsTheGameUntilResumedAndQuitGoesToTheTitle()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.Escape);
			Assert.True(GameRun.shows("Resume"), GameRun.screen());
			double time = gameTime();
			GameRun.frames(100);
			// Game time that is unchanged after 100 frames shows that the menu holds the game.
			Assert.Equal(time, gameTime());
			GameRun.click("Resume");
			GameRun.frames(100);
			Assert.True(gameTime() > time, "the game did not resume");

			// a cancelled quit goes back to the running game
			GameRun.key(KeyCode.Escape);
			GameRun.click("Quit");
			GameRun.click("No");
			time = gameTime();
			GameRun.frames(100);
			// Time must move and the build icon must show, so the game is back in play and not
			// still in a menu.
			Assert.True(gameTime() > time && GameRun.shows("icon_build"), GameRun.screen());

			SaveTests.quitToTitle();
			// the next game starts anew from the title
			GameRun.click("New Game");
			GameRun.click("No");
			GameRun.click("Continental Dawn");
			GameRun.click("Start");
			GameRun.untilPlaying();
			// Game time under 5 and 8 residents show that the next game starts fresh and does not
			// carry over the earlier one.
			Assert.InRange(gameTime(), 0, 5);
			Assert.Equal(8, EntityManager.CurrentInstance.getResidentCount());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void SaveDialogNamesASaveAndAsksBeforeOverwritingIt()
		{
			GameRun.start();
			GameRun.newGame();
			save("Camp");
			GameRun.until(() => SavegameManager.Instance.getLatestSave() == "Camp.sav", 1000, "saved as Camp");
			// The 200 frames let game time move on, so the check on the overwritten save's time
			// tells it apart from the first save.
			GameRun.frames(200);
			save("Camp");
			// Saving again under an existing name asks for confirmation instead of writing.
			Assert.True(GameRun.shows("Overwrite Camp?"), GameRun.screen());
			double time = gameTime();
			GameRun.click("Yes");
			GameRun.until(() => GameRun.shows("Game saved: Camp.sav"), 1000, "overwritten");
			// Still only one file, so the old save is replaced in place.
			Assert.Equal(new[] { "Camp.sav" }, SavegameManager.Instance.getFiles());
			SavegameMetadata metadata = new SavegameMetadata();
			metadata.load(GameUtil.getSavesFolder() + "/Camp.sav");
			// The overwritten save records the game time at the moment Yes was clicked, within one
			// unit.
			Assert.InRange(metadata.GameTime, time - 1, time + 1);
		}

		// The game menu's Save, a new save named as typed (or the same name again).
		private static void save(string name)
		{
			GameRun.key(KeyCode.Escape);
			GameRun.click("Save");
			GameRun.until(() => GameRun.shows("New Save"), 1000000, "the save panel");
			GameRun.click("New Save");
			// Eight Backspaces, one for each character of "New Save", clear that text from the
			// name field before the new name is typed.
			for(int i = 0; i < "New Save".Length; i++)
			{
				GameRun.key(KeyCode.Backspace);
			}
			Engine.type(name);
			GameRun.frames(2);
			GameRun.click("OK");
		}

		[Fact]
		public void GameIsOverWhenNoAdultIsLeft()
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("New Game"), 3000, "title");
			string folder = Path.Combine(Util.getFilesFolder(), "Scenarios");
			Directory.CreateDirectory(folder);
			// The scenario spawns only two young humans and their outfits, so the settlement has
			// no adult from the start.
			File.WriteAllText(Path.Combine(folder, "children.scn.xml"), "<scenario size=\"2\" available=\"Now\">"
				+ "<locations><location id=\"location_river_valley\" seed=\"1111\" environment=\"temperate\"/></locations>"
				+ "<events><event id=\"start\"><condition type=\"NewGame\"/><actions>"
				+ "<action type=\"Spawn\" entity_type=\"primitive_human\" placement=\"StartLocationCircular\" amount=\"2\" age=\"Young\"/>"
				+ "<action type=\"Spawn\" entity_type=\"skins_outfit\" placement=\"Human\" amount=\"2\"/>"
				+ "</actions></event></events></scenario>");
			GameRun.click("New Game");
			GameRun.click("No");
			GameRun.click("Community");
			// The title shows in brackets because no string exists for its key, as the game shows
			// any missing key.
			GameRun.until(() => GameRun.shows("[scenario_children]"), 100, "community scenario");
			GameRun.click("[scenario_children]");
			GameRun.click("Start");
			// The game waits at "Press any key" after loading, and Space starts play.
			GameRun.until(() => GameRun.state() == "GameStateGame" && GameRun.shows("Press any key"), 5000000, "game loaded");
			GameRun.key(KeyCode.Space);
			GameRun.until(() => GameRun.shows("Game Over"), 200, "game over");
			// Both young residents are still alive, so game over comes from the lack of an adult
			// and not from deaths.
			Assert.Equal(2, EntityManager.CurrentInstance.getAliveResidentCount());
			Assert.True(TimeManager.CurrentInstance.isRealPaused());
			GameRun.click("OK");
			GameRun.until(() => GameRun.state() == "GameStateTitle" && GameRun.shows("New Game"), 3000, "title");
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
