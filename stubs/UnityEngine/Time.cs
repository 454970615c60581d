// Stand-in for the Unity engine: Time, advanced by the player loop (EngineLoop.Step)
namespace UnityEngine
{
	public static class Time
	{
		// The loop's time is kept in double, as the engine keeps it; time is its float view (a float
		// sum of the frames would drift as it grows, and a wait of three frames take a fourth).
		public static float time { get { return (float)Now; } }
		internal static double Now { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		static float levelLoadTime;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			Now += deltaTime;
		}

		internal static void LevelLoaded() { levelLoadTime = time; }
	}
}
