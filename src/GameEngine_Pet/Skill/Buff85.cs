using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Rune-destroy shield variant with no behavior beyond its base.
	/// </summary>
	public class Buff85 : BuffPositive.BuffShield.RuneDestroy2
	{
		
	}
}
