namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Kind of status effect object shown on a pet; a pet shows at most one object per kind. No
	/// line of the code names a kind, so none is declared.
	/// </summary>
	public enum PetSkillStatusEffectType_v2
	{
	}
}
