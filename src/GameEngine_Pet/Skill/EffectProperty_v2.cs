using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// One effect or condition row of a v2 skill. Each kind of parameter is a list read from the
	/// numbered keys of the first version (affect_value_1, affect_value_2, ..., affect_property1,
	/// affect_property2, ...); the list ends at the first key that is missing or "null".
	/// </summary>
	public class EffectProperty_v2
	{
		public Classes.SkillType Type = null;

		public List<SkillValue_v2> AffectValues = new List<SkillValue_v2>();
		public List<SkillAffectParameter_v2> AffectUnits = new List<SkillAffectParameter_v2>();
		public List<SkillAffectParameter_v2> AffectFactions = new List<SkillAffectParameter_v2>();
		public List<SkillAffectParameter_v2> AffectCharacteristics = new List<SkillAffectParameter_v2>();
		public List<SkillAffectParameter_v2> AffectPropertys = new List<SkillAffectParameter_v2>();
		public List<SkillAffectParameter_v2> AffectRunes = new List<SkillAffectParameter_v2>();
		public List<SkillAffectParameter_v2> AffectClans = new List<SkillAffectParameter_v2>();
		public List<SkillAffectParameter_v2> AffectPlayerActions = new List<SkillAffectParameter_v2>();
		public List<SkillAffectAbilityValue_v2> AffectAbilityValues = new List<SkillAffectAbilityValue_v2>();
		public List<SkillAffectBuff_v2> AffectBuffs = new List<SkillAffectBuff_v2>();
		public List<SkillAffectAttackType_v2> AffectAttackType = new List<SkillAffectAttackType_v2>();

		/// <summary>
		/// Extra settings of the row, from its "attribute" object.
		/// </summary>
		public Dictionary<string, string> Attribute = new Dictionary<string, string>();

		/// <summary>
		/// A property of a skill that another skill brings in.
		/// </summary>
		public class SubSkillProperty : SkillProperty_v2
		{
			public SubSkillProperty(JSONNode dataNode) : base(dataNode)
			{
			}
		}

		public EffectProperty_v2(JSONNode dataNode)
		{
			if (dataNode["skill_type_id"].Value != "null") Type = new Classes.SkillType(dataNode["skill_type_id"].Value);

			foreach (JSONNode n in Numbered(dataNode, "affect_value_")) AffectValues.Add(new SkillValue_v2(n.AsFloat));
			ReadIds(dataNode, "affect_unit", AffectUnits);
			ReadIds(dataNode, "affect_faction", AffectFactions);
			ReadIds(dataNode, "affect_characteristic", AffectCharacteristics);
			ReadIds(dataNode, "affect_property", AffectPropertys);
			ReadIds(dataNode, "affect_rune", AffectRunes);
			ReadIds(dataNode, "affect_clan", AffectClans);
			ReadIds(dataNode, "affect_player_action", AffectPlayerActions);
			foreach (JSONNode n in Numbered(dataNode, "affect_ability_value")) AffectAbilityValues.Add(new SkillAffectAbilityValue_v2(n.AsInt));
			foreach (JSONNode n in Numbered(dataNode, "affect_buffs")) AffectBuffs.Add(new SkillAffectBuff_v2(n.AsInt));
			foreach (JSONNode n in Numbered(dataNode, "affect_attack_type")) AffectAttackType.Add(new SkillAffectAttackType_v2(n.AsInt));

			JSONNode attribute = dataNode["attribute"];
			if (attribute != null)
			{
				foreach (string key in attribute.Keys)
					Attribute[key] = attribute[key].Value;
			}
		}

		private static void ReadIds(JSONNode dataNode, string key, List<SkillAffectParameter_v2> list)
		{
			List<JSONNode> nodes = Numbered(dataNode, key);
			for (int i = 0; i < nodes.Count; i++)
			{
				list.Add(new SkillAffectParameter_v2(nodes[i].AsInt, i));
			}
		}

		/// <summary>
		/// The nodes of key1, key2, ... up to the first one that is missing or "null".
		/// </summary>
		private static List<JSONNode> Numbered(JSONNode dataNode, string key)
		{
			List<JSONNode> list = new List<JSONNode>();
			for (int i = 1; ; i++)
			{
				JSONNode n = dataNode[key + i];
				if (n == null || string.IsNullOrEmpty(n.Value) || n.Value == "null") break;
				list.Add(n);
			}
			return list;
		}
	}
}
