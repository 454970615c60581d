/*
 * Crit buff with charges: GetCriticalRate reports critPercentWhenActivate while affectCount is
 * above zero and the buff has not ended, and AfterCriticalDamage takes one charge for each
 * critical hit the pet itself deals, then passes the new count to SetRemain.
 */
namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// The pet's critical rate becomes critPercentWhenActivate for its next affectCount critical
	/// hits (it does not stack).
	/// </summary>
	public class Buff415 : StatusLimit
	{
		public int critPercentWhenActivate = 100;
		public int affectCount = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int GetCriticalRate()
		{
			return isEnd || affectCount <= 0 ? 0 : critPercentWhenActivate;
		}

		public override int AfterCriticalDamage(Pet attacker, Pet hitter, int damage, float criticalMultiplier, bool isSkill)
		{
			int r = base.AfterCriticalDamage(attacker, hitter, damage, criticalMultiplier, isSkill);
			if (attacker == pet && affectCount > 0)
			{
				// Only the pet's own crits spend a charge; with the default of 1, the first one
				// drops the reported rate to 0.
				affectCount--;
				SetRemain(affectCount);
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_415_desc", critPercentWhenActivate, affectCount);
		}
	}
}
