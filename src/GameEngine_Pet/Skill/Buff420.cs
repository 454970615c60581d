namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, the pet's attacks deal v in unit u more, beyond the usual damage cap.
	/// </summary>
	public class Buff420 : BuffChanceDamage
	{
		protected override bool Applies(Pet attacker, Pet hitter)
		{
			return attacker == pet;
		}
	}
}
