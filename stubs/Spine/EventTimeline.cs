// Stand-in for the Spine runtime: EventTimeline, the events an animation fires and at what times.
namespace Spine
{
	public class EventTimeline : Timeline
	{
		internal float[] Frames { get; private set; }
		public Event[] Events { get; private set; }
		public int FrameCount { get { return Frames.Length; } }

		internal EventTimeline(int frameCount)
		{
			Frames = new float[frameCount];
			Events = new Event[frameCount];
		}
	}
}
