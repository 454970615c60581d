using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Oath guard: with a percentActive chance, a hit that would bring the pet below HpPercent
	/// percent of its max HP leaves it at that HP instead.
	/// </summary>
	public class Buff419 : StatusLimit
	{
		public SecretFloat percentActive = 0f;
		public SecretFloat HpPercent = 0f;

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
			int floor = Mathf.FloorToInt(pet.GetMaxHP(true) * HpPercent / 100f);
			int hp = Mathf.FloorToInt(pet.GetHP());
			if (hp - damage >= floor || !core._arcR.NextSuccess("Buff419", 100, percentActive))
				return 0;
			return -Mathf.Min(damage, damage - Mathf.Max(0, hp - floor));
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_419_desc", percentActive.Value, HpPercent.Value);
		}
	}
}
