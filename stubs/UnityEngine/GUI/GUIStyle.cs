// Stand-in for the Unity engine (UnityEngine): GUIStyle, GUIStyleState, GUIContent, GUISkin and their enums; styles keep their settings and measure text with a fixed width per character.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextClipping { Overflow, Clip }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class GUIContent
	{
		public string text;
		public Texture image;
		public string tooltip;

		public GUIContent() : this("", null, "") { }
		public GUIContent(string text) : this(text, null, "") { }
		public GUIContent(Texture image) : this("", image, "") { }
		public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
		public GUIContent(GUIContent src) : this(src.text, src.image, src.tooltip) { }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset();
		public TextAnchor alignment;
		public TextClipping clipping;
		public Vector2 contentOffset;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public bool richText;
		public bool wordWrap;
		public float fixedWidth;
		public float fixedHeight;

		/// <summary>
		/// Each read builds a new style, while Unity returns one shared instance, so changes made
		/// to the style taken from here are not kept for later reads.
		/// </summary>
		public static GUIStyle none { get { return new GUIStyle(); } }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = copy(other.normal); hover = copy(other.hover); active = copy(other.active); focused = copy(other.focused);
			border = copy(other.border); margin = copy(other.margin); padding = copy(other.padding);
			alignment = other.alignment; clipping = other.clipping; contentOffset = other.contentOffset;
			font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
			richText = other.richText; wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
		}

		static GUIStyleState copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }
		static RectOffset copy(RectOffset o) { return new RectOffset(o.left, o.right, o.top, o.bottom); }

		// the size text is measured in: fontSize, or the font's own size, 14 when neither is set
		float size { get { return fontSize > 0 ? fontSize : font != null ? font.fontSize : 14; } }
		public float lineHeight { get { return 1.2f * size; } }

		public Vector2 CalcSize(GUIContent content)
		{
			Vector2 s = measure(content, int.MaxValue);
			return new Vector2(fixedWidth != 0f ? fixedWidth : s.x, fixedHeight != 0f ? fixedHeight : s.y);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			return measure(content, wordWrap ? Math.Max(1, (int)((width - padding.horizontal) / (0.6f * size))) : int.MaxValue).y;
		}

		// lines of at most maxChars characters, broken at spaces; an image without text measures as the image
		Vector2 measure(GUIContent content, int maxChars)
		{
			string text = content.text ?? "";
			if (richText) text = Regex.Replace(text, "<[^>]*>", "");
			if (text.Length == 0 && content.image != null) return new Vector2(content.image.width + padding.horizontal, content.image.height + padding.vertical);
			int lines = 0, longest = 0;
			foreach (string paragraph in text.Split('\n'))
			{
				int length = 0;
				foreach (string word in paragraph.Split(' '))
				{
					if (length > 0 && length + 1 + word.Length > maxChars) { lines++; longest = Math.Max(longest, length); length = word.Length; }
					else length += (length > 0 ? 1 : 0) + word.Length;
				}
				lines++;
				longest = Math.Max(longest, length);
			}
			return new Vector2(longest * 0.6f * size + padding.horizontal, lines * lineHeight + padding.vertical);
		}

		/// <summary>
		/// The four state flags are ignored here, while Unity uses them to choose the hover,
		/// active, on or focused look.
		/// </summary>
		public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { GUI.drawStyle(position, this); }
	}

	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = style("box", TextAnchor.UpperCenter, false);
		public GUIStyle label = style("label", TextAnchor.UpperLeft, true);
		public GUIStyle button = style("button", TextAnchor.MiddleCenter, false);
		public GUIStyle toggle = style("toggle", TextAnchor.UpperLeft, false);
		public GUIStyle textField = style("textfield", TextAnchor.UpperLeft, false);
		public GUIStyle textArea = style("textarea", TextAnchor.UpperLeft, true);

		static GUIStyle style(string name, TextAnchor alignment, bool wordWrap)
		{
			return new GUIStyle { name = name, alignment = alignment, wordWrap = wordWrap, normal = { textColor = Color.white } };
		}

		public GUIStyle GetStyle(string styleName)
		{
			// Only these six styles are searched, while Unity's skin also holds scrollbar, slider,
			// window and custom styles, so those names reach the warning here.
			foreach (GUIStyle s in new[] { box, label, button, toggle, textField, textArea })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return GUIStyle.none;
		}
	}
}
