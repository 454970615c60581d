using System.Linq;
using UnityEngine;
using GameEngine_Pet.Skill;

/// <summary>
/// Battle rules read outside a single skill.
/// </summary>
public static class RuleExtension
{
	/// <summary>
	/// How many mirror buffs the pet with this id carries in the running battle. In PVP both sides
	/// may field the same pet, so only the side given by isEnemy is searched; otherwise ids are
	/// unique and both sides are.
	/// </summary>
	public static int GetCountPartnerMirrorPet(string petId, bool isPVP, bool isEnemy)
	{
		CoreGameSystem core = Object.FindObjectOfType<CoreGameSystem>();
		if (core == null)
		{
			return 0;
		}
		bool player = !isPVP || !isEnemy;
		bool enemy = !isPVP || isEnemy;
		Pet pet = core.GetTeam(player, enemy, true).FirstOrDefault(p => p.GetId() == petId);
		return pet == null ? 0 : pet.GetAllBuffs<BuffMirrorBuff>().Count;
	}
}
