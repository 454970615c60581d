using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Stacking attack boost. Every every damaging hits on pet add a new one-battle attack Up of v
	/// and u to pet. Leftover hits carry over in count.
	/// </summary>
	public class Buff86 : StatusLimit
	{
		public SecretInt every = 1;
		public SecretFloat v = 0f;
		public SecretInt u = 1;
		protected SecretInt count = 0;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int AfterAttack (Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			if (hitter == pet && damage > 0) {
				count++;

				// Example: with every 3, the first two hits only count. The third adds one buff
				// and resets count to 0.
				while (count >= every) {
					count = count - every;

					//New
					var buff = new BuffAbility.Up();
					buff.SetTiming(1, Skill.SkillConditionUnit.Battle);
					buff.whichAbility = Skill.BuffAbility.Which.Attack;
					buff.v = v;
					buff.u = u;
					buff.isEffect = true;
					core.AddBuff(pet, pet, buff);
					buff.FirstRound = core.Mode.justBattleIn;
				}
			}
			
			return base.AfterAttack (attacker, hitter, damage, isSkill);
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_86_desc", every.ToString(), DescVU(v,u));
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["every"] = every.Value;
			writer["v"] = ((float)v).ToString("0.0##");
			writer["u"] = u.Value;
		}
	}
}
