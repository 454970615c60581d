using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The v2 skill data the battle reads while it runs, kept once per pet and skill: a skill's
/// settings file (PetSerializedData_v2.SkillFromFile) gives its properties.
/// </summary>
public class SkillData_v2
{
	private static SkillData_v2 instance;

	public static SkillData_v2 Instance
	{
		get
		{
			if (instance == null)
				instance = new SkillData_v2();
			return instance;
		}
	}

	private readonly Dictionary<string, GameEngine_Pet.Skill.SkillProperty_v2> properties = new Dictionary<string, GameEngine_Pet.Skill.SkillProperty_v2>();

	/// <summary>
	/// The first property of skill skillId as pet petId has it, or null when the skill has none.
	/// </summary>
	public GameEngine_Pet.Skill.SkillProperty_v2 GetSkillPropertyFromPetId(string petId, int skillId)
	{
		string key = petId + "/" + skillId;
		GameEngine_Pet.Skill.SkillProperty_v2 property;
		if (!properties.TryGetValue(key, out property))
		{
			JSONNode node = GameEngine_Pet.PetSerializedData_v2.SkillFromFile(skillId);
			if (node != null)
			{
				var skill = new GameEngine_Pet.Skill.SkillInfo_v2(node);
				property = skill.Properties.Count > 0 ? skill.Properties[0] : null;
			}
			properties[key] = property;
		}
		return property;
	}
}
