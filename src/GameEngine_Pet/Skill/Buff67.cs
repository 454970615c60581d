/*
 * Absorbing shield that turns part of each hit on pet into stored healing. BeforeAttack shrinks
 * the hit, adds to absorb and records the attacker in who. AfterAttack then heals pet by the
 * floored total and clears absorb and who. It also adds the number of recorded attackers to count
 * and ends the buff once count reaches times.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	public class Buff67 : StatusLimit
	{
		public SecretInt v1, u1, v2, u2, limit, times;
		private SecretFloat absorb = 0f;
		private SecretInt count = 0;
		private List<int> who = new List<int>();

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}
		
		//攻擊
		public override int BeforeAttack (Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			if (hitter == pet && damage > 0) {
				//可用次數以內
				if (who.Count < times || who.Contains(attacker.listIndex)) {
					// Example: if CalcVU gives 300 and limit is 200, absorbHP becomes 200. The hit
					// is reduced by 200, and CalcVU(v2, u2, 200) is stored for the later heal.
					int absorbHP = Mathf.FloorToInt(CalcVU(v1,u1, damage));
					if (absorbHP > limit)
						absorbHP = limit;
					
					absorb = absorb + CalcVU(v2,u2, absorbHP);
					who.AddUnqiue(attacker.listIndex);
					
					return -absorbHP;
				}
			}
			
			return 0;
		}

		public override int AfterAttack (Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			if (hitter == pet) {

				//結束計算
				if (absorb.Value.CompareTo(0f) > 0){
					var total = Mathf.FloorToInt(absorb);
					absorb.Value = 0f;
					GiveHeal(pet, total);

					//次數
					count = count + who.Count;
					isEnd |= ((int)count >= (int)times);
					who.Clear();
				}
			}

			return base.AfterAttack (attacker, hitter, damage, isSkill);
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_67_desc", DescVU(v1, u1), DescVU(v2, u2), limit);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["v1"] = v1.Value.ToString("0.0##");
			writer["u1"] = u1.Value;
			writer["v2"] = v2.Value.ToString("0.0##");
			writer["u2"] = u2.Value;
			writer["limit"] = limit.Value;
			writer["times"] = times.Value;
			writer["absorb"] = absorb.Value.ToString("0.0##");
			writer["count"] = count.Value;
			writer["who"] = BattleWriter.GetJSON(this.who);
		}
	}
}
