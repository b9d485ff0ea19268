// Stand-in for the Unity engine (UnityEngine): Screen and Resolution; the window size (1280x720 unless the host or the game sets another).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;

		// the display runs at the window's size
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

		public static Resolution[] resolutions
		{
			get
			{
				List<Resolution> list = new List<Resolution> { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
				if (!list.Contains(currentResolution)) list.Add(currentResolution);
				return list.ToArray();
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}

		internal static void reset() { SetResolution(1280, 720, false); }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}
}
