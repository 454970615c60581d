using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A v2 skill read from a skill node of the skill JSON (the keys of the first version: skill_id,
	/// skill_name, cd; description and icon_id as SkillAffectBuff_v2 reads them). Properties are
	/// read by LoadProperty from the node's "property" list (each with its skill_type_id, its
	/// "condition" rows and its "affect" rows), since a passive skill takes them from its character
	/// node rather than from the skill node.
	/// </summary>
	public class SkillInfo_v2
	{
		public int SkillID { get; protected set; }
		public string Name { get; protected set; }
		public string Description { get; protected set; }
		public string IconId { get; protected set; }
		public int lv;

		public SecretInt cd = 0;
		public SecretInt cdMax = 0;

		/// <summary>
		/// Rune costs of a god's skill: slot 0 unused, then red, blue, green and yellow.
		/// </summary>
		public SecretInt[] GCD;

		public SkillType PetSkillType = SkillType.Active;

		public List<SkillProperty_v2> Properties = new List<SkillProperty_v2>();

		public SkillInfo_v2(JSONNode dataNode) : this(dataNode, dataNode != null ? dataNode["lv"].AsInt : 0)
		{
		}

		public SkillInfo_v2(JSONNode dataNode, int lv)
		{
			this.lv = lv;
			// A skill whose settings are missing keeps its defaults and has no properties.
			if (dataNode == null)
				return;
			SkillID = dataNode["skill_id"].AsInt;
			Name = dataNode["skill_name"].Value;
			Description = dataNode["description"].Value;
			IconId = dataNode["icon_id"].Value;
			cdMax.Value = dataNode["cd"].AsInt;
			cd.Value = cdMax.Value;
			LoadProperty(dataNode);
		}

		/// <summary>
		/// Replaces Properties with the entries of the node's "property" list.
		/// </summary>
		public void LoadProperty(JSONNode dataNode)
		{
			Properties = new List<SkillProperty_v2>();
			if (dataNode == null)
				return;
			foreach (JSONNode prop in dataNode["property"].Childs)
			{
				// Entries that are not skill properties (no type, conditions or effects) are
				// skipped.
				if (prop["skill_type_id"] == null && prop["condition"] == null && prop["affect"] == null)
					continue;
				Properties.Add(new SkillProperty_v2(prop));
			}
		}

		/// <summary>
		/// Whether an enemy with this skill shows the passive mark: a passive skill that does
		/// something.
		/// </summary>
		public bool ShowPassiveIcon()
		{
			return PetSkillType == SkillType.Passive && Properties.Count > 0;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
