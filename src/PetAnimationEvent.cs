/// <summary>
/// Names of the pet spine events (as the battle reads them).
/// </summary>
public static class PetAnimationEvent
{
	static readonly string[] endEvents = { "AttackEnd", "SkillCastEnd", "AttackedEnd", "CriticalAttackedEnd", "EffectShowEnd", "TransformEnd" };

	/// <summary>True for the events that end an action, after which the pet goes back to Idle (dying is not one).</summary>
	public static bool IsEndEvent(string eventName)
	{
		return System.Array.IndexOf(endEvents, eventName) >= 0;
	}
}
