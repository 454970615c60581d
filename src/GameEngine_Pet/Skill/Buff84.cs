/*
 * Keeps pet covered by an attack-count shield that absorbs times hits and lasts round rounds. The
 * shield is added when this buff itself is added and replaced on a cycle at round end. The shield
 * field holds the current one so it can be ended before the next is added.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff84 : StatusLimit
	{
		private StatusLimit shield;

		public SecretInt times = 1, round = 1;
		public SecretInt every = 1, passed = 0;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		public override void WhenAddBuff (Status_Buff buff)
		{
			base.WhenAddBuff (buff);

			if (buff == this)
				AddShield();
		}

		public override void WhenRoundEnd ()
		{
			base.WhenRoundEnd ();

			// passed resets to 0 and then increments, so with every 2 the first refresh comes at
			// the third round end. Later refreshes come at every second round end.
			if (passed >= every) {
				RemoveShield();
				AddShield();
				passed.Value = 0;
			}
			
			passed++;
		}

		private void AddShield()
		{
			//Buff
			var buff = new BuffPositive.BuffShield.AttackCount();
			buff.SetTiming(round, Skill.SkillConditionUnit.Round);
			buff.shieldTimes = times.Value;
			buff.isEffect = true;
			core.AddBuff(pet, pet, buff);
			buff.FirstRound = core.Mode.justBattleIn;
			this.shield = buff;
		}

		private void RemoveShield()
		{
			//Remove;
			if (shield != null) {
				shield.SetRemain(0);
				shield.isEnd = true;
			}
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_84_desc", every, round, times);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["times"] = times.Value;
			writer["round"] = round.Value;
			writer["every"] = every.Value;
			writer["passed"] = passed.Value;
		}
	}
}
