// Stand-in for the NGUI library: RealTime, the time since start-up that ignores the time scale
using UnityEngine;

public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
}
