/*
 * Reads one battle mission entry: its id, its mission id and a RewardData built from the same
 * node.
 */
using SimpleJSON;

namespace GameEngine_Battle
{
	
	public class BattleMission
	{
		public string SerialId;
		
		public string MissionId;
		
		public RewardData RewardData;
		
		public BattleMission(JSONNode dataNode)
		{
			SerialId = dataNode["id"].Value;
			MissionId = dataNode["battle_mission_id"].Value;
			this.RewardData = new RewardData(dataNode);
		}
	}
	
}
