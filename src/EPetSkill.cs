/// <summary>
/// Skill type ids (EffectProperty_v2.Type.ID) that the battle core tests by name. The condition
/// ids are those of the core's SCCnnn checks (SCC101 handles "101" and so on); CHARS_ON_STAGE,
/// ROUND_PET_STATUS and PASSIVE_TEAM have no such check and take the ids the SCC list leaves free.
/// </summary>
public static class EPetSkill
{
	public const string SKILL_TYPE_ACTION_DEL_GLYPH = "101";
	public const string SKILL_TYPE_TEAM_PROPERTY = "102";
	public const string SKILL_TYPE_ATTACK_EXCLUDE_PET = "103";
	public const string SKILL_TYPE_CHARS_ON_STAGE = "104";
	public const string SKILL_TYPE_COMBO_IN_ROUND = "105";
	public const string SKILL_TYPE_ROUND_PET_STATUS = "106";
	public const string SKILL_TYPE_TARGET_PROPERTY_PET = "107";
	public const string SKILL_TYPE_BLOCK_DEL_COUNT_ONCE = "108";
	public const string SKILL_TYPE_GLYPH_DEL_EVERY = "109";
	public const string SKILL_TYPE_GLYPH_DEL_ONCE = "110";
	public const string SKILL_TYPE_BLOCK_DEL_2_PROP = "111";
	public const string SKILL_TYPE_BLOCK_DEL_4_PROP = "112";
	public const string SKILL_TYPE_PASSIVE_TEAM = "100";
}
