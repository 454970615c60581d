/*
 * Extension helpers that turn static pet and god configuration into fresh runtime data and read
 * per-pet settings from the current JSON config. For a new pet, CreateRawPetData copies the config
 * and resets its stats, and WithDefaultSkills then appends the configured active and PvP skills.
 * For a new god, CreateRawGodData is followed by WithDefaultSkill in the same way. The remaining
 * helpers look up star data, pet configs and quality-upgrade materials in shared dictionaries held
 * by ServerSettingManager and ServerSetingDefaultValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet
{
    public static class PetConfigDataHelper
    {
        /// <summary>
        /// Copies every stat and list field from the config, then picks star and quality data by
        /// key; a star or quality id missing from those dictionaries throws. All skill lists are
        /// cleared, so callers add skills afterwards, for example with WithDefaultSkills.
        /// </summary>
        public static PetSerializedData_v2 CreateRawPetData (this PetConfigData config, int level, int star, int quality)
        {
            PetSerializedData_v2 petData = new PetSerializedData_v2();

            petData.pet_id = config.pet_id;

            petData.Name = config.Name;
            petData.ExpType = config.ExpType;
            petData.HP_growth = config.HP_growth;
            petData.RHP_growth = config.RHP_growth;
            petData.ATK_growth = config.ATK_growth;

            petData.balance_parameter = config.balance_parameter;

            petData.base_hp = config.base_hp;
            petData.base_rhp = config.base_rhp;
            petData.base_atk = config.base_atk;

            petData.max_hp = config.max_hp;
            petData.max_rhp = config.max_rhp;
            petData.max_atk = config.max_atk;

            petData.PropertyList = config.PropertyList;
            petData.ClanList = config.ClanList;

            petData.solid_passive_skill_id = config.solid_passive_skill_id;

            petData.qualityType = config.qualityType;

            petData.clan_set = config.clan_set;

            petData.defaultStar = config.defaultStar;
            petData.rarity = config.rarity;

            // Every pet built here gets the same fixed user id.
            petData.UserID = "SVA0000000000";

            // pet_id is a string, so this concatenates rather than adds: pet_id "12" with hash 345
            // gives "12345".
            petData.SerialId = config.pet_id + petData.GetHashCode();

            petData.starId = star;
            // Cloned so changes to this pet's star data do not alter the shared dictionary entry.
            petData.starData = ServerSettingManager.Instance.PetStarDataDict[star].Clone();

            petData.qualityId = quality;
            petData.QualityData = ServerSetingDefaultValue.PetQualityDataMapping[quality].Clone();
            
            petData.create_time = DateTime.Now;
            petData.last_update_time = DateTime.Now;

            petData.SolidSkill.Clear();
            petData.PassiveSkills.Clear();
            petData.ActiveSkills.Clear();
            petData.PvpSkills.Clear();

            // The level must be set before ResetInitialStat, which recalculates stats from the
            // fields above.
            petData.currentLv = level;
            petData.ResetInitialStat();

            return petData;
        }

        /// <summary>
        /// Reads the pet's entry in pet_active_skill and adds at most one active and one PvP skill,
        /// each levelled by the pet's current star. Both settings roots must be present, or the pet
        /// is returned unchanged.
        /// </summary>
        public static PetSerializedData_v2 WithDefaultSkills (this PetSerializedData_v2 petData)
        {
            var activeSkillId = string.Empty;
            var pvpSkillId = string.Empty;

            var petSetting = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
            var skillSetting = Config.CurrentSetting[ConfigKey.kSkillSetting]["skill_setting"];
            
            if (petSetting != null && skillSetting != null)
            {
                var petActiveSkillSetting = petSetting["pet_active_skill"];
				
                // A pet with no entry reads as the text "null", and the ids then stay empty.
                if (!petActiveSkillSetting[petData.pet_id].Value.Equals("null"))
                {
                    activeSkillId = petActiveSkillSetting[petData.pet_id]["skill_id"].Value;
                    pvpSkillId = petActiveSkillSetting[petData.pet_id]["pvp_skill_id"].Value;
                }

                var allSkillData = skillSetting["skill_base_info"];

                if (allSkillData != null)
                {
                    if (allSkillData[activeSkillId] != null)
                    {
                        // int.Parse throws if the configured skill id is not numeric.
                        petData.ActiveSkills.Add(new SkillInfo_v2(PetSerializedData_v2.SkillFromFile( int.Parse(activeSkillId), petData.starId)));
                    }

                    if (allSkillData[pvpSkillId] != null)
                    {
                        petData.PvpSkills.Add(new SkillInfo_v2(PetSerializedData_v2.SkillFromFile(int.Parse(pvpSkillId), petData.starId)));
                    }
                }
            }
            return petData;
        }

        /// <summary>
        /// Returns null for an unregistered pet id, because GetPetConfigData does.
        /// </summary>
        public static PetConfigData toPetConfig (this string petId)
        {
            return PetConfigManager.instance.GetPetConfigData(petId);
        }

        public static PetStarData GetPetStarData (PetSerializedData_v2 pet)
        {
            // Throws if the pet's star id is not in the dictionary.
            return ServerSettingManager.Instance.PetStarDataDict[pet.starId].Clone();
        }

        public static List<ItemData> GetQualityUpgradeMaterialList(PetSerializedData_v2 pet)
        {
            return GetQualityUpgradeMaterialList(pet.pet_id, pet.qualityId);
        }

        /// <summary>
        /// Follows the path pet_quality_advance_materials, then petId, then qualityId, then items.
        /// If any level is missing it returns an empty list rather than null.
        /// </summary>
        public static List<ItemData> GetQualityUpgradeMaterialList(string petId, int qualityId)
        {
            List<ItemData> list = new List<ItemData>();

            var petSetting = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
            if (petSetting != null)
            {
                var qualityMaterialNode = petSetting["pet_quality_advance_materials"];
                if (qualityMaterialNode != null)
                {
                    qualityMaterialNode = qualityMaterialNode[petId];

                    if (qualityMaterialNode != null)
                    {
                        qualityMaterialNode = qualityMaterialNode[qualityId];

                        if (qualityMaterialNode != null)
                        {
                            qualityMaterialNode = qualityMaterialNode["items"];

                            if (qualityMaterialNode != null)
                            {
                                foreach (var itemNode in qualityMaterialNode.AsArray)
                                { 
                                    // Entries lacking either item_id or value are skipped without
                                    // a log.
                                    if (itemNode["item_id"] != null && itemNode["value"] != null)
                                    {
                                        if (ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(itemNode["item_id"].Value))
                                        {
                                            // Cloned so that setting the quantity does not change
                                            // the shared base item info.
                                            var itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[itemNode["item_id"].Value].Clone();
                                            itemData.ItemQTY = itemNode["value"].AsInt;
											list.Add ( itemData ) ;
										} 
                                        else
                                        {
                                            // Items absent from the item table are logged and left
                                            // out, so the list can be shorter than the config.
                                            Utility.Trace("[Data Error] Item data (" + itemNode["item_id"].Value + ") not found in \" pet_quality_advance_common_materials \"");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }



        /// <summary>
        /// Sets level and star data, stamps both times with the current time, then recalculates
        /// stats; RecalStat runs last so it sees the new level and star.
        /// </summary>
        public static GodSerializedData CreateRawGodData(this GodBaseInfo godInfo, int level, int star)
        {
            var godData = new GodSerializedData(godInfo);
            godData.currentLv = (SecretInt)level;
            godData.starData = ServerSetingDefaultValue.GodStarDataMapping[star].Clone();

            godData.create_time = DateTime.Now;
            godData.last_update_time = DateTime.Now;

            godData.RecalStat();
            return godData;
        }

        /// <summary>
        /// Adds the active skill and the solid passive skill listed for this god, both at its
        /// current star id. A god without an entry in pet_god_basic_info gets no skills.
        /// </summary>
        public static GodSerializedData WithDefaultSkill(this GodSerializedData godInfo )
        {
            var petGodSetting = Config.CurrentSetting[ConfigKey.kPetGodSetting]["pet_god_setting"];
            var petGodNode = petGodSetting["pet_god_basic_info"];

            var godInfoNode = petGodNode[godInfo.pet_id];
            if (godInfoNode != null)
            {
                var activeSkillId = godInfoNode["active_skill_id"].AsInt;
                var passiveSkillId = godInfoNode["solid_passive_skill_id"].AsInt;

                godInfo.AddActiveSkill(activeSkillId, godInfo.starData.Id);
                godInfo.AddPassiveSkill(passiveSkillId, godInfo.starData.Id);
            }

            Debug.Log(petGodSetting);
            return godInfo;
        }
    }
}
