using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With an activePercent chance, the pet's skill hits (normal attacks too with effectNormal)
	/// ignore damage reduction, dealing v in unit u more.
	/// </summary>
	public class Buff401 : StatusLimit
	{
		public bool effectNormal = true;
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

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			if (attacker != pet || damage <= 0 || (!isSkill && !effectNormal))
				return 0;
			if (!core._arcR.NextSuccess("Buff401", 100, activePercent))
				return 0;
			return Mathf.FloorToInt(CalcVU(v, u, damage));
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_401_desc", activePercent.Value, DescVU(v, u));
		}
	}
}
