/*
 * Damage-over-time debuff. Each round, Round passes percent to HitMeBaby. CalcDamage turns that
 * value into damage measured against an HP pool chosen by f, floored to an int. Setup marks the
 * buff negative, gives it icon s4 and sets includeFirst.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff66 : BuffDamage.Self
	{
		public SecretInt f = 0;
		public SecretFloat percent = 0f;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			this.isPositive = false;
			this.isNegative = true;
			this.defaultIcon = "s4";
			this.includeFirst = true;
		}

		public override void Round ()
		{
			this.HitMeBaby (percent);
		}

		public override int CalcDamage(float v, int u)
		{
			//Calc byte
			float byteCount = 0f;

			// f picks the HP base. Values 1 and 2 choose enemy or player HP depending on which
			// side pet is on, 3 sums both sides, and 4 uses pet's own HP. Any other f leaves the
			// base at 0.
			switch ((int)f){
			case 1:
				//對方
		 		byteCount = !pet.IsPlayer ? core.Mode.GetEnemyHP() : core.Mode.GetPlayerHP(false);
				break;
			case 2:
				//我方
				byteCount = !pet.IsPlayer ? core.Mode.GetPlayerHP(false) : core.Mode.GetEnemyHP();
				break;
			case 3:
				//全體
				byteCount = core.Mode.GetEnemyHP() + core.Mode.GetPlayerHP(false);
				break;
			case 4:
				//自己
				byteCount = pet.GetHP();
				break;
			}
			
			return Mathf.FloorToInt(CalcVU(v,u,byteCount));
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_66_desc", everyV, Status_Buff.GetFName(f), percent);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["f"] = f.Value;
		}
	}
}
