// Stand-in for the Unity engine: Input, a mouse that the start presses, moves and lifts as a finger does (no touches, no keys)
namespace UnityEngine
{
	public enum KeyCode { Escape }

	public static class Input
	{
		static bool held;
		static int pressedFrame = -1;

		public static Vector3 mousePosition { get; private set; }
		public static int touchCount { get { return 0; } }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && held && pressedFrame == Time.frameCount; }
		public static bool GetKeyDown(KeyCode key) { return false; }

		// The start's finger: down at a screen point (the press shows from the next frame on), moved
		// while held, lifted.
		public static void Press(Vector3 screenPoint)
		{
			mousePosition = screenPoint;
			if (!held) pressedFrame = Time.frameCount + 1;
			held = true;
		}

		public static void Release()
		{
			held = false;
		}
	}
}
