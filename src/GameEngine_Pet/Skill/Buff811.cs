namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by deadAttack percent for every dead pet of the pet's side.
	/// </summary>
	public class Buff811 : BuffAbility.Up
	{
		public SecretInt deadAttack = 0;

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			int dead = 0;
			foreach (Pet p in core.GetTeam(pet.IsPlayer, !pet.IsPlayer, false))
			{
				if (p != null && p.IsDead())
					dead++;
			}
			return CalcVU(deadAttack, 1, atk) * dead;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_811_desc", deadAttack.Value);
		}
	}
}
