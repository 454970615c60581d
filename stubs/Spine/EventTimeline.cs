// Stand-in for the Spine runtime: EventTimeline, the events an animation fires (none here: no skeleton files are read, so no animation has one).
namespace Spine
{
	public class EventTimeline : Timeline
	{
		public Event[] Events { get; } = new Event[0];
		public int FrameCount { get { return Events.Length; } }
	}
}
