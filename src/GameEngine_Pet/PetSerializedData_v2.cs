using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet
{
    /// <summary>
    /// A pet owned by a player (or an enemy of a battle wave): its serial, level, experience,
    /// star, quality, glyph levels, stats and skills, read from the server's pet_serial JSON over
    /// the pet's settings.
    /// </summary>
    public class PetSerializedData_v2 : CharacterBaseInfo_v2
    {
        /// <summary>
        /// Defaults of 1 leave these stats non-zero until the level stats are applied.
        /// </summary>
        public SecretInt FullHP = 1;

        public SecretInt CurrentHP = 1;

        public SecretInt RecoveryHP = 1;

        public SecretInt Attack = 1;

        public SecretInt currentLv = 1;

        /// <summary>
        /// Enemy attack countdown: the value a battle starts with and the value it restarts from.
        /// </summary>
        public SecretInt AttackCD = 1;

        public SecretInt AttackMaxCd = 1;

        /// <summary>
        /// HP left on an enemy from earlier attempts (subspace bosses).
        /// </summary>
        public SecretInt RemainHP = 0;

        public string SerialId;

        public string UserID;

        public long EXP;

        public int starId;

        public PetStarData starData;

        public int qualityId;

        public PetQualityData QualityData;

        public int pve_glyph_set_lv;

        public int pvp_glyph_set_lv;

        /// <summary>
        /// 1-based stand position of an enemy in its wave.
        /// </summary>
        public int standPositionIndex;

        public bool IsBoss;

        public bool withEntry;

        public bool IsGiant;

        /// <summary>
        /// A friend's helper pet taken into this player's battle.
        /// </summary>
        public bool isFriendPet;

        /// <summary>
        /// Level cap shown for another player's pet (a friend's helper or a PVP opponent).
        /// </summary>
        public int friendMaxLv;

        /// <summary>
        /// The team holding this pet, or null when it is in none.
        /// </summary>
        public PlayerBattleTeam TeamData;

        public List<SkillInfo_v2> SolidSkill = new List<SkillInfo_v2>();

        public List<SkillInfo_v2> ActiveSkills = new List<SkillInfo_v2>();

        public List<SkillInfo_v2> PassiveSkills = new List<SkillInfo_v2>();

        public List<SkillInfo_v2> PvpSkills = new List<SkillInfo_v2>();

        public PetSerializedData_v2() : base(null) { }

        public PetSerializedData_v2(JSONNode dataNode) : base(dataNode) { }

        /// <summary>
        /// The player's level caps the pet's level, and the server's pet level limit caps both.
        /// </summary>
        public int maxLv
        {
            get
            {
                int limit = ServerSettingManager.Instance.pet_level_limit;
                PlayerData me = MainGameController.RunningGame.playerInfo;
                if (me != null && me.Level > 0 && me.Level < limit)
                    return me.Level;
                return limit;
            }
        }

        public string LvDisplayString
        {
            get { return this.currentLv.ToString(); }
        }

        /// <summary>
        /// Experience gathered since the current level was reached.
        /// </summary>
        public long levelEXP
        {
            get { return this.EXP - calTotalExpToLevel(this.currentLv); }
        }

        /// <summary>
        /// Experience the current level needs to reach the next one (0 past the table).
        /// </summary>
        public long nextLevelEXPLimit
        {
            get
            {
                PetLevelExpData expData;
                if (ServerSettingManager.Instance.dict_AllPetLevelExpinfo.TryGetValue(this.currentLv, out expData))
                    return expData.Next_Level_Exp_Needed;
                return 0;
            }
        }

        /// <summary>
        /// Total experience a pet holds on reaching the level (0 for a level not in the table).
        /// </summary>
        public long calTotalExpToLevel(int level)
        {
            PetLevelExpData expData;
            if (ServerSettingManager.Instance.dict_AllPetLevelExpinfo.TryGetValue(level, out expData))
                return expData.Accumulate_Exp;
            return 0;
        }

        /// <summary>
        /// A pet whose id is a god's.
        /// </summary>
        public bool IsGodPet
        {
            get { return this.pet_id != null && ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(this.pet_id); }
        }

        /// <summary>
        /// True when this player's pet sits in one of the battle teams other than the eighth
        /// (exploration) team.
        /// </summary>
        public bool IsTeamPet
        {
            get
            {
                PlayerData me = MainGameController.RunningGame.playerInfo;
                if (this.UserID == me.UserID)
                {
                    for (int i = 0; i < me.battleTeams.Count && i < 7; i++)
                    {
                        if (me.battleTeams[i] != null && me.battleTeams[i].HasPet(this.SerialId))
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when this player's pet is in the exploration team, the eighth battle team.
        /// </summary>
        public bool IsExplorePet
        {
            get
            {
                PlayerData me = MainGameController.RunningGame.playerInfo;
                if (this.UserID == me.UserID && me.battleTeams.Count > 7)
                {
                    PlayerBattleTeam exploreTeam = me.battleTeams[7];
                    if (exploreTeam != null && exploreTeam.HasPet(this.SerialId))
                        return true;
                }
                return false;
            }
        }

        public override void setupData(JSONNode petDataNode = null)
        {
            base.setupData(petDataNode);
            if (petDataNode == null || petDataNode.Value == "null")
                return;

            if (petDataNode["pet_serial_id"] != null)
                this.SerialId = petDataNode["pet_serial_id"].Value;

            if (petDataNode["user_id"] != null)
                this.UserID = petDataNode["user_id"].Value;

            // The settings of the pet fill the stats, clans and properties the serial does not
            // carry.
            PetConfigData config = PetConfigManager.instance.GetPetConfigData(this.pet_id);
            if (config != null)
                importConfig(config);

            if (petDataNode["level"] != null)
                this.currentLv.Value = petDataNode["level"].AsInt;

            if (petDataNode["exp"] != null)
                this.EXP = petDataNode["exp"].AsLong;

            if (petDataNode["star_id"] != null && !petDataNode["star_id"].Value.Equals("null"))
            {
                this.starId = petDataNode["star_id"].AsInt;
                if (ServerSettingManager.Instance.PetStarDataDict.ContainsKey(this.starId))
                    this.starData = ServerSettingManager.Instance.PetStarDataDict[this.starId].Clone();
            }

            if (petDataNode["star_spirit"] != null)
                this.starSoul = petDataNode["star_spirit"].AsInt;

            if (petDataNode["quality_id"] != null && !petDataNode["quality_id"].Value.Equals("null"))
            {
                this.qualityId = petDataNode["quality_id"].AsInt;
                if (ServerSetingDefaultValue.PetQualityDataMapping != null && ServerSetingDefaultValue.PetQualityDataMapping.ContainsKey(this.qualityId))
                    this.QualityData = ServerSetingDefaultValue.PetQualityDataMapping[this.qualityId].Clone();
                // The materials of the next quality come with it, as SetPetList gives a new pet's.
                if (this.QualityData != null)
                    this.QualityData.MaterialList = PetConfigDataHelper.GetQualityUpgradeMaterialList(this.pet_id, this.qualityId);
            }

            if (petDataNode["glyph_set_lv"] != null)
                this.pve_glyph_set_lv = petDataNode["glyph_set_lv"].AsInt;

            if (petDataNode["pvp_glyph_set_lv"] != null)
                this.pvp_glyph_set_lv = petDataNode["pvp_glyph_set_lv"].AsInt;

            if (petDataNode["stand_position"] != null)
                this.standPositionIndex = petDataNode["stand_position"].AsInt;

            if (petDataNode["is_boss"] != null)
                this.IsBoss = petDataNode["is_boss"].AsBool;

            if (petDataNode["with_entry"] != null)
                this.withEntry = petDataNode["with_entry"].AsBool;

            if (petDataNode["is_giant"] != null)
                this.IsGiant = petDataNode["is_giant"].AsBool;

            if (petDataNode["attack_cd"] != null)
                this.AttackCD.Value = petDataNode["attack_cd"].AsInt;

            if (petDataNode["attack_max_cd"] != null)
                this.AttackMaxCd.Value = petDataNode["attack_max_cd"].AsInt;
            else
                this.AttackMaxCd.Value = this.AttackCD.Value;

            if (petDataNode["remain_hp"] != null)
                this.RemainHP.Value = petDataNode["remain_hp"].AsInt;

            if (petDataNode["create_time"] != null)
                this.create_time = Convert.ToDateTime(petDataNode["create_time"].Value);

            // The all-zero date text is skipped because Convert.ToDateTime cannot parse it.
            if (petDataNode["last_update_time"] != null && petDataNode["last_update_time"].Value != "0000-00-00 00:00:00")
                this.last_update_time = Convert.ToDateTime(petDataNode["last_update_time"].Value);

            // Skills are read at the star level, as PetConfigDataHelper.WithDefaultSkills does.
            this.ActiveSkills.Clear();
            this.PvpSkills.Clear();
            this.PassiveSkills.Clear();
            this.SolidSkill.Clear();
            AddSkillsFromSetting(this.starId);

            // Stats come from the level, star and quality, unless the serial carries them.
            ResetInitialStat();
            if (petDataNode["full_hp"] != null)
                this.FullHP.Value = petDataNode["full_hp"].AsInt;
            if (petDataNode["current_hp"] != null)
                this.CurrentHP.Value = petDataNode["current_hp"].AsInt;
            if (petDataNode["current_atk"] != null)
                this.Attack.Value = petDataNode["current_atk"].AsInt;
            if (petDataNode["current_rhp"] != null)
                this.RecoveryHP.Value = petDataNode["current_rhp"].AsInt;
        }

        private void importConfig(PetConfigData config)
        {
            if (string.IsNullOrEmpty(this.Name))
                this.Name = config.Name;
            this.ExpType = config.ExpType;
            this.HP_growth = config.HP_growth;
            this.RHP_growth = config.RHP_growth;
            this.ATK_growth = config.ATK_growth;
            this.balance_parameter = config.balance_parameter;
            this.base_hp = config.base_hp;
            this.base_rhp = config.base_rhp;
            this.base_atk = config.base_atk;
            this.max_hp = config.max_hp;
            this.max_rhp = config.max_rhp;
            this.max_atk = config.max_atk;
            if (config.PropertyList.Count > 0)
                this.PropertyList = config.PropertyList;
            if (config.ClanList.Count > 0)
                this.ClanList = config.ClanList;
            this.solid_passive_skill_id = config.solid_passive_skill_id;
            this.qualityType = config.qualityType;
            this.evolve_itemID1 = config.evolve_itemID1;
            this.evolve_itemID2 = config.evolve_itemID2;
            this.clan_set = config.clan_set;
            this.defaultStar = config.defaultStar;
            this.rarity = config.rarity;
        }

        /// <summary>
        /// Adds the active, pvp and solid passive skills the pet settings name, read from the
        /// skill files at the given level.
        /// </summary>
        private void AddSkillsFromSetting(int skillLv)
        {
            JSONNode petSetting = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
            if (petSetting == null)
                return;

            JSONNode activeSetting = petSetting["pet_active_skill"][this.pet_id];
            if (activeSetting != null && !activeSetting.Value.Equals("null"))
            {
                AddSkill(this.ActiveSkills, activeSetting["skill_id"].Value, skillLv, SkillType.Active);
                AddSkill(this.PvpSkills, activeSetting["pvp_skill_id"].Value, skillLv, SkillType.Active);
            }

            // The solid passive skill opens with the star.
            if (this.starData != null && this.starData.IsSolidSkillOpen)
            {
                AddSkill(this.SolidSkill, this.solid_passive_skill_id, this.starId, SkillType.Passive);
                this.PassiveSkills.AddRange(this.SolidSkill);
            }
        }

        private static void AddSkill(List<SkillInfo_v2> list, string skillId, int skillLv, SkillType type)
        {
            int id;
            if (!int.TryParse(skillId, out id))
                return;
            JSONNode skillNode = SkillFromFile(id, skillLv);
            if (skillNode != null)
            {
                SkillInfo_v2 skill = new SkillInfo_v2(skillNode, skillLv);
                skill.PetSkillType = type;
                list.Add(skill);
            }
        }

        /// <summary>
        /// Reads one level of a skill from its encrypted settings file; entries are keyed by level
        /// plus one. A missing or empty file gives null.
        /// </summary>
        public static JSONNode SkillFromFile(int id, int lv = 0)
        {
            string file_path = string.Format("{0}/settings/temp_skills_settings/temp_skills_settings_{1}.puzzlerpg", Config.PersistentAssetsDirectory, id);
            string file_data = AssetsManager.LoadEncryptedJsonFile(file_path, ThreadSave._key, ThreadSave._iv);
            if (!string.IsNullOrEmpty(file_data))
            {
                JSONNode root = JSONNode.Parse(file_data);
                return root[(lv + 1).ToString()];
            }
            return null;
        }

        /// <summary>
        /// Sets attack, HP and recovery for the current level: the level curve up to the server's
        /// level limit, plus the quality bonus shared out by the first clan, all scaled by the
        /// quality and star additions. Current HP is set to full.
        /// </summary>
        public void ResetInitialStat()
        {
            int levelLimit = ServerSettingManager.Instance.pet_level_limit;
            int level = this.currentLv;
            int petAtk = CalcLevelValue(level, levelLimit, this.base_atk, this.max_atk, this.ATK_growth);
            int petHp = CalcLevelValue(level, levelLimit, this.base_hp, this.max_hp, this.HP_growth);
            int petRhp = CalcLevelValue(level, levelLimit, this.base_rhp, this.max_rhp, this.RHP_growth);

            float qualityPercentage = 1.0f;
            if (this.QualityData != null)
                qualityPercentage += this.QualityData.AbilityAddition;
            if (this.starData != null)
                qualityPercentage += this.starData.AbilityAddition;

            int abilityAddValue = 0;
            if (this.QualityData != null && ServerSetingDefaultValue.PetQualityExtraValueMapping != null && ServerSetingDefaultValue.PetQualityExtraValueMapping.ContainsKey(this.rarity))
            {
                int[] abilityAdds = ServerSetingDefaultValue.PetQualityExtraValueMapping[this.rarity];
                for (int i = 0; i < abilityAdds.Length; ++i)
                {
                    if (this.QualityData.Id >= i)
                        abilityAddValue += abilityAdds[i];
                }
            }

            Vector3 abilityProportion = Vector3.one;
            if (this.ClanList.Count > 0 && ServerSetingDefaultValue.PetQualityExtraValueProportionMapping != null && ServerSetingDefaultValue.PetQualityExtraValueProportionMapping.ContainsKey(this.ClanList[0].ID))
                abilityProportion = ServerSetingDefaultValue.PetQualityExtraValueProportionMapping[this.ClanList[0].ID];
            float total = abilityProportion.x + abilityProportion.y + abilityProportion.z;

            this.Attack.Value = (int)Math.Floor((petAtk + abilityAddValue * abilityProportion.y / total) * qualityPercentage);
            this.FullHP.Value = (int)Math.Floor((petHp + abilityAddValue * abilityProportion.x / total) * qualityPercentage);
            this.RecoveryHP.Value = (int)Math.Floor((petRhp + abilityAddValue * abilityProportion.z / total) * qualityPercentage);
            this.CurrentHP.Value = this.FullHP.Value;
        }

        /// <summary>
        /// From baseValue at level 1 to maxValue at levelLimit along a power curve; a level limit
        /// of 1 or less gives the base value.
        /// </summary>
        private static int CalcLevelValue(int level, int levelLimit, float baseValue, float maxValue, float growth)
        {
            if (levelLimit <= 1)
                return (int)Math.Round(baseValue);
            return (int)Math.Round(baseValue + (maxValue - baseValue) * Math.Pow(1.0f * (level - 1) / (levelLimit - 1), growth));
        }

        public void UpdateSoulAfterRecycle(JSONNode soulNode)
        {
            starSoul = soulNode["star_spirit"].AsInt;
        }
    }
}
