/*
 * Threshold trigger that grants a buff built from s2, v2 and u2 when pet's HP falls from above a
 * limit to below it. On being added, it caches the granted buff's description and records which
 * side of the limit HP starts on. Check runs at move start, after skill hits on pet, and after
 * reflect on a player pet. IsMeet updates over and below as it measures.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	public class Buff81 : StatusLimit
	{
		private bool over = false, below = false;

		public SecretInt v1 = 0;
		public SecretInt u1 = 0;
		public SecretInt v2 = 1;
		public SecretInt u2 = 1;
		public SecretInt s2 = 0;
		public SecretInt v3 = 1;
		public SecretInt u3 = 4;
		public string desc = string.Empty;

		public override void WhenAddBuff (Status_Buff buff)
		{
			base.WhenAddBuff (buff);
			AskDesc();
			below = this.IsMeet();
			over = !below;
		}

		private void AskDesc()
		{
			var buff = CoreGameSystem.BuffFromID(pet, pet, s2, v2, u2);
			
			if (buff != null) {
				buff.SetTiming(v3, Skill.SkillConditionUnit.Round);
				desc = buff.GetDescription();
			}
			else
				desc = string.Empty;
		}

		public override void WhenMoveStart ()
		{
			base.WhenMoveStart ();
			Check();
		}

		public override int AfterAttack (Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			if ((hitter == pet) && isSkill)
				Check();
			
			return base.AfterAttack (attacker, hitter, damage, isSkill);
		}
	
		public override void AfterReflect (Pet pet, int damage)
		{
			if ((pet == this.pet) && pet.IsPlayer)
				Check();

			base.AfterReflect (pet, damage);
		}

		private void Check()
		{
			if (isEffect && !isEnd && pet.IsAlive()) {
				var preOver = this.over;
				var preBelow = this.IsMeet();

				// preOver holds the side from the previous check, so the buff is added only on a
				// crossing from above to below. Staying below adds nothing until HP rises back
				// over the limit.
				if (preOver) {
					if(preBelow)
						AddBuff();
				}
			}
		}

		public bool IsMeet()
		{
			int HP = 0, maxHP = 1;
			core.GetHP(pet, out HP, out maxHP);

			// u1 1 compares the HP fraction with v1 percent, so 250 of 1000 is 0.25, which is
			// below v1 30. u1 3 compares raw HP with v1. Any other u1 keeps the previous below
			// value.
			if(u1 == 1)
				below = (HP / (float)maxHP).CompareTo(v1 / 100f) < 0;
			else if(u1 == 3)
				below = Mathf.FloorToInt(HP) < v1;

			over = !below;

			return below;
		}

		public void AddBuff()
		{
			var buff = CoreGameSystem.BuffFromID(pet, pet, s2, v2, u2);
			
			if (buff != null) {
				// The granted buff lasts v3 of unit u3, while the cached description used Round as
				// its unit.
				buff.SetTiming(v3, u3);
				core.AddBuff(pet, pet, buff);
				buff.FirstRound = core.Mode.justBattleIn;
			}
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_81_desc", DescVU(v1, u1), UnitVU(v2, (SkillConditionUnit)(int)u2), this.desc);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["v1"] = v1.Value;
			writer["u1"] = u1.Value;
			writer["v2"] = v2.Value;
			writer["u2"] = u2.Value;
			writer["s2"] = s2.Value;
			writer["v3"] = v3.Value;
			writer["u3"] = u3.Value;
			writer["over"] = this.over;
			writer["below"] = this.below;
		}
	}
}
