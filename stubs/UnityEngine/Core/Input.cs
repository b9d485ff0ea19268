// Stand-in for the Unity engine (UnityEngine): Input; answers for keys, mouse buttons and the mouse position as the host fed them through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		static HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>();
		static bool[] sButtonHeld = new bool[3], sButtonDown = new bool[3], sButtonUp = new bool[3];
		// in GUI coordinates (origin top-left)
		internal static Vector2 sMouse;
		static Vector2 sMouseDelta;

		public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
		public static bool GetMouseButton(int button) { return sButtonHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return sButtonDown[button]; }
		public static bool GetMouseButtonUp(int button) { return sButtonUp[button]; }
		public static bool anyKey { get { return sHeld.Count > 0 || sButtonHeld[0] || sButtonHeld[1] || sButtonHeld[2]; } }
		// screen coordinates (origin bottom-left)
		public static Vector3 mousePosition { get { return new Vector3(sMouse.x, Screen.height - sMouse.y, 0); } }

		// the mouse axes move with the mouse (Unity's sensitivity 0.1); other axes (the wheel) rest at 0
		public static float GetAxis(string axisName)
		{
			if (axisName == "MouseX" || axisName == "Mouse X") return sMouseDelta.x * 0.1f;
			if (axisName == "MouseY" || axisName == "Mouse Y") return -sMouseDelta.y * 0.1f;
			return 0f;
		}

		internal static void beginFrame()
		{
			sDown.Clear();
			sUp.Clear();
			sButtonDown = new bool[3];
			sButtonUp = new bool[3];
			sMouseDelta = Vector2.zero;
		}

		internal static void apply(Event e)
		{
			switch (e.type)
			{
				case EventType.MouseMove:
					sMouseDelta += e.mousePosition - sMouse;
					sMouse = e.mousePosition;
					break;
				case EventType.MouseDown:
					sButtonHeld[e.button] = sButtonDown[e.button] = true;
					break;
				case EventType.MouseUp:
					sButtonHeld[e.button] = false;
					sButtonUp[e.button] = true;
					break;
				case EventType.KeyDown:
					if (e.keyCode != KeyCode.None && sHeld.Add(e.keyCode)) sDown.Add(e.keyCode);
					break;
				case EventType.KeyUp:
					if (sHeld.Remove(e.keyCode)) sUp.Add(e.keyCode);
					break;
			}
		}

		internal static void reset()
		{
			beginFrame();
			sHeld.Clear();
			sButtonHeld = new bool[3];
			sMouse = Vector2.zero;
		}
	}
}
