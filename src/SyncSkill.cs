using GameEngine_Pet.Skill;

/// <summary>
/// A skill a pet gains from a synchro link, by the kind of link it comes from (a passive link
/// adds its skill's properties to the pet's passive skills).
/// </summary>
public class SyncSkill
{
	public enum CategoryType
	{
		Passive = 0,
	}

	public CategoryType lignType;
	public SkillInfo_v2 skillData;
}
