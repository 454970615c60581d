namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Kind of status effect object shown on a pet; a pet shows at most one object per kind.
	/// </summary>
	public enum PetSkillStatusEffectType_v2
	{
		Silenced,
		Poisoned,
		Corruption,
		Burning,
		Sleep,
		Darkening,
		Paralysis,
		Taunt,
		Gravity,
		Death,
		Restrict,
		IceSeal,
		Plagued,
	}
}
