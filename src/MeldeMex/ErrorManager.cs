/*
 * Captures the first unignored error logged through Unity and draws it as a full-screen report, or
 * shows short-lived toast warnings while no error is held. init hooks logCallback into
 * Application.logMessageReceived, and setError feeds the same callback directly. update counts the
 * toast timer down, and render chooses what to draw; it uses GUI calls, so it must run from OnGUI.
 * The report can be sent through a mailto link that carries an escaped subject and body.
 */
using UnityEngine;
using System;
using System.IO;

namespace MeldeMex
{
	public static class ErrorManager
	{
		// Which version of the game this is, set in init
		private static string mVersionNumber = "Unknown";

		// The error and stacktrace of the first error that has ocurred.
		private static string mErrorString;
		private static string mStacktrace;
		private static string mToastMessage;
		/// <summary>
		/// Seconds left before update clears mToastMessage; setToastMessage sets it to 10.
		/// </summary>
		private static float mToastMessageTimer = 0;

		// A list of ignored errors
		private static string[] IgnoreErrors = new string[]
		{
			"Shader error",
			"<RI.Hid>",
			"FMOD failed",
			"LOD: code supposed to be unreachable",
			"Assertion failed on expression: 'dt >= 0'",
			"Request error (error)" // www
		};

		// Initializes the error manager
		public static void init(string versionNumber)
		{
			mVersionNumber = versionNumber;

			// From here on, every log message passes through logCallback until the first unignored
			// error unsubscribes it.
			Application.logMessageReceived += logCallback;

			// CreateDirectory does nothing if the folder already exists.
			Directory.CreateDirectory(Util.getFilesFolder());

			// Log the system info right away for safety.
			Debug.Log(getSystemInfo());
		}

		// Shows the given warning, or something equivalent.
		public static void visualWarning(string message, float time = 120.0f)
		{
			Debug.LogWarning(message);
			setToastMessage(message);
		}

		// Updates the error reading
		public static void update(float timeStep)
		{
			// The message is cleared only on the first update after the timer reaches zero, so it
			// lasts about 10 seconds of summed time steps.
			if(mToastMessageTimer > 0)
				mToastMessageTimer -= timeStep;
			else
				mToastMessage = null;
		}

		// Renders the error screen or the toast message.
		public static void render()
		{
			// A stack trace comes with errors from the log or setError(Exception);
			// setError(string) passes null, which lands in the second branch with no info, no
			// trace and no mail button.
			if(mErrorString != null && mStacktrace != null)
			{
				GUIStyle s = getStyle();
				s.wordWrap = true;
				s.clipping = TextClipping.Clip;

				GUI.backgroundColor = new Color32(0, 0, 0, 128);
				string errorDesc = "ERROR: " + mErrorString + "\n\nINFO:\n" + getInfo() + "\n\nSTACK TRACE:\n" + mStacktrace;
				GUI.TextArea(new Rect(Screen.width * 0.1f, Screen.height * 0.05f, Screen.width * 0.8f, Screen.height * 0.8f), errorDesc, s);

				string yourMessage = "Please mail us this crash to bugs@studio.example by pressing the button below (don't do this if you've been using trainers of cheats!)";
				GUI.TextArea(new Rect(Screen.width * 0.1f, Screen.height * 0.875f, Screen.width * 0.8f, Screen.height * 0.025f), yourMessage, s);

				if(GUI.Button(new Rect(Screen.width * 0.5f - 100.0f, Screen.height * 0.925f, 150, 30), "Quit"))
					Util.quitApplication();

				if(GUI.Button(new Rect(Screen.width * 0.5f + 100.0f, Screen.height * 0.925f, 150, 30), "Mail us the crash"))
					sendEmail(errorDesc);
			}
			else if(mErrorString != null)
			{
				GUIStyle s = getStyle();
				s.wordWrap = true;
				s.clipping = TextClipping.Clip;
				s.alignment = TextAnchor.MiddleCenter;

				GUI.backgroundColor = new Color32(0, 0, 0, 128);
				string errorDesc = "ERROR: " + mErrorString;
				GUI.TextArea(new Rect(Screen.width * 0.1f, Screen.height * 0.05f, Screen.width * 0.8f, Screen.height * 0.8f), errorDesc, s);
				
				if(GUI.Button(new Rect(Screen.width * 0.5f - 100.0f, Screen.height * 0.925f, 150, 30), "Quit"))
					Util.quitApplication();
			}
			else if(mToastMessage != null)
			{
				GUIStyle s = getStyle();
				s.alignment = TextAnchor.MiddleCenter;

				Color oldColor = GUI.backgroundColor;
				GUI.backgroundColor = new Color32(0, 0, 0, 128);
				Vector2 size = s.CalcSize(new GUIContent(mToastMessage));
				GUI.Label(new Rect(Screen.width * 0.5f - size.x * 0.5f, Screen.height * 0.85f, size.x, size.y), mToastMessage, s);

				GUI.backgroundColor = oldColor;
			}
		}

