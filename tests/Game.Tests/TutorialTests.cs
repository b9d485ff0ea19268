using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The tutorial's steps, one after another as the player does what each asks, and the free-play
	// scenario's own events.
	public class TutorialTests
	{
		// Clicks the point of the world where the camera shows it.
		private static void clickWorld(Vector3 position)
		{
			// a while after the last click, as a double click selects all alike
			GameRun.frames(20);
			Vector3 screen = GameCamera.CurrentInstance.getCameraComponent().WorldToScreenPoint(position);
			Engine.click(screen.x, Screen.height - screen.y);
			GameRun.frames(3);
		}

		private static int produced(string id)
		{
			return KnowledgeManager.CurrentInstance.getProducedResourceCount(EntityTypeManager.CurrentInstance.findById<ResourceType>(id));
		}

		[Fact]
		public void TutorialStepsAdvanceAsThePlayerDoesThem()
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("Tutorial"), 3000, "title");
			GameRun.click("Tutorial");
			GameRun.untilPlaying();
			Engine.keyDown(KeyCode.W);
			Engine.keyDown(KeyCode.Q);
			GameRun.until(() => !GoalManager.CurrentInstance.anyPendingGoals(), 300, "camera moved and rotated");
			Engine.keyUp(KeyCode.W);
			Engine.keyUp(KeyCode.Q);

			GameRun.until(() => GameRun.shows("Gathering"), 300, "the gathering step");
			Assert.True(GameRun.shows("Gather 5 sticks") && GameRun.shows("Select sticks or a boulder") && !GameRun.shows("Move the camera"), GameRun.screen());
			GameRun.click("OK");
			// the camera turns to the marker
			GameRun.frames(100);
			Vector3 start = SettlementManager.CurrentInstance.getStartLocation();
			Vector3 boulder = MarkerManager.CurrentInstance.getLastLocationMarkerPosition();
			Assert.Contains(Enumerable.Range(0, TerrainManager.CurrentInstance.getMinableCount()),
				i => TerrainManager.CurrentInstance.getMinable(i).getPosition() == boulder && TerrainManager.CurrentInstance.getMinable(i).getResourceType().getId() == "stone");
			for(int i = 0; i < 5; i++)
			{
				clickWorld(TerrainManager.CurrentInstance.findNearestDetail(start + new Vector3(4 * i, 0, 2), 200, 1));
				// the marker stands behind the action it points at
				int marker = GUI.Recorded.FindIndex(r => r.Text.Contains("ui_marker"));
				Assert.True(marker >= 0 && marker < GUI.Recorded.FindLastIndex(r => r.Text.Contains("icon_context_action_gather_detail")), "no marker behind the gather action:\n" + GameRun.screen());
				GameRun.click("icon_context_action_gather_detail");
			}
			clickWorld(boulder + Vector3.up * 0.5f);
			GameRun.click("icon_context_action_gather_prop");
			GameRun.key(KeyCode.Alpha4);

			// a marker is shown while its own goal is pending
			GameRun.until(() => produced("sticks") >= 5, 2000, "sticks gathered");
			Assert.True(produced("stone") < 2);
			GameRun.frames(2);
			Assert.False(MarkerManager.CurrentInstance.anyContextMarkers(ContextActionType.GatherDetail));
			Assert.True(MarkerManager.CurrentInstance.anyContextMarkers(ContextActionType.GatherProp));

			GameRun.until(() => GameRun.shows("Hunting"), 3000, "the hunting step");
			Assert.True(GameRun.shows("Hunt a mouflon") && !GameRun.shows("Gather 5 sticks"), GameRun.screen());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void FreePlayTurnsHintsOnAndAHintOpensItsHelp()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.Alpha4);
			// the hunting hint comes after five minutes of game time
			GameRun.until(() => HintManager.CurrentInstance.isHintShown("hunting"), 4000, "the hunting hint");
			Assert.InRange(EventManager.CurrentInstance.getGameTimeElapsed(), 300, 400);
			GameRun.frames(5);
			GameRun.click("Hunting");
			// the help panel opens on the hint's topic, titled as the message
			Assert.True(GameRun.shows("See also") && GUI.Recorded.Count(r => r.Text == "Hunting") == 2, GameRun.screen());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
