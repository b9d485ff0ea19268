using System;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// A font and its style as set on the GUI settings. Applying it to a style leaves the font size
	/// alone.
	/// </summary>
	[Serializable]
	public struct FontDefinition
	{
		public Font Font;
		public FontStyle FontStyle;

		public void applyToStyle(GUIStyle style)
		{
			style.font = Font;
			style.fontStyle = FontStyle;
		}
	}
}
