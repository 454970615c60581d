using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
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

	/// <summary>
	/// Where effects placed on this pet as the enemy side's main monster stand: the pet itself.
	/// </summary>
	public UnityEngine.Transform MonsterMainPosition {
		get { return transform; }
	}

	/// <summary>
	/// The team-hit (resonance) step of the attack flow: the damage this pet deals in it, to which
	/// the flow then adds the damage that reaches the pet; and how many team hits it made.
	/// </summary>
	public float DamageReportOnTeamHit;
	public int PreDamageCounterOnTeamHit;

	/// <summary>
	/// The attack flow starts (first-strike step): the pet's buffs get their attack-flow start.
	/// </summary>
	public void OnTeamStartAttack()
	{
		foreach (Status_Buff buff in GetAllBuffs<Status_Buff>())
			buff.BeforeAttackFlow();
	}

	/// <summary>
	/// One team hit: a pet in battle and alive deals the attack it charged this round.
	/// </summary>
	public void OnTeamAttackHit()
	{
		if (!InBattle() || !IsAlive())
			return;
		PreDamageCounterOnTeamHit++;
		DamageReportOnTeamHit += charger;
	}

	/// <summary>
	/// A character that exists only in battles: its base settings mark it as an enemy.
	/// </summary>
	public static bool IsBattlePet(string petId)
	{
		CharacterBaseInfo_v2 info;
		return petId != null && ServerSettingManager.Instance.dict_AllPetBaseInfo.TryGetValue(petId, out info) && info.is_enemy;
	}
}
