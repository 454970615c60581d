using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet.Skill;

public partial class Pet {
	/// <summary>
	/// Skills the pet gains from synchro links; passive ones join its passive skills in battle.
	/// </summary>
	public List<SyncSkill> syncSkillEffects = new List<SyncSkill>();

	/// <summary>
	/// The pet's (or god's) id in the settings; the same pet on both sides of a PVP battle shares it.
	/// </summary>
	public string petId {
		get { return PetBasicData.pet_id; }
	}

	public string GetId()
	{
		return petId;
	}

	/// <summary>
	/// Tells the pets of one side apart: an owned pet's serial id, otherwise its id.
	/// </summary>
	public string GetUniqueId()
	{
		if (PetData != null && !string.IsNullOrEmpty(PetData.SerialId))
			return PetData.SerialId;
		return petId;
	}

	public int GetClanId()
	{
		return GetClan().ID;
	}

	/// <summary>
	/// The pet's own passive skills: a pet's solid and passive skills, a god's passive skill.
	/// </summary>
	private IEnumerable<SkillInfo_v2> OwnPassiveSkills()
	{
		if (IsGod)
		{
			if (GodData.PassiveSkill != null)
				yield return GodData.PassiveSkill;
			yield break;
		}
		foreach (SkillInfo_v2 skill in PetData.SolidSkill)
			yield return skill;
		foreach (SkillInfo_v2 skill in PetData.PassiveSkills)
			yield return skill;
	}

	public IEnumerable<int> GetSkillIds()
	{
		return OwnPassiveSkills().Select(skill => skill.SkillID);
	}

	/// <summary>
	/// The pet's own passive skills by skill id; the caller picks the clan affects among them.
	/// </summary>
	public Dictionary<int, SkillInfo_v2> GetClanSkillModifier()
	{
		Dictionary<int, SkillInfo_v2> result = new Dictionary<int, SkillInfo_v2>();
		foreach (SkillInfo_v2 skill in OwnPassiveSkills())
			result[skill.SkillID] = skill;
		return result;
	}

	/// <summary>
	/// An enemy of a PVP battle.
	/// </summary>
	public bool IsPVPBoss()
	{
		return IsEnemy && core != null && core.IsPVPBattle;
	}

	/// <summary>
	/// An enemy of a co-op battle.
	/// </summary>
	public bool IsCoopBoss()
	{
		return IsEnemy && core != null && core.IsCoopBattle;
	}

	/// <summary>
	/// A boss unit, counted only when the battle has a boss.
	/// </summary>
	public bool IsBoss(bool battleHasBoss)
	{
		return battleHasBoss && PetData != null && PetData.IsBoss;
	}
}
