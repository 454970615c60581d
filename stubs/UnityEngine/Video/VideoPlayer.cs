// Stand-in for the Unity engine: VideoPlayer (no video output)
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public void Play() { }
	}
}
