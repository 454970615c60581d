namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Chase attack whose extra hits deal chaseDamage percent of the attack's damage.
	/// </summary>
	public class Buff21 : BuffChaseAttack
	{
		public SecretFloat chaseDamage = 100f;

		public override float GetChaseDamage(float damage)
		{
			return damage * chaseDamage / 100f;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_21_desc", hitTimes.Value, chaseDamage.Value);
		}
	}
}
