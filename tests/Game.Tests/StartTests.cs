/*
 * Tests that start the game, drive its intro, title menu, settings, controls, credits and
 * achievements screens with simulated clicks and keys, and check the game state, the widgets in
 * GUI.Recorded and engine values such as screen width, target frame rate and music volume. Widgets
 * on a settings row are found by position: row takes the buttons right of a label at the same
 * height, and selected reads the label drawn under the first of them. The settings and rebinding
 * tests call GameRun.restart and check the choices again, so they also test that choices are kept.
 * Each test begins with GameRun.start.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		private static void toTitle()
		{
			// The five frames after reaching the title state give the menu time to be drawn into
			// GUI.Recorded before a test looks for its buttons.
			GameRun.until(() => GameRun.state() == "GameStateTitle", 3000, "title");
			GameRun.frames(5);
		}

		private static void clickAt(GUIRecord record)
		{
			// Clicks the centre of the recorded rectangle; the three frames let the click take
			// effect before the next lookup in GUI.Recorded.
			Engine.click(record.Rect.center.x, record.Rect.center.y);
			GameRun.frames(3);
		}

		// The buttons drawn on the row of the label with the given text, left to right.
		private static GUIRecord[] row(string label)
		{
			// Last is used so that, if the label appears more than once in the record, the latest
			// entry is taken.
			GUIRecord name = GUI.Recorded.Last(r => r.Kind == "Label" && r.Text == label);
			// Only buttons with exactly the label's y and a larger x count, sorted by x, so index
			// 0 is the left selector arrow and index 1 the right one.
			return GUI.Recorded.Where(r => r.Kind == "Button" && r.Rect.y == name.Rect.y && r.Rect.x > name.Rect.x).OrderBy(r => r.Rect.x).ToArray();
		}

		// The option that the selector on the row of the given setting shows.
		private static string selected(string setting)
		{
			// The shown value is the label whose rectangle contains the centre of the left arrow,
			// other than the setting's own label.
			Vector2 arrow = row(setting)[0].Rect.center;
			return GUI.Recorded.Last(r => r.Kind == "Label" && r.Text != setting && r.Rect.Contains(arrow)).Text;
		}

		private static float musicVolume()
		{
			return GameObject.Find("Music").GetComponent<AudioSource>().volume;
		}

		private static void toControls()
		{
			GameRun.click("Settings");
			GameRun.click("Controls");
		}

		private static void rebind(string action, int slot, KeyCode key)
		{
			// The slot is the index of the binding button on the action's row, counted from the
			// left.
			clickAt(row(action)[slot]);
			Assert.True(GameRun.shows("Press a key"), GameRun.screen());
			GameRun.key(key);
		}

		[Fact]
		public void StartReachesTheTitleMenu()
		{
			GameRun.start();
			GameRun.until(() => GameRun.state() == "GameStateIntro", 100, "intro");
			GameRun.frames(5);
			Assert.True(GameRun.shows("company_logo"), GameRun.screen());
			toTitle();
			Assert.True(GameRun.shows("New Game"), GameRun.screen());
			Assert.True(GameRun.shows("Tutorial"), GameRun.screen());
		}

		[Fact]
		public void AClickEndsTheIntro()
		{
			GameRun.start();
			GameRun.until(() => GameRun.state() == "GameStateIntro", 100, "intro");
			GameRun.frames(5);
			Engine.click(640, 360);
			// The limit of 5 here, against 100 and 3000 elsewhere, requires the title to follow
			// the click almost at once.
			GameRun.until(() => GameRun.state() == "GameStateTitle", 5, "title after the click");
		}

		[Fact]
		public void WithoutASaveContinueAndLoadDoNothing()
		{
			GameRun.start();
			toTitle();
			GameRun.click("Continue");
			GameRun.click("Load");
			Assert.Equal("GameStateTitle", GameRun.state());
			Assert.True(GameRun.shows("New Game"), GameRun.screen());
		}

		[Fact]
		public void SettingsAreAppliedAndKeptForTheNextStart()
		{
			GameRun.start();
			toTitle();
			GameRun.click("Settings");
			float fullMusic = musicVolume();
			clickAt(row("Resolution")[1]);
			// The left arrow steps music volume down one place, to 9 by the next assertions, which
			// scales the music source's volume to 0.9 of its start value.
			clickAt(row("Music volume")[0]);
			Assert.Equal("1920x1080", selected("Resolution"));
			Assert.Equal("9", selected("Music volume"));
			// Compared to 4 decimal places; for example, a full volume of 1 must become 0.9.
			Assert.Equal(fullMusic * 0.9f, musicVolume(), 4);
			// the FPS limit is disabled while vsync is on, and set once it is off
			clickAt(row("FPS limit")[1]);
			Assert.Equal("Unlimited", selected("FPS limit"));
			clickAt(row("Vertical sync")[1]);
			clickAt(row("FPS limit")[1]);
			Assert.Equal("30", selected("FPS limit"));
			Assert.Equal(30, Application.targetFrameRate);
			GameRun.click("Back");
			Assert.True(GameRun.shows("New Game"), GameRun.screen());
			Assert.Equal(1920, Screen.width);

			// After the restart the same values are checked again, this time as loaded at start
			// rather than as just set.
			GameRun.restart();
			toTitle();
			Assert.Equal(1920, Screen.width);
			Assert.Equal(fullMusic * 0.9f, musicVolume(), 4);
			GameRun.click("Settings");
			Assert.Equal("1920x1080", selected("Resolution"));
			Assert.Equal("9", selected("Music volume"));
			Assert.Equal("30", selected("FPS limit"));
			Assert.Equal(30, Application.targetFrameRate);
			// going to another resolution and back to the one in use keeps the one in use
			clickAt(row("Resolution")[1]);
			clickAt(row("Resolution")[0]);
			GameRun.click("Back");
			Assert.True(GameRun.shows("New Game"), GameRun.screen());
			Assert.Equal(1920, Screen.width);
		}

		[Fact]
		public void AVolumeAtItsTopGoesRoundToSilence()
		{
			GameRun.start();
			toTitle();
			GameRun.click("Settings");
			clickAt(row("Sound volume")[1]);
			clickAt(row("Music volume")[1]);
			Assert.Equal("0", selected("Sound volume"));
			Assert.Equal("0", selected("Music volume"));
			// At 0 the music source's volume must be exactly zero, with no tolerance.
			Assert.Equal(0f, musicVolume());
		}

		[Fact]
		public void ARebindingIsKeptForTheNextStartAndItsKeyWorks()
		{
			GameRun.start();
			toTitle();
			toControls();
			rebind("Open panel help", 0, KeyCode.K);
			// The binding button's text names the bound key.
			Assert.Equal("K", row("Open panel help")[0].Text);

			GameRun.restart();
			toTitle();
			toControls();
			Assert.Equal("K", row("Open panel help")[0].Text);
			GameRun.click("Back");
			GameRun.click("Back");
			GameRun.newGame();
			// F1 must no longer open the help topics after the rebinding, while K must.
			GameRun.key(KeyCode.F1);
			Assert.False(GameRun.shows("Choose a topic."), GameRun.screen());
			GameRun.key(KeyCode.K);
			Assert.True(GameRun.shows("Choose a topic."), GameRun.screen());
		}

		[Fact]
		public void AKeyBoundElsewhereIsTakenFromTheOtherAction()
		{
			GameRun.start();
			toTitle();
			toControls();
			rebind("Camera move forward", 1, KeyCode.E);
			Assert.Equal("E", row("Camera move forward")[1].Text);
			// An empty first slot on Camera rotate right shows that E was taken away from that
			// action.
			Assert.Equal("", row("Camera rotate right")[0].Text);
		}

		[Fact]
		public void AKeyThatCannotBeBoundLeavesTheBinding()
		{
			GameRun.start();
			toTitle();
			toControls();
			rebind("Camera zoom in", 0, KeyCode.Escape);
			Assert.False(GameRun.shows("Press a key"), GameRun.screen());
			// The first slot keeps R, the binding it had before Escape was pressed.
			Assert.Equal("R", row("Camera zoom in")[0].Text);
		}

		[Fact]
		public void ResetBringsBackTheDefaultBindings()
		{
			GameRun.start();
			toTitle();
			toControls();
			rebind("Camera zoom in", 0, KeyCode.K);
			GameRun.click("icon_reset_controls");
			Assert.Equal("R", row("Camera zoom in")[0].Text);
		}

		[Fact]
		public void CreditsAndAchievementsShowTheirContentAndReturn()
		{
			GameRun.start();
			toTitle();
			GameRun.click("icon_credits");
			Assert.True(GameRun.shows("Design and Programming"), GameRun.screen());
			float top = GUI.Recorded.First(r => r.Text == "Credits").Rect.y;
			GameRun.frames(50);
			// The same Credits label is looked up again after 50 frames, and a smaller y means it
			// has moved up.
			Assert.True(GUI.Recorded.First(r => r.Text == "Credits").Rect.y < top, "the credits scroll up");
			GameRun.key(KeyCode.Space);
			Assert.True(GameRun.shows("New Game"), GameRun.screen());

			GameRun.click("icon_achievements");
			Assert.True(GameRun.shows("Kill 10 raiders."), GameRun.screen());
			Assert.True(GameRun.shows("icon_achievement_defender_locked"), GameRun.screen());
			GameRun.click("Back");
			Assert.True(GameRun.shows("New Game"), GameRun.screen());
		}
	}
}
