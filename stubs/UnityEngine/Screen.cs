// Stand-in for the Unity engine: Screen (a fixed portrait phone screen)
namespace UnityEngine
{
	public struct Resolution
	{
		public int height { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
		public static Resolution currentResolution { get { return new Resolution { height = height }; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
