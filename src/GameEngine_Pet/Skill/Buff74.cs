/*
 * Same capped life-steal as Buff73, but it cannot be removed when granted passively, and it has
 * its own description text.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff74 : Buff73
	{
		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			dontRemove = passive;
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_vampire_74",((float)percent * 100f),limit);
		}

		public override string GetBubbleDesc ()
		{
			return Localization.Format("buff_vampire_percent",((float)percent * 100f));
		}
	}
}
