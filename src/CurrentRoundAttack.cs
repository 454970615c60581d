using System.Collections.Generic;

/// <summary>
/// One attack of a pet in the current round: x the damage, y the damage type (the PetDamageType
/// number; 1 marks a miss), z the rune colour it attacks with and z2 the caster's own colour. A
/// skill attack keeps its skill, its targets and which buffs may change it.
/// </summary>
public class CurrentRoundAttack
{
	public SecretFloat x = 0f;
	public SecretInt y = 0;
	public SecretInt z = 0;
	public SecretInt z2 = 0;

	public bool isSkillAttack;
	public GameEngine_Pet.Skill.SkillInfo_v2 skill;
	public List<Pet> targets = new List<Pet>();

	public bool couldSelfBuff = true;
	public bool couldSelfDeBuff = true;
	public bool couldTargetBuff = true;
	public bool couldTargetDeBuff = true;

	/// <summary>
	/// The rune colour of the attack.
	/// </summary>
	public BlockType rune
	{
		get
		{
			return (BlockType)(int)z;
		}
	}
}
