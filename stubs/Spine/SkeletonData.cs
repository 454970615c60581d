// Stand-in for the Spine runtime: SkeletonData, the animations and event kinds of a skeleton (no skeleton files are read here).
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		// Every animation name asked for is taken as present, made with this length in seconds.
		internal const float DefaultDuration = 1f;

		public List<Animation> animations = new List<Animation>();
		public List<Animation> Animations { get { return animations; } }
		public List<EventData> Events { get; private set; }

		internal SkeletonData() { Events = new List<EventData>(); }

		public Animation FindAnimation(string animationName)
		{
			foreach (var a in animations)
				if (a.name == animationName) return a;
			var made = new Animation(animationName, new List<Timeline>(), DefaultDuration);
			animations.Add(made);
			return made;
		}
	}
}
