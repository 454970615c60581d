using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Ability-up buff that carries an extra public targetClan value.
	/// </summary>
	public class Buff89 : BuffAbility.Up
	{
		public PetClan targetClan;
	}
}
