// Stand-in for the Unity engine: AudioClip and AudioSource (no sound output; play state and time are kept)
namespace UnityEngine
{
	public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

	public class AudioClip : Object
	{
		public float length { get; internal set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		float startedAt = -1f;
		float pausedAt = -1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		// A clip plays for its length (forever when looping), on the player loop's clock.
		public bool isPlaying
		{
			get
			{
				if (startedAt < 0f || clip == null) return false;
				return loop || Time.unscaledTime - startedAt < clip.length;
			}
		}

		public float time
		{
			get { return isPlaying ? Time.unscaledTime - startedAt : 0f; }
			set { if (isPlaying) startedAt = Time.unscaledTime - value; }
		}

		public void Play()
		{
			startedAt = Time.unscaledTime;
			pausedAt = -1f;
		}

		public void Stop()
		{
			startedAt = -1f;
			pausedAt = -1f;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			pausedAt = time;
			startedAt = -1f;
		}

		public void UnPause()
		{
			if (pausedAt < 0f) return;
			startedAt = Time.unscaledTime - pausedAt;
			pausedAt = -1f;
		}

		public void PlayOneShot(AudioClip clip) { }
	}
}
