// Stand-in for the Unity engine (UnityEngine): GUI and GUIRecord; immediate-mode controls that answer Event.current and record what each Repaint draws.
using System.Collections.Generic;

namespace UnityEngine
{
	// one thing drawn in a Repaint: its kind (Label, Button, Texture...), its rect on the screen and its text or texture name
	public class GUIRecord
	{
		public string Kind;
		public Rect Rect;
		public string Text;

		public override string ToString() { return Kind + " " + Rect + " \"" + Text + "\""; }
	}

	public static class GUI
	{
		// a group or scroll view: where its contents start on the screen and the screen area they are clipped to
		struct Area { public Vector2 offset; public Rect clip; }

		static List<GUIRecord> sRecording = new List<GUIRecord>();
		static List<Area> sAreas = new List<Area>();
		static GUISkin sSkin;
		static string sNextName, sFocused;

		// what the last complete frame drew, in drawing order
		public static List<GUIRecord> Recorded { get; private set; } = new List<GUIRecord>();

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static string tooltip { get; set; } = "";
		public static GUISkin skin { get { return sSkin ?? (sSkin = new GUISkin()); } set { sSkin = value; } }

		internal static void beginFrame()
		{
			sRecording = new List<GUIRecord>();
			sAreas.Clear();
			sNextName = null;
			tooltip = "";
			enabled = true;
			color = backgroundColor = contentColor = Color.white;
		}

		internal static void endFrame() { Recorded = sRecording; sAreas.Clear(); }

		internal static void reset()
		{
			beginFrame();
			Recorded = new List<GUIRecord>();
			sSkin = null;
			sFocused = null;
			depth = 0;
		}

		static bool isRepaint { get { return Event.current != null && Event.current.type == EventType.Repaint; } }

		// where the current group or scroll view's contents start on the screen
		internal static Vector2 origin { get { return sAreas.Count == 0 ? Vector2.zero : sAreas[sAreas.Count - 1].offset; } }

		static Rect toScreen(Rect r)
		{
			if (sAreas.Count == 0) return r;
			Vector2 o = sAreas[sAreas.Count - 1].offset;
			return new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
		}

		static bool visible(Rect s)
		{
			if (sAreas.Count == 0) return true;
			Rect c = sAreas[sAreas.Count - 1].clip;
			return s.xMax > c.xMin && s.xMin < c.xMax && s.yMax > c.yMin && s.yMin < c.yMax;
		}

		// the current event if it is a mouse event inside the control's visible rect and GUI.enabled
		static Event mouseIn(Rect s)
		{
			Event e = Event.current;
			if (e == null || !enabled || (e.type != EventType.MouseDown && e.type != EventType.MouseUp) || !s.Contains(e.mousePosition + origin)) return null;
			return sAreas.Count == 0 || sAreas[sAreas.Count - 1].clip.Contains(e.mousePosition + origin) ? e : null;
		}

		static void record(string kind, Rect s, GUIContent content)
		{
			string text = content.text;
			if (string.IsNullOrEmpty(text) && content.image != null) text = content.image.name;
			if (!string.IsNullOrEmpty(content.tooltip) && Event.current != null && s.Contains(Event.current.mousePosition + origin)) tooltip = content.tooltip;
			if (isRepaint && visible(s)) sRecording.Add(new GUIRecord { Kind = kind, Rect = s, Text = text ?? "" });
		}

		static string controlName(Rect s)
		{
			string name = sNextName ?? "@" + s.x + "," + s.y;
			sNextName = null;
			return name;
		}

		public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
		public static void Label(Rect position, Texture image) { Label(position, new GUIContent(image), skin.label); }
		public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
		/// <summary>
		/// The style is ignored here: where Unity lays out and draws with it, this stub only
		/// records the rect and text.
		/// </summary>
		public static void Label(Rect position, GUIContent content, GUIStyle style) { record("Label", toScreen(position), content); }

