namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, attacks on the pet from property1 or property2 attackers (property2 -1: none) deal v in unit u less.
	/// </summary>
	public class Buff406 : BuffChanceDamage
	{
		public BlockType property1 = BlockType.COLOR_RED;
		public BlockType property2 = BlockType.NONE;

		protected override bool Applies(Pet attacker, Pet hitter)
		{
			return hitter == pet && (attacker.GetProperty() == property1 || attacker.GetProperty() == property2);
		}

		protected override bool Lowers
		{
			get { return true; }
		}
	}
}
