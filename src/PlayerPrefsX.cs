using UnityEngine;

/// <summary>
/// PlayerPrefs for bools, kept as the ints 1 and 0.
/// </summary>
public static class PlayerPrefsX
{
	public static void SetBool(string name, bool value)
	{
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}

	public static bool GetBool(string name)
	{
		return PlayerPrefs.GetInt(name) == 1;
	}
}
