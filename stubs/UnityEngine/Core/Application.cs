// Stand-in for the Unity engine (UnityEngine): Application and SystemLanguage; the version and product the stand-in stands for, the quit request and the log callback.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string unityVersion { get { return "2017.3.1f1"; } }
		public static string productName { get { return "Game"; } }
		public static bool isEditor { get { return false; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; } = -1;
		// the host sets the folder
		public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");

		// nothing opens a browser here: the address is logged
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Engine.quitRequested = true; }

		internal static void reset() { logMessageReceived = null; }

		internal static void log(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public enum SystemLanguage
	{
		English = 10,
		French = 14,
		German = 15,
		Spanish = 34,
	}
}
