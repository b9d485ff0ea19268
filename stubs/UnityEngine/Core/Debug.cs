// Stand-in for the Unity engine (UnityEngine): Debug and LogType; prints log messages to standard output and passes them to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		public static void Log(object message) { write(message, "", LogType.Log); }
		public static void LogWarning(object message) { write(message, "", LogType.Warning); }
		public static void LogError(object message) { write(message, Environment.StackTrace, LogType.Error); }
		public static void LogException(Exception exception) { write(exception, exception.StackTrace, LogType.Exception); }

		static void write(object message, string stackTrace, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.log(message is Exception e ? e.GetType().Name + ": " + e.Message : text, stackTrace ?? "", type);
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}
}
