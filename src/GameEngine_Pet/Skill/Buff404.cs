namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, the pet's attacks raise their damage by v in unit u while it is of property p1 or p2 (p2 -1: none).
	/// </summary>
	public class Buff404 : BuffChanceDamage
	{
		public BlockType p1 = BlockType.COLOR_RED;
		public BlockType p2 = BlockType.NONE;

		protected override bool Applies(Pet attacker, Pet hitter)
		{
			return attacker == pet && (attacker.GetProperty() == p1 || attacker.GetProperty() == p2);
		}
	}
}
