// Stand-in for the Unity engine (UnityEngine): Event and EventType; the GUI event that OnGUI is called for, made by Engine from the host's input.
namespace UnityEngine
{
	public class Event
	{
		public static Event current;

		public EventType type;
		public KeyCode keyCode;
		public char character;
		// GUI coordinates (origin top-left), local to the group or scroll view being drawn
		Vector2 mScreenMouse;
		public Vector2 mousePosition { get { return mScreenMouse - GUI.origin; } set { mScreenMouse = value + GUI.origin; } }
		public int button;
		public bool shift;
		public bool control;

		public void Use() { type = EventType.Used; }
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8,
		Used = 12,
	}
}
