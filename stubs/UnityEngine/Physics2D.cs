// Stand-in for the Unity engine: Physics2D with no physics world (a ray hits nothing)
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider { get; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
	}
}
