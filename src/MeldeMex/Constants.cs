/*
 * Holds shared build-symbol strings, cached copies of common vectors and colors, and two lazy
 * lookups, the quality level names and a one-pixel black texture, each built on first request and
 * then reused.
 */
using UnityEngine;

namespace MeldeMex
{
	public class Constants
	{
		// Unity symbols
		public const string PelnonexDebugString = "MW_DEBUG";
		public const string PelnonexProfilingString = "MW_PROFILING";
		public const string PelnonexSteamString = "MW_STEAM";
		public const string PelnonexGogString = "MW_GOG";
		public const string UnityDebugString = "UnityDebug";

		public static readonly Vector2 Vector2Zero = Vector2.zero;
		public static readonly Vector2 Vector2One = Vector2.one;
		public static readonly Vector3 Vector3Zero = Vector3.zero;
		public static readonly Vector3 Vector3One = Vector3.one;
		public static readonly Vector3 Vector3Up = Vector3.up;
		public static readonly Vector3 Vector3Down = Vector3.down;
		public static readonly Vector3 Vector3Forward = Vector3.forward;
		public static readonly Vector3 Vector3Right = Vector3.right;

		public static readonly Vector2i Vector2iZero = new Vector2i(0, 0);
		public static readonly Vector2i Vector2iOne = new Vector2i(1, 1);

		public static readonly Color ColorWhite = Color.white;
		public static readonly Color ColorBlack = Color.black;
		public static readonly Color ColorRed = Color.red;
		public static readonly Color ColorGreen = Color.green;
		public static readonly Color ColorBlue = Color.blue;
		/// <summary>
		/// Orange as full red, half green, no blue, opaque.
		/// </summary>
		public static readonly Color ColorOrange = new Color(1.0f, 0.5f, 0.0f, 1.0f);
		public static readonly Color ColorYellow = Color.yellow;
		public static readonly Color ColorCyan = Color.cyan;
		public static readonly Color ColorGray = Color.gray;
		public static readonly Color ColorDarkGray = new Color(0.25f, 0.25f, 0.25f, 1.0f);

		/// <summary>
		/// Filled from QualitySettings.names on the first getQualityLevelName call.
		/// </summary>
		private static string[] QualityLevelNames;
		private static Texture2D BlackTexture;

		public static string getQualityLevelName(int index)
		{
			if(QualityLevelNames == null)
				QualityLevelNames = QualitySettings.names;

			// An index outside the quality level list throws IndexOutOfRangeException.
			return QualityLevelNames[index];
		}

		public static Texture2D getBlackTexture()
		{
			// Unity's null check is also true after the texture has been destroyed, so a destroyed
			// texture is recreated here.
			if(BlackTexture == null)
			{
				BlackTexture = new Texture2D(1, 1);
				BlackTexture.name = "BlackTexture";
				BlackTexture.SetPixel(0, 0, new Color32(0, 0, 0, 255));
				// Apply uploads the set pixel to the GPU; without it the change stays CPU-side.
				BlackTexture.Apply();
			}

			return BlackTexture;
		}
	}
}
