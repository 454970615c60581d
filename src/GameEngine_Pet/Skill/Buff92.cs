/*
 * Damage immunity that, whenever the other side heals a positive amount, calls GiveDamage on its
 * own pet with that amount.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff92 : BuffPositive.NoDamage.Both
	{
		public override int AfterHeal (Pet pet, int heal)
		{
			//對方補血
			if (pet.IsPlayer != this.pet.IsPlayer && heal > 0) {
				//增傷
				GiveDamage(this.pet, heal);
			}

			return base.AfterHeal (pet, heal);
		}

		public override string GetDescription ()
		{
			return Localization.Get("buff_92_desc");
		}
	}
}
