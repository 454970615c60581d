// Stand-in for the Spine runtime: AnimationState plays animations on tracks by time on the player loop and raises their keyed events, Complete and End.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate End;
		public event EventDelegate Event;
		public event CompleteDelegate Complete;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationStateData Data { get; private set; }
		public float TimeScale { get; set; }

		internal AnimationState(AnimationStateData data)
		{
			Data = data;
			TimeScale = 1f;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		// Replaces what plays on the track: the old entry ends, the new one starts now.
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var entry = new TrackEntry(Data.SkeletonData.FindAnimation(animationName), loop);
			ClearQueue(trackIndex);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		// Queues the animation after the last one on the track; a delay of 0 or less counts from that one's end.
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			var entry = new TrackEntry(Data.SkeletonData.FindAnimation(animationName), loop);
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				entry.Delay = Math.Max(0f, delay);
				entry.Time = -entry.Delay;
				entry.LastTime = entry.Time;
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.next != null) last = last.next;
			last.next = entry;
			if (delay <= 0) delay += last.EndTime;
			entry.Delay = delay;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry current = GetCurrent(trackIndex);
			if (current == null) return;
			current.next = null;
			RaiseEnd(current, trackIndex);
			if (tracks[trackIndex] == current) tracks[trackIndex] = null;
		}

		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
			tracks.Clear();
		}

		// Moves every track on by delta seconds (scaled by TimeScale and the entry's TimeScale).
		internal void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks[i];
				if (current == null) continue;
				current.LastTime = current.Time;
				current.Time += delta * current.TimeScale;
				RaiseEvents(current, i);
				if (tracks[i] != current) continue;
				TrackEntry next = current.next;
				if (next != null)
				{
					if (current.Time >= next.Delay)
					{
						float over = current.Time - next.Delay;
						current.next = null;
						SetCurrent(i, next);
						next.Time = over;
						next.LastTime = 0;
					}
				}
				else if (!current.Loop && current.Time >= current.EndTime)
				{
					ClearTrack(i);
				}
			}
		}

		// The clip's keyed events passed since the last step (each loop again), then its Complete.
		void RaiseEvents(TrackEntry entry, int index)
		{
			float endTime = entry.EndTime;
			float lastTime = entry.LastTime, time = entry.Time;
			if (time <= 0 && lastTime <= 0) return;
			foreach (Timeline timeline in entry.Animation.Timelines)
			{
				var events = timeline as EventTimeline;
				if (events == null) continue;
				int first = entry.Loop && endTime > 0 ? (int)(lastTime / endTime) : 0;
				int last = entry.Loop && endTime > 0 ? (int)(time / endTime) : 0;
				for (int loop = first; loop <= last; loop++)
					for (int i = 0; i < events.FrameCount; i++)
					{
						float at = events.Frames[i] + loop * endTime;
						if (at <= lastTime || at > time) continue;
						if (Event != null) Event(this, index, events.Events[i]);
						if (GetCurrent(index) != entry) return;
					}
			}
			bool complete = entry.Loop && endTime > 0
				? (int)(lastTime / endTime) < (int)(time / endTime)
				: lastTime < endTime && time >= endTime;
			if (complete)
			{
				int count = endTime > 0 ? (int)(time / endTime) : 1;
				entry.OnComplete(this, index, count);
				if (Complete != null) Complete(this, index, count);
			}
		}

		void ClearQueue(int trackIndex)
		{
			TrackEntry current = GetCurrent(trackIndex);
			if (current != null) current.next = null;
		}

		void SetCurrent(int index, TrackEntry entry)
		{
			while (tracks.Count <= index) tracks.Add(null);
			TrackEntry current = tracks[index];
			if (current != null) RaiseEnd(current, index);
			tracks[index] = entry;
		}

		// As the runtime does, the ending entry is still the track's current one while End is raised.
		void RaiseEnd(TrackEntry entry, int index)
		{
			entry.OnEnd(this, index);
			if (End != null) End(this, index);
		}
	}
}
