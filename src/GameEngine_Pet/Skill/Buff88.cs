using UnityEngine;
using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Damage-immunity buff that also hurts its own pet for clearing a chosen rune. Destroyed runes
	/// of the type resolved from r1 are counted during a move. When destruction finishes, pet takes
	/// a share of max HP for each full group of v1 runes.
	/// </summary>
	public class Buff88 : BuffPositive.NoDamage.Both
	{
		public SecretInt v1 = 1, r1 = 1;
		public SecretFloat v2 = 1f;
		public SecretInt u2 = 1;
		private SecretInt count = 0;

		public override void WhenMoveStart ()
		{
			base.WhenMoveStart ();
			count.Value = 0;
		}

		public override void LetsDestroyBlocks (List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks (stack, combo, isTrigger);

			//計算
			int type = (int)core.SC_RuneSR(r1);

			foreach (var b in stack) {
				if (type == b._type)
					count++;
			}
		}

		public override void DestroyBlocksFinished ()
		{
			base.DestroyBlocksFinished ();

			// Example: v1 5 with 12 counted runes gives 2, so the damage is twice floor(CalcVU(v2,
			// u2, maxHP)). count resets only at move start.
			int times = count / v1;

			if (times > 0) {
				int HP = 0, maxHP = 0;
				core.GetHP(pet, out HP, out maxHP);
				int damage = Mathf.FloorToInt(this.CalcVU(v2, u2, maxHP)) * times;
				GiveDamage(pet,damage);
			}
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_88_desc", v1.ToString(), Block.GetRuneNameA(r1), DescVU(v2,u2));
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["v1"] = v1.Value;
			writer["r1"] = r1.Value;
			writer["v2"] = ((float)v2).ToString("0.0##");
			writer["u2"] = u2.Value;
			writer["count"] = count.Value;
		}
	}
}
