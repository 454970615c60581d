using UnityEngine;

/// <summary>
/// Battle trace messages, written to the log.
/// </summary>
public static class Logger
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
