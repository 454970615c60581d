using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A blood price: at the end of each round the pet loses damageValue HP, unless that round it
	/// destroyed at least runeNum blocks of rune targetRune (with runeNum above 0).
	/// </summary>
	public class BloodCost : StatusLimit
	{
		public int damageValue;
		public int runeNum;
		public int targetRune;
		protected int destroyed;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = false;
			isNegative = true;
			defaultIcon = "s4";
		}

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			if (runeNum <= 0)
				return;
			int type = (int)core.SC_RuneSR(targetRune);
			foreach (var b in stack)
			{
				if (b != null && b._type == type)
					destroyed++;
			}
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			bool paid = runeNum > 0 && destroyed >= runeNum;
			destroyed = 0;
			if (!paid && !isEnd && pet != null && !pet.IsDead())
				GiveDamage(pet, damageValue);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_121_desc", damageValue);
		}
	}
}
