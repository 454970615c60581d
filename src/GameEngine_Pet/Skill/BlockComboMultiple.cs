namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Adds to the combo damage multiplier: v in unit u of the global multiple. A once buff counts
	/// for one move only.
	/// </summary>
	public class BlockComboMultiple : StatusLimit
	{
		public bool once;
		public SecretFloat v = 0f;
		public SecretInt u = 1;
		protected bool used;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// The share added to globalValue for this combo.
		/// </summary>
		public float GetComboMultiple(int combo, float globalValue)
		{
			if (isEnd)
				return 0f;
			used = true;
			return CalcVU(v, u, globalValue);
		}

		public override void WhenMoveEnd()
		{
			base.WhenMoveEnd();
			if (once && used)
			{
				isEnd = true;
			}
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_210_desc", DescVU(v, u));
		}
	}
}
