/*
 * Counts the destroyed blocks of rune r's board type during each move. On the owner's non-skill
 * attacks, BeforeAttack returns CalcVU of extra, u and the owner's attack, floored, multiplied by
 * the number of full groups of need blocks. That multiplier is capped at floor(extraLimit).
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by extra (unit u) for every need blocks of rune r destroyed in a move, at most
	/// extraLimit times per move.
	/// </summary>
	public class Buff215 : StatusLimit
	{
		public SecretInt need = 1;
		public int r = 1;
		public SecretFloat extra = 0f;
		public SecretInt u = 1;
		public SecretFloat extraLimit = 1f;
		protected int destroyed = 0;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override void WhenMoveStart()
		{
			base.WhenMoveStart();
			destroyed = 0;
		}

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			int type = (int)core.SC_RuneSR(r);
			foreach (var b in stack)
			{
				if (b != null && b._type == type)
					destroyed++;
			}
		}

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			// Rejecting need of zero or less here also keeps the division below from dividing by
			// zero.
			if (attacker != pet || isSkill || need <= 0)
				return 0;
			// For example, with need 3, 7 destroyed and extraLimit 1.5, this gives min(2, 1) = 1
			// time.
			int times = Mathf.Min(destroyed / need, Mathf.FloorToInt(extraLimit));
			if (times <= 0)
				return 0;
			return Mathf.FloorToInt(CalcVU(extra, u, pet.GetAttack(true, BlockType.ANY_COLOR))) * times;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_215_desc", need.Value, Block.GetRuneName(r), DescVU(extra, u), extraLimit.Value);
		}
	}
}
