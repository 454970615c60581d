/*
 * Plain holder for a coin reward's min and max amounts.
 */
using UnityEngine;

namespace GameEngine_Battle
{
	public class CoinReward
	{
		public CoinReward ()
		{
		}

		public int min;
		public int max;
	}
}
