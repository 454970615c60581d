using GameEngine_Pet.Skill;
using Xunit;

namespace Game.Tests
{
	// What an ability buff adds to a pet's stat in battle (BuffAbility on Status_Buff.CalcVU).
	public class SkillBuffTests
	{
		[Fact]
		public void Ability_buffs_add_a_percent_a_multiples_excess_or_a_flat_value_and_down_buffs_take_it()
		{
			Assert.Equal(100f, new BuffAbility { whichAbility = BuffAbility.Which.Attack, v = 20f, u = 1 }.GetAttack(500f));
			Assert.Equal(100f, new BuffAbility { whichAbility = BuffAbility.Which.Recovery, v = 1.5f, u = 2 }.GetRecovery(200f));
			Assert.Equal(30f, new BuffAbility { whichAbility = BuffAbility.Which.All, v = 30f, u = 3 }.GetHp(500f));
			Assert.Equal(0f, new BuffAbility { whichAbility = BuffAbility.Which.HP, v = 20f, u = 1 }.GetAttack(500f));
			// A down buff takes away what the same buff would add.
			Assert.Equal(-100f, new BuffAbility.Down { whichAbility = BuffAbility.Which.HP, v = 20f, u = 1 }.GetHp(500f));
		}

		[Fact]
		public void A_colour_attack_buff_adds_to_its_colour_only()
		{
			var buff = new BuffAttack { block = BlockType.COLOR_RED, v = 20f, u = 1 };
			Assert.Equal(100f, buff.GetAttack(500f, BlockType.COLOR_RED));
			Assert.Equal(0f, buff.GetAttack(500f, BlockType.COLOR_BLUE));
		}

		[Fact]
		public void A_skill_under_gravity_shows_one_turn_more_and_still_counts_down()
		{
			var pet = new UnityEngine.GameObject("pet").AddComponent<Pet>();
			pet.negative.Gravity = true;
			var skill = new BattleSkill { pet = pet, SkillCD = 3 };
			Assert.Equal(4, skill.GetSkillCD());
			// A turn takes one off; the gravity's turn goes with the status.
			Assert.Equal(3, skill.IncSkillCD(-1));
			Assert.Equal(3, skill.GetSkillCD());
			pet.negative.Gravity = false;
			Assert.Equal(2, skill.GetSkillCD());
		}
	}
}
