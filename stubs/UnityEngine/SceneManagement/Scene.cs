// Stand-in for the Unity engine: Scene, a handle on a loaded scene
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }

		internal Scene(string name, int buildIndex)
		{
			this.name = name;
			this.buildIndex = buildIndex;
		}

		public override string ToString() { return name; }
	}

	public enum LoadSceneMode { Single }
}
