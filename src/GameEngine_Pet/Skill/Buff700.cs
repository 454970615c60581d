/*
 * Damage-over-time on its own pet that acts only while HP is above 1 and never takes floored HP
 * below 1.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff700 : BuffDamage.Self
	{
		public SecretFloat v;

		public override void Round()
		{
			//HP 少於 1 不會作用
			if (pet.GetHP().CompareTo(1f) > 0)
				HitMeBaby(v, 1);
		}

		//固定傷害型態
		public override int CalcDamage(float v, int u)
		{
			//受到傷害不會死 (血量取整數)
			int damage = base.CalcDamage(v, u);
			int remain = Mathf.FloorToInt(pet.GetHP());

			// Example: floored HP 100 and computed damage 150 give 99, leaving 1 HP. Any HP under
			// 2 floors to 1, which yields 0 damage.
			if (damage >= remain)
				damage = remain - 1;

			return damage;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_700_desc", this.everyV, this.DescVU(v, 1));
		}

		public override void WriteFull(BattleBuffWriter writer)
		{
			base.WriteFull(writer);
			writer["v"] = this.v.Value.ToString("0.0##");
		}
	}
}
