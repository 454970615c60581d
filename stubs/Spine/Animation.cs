// Stand-in for the Spine runtime: Animation, a named clip with its length and timelines.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string name;

		public string Name { get { return name; } }
		public List<Timeline> Timelines { get; private set; }
		internal float Duration { get; set; }

		public Animation(string name, List<Timeline> timelines, float duration)
		{
			this.name = name;
			Timelines = timelines;
			Duration = duration;
		}
	}
}
