/*
 * Runs saves and loads the way a player does: through the quick-save key, the game menu, and the
 * title's Continue and Load, then checks what comes back. quickSave and quitToTitle wait on the
 * game's own state rather than a fixed number of frames, and the other tests build on them. The
 * hardcore test drives a GameModeManager on its own, without a running game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SaveTests
	{
		// The game's own quick-save key; the save is written at the end of a rendered frame.
		internal static void quickSave()
		{
			GameRun.key(KeyCode.F9);
			// Gives up after 1000 frames, with the message "saved", if the quick save never
			// becomes the latest.
			GameRun.until(() => SavegameManager.Instance.getLatestSave() == "quicksave.sav", 1000, "saved");
		}

		// The game menu's Quit, confirmed, back to the title menu.
		internal static void quitToTitle()
		{
			GameRun.key(KeyCode.Escape);
			GameRun.click("Quit");
			GameRun.click("Yes");
			// Both the title state and its drawn Continue entry are awaited, since callers click
			// Continue next.
			GameRun.until(() => GameRun.state() == "GameStateTitle" && GameRun.shows("Continue"), 3000, "title");
		}

		[Fact]
		public void SavedGameLoadsBackWithItsStateAndMetadata()
		{
			GameRun.start();
			GameRun.newGame();
			// The 300 frames put the saved game time past the lower bound of 5 checked in the
			// metadata.
			GameRun.frames(300);
			BankManager.CurrentInstance.getBank(0).decreaseFishAMount(0.5f);
			quickSave();
			// Names and positions are taken after the save, so one unit of movement is allowed
			// when they are compared after loading.
			Dictionary<int, Human> humans = EntityManager.CurrentInstance.getPlayerHumans().ToDictionary(h => h.getId());
			Dictionary<int, Vector3> positions = humans.Values.ToDictionary(h => h.getId(), h => h.getPosition());
			string settlement = SettlementManager.CurrentInstance.getSettlementName();
			SavegameMetadata metadata = new SavegameMetadata();
			metadata.load(GameUtil.getSavesFolder() + "/quicksave.sav");
			Assert.Equal("continental_dawn", metadata.ScenarioId);
			Assert.Equal(8, metadata.Population);
			Assert.Equal(Era.Paleolithic, metadata.Era);
			Assert.InRange(metadata.GameTime, 5, EventManager.CurrentInstance.getGameTimeElapsed());

			quitToTitle();
			GameRun.click("Continue");
			GameRun.untilPlaying();
			Assert.Equal(settlement, SettlementManager.CurrentInstance.getSettlementName());
			// The loaded clock must lie within one unit of the time written in the metadata.
			Assert.InRange(EventManager.CurrentInstance.getGameTimeElapsed(), metadata.GameTime, metadata.GameTime + 1);
			List<Human> loaded = EntityManager.CurrentInstance.getPlayerHumans();
			Assert.Equal(humans.Keys.OrderBy(id => id), loaded.Select(h => h.getId()).OrderBy(id => id));
			Assert.All(loaded, h => Assert.Equal(humans[h.getId()].getName(), h.getName()));
			Assert.All(loaded, h => Assert.True((h.getPosition() - positions[h.getId()]).magnitude < 1, h.getName() + " moved"));
			Assert.InRange(BankManager.CurrentInstance.getBank(0).getFishAmount(), 0.49f, 0.51f);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void ContinueLoadsTheLatestSave()
		{
			GameRun.start();
			GameRun.newGame();
			quickSave();
			GameRun.frames(300);
			GameRun.key(KeyCode.Escape);
			GameRun.click("Save");
			GameRun.until(() => GameRun.shows("New Save"), 1000000, "the save panel");
			GameRun.click("New Save");
			GameRun.click("OK");
			GameRun.until(() => SavegameManager.Instance.getFiles().Length == 2, 1000, "second save");
			double time = EventManager.CurrentInstance.getGameTimeElapsed();
			// The named save is now the latest, so Continue must load it. The time is checked
			// against the second save, not the quick save.
			Assert.NotEqual("quicksave.sav", SavegameManager.Instance.getLatestSave());

			quitToTitle();
			GameRun.click("Continue");
			GameRun.untilPlaying();
			Assert.InRange(EventManager.CurrentInstance.getGameTimeElapsed(), time - 1, time + 1);
		}

		// Hardcore keeps one save, named when the game starts; a game loaded from any other file is refused.
		[Fact]
		public void AHardcoreGameLoadsOnlyFromTheSaveNamedAtItsStart()
		{
			GameRun.start();
			GameModeManager modes = new GameModeManager();
			modes.initState(GameModeType.Hardcore);
			modes.init();
			Assert.StartsWith("hardcore_", modes.getSingleSaveName());
			// The game's own single save name passes. xUnit's Throws needs exactly Exception, not
			// a subtype, for any other name.
			modes.checkSaveName(modes.getSingleSaveName());
			Assert.Throws<Exception>(() => modes.checkSaveName("quicksave.sav"));
		}

		[Fact]
		public void DeletedSaveIsNoLongerListed()
		{
			GameRun.start();
			GameRun.newGame();
			quickSave();
			quitToTitle();
			GameRun.click("Load");
			// the saves' details are read on a worker thread while frames pass
			GameRun.until(() => GUI.Recorded.Any(r => r.Text == "quicksave"), 1000000, "the save listed");
			GameRun.click("icon_delete_save");
			GameRun.click("Yes");
			GameRun.frames(5);
			Assert.DoesNotContain(GUI.Recorded, r => r.Text == "quicksave");
			// The manager's list being empty means the quick save was its only file.
			Assert.Empty(SavegameManager.Instance.getFiles());
			Assert.False(File.Exists(GameUtil.getSavesFolder() + "/quicksave.sav"));
		}
	}
}
