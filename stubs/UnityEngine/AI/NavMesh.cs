// Stand-in for the Unity engine: the UnityEngine.AI namespace that src's using lines name (src calls none of its members)
namespace UnityEngine.AI
{
	public static class NavMesh { }
}
