using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Every hit on the pet deals v in unit u of its damage less.
	/// </summary>
	public class Buff427 : StatusLimit
	{
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			if (hitter != pet || damage <= 0)
				return 0;
			return -Mathf.Min(damage, Mathf.FloorToInt(CalcVU(v, u, damage)));
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_427_desc", DescVU(v, u));
		}
	}
}
