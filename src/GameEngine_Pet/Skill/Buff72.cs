/*
 * Attack ability buff that starts at 0 and grows by v2 per step, capped at v3. It steps at move
 * end when u1 is 12, or at round end when u1 is 4, and the first such event is skipped through
 * FirstMove or FirstRound.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff72 : BuffAbility
	{
		public SecretInt v1, u1, v2, v3;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			this.v = 0f;
			this.u = 1;
			base.Setup (core, pet, passive);
			//觸發時機
			SetTiming(1, SkillConditionUnit.Battle);
			isPositive = true;
			isNegative = false;
			putIntoPositive = true;
			defaultIcon = "s1";
			whichAbility = Which.Attack;
		}

		public override void WhenMoveEnd ()
		{
			if (u1 == 12 && !FirstMove)
				Step();
		
			FirstMove = false;
		}

		public override void WhenRoundEnd ()
		{
			if (u1 == 4 && !FirstRound)
				Step();
		
			FirstRound = false;
		}

		/// <summary>
		/// Example: v2 5 and v3 12 give 0, 5, 10, 12, then stay at 12.
		/// </summary>
		private void Step()
		{
			//提升
			v.Value = Mathf.Min(v + v2, v3);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["v1"] = v1.Value;
			writer["u1"] = u1.Value;
			writer["v2"] = v2.Value;
			writer["v3"] = v3.Value;
		}
	}
}
