/*
 * Opens each management panel with its function or number key in a new game, reads back what it
 * drew through GUI.Recorded and GameRun.shows, and clicks its controls with Engine.click at
 * recorded rectangles. Each panel is closed with its key before the next is opened. The last steps
 * reuse the map ordering helpers of OrdersTests to put a task on the list.
 */
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The management panels, opened with their keys, show the settlement and change it.
	public class PanelsTests
	{
		// Clicks the button drawn last frame on the row of the given icon, just right of it.
		private static void clickBeside(string icon, string button)
		{
			// The icon's label is recorded with the text "Rescaled " before the icon name, and
			// Last takes its most recent drawing.
			GUIRecord label = GUI.Recorded.Last(r => r.Text == "Rescaled " + icon);
			// The button must lie right of the label, with its centre within 5 pixels of the
			// label's row. The nearest one by x is taken, and First fails the test if none is
			// drawn.
			GUIRecord record = GUI.Recorded.Where(r => r.Kind == "Button" && r.Text == button && r.Rect.x > label.Rect.x && System.Math.Abs(r.Rect.center.y - label.Rect.center.y) < 5).OrderBy(r => r.Rect.x).First();
			Engine.click(record.Rect.center.x, record.Rect.center.y);
			GameRun.frames(3);
		}

		[Fact]
		public void ManagementPanelsShowAndChangeTheSettlement()
		{
			GameRun.start();
			GameRun.newGame();

			GameRun.key(KeyCode.F3);
			Assert.True(GameRun.shows("Materials") && GameRun.shows("Tools"), GameRun.screen());
			GameRun.key(KeyCode.F3);
			Assert.False(GameRun.shows("Materials"), GameRun.screen());

			GameRun.key(KeyCode.F4);
			ResourceType log = EntityTypeManager.CurrentInstance.findById<ResourceType>("log");
			// No limit is set yet, so the amount for logs is int.MaxValue. One click left on the
			// selector picks the 150% option and gives a finite amount.
			Assert.Equal(int.MaxValue, LimitsManager.CurrentInstance.getAmountToLimit(log));
			clickBeside("icon_log", "selector_left");
			Assert.Equal("150%", Limit.Options[LimitsManager.CurrentInstance.findLimit(log).getValueOptionIndex()]);
			Assert.NotEqual(int.MaxValue, LimitsManager.CurrentInstance.getAmountToLimit(log));
			GameRun.key(KeyCode.F4);

			GameRun.key(KeyCode.F6);
			GameRun.click("icon_alert_level_alert");
			Assert.Equal(AlertLevel.Alert, SettlementManager.CurrentInstance.getAlertLevel());
			GameRun.click("icon_alert_level_no_alert");
			Assert.Equal(AlertLevel.NoAlert, SettlementManager.CurrentInstance.getAlertLevel());
			GameRun.key(KeyCode.F6);

			GameRun.key(KeyCode.F8);
			Assert.True(GameRun.shows("Domestic Animals") && GameRun.shows("Females"), GameRun.screen());
			GameRun.key(KeyCode.F8);

			// the activity panel: a click on a person selects them
			GameRun.key(KeyCode.Alpha6);
			Assert.True(GameRun.shows("Idle x8"), GameRun.screen());
			GameRun.click("icon_primitive_human_adult_female");
			Assert.IsAssignableFrom<Human>(Selection.CurrentInstance.getEntity(0));
			Assert.False(GameRun.shows("Idle x"), GameRun.screen());

			// the tasks panel lists a task ordered on the map; a right click on it cancels it
			Selection.CurrentInstance.clear();
			Vector3 home = EntityManager.CurrentInstance.getPlayerHumans()[0].getPosition();
			OrdersTests.clickWorld(() => OrdersTests.nearestTree(home).getPosition() + Vector3.up * 0.5f);
			GameRun.click("icon_context_action_cut_down");
			GameRun.key(KeyCode.Alpha7);
			Assert.True(GameRun.shows("Pending tasks") && GameRun.shows("icon_pine"), GameRun.screen());
			GUIRecord task = GUI.Recorded.Last(r => r.Kind == "Button" && r.Text.Contains("icon_pine"));
			// The right click lands one button width left of the task button's centre, still on
			// its row, and cancels the task.
			Engine.click(task.Rect.center.x - task.Rect.width, task.Rect.center.y, 1);
			GameRun.frames(3);
			Assert.Equal(0, TaskManager.CurrentInstance.getTaskCount());
			Assert.False(GameRun.shows("icon_pine"), GameRun.screen());
		}
	}
}
