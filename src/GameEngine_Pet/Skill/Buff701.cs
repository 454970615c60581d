/*
 * Self-damage reduction with unit fixed to 1 that applies to skill damage but not to normal
 * damage.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	//自破削減
	public class Buff701 : BuffSelfDamage.Down
	{
		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			u = 1;
			affectNormal = false;
			affectSkill = true;
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_701_desc", v);
		}
	}
}
