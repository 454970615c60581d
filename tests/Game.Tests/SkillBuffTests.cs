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
	}
}
