namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// The buff of buffId (value buffV in unit buffU) counts for the pet while the HP of the one it
	/// is checked against (the pet itself for target 1, else the attacked target) is at most
	/// hpPercent percent of its max HP, or above it with higher.
	/// </summary>
	public class HPConditionBuff : ConditionActivateBuff
	{
		public int hpPercent = 50;
		public int buffId;
		public SecretFloat buffV = 0f;
		public SecretInt buffU = 1;
		public int target = 1;
		public bool higher;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
			buffs.Clear();
			StatusLimit inner = CoreGameSystem.BuffFromID(pet, pet, buffId, buffV, buffU);
			if (inner != null)
			{
				inner.Setup(core, pet, passive);
				buffs.Add(inner);
			}
		}

		protected override bool IsConditionMet(Pet against)
		{
			Pet who = target == 1 ? pet : against;
			if (who == null)
				return false;
			float max = who.GetMaxHP(true);
			if (max <= 0f)
				return false;
			float percent = who.GetHP() * 100f / max;
			return higher ? percent > hpPercent : percent <= hpPercent;
		}

		public override string GetDescription()
		{
			return Localization.Format(higher ? "buff_403_desc" : "buff_402_desc", hpPercent);
		}
	}
}
