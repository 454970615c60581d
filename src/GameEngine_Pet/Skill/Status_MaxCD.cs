/*
 * Adds incCD to a pet's skill cooldown through GetCD, and on activation pulls the current cooldown
 * down to the maximum.
 */
using UnityEngine;
using SimpleJSON;
using LitJson;

namespace GameEngine_Pet.Skill
{
	public class Status_MaxCD : Status_Buff
	{

		public int incCD;

		public Status_MaxCD()
		{
		}

		override public bool ActiveBuff(bool active)
		{
			if (base.ActiveBuff(active))
			{
				CheckOver();
			}
			return false;
		}

		public override void WriteFull(BattleBuffWriter writer)
		{
			base.WriteFull(writer);
			writer["cd"] = new JSONData(incCD);
		}

		public void CheckOver()
		{
			int skillcd = pet.GetSkillCD();
			int maxcd = pet.GetSkillMaxCD();
			// Example: cooldown 7 and maximum 5 give 5. The display is refreshed even when nothing
			// changed.
			if (skillcd > maxcd)
			{
				skillcd = maxcd;
			}
			pet.SetSkillCD(skillcd);
			UpdatePetCD(skillcd);
		}

		public virtual int GetCD(int cd)
		{
			return cd + incCD;
		}

		public override string GetDescription()
		{
			// So -2 gives "-2" and 0 gives "+0".
			string incstr = (incCD >= 0 ? "+" : "-") + Mathf.Abs(incCD);
            return Localization.Format("buff_cd_add", incstr);
		}
	}
}
