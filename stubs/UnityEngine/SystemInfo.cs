// Stand-in for the Unity engine: SystemInfo (plain values of the machine)
using System;

namespace UnityEngine
{
	public enum DeviceType { Handheld }

	public static class SystemInfo
	{
		public static string deviceModel { get { return "StandIn"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>
		/// Always Handheld; Unity reports the machine's real type.
		/// </summary>
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}
}
