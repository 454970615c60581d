namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, attacks on the pet from attackers of clan clan1 or clan2 deal v in unit u less.
	/// </summary>
	public class Buff407 : BuffChanceDamage
	{
		public int clan1;
		public int clan2;

		protected override bool Applies(Pet attacker, Pet hitter)
		{
			return hitter == pet && (Pet.IsTargetClan(attacker.GetClan().ID, clan1) || Pet.IsTargetClan(attacker.GetClan().ID, clan2));
		}

		protected override bool Lowers
		{
			get { return true; }
		}
	}
}
