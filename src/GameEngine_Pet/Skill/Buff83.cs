/*
 * Per-round block exchange marked as a debuff with icon s4, described by howMany.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff83 : BuffBlockExchange.Round
	{
		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = false;
			isNegative = true;
			defaultIcon = "s4";
		}
		
		public override string GetDescription ()
		{
			return Localization.Format("buff_83_desc", howMany);
		}
	}
}
