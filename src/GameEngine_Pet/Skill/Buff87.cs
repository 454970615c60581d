using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Normal-only damage immunity with no behavior beyond its base.
	/// </summary>
	public class Buff87 : BuffPositive.NoDamage.NormalOnly
	{
		
	}
}
