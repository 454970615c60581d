namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When the pet takes a positive buff (targetPositive) or a negative one, an activePercent
	/// chance that it also gets the buff of buffId.
	/// </summary>
	public class EnemyStatusConditionBuff : BuffGiver
	{
		public bool targetPositive;

		public SecretFloat activePercent
		{
			get { return percentActive; }
			set { percentActive = value; }
		}

		public override void WhenAcceptBuff(Status_Buff other)
		{
			base.WhenAcceptBuff(other);
			if (other == this || other.isPositive != targetPositive || other.affectId == buffId)
				return;
			if (Roll("EnemyStatusConditionBuff"))
				GiveBuff(pet);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_414_desc", percentActive.Value, buffDuration.Value);
		}
	}
}
