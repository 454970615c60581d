using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// One property of a v2 skill: its type, the conditions that must hold and the effects applied
	/// when they do. A property without conditions always applies.
	/// </summary>
	public class SkillProperty_v2
	{
		public Classes.SkillType Type = null;
		public List<EffectProperty_v2> Conditions = new List<EffectProperty_v2>();
		public List<EffectProperty_v2> Affects = new List<EffectProperty_v2>();

		public SkillProperty_v2(JSONNode dataNode)
		{
			if (dataNode["skill_type_id"] != null && dataNode["skill_type_id"].Value != "null") Type = new Classes.SkillType(dataNode["skill_type_id"].Value);
			Read(dataNode["condition"], Conditions);
			Read(dataNode["affect"], Affects);
		}

		/// <summary>
		/// A list of rows, or a single row (an object with its skill_type_id).
		/// </summary>
		private static void Read(JSONNode node, List<EffectProperty_v2> list)
		{
			if (node == null)
				return;
			if (node is JSONArray)
			{
				foreach (JSONNode row in node.Childs)
					list.Add(new EffectProperty_v2(row));
			}
			else if (node["skill_type_id"] != null)
			{
				list.Add(new EffectProperty_v2(node));
			}
		}
	}
}
