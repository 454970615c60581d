namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Lowers the damage over time the pet takes by v in unit u of it, for a number of hits.
	/// </summary>
	public class Buff413 : StatusLimit
	{
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// How much of dmg is taken off; each use counts down the buff's count.
		/// </summary>
		public float AnyReduce(int dmg)
		{
			if (isEnd || dmg <= 0)
				return 0f;
			SetRemain(GetRemain() - 1);
			return CalcVU(v, u, dmg);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_413_desc", DescVU(v, u), GetRemain());
		}
	}
}
