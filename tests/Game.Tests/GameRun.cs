using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DawnOfMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Runs the game as the host does: the scene's one object with GameBehaviour, driven frame by
	// frame on the engine stand-in's loop, with keys and clicks fed in.
	public static class GameRun
	{
		public static string DataFolder;
		private static bool mRunning;

		// Starts the program anew on a new, empty data folder.
		public static void start()
		{
			DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			restart();
		}

		// Ends the running program and starts it again on the same data folder (the next start).
		public static void restart()
		{
			if(mRunning)
			{
				Engine.quit();
			}
			mRunning = true;
			Engine.reset();
			resetStatics();
			seed();
			Directory.CreateDirectory(DataFolder);
			Application.persistentDataPath = DataFolder;
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataFolder);
			new GameObject("Game").AddComponent<GameBehaviour>();
		}

		// The game keeps its singletons in static fields: a new start begins without them
		// (a timer, stateless and set by its field's initializer, is kept).
		private static void resetStatics()
		{
			Assembly game = typeof(GameBehaviour).Assembly;
			foreach(Type type in game.GetTypes().Where(t => !t.ContainsGenericParameters))
			{
				for(Type t = type; t != null && t.Assembly == game; t = t.BaseType)
				{
					foreach(FieldInfo field in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if(!field.IsInitOnly && !field.IsLiteral && (field.FieldType.IsClass && field.FieldType.Assembly == game && field.FieldType != typeof(MeldeMex.PerformanceTimer) || field.FieldType == typeof(string)))
						{
							field.SetValue(null, null);
						}
					}
				}
			}
		}

		public static void frames(int count)
		{
			Engine.runFrames(count);
		}

		// Runs frames until the condition holds; fails the test when it doesn't within the limit.
		public static void until(Func<bool> condition, int maxFrames = 3000, string what = "condition")
		{
			for(int i = 0; i < maxFrames; i++)
			{
				if(condition())
				{
					return;
				}
				Assert.False(MeldeMex.ErrorManager.hasErrorOcurred(), "the game stopped on an error; screen:\n" + screen());
				Engine.runFrame();
			}
			Assert.Fail(what + " not reached in " + maxFrames + " frames; screen:\n" + screen());
		}

		// From the title menu, a new game of the free-play scenario as a player starts it, until it
		// runs; the player picks the location (the details screen preselects one at random).
		public static void newGame(string location = "Lake Plains")
		{
			until(() => shows("New Game"), 3000, "title");
			click("New Game");
			click("No");
			click("Continental Dawn");
			if(!shows(location))
			{
				GUIRecord arrow = GUI.Recorded.First(r => r.Text == "selector_right");
				Engine.click(arrow.Rect.center.x, arrow.Rect.center.y);
				frames(3);
			}
			click("Start");
			untilPlaying();
		}

		// Runs through the loading screen (its terrain is made on a worker thread while frames pass)
		// and the key that closes it, until the game runs.
		public static void untilPlaying()
		{
			until(() => state() == "GameStateGame" && (shows("Press any key") || shows("icon_build")), 5000000, "game loaded");
			if(shows("Press any key"))
			{
				key(KeyCode.Space);
			}
			until(() => shows("icon_build"), 100, "game running");
			seed();
		}

		// A test's run repeats: the game's shared generator and the engine's are seeded (again once
		// loaded, as the music draws from the shared one in as many frames as loading took).
		private static void seed()
		{
			MeldeMex.Singleton<MeldeMex.RandomGenerator>.mInstance = new MeldeMex.RandomGenerator(1);
			UnityEngine.Random.InitState(1);
		}

		public static bool shows(string text)
		{
			return GUI.Recorded.Any(r => r.Text != null && r.Text.Contains(text));
		}

		// Clicks the centre of the control drawn last frame whose text holds the given text.
		public static void click(string text)
		{
			GUIRecord record = GUI.Recorded.LastOrDefault(r => r.Kind == "Button" && r.Text != null && r.Text.Contains(text))
				?? GUI.Recorded.LastOrDefault(r => r.Text != null && r.Text.Contains(text));
			Assert.True(record != null, "nothing drawn holds \"" + text + "\"; screen:\n" + screen());
			Engine.click(record.Rect.center.x, record.Rect.center.y);
			Engine.runFrames(3);
		}

		public static void key(KeyCode key)
		{
			Engine.pressKey(key);
			Engine.runFrames(3);
		}

		public static string screen()
		{
			return string.Join("\n", GUI.Recorded.Select(r => r.ToString()));
		}

		public static string state()
		{
			return MeldeMex.Singleton<GameManager>.Instance.getCurrentGameStateId();
		}
	}
}
