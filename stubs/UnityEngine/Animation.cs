// Stand-in for the Unity engine: Animator, Animation and the controller asset (no animation is played)
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void Play(string stateName) { }
	}

	public enum WrapMode { Loop }

	public enum PlayMode { StopAll }

	public class Animation : Behaviour
	{
		public WrapMode wrapMode { get; set; }

		public void Play(PlayMode mode) { }

		public void Rewind() { }
	}
}
