// Stand-in for the Unity engine: Animator, Animation and the controller asset (no animation is played; the state asked for is kept)
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public string playingState { get; private set; }

		public void Play(string stateName) { playingState = stateName; }
	}

	public enum WrapMode { Loop }

	public enum PlayMode { StopAll }

	public class Animation : Behaviour
	{
		public WrapMode wrapMode { get; set; }

		public bool isPlaying { get; private set; }

		public bool Play(PlayMode mode)
		{
			isPlaying = true;
			return true;
		}

		public void Rewind() { }
	}
}
