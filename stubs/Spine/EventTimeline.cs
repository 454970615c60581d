// Stand-in for the Spine runtime: EventTimeline, the events an animation fires and the time of each (in seconds from its start).
namespace Spine
{
	public class EventTimeline : Timeline
	{
		public float[] Frames { get; private set; }
		public Event[] Events { get; private set; }
		public int FrameCount { get { return Events.Length; } }

		public EventTimeline(float[] frames, Event[] events)
		{
			Frames = frames;
			Events = events;
		}
	}
}
