using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Damage over time on the pet grows: each tick deals v in unit u of itself more, plus v2 in
	/// unit u2 for every point (a point for each tick so far).
	/// </summary>
	public class Buff435 : StatusLimit
	{
		public SecretFloat v = 0f;
		public SecretInt u = 1;
		public SecretFloat v2 = 0f;
		public SecretInt u2 = 1;
		public SecretInt point = 0;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = false;
			isNegative = true;
			defaultIcon = "s4";
		}

		public float AddDotDamage(int dmg)
		{
			if (isEnd || dmg <= 0)
				return 0f;
			float extra = CalcVU(v, u, dmg) + CalcVU(v2, u2, dmg) * point;
			point++;
			return extra;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_435_desc", DescVU(v, u), DescVU(v2, u2));
		}
	}
}
