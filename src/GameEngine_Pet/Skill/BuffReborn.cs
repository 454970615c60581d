namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Revives the dead side up to times times, with heal as the fraction of HP restored.
	/// </summary>
	public class BuffReborn : StatusLimit
	{
		public SecretInt times = 1;
		public SecretFloat heal = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// Called once the side is dead: uses up one revive while any is left.
		/// </summary>
		public virtual bool ShouldReborn()
		{
			if (isEnd || times <= 0)
				return false;
			times.Value = times - 1;
			return true;
		}

		public virtual float GetHeal()
		{
			return heal;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_reborn_desc", times.Value, heal.Value * 100f);
		}
	}
}
