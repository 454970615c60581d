// Stand-in for the Unity engine: the UnityEngine.UI namespace that src's using lines name (src calls none of its members)
namespace UnityEngine.UI
{
	public static class LayoutRebuilder { }
}
