/*
 * Writes scenario XML into the game's Scenarios folder, starts it from the Community tab as a
 * player would, and checks what its events do. play waits for the title before writing the file,
 * then clicks through New Game, No and Community so the listing picks up the new file. One test
 * checks event order and single firing through the goals on screen; the other checks that action
 * attributes end up in game state.
 */
using System.IO;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Scenario events and their actions, run by the game from a scenario file that a player put
	// in the game's scenarios folder and started from the Community tab.
	public class ScenarioActionTests
	{
		private static void play(string events, string goals = "")
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("New Game"), 3000, "title");
			// The file is written after the title shows and before the Community tab opens, so the
			// listing includes it.
			string folder = Path.Combine(Util.getFilesFolder(), "Scenarios");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "test_events.scn.xml"), "<scenario size=\"2\" available=\"Now\">"
				+ "<locations><location id=\"location_river_valley\" seed=\"1111\" environment=\"temperate\"/></locations>"
				+ "<goals>" + goals + "</goals><events>" + events + "</events></scenario>");
			GameRun.click("New Game");
			GameRun.click("No");
			GameRun.click("Community");
			GameRun.until(() => GameRun.shows("[scenario_test_events]"), 100, "community scenario");
			GameRun.click("[scenario_test_events]");
			GameRun.click("Start");
			GameRun.untilPlaying();
		}

		private static int shown(string text)
		{
			return GUI.Recorded.Count(r => r.Text != null && r.Text.Contains(text));
		}

		[Fact]
		public void EventsRunTheirActionsOnceWhenTheirConditionsHold()
		{
			// A population of 1000 is far beyond the few residents here, so both goals stay
			// pending until ClearGoals removes them.
			string never = "<condition type=\"ValueReached\" id=\"Population\" value=\"1000\"/>";
			play("<event id=\"start\"><condition type=\"NewGame\"/><actions><action type=\"SetGoal\" goal=\"first\"/>"
				+ "<action type=\"Spawn\" entity_type=\"primitive_human\" placement=\"StartLocationCircular\" amount=\"2\" age=\"Adult\"/>"
				+ "<action type=\"Spawn\" entity_type=\"skins_outfit\" placement=\"Human\" amount=\"2\"/></actions></event>"
				+ "<event id=\"later\" flags=\"RequiresPrevious\"><condition type=\"TimeElapsed\" value=\"1\"/><actions><action type=\"SetGoal\" goal=\"second\"/></actions></event>"
				+ "<event id=\"clear\" flags=\"RequiresPrevious\"><condition type=\"TimeElapsed\" value=\"3\"/><actions><action type=\"ClearGoals\"/></actions></event>",
				"<goal id=\"first\">" + never + "</goal><goal id=\"second\">" + never + "</goal>");
			GameRun.frames(2);
			Assert.True(GameRun.shows("[goal_first]") && !GameRun.shows("[goal_second]"), GameRun.screen());

			// the second event's condition holds on every frame from the first second on
			GameRun.until(() => GameRun.shows("[goal_second]"), 100, "second goal");
			GameRun.frames(20);
			// Twenty frames after the second goal appears, each goal is still drawn only once, so
			// neither event ran its actions again.
			Assert.Equal(1, shown("[goal_first]"));
			Assert.Equal(1, shown("[goal_second]"));
			Assert.True(GoalManager.CurrentInstance.anyPendingGoals());

			// The clear event needs three seconds of game time and also waits for the later event
			// before it.
			GameRun.until(() => !GoalManager.CurrentInstance.anyPendingGoals(), 150, "goals cleared");
			GameRun.frames(2);
			Assert.False(GameRun.shows("[goal_first]") || GameRun.shows("[goal_second]"), GameRun.screen());
		}

		[Fact]
		public void ActionStateIsReadFromTheScenarioFile()
		{
			play("<event id=\"start\"><condition type=\"NewGame\"/><actions>"
				+ "<action type=\"SetKnowledgeParameters\" tech_cost_multiplier=\"0.25\"/>"
				+ "<action type=\"SetUiLocked\" lock_flags=\"Techs, Management\"/>"
				+ "<action type=\"SetTimeOfYear\" value=\"0.5\"/></actions></event>");

			Assert.Equal(0.25f, KnowledgeManager.CurrentInstance.getTechCostMultiplier());
			GameGuiManager gui = GameGuiManager.CurrentInstance;
			Assert.True(gui.hasAnyLockFlags(LockFlags.Techs) && gui.hasAnyLockFlags(LockFlags.Management) && !gui.hasAnyLockFlags(LockFlags.BuildMenu));
			// Frames pass while the game loads and starts, so the time of year has moved a little
			// past 0.5.
			Assert.InRange(SeasonManager.CurrentInstance.getTimeOfYear(), 0.5f, 0.55f);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