		public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { record("Box", toScreen(position), content); }

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
		/// <summary>
		/// The scale mode is ignored, and the texture is only recorded, not drawn.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { record("Texture", toScreen(position), new GUIContent(image)); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { record("Texture", toScreen(position), new GUIContent(image)); }

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
		public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image), skin.button); }
		public static bool Button(Rect position, GUIContent content) { return Button(position, content, skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }

		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return press("Button", position, content); }

		// any mouse button: the press inside is used, the release inside clicks
		static bool press(string kind, Rect position, GUIContent content)
		{
			Rect s = toScreen(position);
			sNextName = null;
			record(kind, s, content);
			Event e = mouseIn(s);
			if (e == null) return false;
			// Unity's Button clicks only when the press began on the same control; here any
			// release inside the rect clicks, even one whose press was elsewhere.
			bool up = e.type == EventType.MouseUp;
			e.Use();
			return up;
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, new GUIContent(text), skin.toggle); }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return press("Toggle", position, content) ? !value : value; }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			Rect s = toScreen(position);
			sNextName = null;
			record("Slider", s, new GUIContent(value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)));
			Event e = mouseIn(s);
			if (e == null) return value;
			e.Use();
			// Unity's slider moves with a drag of its thumb; here only a press or release inside
			// sets the value, straight from where the click falls: in a rect at x 100, 200 wide,
			// over 0 to 10, a click at x 150 gives 2.5.
			return leftValue + (rightValue - leftValue) * Mathf.Clamp01((e.mousePosition.x + origin.x - s.x) / s.width);
		}

		public static string TextField(Rect position, string text) { return editText("TextField", position, text, skin.textField, false); }
		public static string TextField(Rect position, string text, GUIStyle style) { return editText("TextField", position, text, style, false); }
		public static string TextArea(Rect position, string text) { return editText("TextArea", position, text, skin.textArea, true); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return editText("TextArea", position, text, style, true); }

		// a click inside gives the field keyboard focus; with focus it takes typed characters and Backspace
		static string editText(string kind, Rect position, string text, GUIStyle style, bool multiline)
		{
			Rect s = toScreen(position);
			string name = controlName(s);
			record(kind, s, new GUIContent(text));
			Event e = Event.current;
			if (mouseIn(s) != null)
			{
				if (e.type == EventType.MouseDown) sFocused = name;
				e.Use();
			}
			else if (e != null && enabled && e.type == EventType.KeyDown && sFocused == name)
			{
				// Unlike Unity's text fields there is no cursor or selection: typing only appends,
				// Backspace drops the last character, and Delete or the arrow keys change nothing.
				if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
				else if (e.character != '\0' && (!char.IsControl(e.character) || (multiline && e.character == '\n'))) text += e.character;
				else return text;
				e.Use();
			}
			return text;
		}

		public static void SetNextControlName(string name) { sNextName = name; }
		public static void FocusControl(string name) { sFocused = name; }
		public static string GetNameOfFocusedControl() { return sFocused != null && !sFocused.StartsWith("@") ? sFocused : ""; }

		public static void BeginGroup(Rect position) { pushArea(toScreen(position), Vector2.zero); }
		public static void EndGroup() { sAreas.RemoveAt(sAreas.Count - 1); }

		// scrolling needs the wheel or a drag, which the host does not send: the position comes back as it went in
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			pushArea(toScreen(position), -viewRect.position - scrollPosition);
			return scrollPosition;
		}
		public static void EndScrollView() { sAreas.RemoveAt(sAreas.Count - 1); }

		static void pushArea(Rect s, Vector2 shift)
		{
			Rect clip = s;
			if (sAreas.Count > 0)
			{
				Rect c = sAreas[sAreas.Count - 1].clip;
				float x = Mathf.Max(s.x, c.x), y = Mathf.Max(s.y, c.y);
				clip = new Rect(x, y, Mathf.Max(0f, Mathf.Min(s.xMax, c.xMax) - x), Mathf.Max(0f, Mathf.Min(s.yMax, c.yMax) - y));
			}
			sAreas.Add(new Area { offset = s.position + shift, clip = clip });
		}

		// GUIStyle.Draw: records the style's background
		internal static void drawStyle(Rect position, GUIStyle style)
		{
			Texture2D background = style.normal.background;
			record("Style", toScreen(position), new GUIContent(background != null ? background.name : ""));
		}
	}
}
