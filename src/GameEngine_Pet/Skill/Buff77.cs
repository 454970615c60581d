/*
 * Revive buff that hands out attack boosts after a revive fires. ShouldReborn records the revive
 * in hasReborn, and WhenMoveStart clears it. AfterAttackFlow then adds a one-battle attack Up of
 * atk with unit 1 to each target found from f, m, p and c.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	public class Buff77 : BuffReborn
	{
		public bool hasReborn = false;
		public SecretInt f = 1;
		public SecretInt m = 2;
		public SecretInt p = 0, c = 0;
		public SecretFloat atk = 0;

		public override void WhenMoveStart ()
		{
			base.WhenMoveStart ();
			this.hasReborn = false;
		}

		//觸發復活
		public override bool ShouldReborn ()
		{
			if (base.ShouldReborn()) {
				this.hasReborn = true;
				return true;
			}

			return false;
		}

		public override void AfterAttackFlow ()
		{
			base.AfterAttackFlow ();

			//觸發自身復活技能 下回合伸縮攻擊Up
			if (this.hasReborn) {
				var victims = core.SC_FindTargets(pet, f, m, p, c, true,false,false,false);

				foreach (var v in victims) {
					var buff = new BuffAbility.Up();

					buff.SetTiming(1, Skill.SkillConditionUnit.Battle);
					buff.whichAbility = Skill.BuffAbility.Which.Attack;
					buff.v = this.atk;
					buff.u = 1;

					//Add
					core.AddBuff(pet, v, buff);
					// This is set after core.AddBuff, so any FirstRound value AddBuff assigns is
					// replaced by justBattleIn.
					buff.FirstRound = core.Mode.justBattleIn;
				}
			}
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_77_desc",heal.Value * 100f, GetFName(f), GetMName(m), atk);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["f"] = f.Value;
			writer["m"] = m.Value;
			writer["p"] = p.Value;
			writer["c"] = c.Value;
			writer["atk"] = ((float)atk).ToString("0.0##");
			writer["had"] = this.hasReborn;
		}
	}
}
