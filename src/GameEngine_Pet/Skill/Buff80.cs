/*
 * Ability-up buff that applies to every ability rather than one, described through DescVU of v and
 * u.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	//Buff 能力值
	public class Buff80 : BuffAbility.Up
	{
		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			whichAbility = Which.All;
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_80_desc", DescVU(v, u));
		}

	}
}
