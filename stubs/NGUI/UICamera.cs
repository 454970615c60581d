// Stand-in for the NGUI library: UICamera, the touch that sends the current UI event and the camera it came through
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>One finger or the mouse: where it is and the objects it touched.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public GameObject last;
	}

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static Vector2 lastTouchPosition = Vector2.zero;

	/// <summary>Until an event names one, the camera of the UI carrying this component is the current one.</summary>
	void Awake()
	{
		if (currentCamera == null) currentCamera = GetComponent<Camera>();
	}
}
