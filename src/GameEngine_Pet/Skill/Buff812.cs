namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by each percent for every other living pet of the pet's side.
	/// </summary>
	public class Buff812 : BuffAbility.Up
	{
		public SecretInt each = 0;

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			int alive = 0;
			foreach (Pet p in core.GetTeam(pet.IsPlayer, !pet.IsPlayer))
			{
				if (p != pet)
					alive++;
			}
			return CalcVU(each, 1, atk) * alive;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_812_desc", each.Value);
		}
	}
}
