// Stand-in for the Unity engine: the UnityEngine.Assertions namespace that src's using lines name (src calls none of its members)
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
