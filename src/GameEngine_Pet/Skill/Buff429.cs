/*
 * Dodge buff: when the pet takes a positive hit, BeforeAttack rolls activePercent out of 100 and
 * on success returns the damage negated as the adjustment, e.g. -40 for a 40-point hit.
 */
namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// An activePercent chance that a hit on the pet deals no damage.
	/// </summary>
	public class Buff429 : StatusLimit
	{
		public SecretFloat activePercent = 0f;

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
			if (hitter == pet && damage > 0 && core._arcR.NextSuccess("Buff429", 100, activePercent))
				return -damage;
			// The base call's result is discarded, and a failed roll or any other hit adjusts
			// nothing.
			return 0;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_429_desc", activePercent.Value);
		}
	}
}
