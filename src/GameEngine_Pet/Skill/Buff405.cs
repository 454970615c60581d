namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, the pet's attacks on targets of clan clan1 or clan2 deal v in unit u more.
	/// </summary>
	public class Buff405 : BuffChanceDamage
	{
		public int clan1;
		public int clan2;

		protected override bool Applies(Pet attacker, Pet hitter)
		{
			return attacker == pet && (Pet.IsTargetClan(hitter.GetClan().ID, clan1) || Pet.IsTargetClan(hitter.GetClan().ID, clan2));
		}
	}
}
