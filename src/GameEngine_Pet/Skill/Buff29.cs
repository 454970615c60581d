namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Gives extra more moves a round while it lasts.
	/// </summary>
	public class Buff29 : Status_Move
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_29_desc", extra.Value, GetTurnRemain());
		}
	}
}
