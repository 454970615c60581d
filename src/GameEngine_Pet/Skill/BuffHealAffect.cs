using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Heals on the pet's side are v in unit u larger (a negative v makes them smaller).
	/// </summary>
	public class BuffHealAffect : StatusLimit
	{
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = v > 0f;
			isNegative = !isPositive;
			defaultIcon = isPositive ? "s3" : "s4";
		}

		public override int BeforeHeal(Pet pet, int heal)
		{
			if (isEnd || heal <= 0)
				return 0;
			return Mathf.FloorToInt(CalcVU(v, u, heal));
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_132_desc", DescVU(v, u));
		}
	}
}
