using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Heals the pet v in unit u of its max HP at the end of each of the next duration rounds.
	/// </summary>
	public class Buff428 : StatusLimit
	{
		public SecretFloat v = 0f;
		public SecretInt u = 1;
		public SecretInt duration = 0;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			if ((int)duration <= 0 || pet == null || pet.IsDead())
				return;
			duration--;
			int heal = Mathf.FloorToInt(CalcVUHeal(v, u, pet.GetMaxHP(true)));
			if (heal > 0)
				GiveHeal(pet, heal);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_428_desc", DescVU(v, u), duration.Value);
		}
	}
}
