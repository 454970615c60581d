using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When the pet is hit, an activePercent chance to strike back for v in unit u of its attack.
	/// </summary>
	public class Buff430 : StatusLimit
	{
		public SecretFloat activePercent = 0f;
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (hitter == pet && attacker != null && attacker != pet && !pet.IsDead()
				&& core._arcR.NextSuccess("Buff430", 100, activePercent))
			{
				GiveDamage(attacker, Mathf.FloorToInt(CalcVU(v, u, pet.GetAttack(true, BlockType.ANY_COLOR))));
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_430_desc", activePercent.Value, DescVU(v, u));
		}
	}
}
