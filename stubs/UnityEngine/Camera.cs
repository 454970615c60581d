// Stand-in for the Unity engine: Camera, with the screen, viewport and world conversions of an orthographic camera
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;

		// The part of the screen drawn to, in 0..1 screen units.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		float PixelWidth { get { return rect.width * Screen.width; } }
		float PixelHeight { get { return rect.height * Screen.height; } }

		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			return new Vector3((p.x - rect.x * Screen.width) / PixelWidth, (p.y - rect.y * Screen.height) / PixelHeight, p.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 p)
		{
			return new Vector3(p.x * PixelWidth + rect.x * Screen.width, p.y * PixelHeight + rect.y * Screen.height, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * PixelWidth / PixelHeight;
			Vector3 local = new Vector3((p.x - 0.5f) * 2f * halfWidth, (p.y - 0.5f) * 2f * halfHeight, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * PixelWidth / PixelHeight;
			return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }

		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

		public Ray ScreenPointToRay(Vector3 p)
		{
			// Only the origin is set, at depth zero; Unity's ray starts on the near clip plane and
			// points along the camera's view.
			return new Ray { origin = ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)) };
		}
	}
}
