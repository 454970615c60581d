// Stand-in for the Unity engine: VideoPlayer (no video output; play state is kept)
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
	}
}
