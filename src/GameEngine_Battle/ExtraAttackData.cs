/*
 * One enemy attack increase interval: start, end, step length and percent per step.
 */
namespace GameEngine_Battle
{
	
	public class ExtraAttackData
	{
		public int startRound;
		
		public int attackPercent;
		
		public int roundPerAdd = 1;
		
		public int endRound = 9999;
		
		public ExtraAttackData()
		{
		}
	}
	
}