		private static GUIStyle getStyle()
		{
			// Returns a new style on each call, so the wordWrap and alignment changes that callers
			// make do not carry over.
			return new GUIStyle()
			{
				fontSize = 13,
				fontStyle = FontStyle.Bold,
				normal =
				{
					background = Texture2D.whiteTexture,
					textColor = Constants.ColorWhite
				}
			};
		}

		// Opens a crash report email with a short summary as subject and the error as the body
		private static void sendEmail(string error)
		{
			string email = "bugs@studio.example";
			string subject = escapeUrl(Application.productName + " crash v" + mVersionNumber + " (" + getErrorSubtitle(error) + ")");
			string body = escapeUrl(error);
			
			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}

		private static string getErrorSubtitle(string error)
		{
			// Keeps only the first line: "ERROR: Exception: Foo failed\n\nINFO:..." becomes
			// "ERROR: Exception: Foo failed", and the prefix removals below then leave "Foo
			// failed".
			if(error.Contains("\n"))
				error = error.Substring(0, error.IndexOf("\n"));
		
			error = error.Replace("\n", " ");
			// The longer prefixes are removed before the bare "ERROR: " so each one vanishes
			// whole.
			error = error.Replace("ERROR: Exception: ", string.Empty);
			error = error.Replace("ERROR: GameException: ", string.Empty);
			error = error.Replace("ERROR: ", string.Empty);

			// Longer text keeps its first 40 characters plus "...", 43 characters in all.
			if(error.Length > 40)
				error = error.Substring(0, 40) + "...";

			return error;
		}

		private static string escapeUrl(string url)
		{
			// EscapeURL writes spaces as "+", while mailto links expect %20, so each "+" becomes
			// %20; literal plus signs are already encoded as %2B.
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

		// Retrieves the error info
		public static string getInfo()
		{
			string info = string.Empty;

			info += Application.productName + Environment.NewLine;
			info += getSystemInfo();

			return info;
		}

		// Retrieves most system info
		public static string getSystemInfo()
		{
			string info = string.Empty;

			info += "Build Date: " + Util.getBuildDateString();
			info += Environment.NewLine + "Game Version: " + mVersionNumber;
			info += Environment.NewLine + "OS: " + SystemInfo.operatingSystem;
			info += Environment.NewLine + "CPU: " + SystemInfo.processorType + ", Cores: " + SystemInfo.processorCount + ", RAM: " + SystemInfo.systemMemorySize + "MB";
			info += Environment.NewLine + "GPU: " + SystemInfo.graphicsDeviceName + ", VRAM: " + SystemInfo.graphicsMemorySize + "MB, ShaderLevel: " + SystemInfo.graphicsShaderLevel;

			return info;
		}

		public static bool hasErrorOcurred()
		{
			return mErrorString != null;
		}

		// Callback used to store the first error.
		private static void logCallback(string logString, string stackTrace, LogType type)
		{
			// Warnings and plain logs are ignored; only errors, asserts and exceptions that match
			// no IgnoreErrors fragment are captured.
			if(type == LogType.Exception || type == LogType.Assert || type == LogType.Error)
			{
				if(!shouldBeIgnored(logString))
				{
					// Only the first error is kept; later setError calls still reach this point
					// after unsubscribing but leave it unchanged.
					if(mErrorString == null)
					{
						mErrorString = logString;
						mStacktrace = stackTrace;
					}
	
					// Removing a handler that is no longer attached does nothing, so repeated
					// errors are harmless here.
					Application.logMessageReceived -= logCallback;
				}
			}
		}

		public static void setError(Exception e)
		{
			logCallback(e.Message, e.StackTrace, LogType.Exception);
		}

		public static void setError(string message)
		{
			logCallback(message, null, LogType.Exception);
		}

		private static string getShortTimeString()
		{
			return DateTime.Now.ToString("HH:mm:ss");
		}

		private static string getLongTimeString()
		{
			return DateTime.Now.ToString("d MMM yyyy HH:mm:ss");
		}

		// Attempts to guess if the given error string should be ignored
		private static bool shouldBeIgnored(string errorString)
		{
			// Plain case-sensitive substring match against every entry.
			for(int i = 0; i < IgnoreErrors.Length; i++)
				if(errorString.Contains(IgnoreErrors[i]))
					return true;
			
			return false;
		}

		private static void setToastMessage(string message)
		{
			mToastMessage = message;
			mToastMessageTimer = 10.0f;
		}
	}
}
