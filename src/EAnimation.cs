using UnityEngine;

/// <summary>
/// Sizes and timings of the UI's small looping animations.
/// </summary>
public static class EAnimation
{
	public static readonly Vector3 ARROW_CONTROLLER_ARROW_SCALE = new Vector3(1.2f, 1.2f, 1f);
	public const float ARROW_CONTROLLER_ARROW_SCALE_TWEEN_DURATION = 0.5f;
	public static readonly Vector3 BATTLE_SELECTION_NEW_ICON_SCALE = new Vector3(1.2f, 1.2f, 1f);
	public const float BATTLE_SELECTION_NEW_ICON_SCALE_TWEEN_DURATION = 0.5f;
	public const float PET_IN_USE_LABEL_TWEEN_DURATION = 0.5f;
	// Seconds before the icons of a multi summon turn over by themselves.
	public const float SUMMON_RESULT_AUTO_REVEAL_ICON_DELAY = 1f;
}
