// Stand-in for the Unity engine: Input, with no input devices (nothing pressed, no touches)
namespace UnityEngine
{
	public enum KeyCode { Escape }

	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
	}
}
