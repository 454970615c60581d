using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Every hit the pet takes raises its ability whichAbility by another v in unit u.
	/// </summary>
	public class Buff408 : BuffAbility.Up
	{
		public SecretInt hits = 0;

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (hitter == pet && attacker != pet && damage > 0)
				hits++;
			return r;
		}

		public override float CalcVU(float v, int u, float factor)
		{
			return base.CalcVU(v, u, factor) * hits;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_408_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u), hits.Value);
		}
	}
}
