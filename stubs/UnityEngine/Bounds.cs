// Stand-in for the Unity engine: Bounds (an axis-aligned box, of which src/ reads the size) and Ray (of which src/ reads the origin)
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 size { get; set; }
	}

	public struct Ray
	{
		public Vector3 origin { get; set; }
	}
}
