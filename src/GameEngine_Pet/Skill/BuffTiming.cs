namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A raise that a pet's enemy-debuff effect passes on to the other side arrives there as the
	/// matching cut, with the same value, unit, affect and timing. Kinds with no cut stay as they
	/// are.
	/// </summary>
	public static class BuffTiming
	{
		public static StatusLimit BuffOrDebuff(Pet sender, StatusLimit buff)
		{
			StatusLimit twin = null;
			if (buff is BuffAbility.Up)
			{
				BuffAbility b = (BuffAbility)buff;
				twin = new BuffAbility.Down { v = b.v, u = b.u, whichAbility = b.whichAbility };
			}
			else if (buff is BuffAttackDamage.Up)
			{
				BuffAttackDamage b = (BuffAttackDamage)buff;
				twin = new BuffAttackDamage.Down { v = b.v, u = b.u };
			}
			else if (buff is BuffSelfDamage.Down)
			{
				// Lowering the damage taken is the raise here; its cut raises the damage taken.
				BuffSelfDamage b = (BuffSelfDamage)buff;
				twin = new BuffSelfDamage.Up { v = b.v, u = b.u, typeOnly = b.typeOnly, affectNormal = b.affectNormal, affectSkill = b.affectSkill };
			}
			if (twin == null)
			{
				return buff;
			}
			twin.affectId = buff.affectId;
			twin.SetTiming(buff.GetRemain(), buff.when);
			return twin;
		}
	}
}
