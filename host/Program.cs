// The start: does the engine's part for the game. It creates the scene's one object with
// GameBehaviour, sets the screen size and the data folder, and runs the engine stand-in's loop on
// a script of input, one command a line (see README.md).
using System;
using System.IO;
using System.Linq;
using DawnOfMan;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if(args.Length < 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project host -- SCRIPT [DATA_FOLDER]");
				return 2;
			}
			Application.persistentDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
			Directory.CreateDirectory(Application.persistentDataPath);
			// The game keeps its profile, settings and saves in the user's documents folder: here, the data folder.
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Application.persistentDataPath);
			Screen.SetResolution(1280, 720, true);

			new GameObject("Game").AddComponent<GameBehaviour>();

			foreach(string line in File.ReadAllLines(args[0]))
			{
				string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if(words.Length == 0 || words[0].StartsWith("#"))
				{
					continue;
				}
				string rest = words.Length > 1 ? words[1] : "";
				switch(words[0])
				{
				case "frames":
					Engine.runFrames(int.Parse(rest));
					break;
				case "click":
					click(rest);
					break;
				case "mouse":
					float[] point = rest.Split(' ').Select(float.Parse).ToArray();
					Engine.mouseMove(point[0], point[1]);
					Engine.runFrame();
					break;
				case "drag":
					float[] points = rest.Split(' ').Select(float.Parse).ToArray();
					Engine.drag(points[0], points[1], points[2], points[3]);
					Engine.runFrames(2);
					break;
				case "key":
					Engine.pressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
					Engine.runFrames(2);
					break;
				case "type":
					Engine.type(rest);
					Engine.runFrame();
					break;
				case "screen":
					foreach(GUIRecord record in GUI.Recorded)
					{
						Console.WriteLine("  " + record);
					}
					break;
				case "quit":
					Engine.quit();
					return 0;
				default:
					Console.Error.WriteLine("unknown command: " + line);
					return 2;
				}
				if(Engine.quitRequested)
				{
					break;
				}
			}
			Engine.quit();
			return 0;
		}

		// Clicks the centre of the control drawn last frame whose text holds the given text, or a
		// screen point given as two numbers.
		private static void click(string target)
		{
			string[] parts = target.Split(' ');
			float x, y;
			if(parts.Length == 2 && float.TryParse(parts[0], out x) && float.TryParse(parts[1], out y))
			{
				Engine.click(x, y);
			}
			else
			{
				GUIRecord record = GUI.Recorded.LastOrDefault(r => r.Text != null && r.Text.Contains(target) && r.Kind == "Button")
					?? GUI.Recorded.LastOrDefault(r => r.Text != null && r.Text.Contains(target));
				if(record == null)
				{
					Console.WriteLine("click: nothing drawn holds \"" + target + "\"");
					return;
				}
				Engine.click(record.Rect.center.x, record.Rect.center.y);
			}
			Engine.runFrames(2);
		}
	}
}
