/*
 * Static configuration for one pet species, built from a JSON node, with clan, property and CG
 * data added by later calls. The constructor reads the base stats, growth values, rarity, profile
 * text and glyph ids. It also sets placeholder clan and property lists and the default experience
 * type. AddClanData and AddPropertyData then replace those placeholder lists, and AddCgSettingData
 * appends CG entries. PetConfigDataHelper copies many of these fields into runtime pet data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using SimpleJSON;
public class PetConfigData
{
	/// <summary>
	/// Keeps the value "-1" when the node is null, reads as "null", or lacks pet_id.
	/// </summary>
	public string pet_id = "-1" ;
	public string Name;
	public PetExpType ExpType;
	public float HP_growth;
    public float RHP_growth;
    public float ATK_growth;    
    public float balance_parameter;

	public float base_hp;
    public float base_rhp;
	public float base_atk;
    public int attackType;
    public float max_hp;
    public float max_rhp;
    public float max_atk;
	public string solid_passive_skill_id ;
    public List<CharacterProperty> PropertyList = new List<CharacterProperty> ();
    public List<PetClan> ClanList = new List<PetClan> ();
	public  List<PetCgData> cgSettingList = new List<PetCgData>();

    public string qualityType;

	public string evolve_itemID1;
	public string evolve_itemID2;

    public int clan_set; 
	/// <summary>
	/// The constructor never fills these skill lists.
	/// </summary>
	public List<SkillInfo_v2> SolidSkill = new List<SkillInfo_v2> ();
	public List<SkillInfo_v2> ActiveSkills = new List<SkillInfo_v2> ();
	public List<SkillInfo_v2> PassiveSkills = new List<SkillInfo_v2> ();
	public List<SkillInfo_v2> PvpSkills = new List<SkillInfo_v2>();

    public bool is_enemy;
    public int defaultStar;

    public DateTime create_time;
    public DateTime last_update_time;

    public Rarity rarity;

    public string pvp_glpyhId = string.Empty;
    public string pve_glyphId = string.Empty;


   
    /*
     * info
     */
    public string height;
    public string weight;
    public string age;
    public string info_body_size;
    public string birthday;
    public string hobbies;
    public string intro;
    public string grade;
    public string background;

    /// <summary>
    /// Every field is optional: a missing key leaves the field at its initializer or default. A
    /// null node, or one whose value reads "null", skips all parsing.
    /// </summary>
    public PetConfigData (JSONNode petDataNode)
	{
        if (petDataNode != null && petDataNode.Value != "null")
        {
            if (petDataNode["pet_id"] != null)
            {
                pet_id = petDataNode["pet_id"].Value;
            }

            if (petDataNode["name"] != null)
            {
                Name = Localization.Get(petDataNode["name"].Value);
            }
            // The list is always empty at this point, so clan 1 is always added as a placeholder
            // until AddClanData replaces the list.
            if (ClanList.Count < 2)
            {
                ClanList.Add(PetClan.Get(1));
            }

            // The same applies to properties: property 1 is always added, and AddPropertyData
            // replaces the list later.
            if (PropertyList.Count < 2)
            {
                PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[1]);
            }

            ExpType = ServerSetingDefaultValue.PetDefaultExpType;

            if (petDataNode["hp_growth_parameter"] != null)
            {
                HP_growth = petDataNode["hp_growth_parameter"].AsFloat;
            }

            if (petDataNode["atk_growth_parameter"] != null)
            {
                ATK_growth = petDataNode["atk_growth_parameter"].AsFloat;
            }

            if (petDataNode["rhp_growth_parameter"] != null)
            {
                RHP_growth = petDataNode["rhp_growth_parameter"].AsFloat;
            }


            if (petDataNode["base_hp"] != null)
            {
                base_hp = petDataNode["base_hp"].AsFloat;
            }

            if (petDataNode["base_atk"] != null)
            {
                base_atk = petDataNode["base_atk"].AsFloat;
            }

            if (petDataNode["base_rhp"] != null)
            {
                base_rhp = petDataNode["base_rhp"].AsFloat;
            }



            if (petDataNode["max_hp"] != null)
            {
                max_hp = petDataNode["max_hp"].AsFloat;
            }

            if (petDataNode["max_atk"] != null)
            {
                max_atk = petDataNode["max_atk"].AsFloat;
            }

            if (petDataNode["max_rhp"] != null)
            {
                max_rhp = petDataNode["max_rhp"].AsFloat;
            }

            if (petDataNode["quality_type"] != null)
            {
                qualityType = petDataNode["quality_type"].Value;

            }

            if (petDataNode["evolve_itemID1"] != null)
            {
                evolve_itemID1 = petDataNode["evolve_itemID1"].Value;
            }

            if (petDataNode["evolve_itemID2"] != null)
            {
                evolve_itemID2 = petDataNode["evolve_itemID2"].Value;
            }

            if (petDataNode["clan_set"] != null)
            {
                clan_set = petDataNode["clan_set"].AsInt;
            }

            if (petDataNode["solid_passive_skill_id"] != null)
            {
                solid_passive_skill_id = petDataNode["solid_passive_skill_id"].Value;
            }

            // Any nonzero integer marks the pet as an enemy.
            is_enemy = petDataNode["is_enemy"].AsInt == 0 ? false : true;

            // The raw rarity number also becomes defaultStar. Rarity 3 gives defaultStar 3 and SR,
            // 999 gives Event with defaultStar 999, and any unlisted number such as 1 gives N.
            if (petDataNode["rarity"] != null)
            {
                this.defaultStar = petDataNode["rarity"].AsInt;
                switch (petDataNode["rarity"].AsInt)
                {
                    case 2:
                        rarity = Rarity.R;
                        break;
                    case 3:
                        rarity = Rarity.SR;
                        break;
                    case 4:
                        rarity = Rarity.SSR;
                        break;
                    case 5:
                        rarity = Rarity.SSR_Plus;
                        break;
                    case 999:
                        rarity = Rarity.Event;
                        break;
                    default:
                        rarity = Rarity.N;
                        break;
                }
            }


            if (petDataNode["info_height"] != null)
            {
                height = (string)petDataNode["info_height"];
            }

            if (petDataNode["info_weight"] != null)
            {
                weight = (string)petDataNode["info_weight"];
            }

            if (petDataNode["info_age"] != null)
            {
                age = (string)petDataNode["info_age"];

            }

            if (petDataNode["info_body_size"] != null)
            {
                info_body_size = (string)petDataNode["info_body_size"];

            }

            if (petDataNode["info_birthday"] != null)
            {
                birthday = (string)petDataNode["info_birthday"];
            }

            if (petDataNode["info_hobbies"] != null)
            {
                hobbies = (string)petDataNode["info_hobbies"];
            }

            if (petDataNode["info_intro"] != null)
            {
                intro = (string)petDataNode["info_intro"];
            }

            if (petDataNode["info_grade"] != null)
            {
                grade = (string)petDataNode["info_grade"];
            }

            if (petDataNode["info_background"] != null)
            {
                background = (string)petDataNode["info_background"];
            }

            // A glyph id of 0 counts as none, so the field keeps its empty-string default.
            if (petDataNode["glyph_setting_id"] != null && petDataNode["glyph_setting_id"].AsInt != 0)
            {
                pve_glyphId = petDataNode["glyph_setting_id"].Value;
            }

            if (petDataNode["pvp_glyph_setting_id"] != null && petDataNode["pvp_glyph_setting_id"].AsInt != 0)
            {
                pvp_glpyhId = petDataNode["pvp_glyph_setting_id"].Value;
            }

            if (petDataNode["attack_range"] != null)
            {
                attackType = petDataNode["attack_range"].AsInt;
            }
        }
    
	}

    /// <summary>
    /// Replaces the whole clan list with the ids found in the array. Entries without clan_id are
    /// skipped, and if none are left, clan 1 is added so the list is never empty. A null node
    /// leaves the constructor's placeholder in place.
    /// </summary>
    public void AddClanData(JSONNode clanNode)
    {
        if (clanNode != null)
        {
            ClanList = new List<PetClan>();
            foreach(var clanJsonNode in clanNode.AsArray) 
            {
                if (clanJsonNode["clan_id"] != null)
                {
                    int clanId = clanJsonNode["clan_id"].AsInt;
                    ClanList.Add(PetClan.Get(clanId));
                }
            }

            if (ClanList.Count <= 0)
            {
                ClanList.Add(PetClan.Get(1));
            }
        }
    }
    

    /// <summary>
    /// Rebuilds the property list. Ids missing from CharacterPropertyMapping are dropped silently,
    /// and an empty result falls back to property 1.
    /// </summary>
    public void AddPropertyData(JSONNode propertyNode)
    {
        if (propertyNode != null)
        {
            PropertyList = new List<CharacterProperty>();
            foreach (var propJsonNode in propertyNode.AsArray)
            {
                if (propJsonNode["property"] != null)
                {
                    int propId = propJsonNode["property"].AsInt;
                    if (ServerSetingDefaultValue.CharacterPropertyMapping.ContainsKey(propId))
                    {
                        PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[propId]);
                    }
                    
                }
            }

            if (PropertyList.Count <= 0)
            {
                PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[1]);
            }
        }
    }

    /// <summary>
    /// Each call appends another PetCgData, so calling it twice with the same node gives duplicate
    /// entries.
    /// </summary>
    public void AddCgSettingData(JSONNode cgSettingNode)
    {
        if (cgSettingNode != null)
        {

            PetCgData petCgInfoList =  new PetCgData(cgSettingNode);
            this.cgSettingList.Add(petCgInfoList);
        }
    }

}
