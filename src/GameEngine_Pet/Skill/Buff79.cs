/*
 * Bonus damage when pet attacks a target that matches both type p and clan c. BeforeAttack
 * computes CalcVU of v and u against pet's any-color attack. It scales that value by the property
 * matchup factor between attacker and target, then floors it to an int.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff79 : Status_Buff
	{
		public SecretInt p = 0;
		public SecretInt c = 0;
		public SecretFloat v = 0f;
		public SecretInt u = 0;
		
		//---------------------------------------------------

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}
		
		//---------------------------------------------------
		
		public override int BeforeAttack (Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack (attacker, hitter, damage, isSkill);
			
			//自己攻擊
			if (attacker == pet) {
				bool isFit = true;
				
				// Both checks must pass. How p or c of 0 behaves is decided by SC_FindTypePet and
				// SC_FindClanPet.
				isFit &= core.SC_FindTypePet(hitter, p);
				isFit &= core.SC_FindClanPet(hitter, c);
				
				//fit
				if (isFit) {
					float extra = CalcVU(v, u, attacker.GetAttack(true,BlockType.ANY_COLOR));
					
					// PVP uses its own factor table. Example: extra 40 with a factor of 1.5 gives
					// 60.
					if (core.IsPVP)
						extra *= BlockFactor.PVPDamageFactor(attacker.GetProperty(true), hitter.GetProperty(true));
					else
						extra *= BlockFactor.DamageFactor(attacker.GetProperty(true), hitter.GetProperty(true));
					
					return Mathf.FloorToInt(extra);
				}
			}

			return 0;
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_79_desc",GetBlockName((BlockType)(int)p),Pet.GetClanName(c),this.DescVU(v,u));
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["p"] = (int)p;
			writer["c"] = (int)c;
			writer["v"] = ((float)v).ToString("0.0##");
			writer["u"] = (int)u;
		}
	}
}
