/*
 * A material reward preset to the EXP type, the given amount and 100 percentage.
 */
using UnityEngine;
using SimpleJSON;
using GameEngine_Pet;

namespace GameEngine_Battle
{
	public class ExpReward : MaterialReward
	{
		public ExpReward (int amount)
		{
			Type = MaterialType.EXP;
			Amount = amount;
			Percentage = 100;
		}
	}
}
