/*
 * Life-steal buff whose absorbed heal is capped by limit across the span between Reset calls.
 * round tracks the amount granted so far.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff73 : BuffPositive.Vampire
	{
		public SecretInt limit = 0;
		public SecretInt round = 0;

		/// <summary>
		/// Example: limit 500, round 400, damage 300 and percent 0.5 give amount 150 and a cap of
		/// 100, so vampire and round each grow by 100.
		/// </summary>
		public override void AbsorbHeal(Pet victim, float damage) 
		{
			//新增
			int max = Mathf.Max(0, (int)limit - round);
			int amount = Mathf.FloorToInt((float)damage * (float)percent);

			//上限
			if (amount > max)
				amount = max;

			this.vampire += amount;
			this.round += amount;
		}

		public override void Reset() 
		{
			base.Reset();
			this.round.Value = 0;
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_vampire_73",((float)percent * 100f),limit);
		}

		public override string GetBubbleDesc ()
		{
			return Localization.Format("buff_vampire_percent",((float)percent * 100f));
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["limit"] = limit.Value;
			writer["round"] = round.Value;
		}
	}
}
