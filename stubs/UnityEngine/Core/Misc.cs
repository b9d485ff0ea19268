// Stand-in for the Unity engine (UnityEngine): PrimitiveType, ScreenCapture, WWW.EscapeURL and UnityEngine.Assertions; small engine helpers (a screenshot captures nothing here).
using System.Net;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Cube = 3,
		Quad = 5
	}

	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename, int superSize) { }
	}

	public class WWW
	{
		// form encoding: a space becomes "+"
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
