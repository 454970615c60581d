/*
 * Attack bonus gated on clearing enough accepted runes in one move. Setup resolves the accepted
 * block types from b. LetsDestroyBlocks counts destroyed blocks of those types into destroy, and
 * WhenMoveStart zeroes it. BeforeAttack adds floor(CalcVU(c, 2, attack)) when pet itself attacks
 * with destroy at least a.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	//掃除攻擊
	public class Buff702 : StatusLimit
	{
		public SecretInt a, b;
		public SecretFloat c;
		private List<BlockType> accepts;
		private SecretInt destroy = 0;
		private string acceptDesc = string.Empty;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
			accepts = core.SC_AcceptRunes(b, out acceptDesc);
		}

		public override void WhenMoveStart ()
		{
			base.WhenMoveStart ();
			destroy.Value = 0;
		}

		public override void LetsDestroyBlocks (List<Block> stack, int combo, bool isTrigger = false)
		{
			//幫忙移除
			base.LetsDestroyBlocks (stack, combo, isTrigger);

			//計算
			foreach (var block in stack) {
				// Null slots are skipped. Each block whose type is in accepts adds one, so three
				// accepted runes in a stack raise destroy by 3.
				if (block != null && accepts.Contains((BlockType)block._type))
					destroy++;
			}
		}

		public override int BeforeAttack (Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack (attacker, hitter, damage, isSkill);

			//self attack
			if (attacker == pet && destroy >= a)
				return Mathf.FloorToInt(CalcVU(c, 2, pet.GetAttack(true, BlockType.ANY_COLOR)));

			return 0;
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["a"] = a.Value;
			writer["b"] = b.Value;
			writer["c"] = ((float)c).ToString("0.0##");
			writer["destroy"] = destroy.Value;
		}
	}
}
