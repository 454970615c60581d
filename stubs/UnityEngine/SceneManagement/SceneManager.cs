// Stand-in for the Unity engine: SceneManager, which swaps scenes from the start's SceneTable on the next frame
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static Scene active = new Scene("", -1);
		static int pendingIndex = -1;
		static AsyncOperation pendingOperation;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(string sceneName) { LoadScene(Index(sceneName)); }

		public static void LoadScene(int sceneBuildIndex) { Queue(sceneBuildIndex); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(Index(sceneName)); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			if (!Queue(sceneBuildIndex)) return null;
			pendingOperation = new AsyncOperation();
			return pendingOperation;
		}

		static int Index(string sceneName)
		{
			int index = SceneTable.IndexOf(sceneName);
			if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the scene table.");
			return index;
		}

		static bool Queue(int index)
		{
			if (SceneTable.NameOf(index) == null)
			{
				if (index >= 0) Debug.LogError("Scene with build index " + index + " couldn't be loaded because it is not in the scene table.");
				return false;
			}
			pendingIndex = index;
			pendingOperation = null;
			return true;
		}

		// Called by the player loop at the start of a frame.
		internal static void RunPendingLoad()
		{
			if (pendingIndex < 0) return;
			AsyncOperation op = pendingOperation;
			if (op != null && !op.allowSceneActivation)
			{
				op.SetProgress(0.9f);
				return;
			}
			int index = pendingIndex;
			pendingIndex = -1;
			pendingOperation = null;
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad && !go.asset) go.DestroyNow();
			Scene previous = active;
			active = new Scene(SceneTable.NameOf(index), index);
			Time.LevelLoaded();
			// Unity loads the scene from the build's scene file; here the scene is whatever
			// SceneTable's builder for the index creates, and every load reports single mode.
			SceneTable.BuilderOf(index)();
			op?.Finish();
			sceneLoaded?.Invoke(active, LoadSceneMode.Single);
			activeSceneChanged?.Invoke(previous, active);
		}
	}
}
