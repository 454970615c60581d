// Stand-in for the Spine runtime: SkeletonData, the animations and event kinds of a skeleton (no skeleton files are read here: a clip carries the keyed events the game's skeletons key on it).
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

		// The events the game's skeletons key on their clips, by the names the battle code waits for
		// (Pet.Event, CoreGameSystem.OnFinishedPetAnim), each at a share of the clip's length: an
		// attack hits (the whole damage, Float 1) and then ends, a skill's effect shows before its hit
		// and ends before its cast, a hit, death or transformation ends just before its clip.
		static readonly Dictionary<string, (string name, float at)[]> keyed = new Dictionary<string, (string, float)[]>
		{
			{ "Attack", new[] { ("Hit", 0.5f), ("AttackEnd", 0.9f) } },
			{ "SkillCast", new[] { ("SkillEffectShow", 0.3f), ("Hit", 0.5f), ("EffectShowEnd", 0.8f), ("SkillCastEnd", 0.9f) } },
			{ "Attacked", new[] { ("AttackedEnd", 0.9f) } },
			{ "Die", new[] { ("DieEnd", 0.9f) } },
			{ "Transform", new[] { ("TransformEnd", 0.9f) } },
		};

		internal SkeletonData()
		{
			Events = new List<EventData>();
			foreach (var clip in keyed.Values)
				foreach (var e in clip)
					if (!Events.Exists(d => d.Name == e.name)) Events.Add(new EventData(e.name));
		}

		public Animation FindAnimation(string animationName)
		{
			foreach (var a in animations)
				if (a.name == animationName) return a;
			var timelines = new List<Timeline>();
			(string name, float at)[] events;
			if (keyed.TryGetValue(animationName, out events))
				timelines.Add(new EventTimeline(
					System.Array.ConvertAll(events, e => e.at * DefaultDuration),
					System.Array.ConvertAll(events, e => new Event(Events.Find(d => d.Name == e.name)) { Float = e.name == "Hit" ? 1f : 0f })));
			var made = new Animation(animationName, timelines, DefaultDuration);
			animations.Add(made);
			return made;
		}
	}
}
