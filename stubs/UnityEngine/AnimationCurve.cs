// Stand-in for the Unity engine: AnimationCurve and Keyframe (Hermite curves, evaluated for real)
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] points;

		public AnimationCurve(params Keyframe[] keys)
		{
			points = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
			Array.Sort(points, (a, b) => a.time.CompareTo(b.time));
		}

		// Clamped outside the first and last key.
		public float Evaluate(float time)
		{
			if (points.Length == 0) return 0f;
			if (time <= points[0].time) return points[0].value;
			Keyframe last = points[points.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (points[i].time < time) i++;
			Keyframe a = points[i - 1], b = points[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}

		/// <summary>
		/// With equal start and end times this still makes two keys, so times after the key give
		/// valueEnd; Unity makes a single key, giving valueStart everywhere.
		/// </summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
