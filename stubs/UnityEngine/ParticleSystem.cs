// Stand-in for the Unity engine: ParticleSystem (no particles; play state is kept)
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public bool enableEmission { get; set; } = true;

		public void Play() { isPlaying = true; }

		public void Stop() { isPlaying = false; }

		public void Emit(int count) { }

		public bool IsAlive() { return isPlaying; }
	}
}
