// Stand-in for the Spine runtime: TrackEntry, one animation playing (or queued) on a track, with its own events.
namespace Spine
{
	public class TrackEntry
	{
		internal TrackEntry next;

		public event AnimationState.StartEndDelegate End;
		public event AnimationState.CompleteDelegate Complete;

		public Animation Animation { get; private set; }
		internal bool Loop;
		internal float Delay;
		public float time;
		public float Time { get { return time; } set { time = value; } }
		public float LastTime { get; set; }
		public float EndTime { get; set; }
		internal float TimeScale;

		internal TrackEntry(Animation animation, bool loop)
		{
			Animation = animation;
			Loop = loop;
			EndTime = animation.Duration;
			TimeScale = 1f;
		}

		internal void OnEnd(AnimationState state, int index) { if (End != null) End(state, index); }
		internal void OnComplete(AnimationState state, int index, int loopCount) { if (Complete != null) Complete(state, index, loopCount); }
	}
}
