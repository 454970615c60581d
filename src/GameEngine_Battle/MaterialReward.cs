/*
 * Describes one reward: its material type, amount, percentage and an optional extra data node.
 * CreateFromJSONNode reads these from a JSON object's "type", "value", "rate" and "data" keys.
 */
using UnityEngine;
using SimpleJSON;
using GameEngine_Pet;

namespace GameEngine_Battle
{
	public class MaterialReward
	{
		public MaterialReward ()
		{
		}
		
		public MaterialType Type;
		public int Amount;
		public float Percentage;
		public JSONNode DataNode;
		
		/// <summary>
		/// Returns null for a null node.
		/// </summary>
		public static MaterialReward CreateFromJSONNode(JSONNode dataNode) {
            if(dataNode != null) 
            {
				MaterialReward rewardData = new MaterialReward();
				rewardData.Type = materialTypeFromString(dataNode["type"].Value);
				rewardData.Amount = dataNode["value"].AsInt;
				rewardData.DataNode = dataNode["data"];

				// Percentage stays at its default 0 when no "rate" is present.
				if(dataNode["rate"] != null) 
                {
					rewardData.Percentage = dataNode["rate"].AsFloat;
				}

				return rewardData;
			}

            return null;
        }
		
		/// <summary>
		/// Only the exact strings "coins", "item" and "pet" are recognised. Anything else,
		/// including other casing, maps to NO_TYPE.
		/// </summary>
		private static MaterialType materialTypeFromString(string typeStr) 
        {
			if(typeStr == "coins") 
            {
				return MaterialType.COINS;
			}
            else if(typeStr == "item") 
            {
				return MaterialType.Item;
			}
            else if(typeStr == "pet") 
            {
				return MaterialType.Pet;
			}

			return MaterialType.NO_TYPE;
		}
		
	}
}
