/// <summary>
/// Keys of a purchased character upgrade or battle item in the player's purchase record, and the
/// attribute an upgrade raises.
/// </summary>
public static class EnhanceCharacterItem
{
	public const string KEY_ITEM_NAME = "item_name";
	public const string KEY_ITEM_AMOUNT = "amount";
	public const string KEY_ITEM_EFFECT = "effect";

	/// <summary>Read from the upgrade's effect number (1 when missing).</summary>
	public enum CharacterAttribute
	{
		None = 0,
		Attack = 1,
		Defense = 2,
		HP = 3,
	}
}
