using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff dismissal: with a percentActive chance an attack of the pet ends its own buffs of id
	/// buffId and deals buffV in unit buffU of the damage more for each one ended.
	/// </summary>
	public class Buff418 : BuffGiver
	{
		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			if (attacker != pet || damage <= 0 || !Roll("Buff418"))
				return 0;
			int count = 0;
			foreach (StatusLimit b in pet.GetAllBuffs<StatusLimit>())
			{
				if (b != this && !b.isEnd && b.affectId == buffId)
				{
					b.isEnd = true;
					count++;
				}
			}
			return Mathf.FloorToInt(CalcVU(buffV, buffU, damage)) * count;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_418_desc", percentActive.Value, DescVU(buffV, buffU));
		}
	}
}
