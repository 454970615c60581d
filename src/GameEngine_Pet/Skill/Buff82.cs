/*
 * Rune-destroy shield variant with no behavior beyond its base.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff82 : BuffPositive.BuffShield.RuneDestroy
	{
		
	}
}
