using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Heals the pet heal percent of its max HP at the end of each round.
	/// </summary>
	public class Buff35 : Buff_Heal
	{
		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			if (!isEnd && pet != null && !pet.IsDead())
				Heal(pet, pet.GetMaxHP(true) * heal / 100f);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_35_desc", heal.Value);
		}
	}
}
