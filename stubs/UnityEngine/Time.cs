// Stand-in for the Unity engine: Time, advanced by the player loop (EngineLoop.Step)
namespace UnityEngine
{
	public static class Time
	{
		// The loop's time is kept in double, as the engine keeps it; time is its float view (a float
		// sum of the frames would drift as it grows, and a wait of three frames take a fourth).
		// Inside a fixed step (FixedUpdate) time and deltaTime are the step's, as the engine gives them.
		public static float time { get { return (float)(inFixedStep ? fixedNow : Now); } }
		internal static double Now { get; private set; }
		public static float deltaTime { get { return inFixedStep ? FixedDeltaTime : frameDeltaTime; } private set { frameDeltaTime = value; } }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		static float levelLoadTime;
		static float frameDeltaTime;

		// The fixed step (the engine's default Time.fixedDeltaTime): as many steps run as fit into
		// the scaled time passed, each at its own time.
		internal const float FixedDeltaTime = 0.02f;
		static double fixedNow;
		static bool inFixedStep;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			Now += deltaTime;
		}

		// Starts the next fixed step that the time passed holds; false (and the frame's time again) once none is left.
		internal static bool NextFixedStep()
		{
			inFixedStep = fixedNow + FixedDeltaTime <= Now;
			if (inFixedStep) fixedNow += FixedDeltaTime;
			return inFixedStep;
		}

		internal static void LevelLoaded() { levelLoadTime = time; }
	}
}
