using UnityEngine;

/// <summary>
/// Fixed values of the game's UI and battle helpers.
/// </summary>
public static class ConstValue
{
	// Colour of a menu button whose system is still locked.
	public static readonly Color defaultBlockSysColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	// Red of warning texts (hex, as PopupAlert takes it).
	public const string TEXT_RED_COLOR = "eb3b1e";
	// Most moves the auto battle tries in one search.
	public const int autoBattleMachineLoopLimit = 1000;
}
