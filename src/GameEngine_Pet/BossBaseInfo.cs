/*
 * Reads bosses and owned gods from JSON. BossBaseInfo takes a boss's god id, level material type
 * and default star on top of the shared character fields. BossSerializedData builds a god owned by
 * a user. Its setupData runs the base setup, copies the god's settings from ServerSettingManager's
 * god table, and reads level and star. It then loads the active and passive skills, reading a
 * local settings file when the JSON names a skill id and the server JSON otherwise, and fills the
 * first active skill's rune costs. Last, it takes attack, hp and recovery for the current level
 * from the tables CalcAbilityTable builds, a step RecalStat repeats on its own.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Linq;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet
{
    public class BossBaseInfo : CharacterBaseInfo_v2
    {
        public string levelMaterialType;

        /// <summary>
        /// Rune costs keyed by skill level.
        /// </summary>
        public Dictionary<int, SkillConsum> skillConsum = new Dictionary<int, SkillConsum>();

        public class SkillConsum
        {
            public SecretInt runeR;
            public SecretInt runeB;
            public SecretInt runeG;
            public SecretInt runeY;
        }

        /// <summary>
        /// A boss known only by its id. The base is given no JSON, so the setupData override reads
        /// nothing and only pet_id is set.
        /// </summary>
        public BossBaseInfo(string petID)
            : base(null)
        {
            this.pet_id = petID;
        }

        public BossBaseInfo(JSONNode dataNode) : base(dataNode) { }

        /// <summary>
        /// Also runs from the base constructor. A null node is skipped, and the literal text "null"
        /// counts as absent. pet_god_id replaces the pet_id the base read. default_star is read
        /// after the base setup, so it overrides the star the base took from rarity.
        /// </summary>
        public override void setupData(JSONNode bossDataNode = null)
        {
            if (bossDataNode != null)
            {
                base.setupData(bossDataNode);

                if (bossDataNode["pet_god_id"] != null && !bossDataNode["pet_god_id"].Value.Equals("null"))
                {
                    this.pet_id = bossDataNode["pet_god_id"].Value;
                }
                if (bossDataNode["level_material_type"] != null && !bossDataNode["level_material_type"].Value.Equals("null"))
                {
                    levelMaterialType = bossDataNode["level_material_type"] != null ? bossDataNode["level_material_type"].Value : string.Empty;
                }

                if (bossDataNode["default_star"] != null)
                {
                    this.defaultStar = bossDataNode["default_star"].AsInt;
                }
            }
        }
    }

    public class BossSerializedData : GodBaseInfo
    {
        /// <summary>
        /// These stats stay 1 until setupData or RecalStat fills them from the level tables; a
        /// current level of 0 keeps these defaults.
        /// </summary>
        public SecretInt FullHP = 1;

        public SecretInt CurrentHP = 1;

        public SecretInt RecoveryHP = 1;

        public SecretInt Attack = 1;

        public SecretInt currentLv = 1;

        public string UserID;

        public double MaxHP;

        public List<SkillInfo_v2> ActiveSkills = new List<SkillInfo_v2>();

        public List<SkillInfo_v2> ResonanceSkills = new List<SkillInfo_v2>();

        public GodStarData starData;

        public SkillInfo_v2 PassiveSkill;

        public BossSerializedData(JSONNode dataNode) : base(dataNode){}

        public BossSerializedData(GodBaseInfo info)
            : base(info.pet_id)
        {
            importBaseInfo(info);
        }

        /// <summary>
        /// Level cap from the star data, or 20 when no star is set; CalcAbilityTable builds at most
        /// this many levels.
        /// </summary>
        public int maxLv { get { return starData == null ? 20 : starData.LevelLimited.Value; } }

        public virtual GodLevelUpAreaData AreaData
        {
            get { return null; }
        }

        public virtual GodLevelUpMaterialTypeSetting LevelUpMaterialTypeSetting
        {
            get { return null; }
        }

        /// <summary>
        /// True only for a god of the running player that sits in the battle team at index 7; with
        /// seven or fewer teams it is false.
        /// </summary>
        public bool IsExploreGod
        {
            get
            {
                if (this.UserID == MainGameController.RunningGame.playerInfo.UserID)
                {
                    PlayerBattleTeam exploreTeam = null;
                    if (MainGameController.RunningGame.playerInfo.battleTeams.Count > 7)
                    {
                        exploreTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
                    }
                    if (exploreTeam != null && exploreTeam.HasGod(this.pet_id))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Order matters. The base setup runs first, even for a null node. pet_god_id then replaces
        /// pet_id, because the god table is keyed by that id. The star is read before the skills,
        /// since it sets the skill level. Any exception shows the configuration-error alert, goes
        /// back a page on OK, and leaves whatever was already set.
        /// </summary>
        public override void setupData(JSONNode petDataNode = null)
        {
            try
            {
                base.setupData(petDataNode);
                if (petDataNode == null)
                    return;

                if (petDataNode["pet_god_id"] != null)
                    this.pet_id = petDataNode["pet_god_id"].Value;

                if (petDataNode["user_id"] != null)
                    this.UserID = petDataNode["user_id"].Value;

                // A god missing from the table leaves baseInfo null, and importBaseInfo then
                // copies nothing.
                GodBaseInfo baseInfo = null;
                if (ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(this.pet_id))
                {
                    baseInfo = ServerSettingManager.Instance.dict_AllGodBaseInfo[this.pet_id];
                }

                importBaseInfo(baseInfo);

                if (petDataNode["level"] != null)
                    this.currentLv.Value = petDataNode["level"].AsInt;

                if (petDataNode["star_id"] != null && !petDataNode["star_id"].Value.Equals("null"))
                {
                    int runtimeStar = petDataNode["star_id"].AsInt;
                    starData = ServerSetingDefaultValue.GodStarDataMapping[runtimeStar].Clone();
                }

                if (petDataNode["star_spirit"] != null)
                    starSoul = petDataNode["star_spirit"].AsInt;

                //處理技能
                int skillLv = 0;
                // Skills use the star data's Id as their level, or 0 when no star was given.
                if (starData != null)
                    skillLv = starData.Id;

                // 主動技能
                ActiveSkills.Clear();
                // Both skill slots are reset first, so a repeated setupData does not keep the
                // previous skills.
                PassiveSkill = null;

                // The file route wins whenever the JSON names the skill id, even if the file holds
                // no such skill. The server's embedded skill is read only when no id is given.
                if (!ActiveSkillFromFile(petDataNode, skillLv))
                    ActiveSkillFromServer(petDataNode, skillLv);

                if (!PassSkillFromFile(petDataNode, skillLv))
                    PassSkillFromServer(petDataNode, skillLv);

                //巫師技能的Consume
                if (ActiveSkills.Count > 0)
                {
                    // GCD holds five entries. Index 0 stays 0, and 1 to 4 take the red, blue,
                    // green and yellow rune costs for this skill level when the settings have
                    // them.
                    var firstSkill = ActiveSkills[0];

                    if (baseInfo != null && baseInfo.skillConsum != null && baseInfo.skillConsum.ContainsKey(skillLv))
                    {
                        var Consumption = baseInfo.skillConsum[skillLv];
                        firstSkill.GCD = new SecretInt[] { 0, Consumption.runeR, Consumption.runeB, Consumption.runeG, Consumption.runeY };
                    }

                    // Without such costs, the slot matching the first property's id gets 100:
                    // property id 2 gives {0, 0, 100, 0, 0}, and an id outside 0..4 leaves all
                    // zeros.
                    if (firstSkill.GCD == null)
                    {
                        firstSkill.GCD = new SecretInt[] { 0, 0, 0, 0, 0 };
                        if (PropertyList.Count > 0)
                        {
                            int propertyID = PropertyList[0].ID;
                            if (propertyID >= 0 && propertyID < firstSkill.GCD.Length)
                                firstSkill.GCD[propertyID].Value = 100;
                        }
                    }
                }
                
                if (petDataNode["create_time"] != null)
                    this.create_time = Convert.ToDateTime(petDataNode["create_time"].Value);

                // The all-zero timestamp is skipped because Convert.ToDateTime cannot parse a zero
                // month or day.
                if (petDataNode["last_update_time"] != null && petDataNode["last_update_time"].Value != "0000-00-00 00:00:00")
                    last_update_time = Convert.ToDateTime(petDataNode["last_update_time"].Value);

                List<int> atkTable, hpTable, rhpTable;
                CalcAbilityTable(out atkTable, out hpTable, out rhpTable);

                // Level L reads entry L - 1 of each table, so level 1 takes the first entry.
                // Current hp is reset to full.
                if (this.currentLv > 0)
                {
                    this.Attack.Value = atkTable[this.currentLv - 1];
                    this.CurrentHP.Value = this.FullHP.Value = hpTable[this.currentLv - 1];
                    this.RecoveryHP.Value = rhpTable[this.currentLv - 1];
                }
            }
            catch (System.Exception)
            {
                Utility.ShowAlertMessageBox(string.Empty, Localization.Get("ConfigDataError(G)")
                    , "OK", () => { PagesManager.TapBackButton(); }, NGUIText.Alignment.Center, 0);
            }
        }

        /// <summary>
        /// Replaces the star soul with the server's value, unlike AddSpirit, which adds to it.
        /// </summary>
        public void UpdateSoulAfterRecycle(JSONNode soulNode)
        {
            starSoul = soulNode["star_spirit"].AsInt;
        }

        /// <summary>
        /// Repeats setupData's final step; call it after the level or star data change, since the
        /// table length depends on maxLv.
        /// </summary>
        public void RecalStat()
        {
            List<int> atkTable, hpTable, rhpTable;
            CalcAbilityTable(out atkTable, out hpTable, out rhpTable);
            if (this.currentLv > 0)
            {
                this.Attack.Value = atkTable[this.currentLv - 1];
                this.CurrentHP.Value = this.FullHP.Value = hpTable[this.currentLv - 1];
                this.RecoveryHP.Value = rhpTable[this.currentLv - 1];
            }
        }

        /// <summary>
        /// Reads the encrypted settings file named after the skill id and returns the entry keyed
        /// by level + 1: level 0 reads key "1" and level 3 reads key "4". An empty load result
        /// gives null.
        /// </summary>
        private JSONNode SkillFromFile(int id, int lv)
        {
            string file_path = string.Format("{0}/settings/temp_skills_settings/temp_skills_settings_{1}.puzzlerpg", Config.PersistentAssetsDirectory, id);
            string file_data = AssetsManager.LoadEncryptedJsonFile(file_path, ThreadSave._key, ThreadSave._iv);
            if (!string.IsNullOrEmpty(file_data))
            {
                JSONNode root = JSONNode.Parse(file_data);
                return root[(lv + 1).ToString()];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds nothing when the file has no entry, yet still returns true, because the result only
        /// reports whether the id key was present.
        /// </summary>
        private bool ActiveSkillFromFile(JSONNode json, int skillLv)
        {
            JSONNode skillIdNode;
            if ((skillIdNode = json["active_skills_id"]) != null)
            {
                int skillId = skillIdNode.AsInt;
                JSONNode skillNode = SkillFromFile(skillId, skillLv);
                if (skillNode != null)
                {
                    var active_skill = new SkillInfo_v2(skillNode, skillLv);
                    active_skill.PetSkillType = SkillType.Active;
                    active_skill.LoadProperty(skillNode);
                    this.ActiveSkills.Add(active_skill);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like the active read, but the result replaces PassiveSkill, and its properties are
        /// loaded from the god's node rather than the skill node.
        /// </summary>
        private bool PassSkillFromFile(JSONNode json, int skillLv)
        {
            JSONNode skillIdNode;
            if ((skillIdNode = json["solid_passive_skills_id"]) != null)
            {
                int skillId = skillIdNode.AsInt;
                JSONNode skillNode = SkillFromFile(skillId, skillLv);
                if (skillNode != null)
                {
                    this.PassiveSkill = new SkillInfo_v2(skillNode, skillLv);
                    this.PassiveSkill.PetSkillType = SkillType.Passive;
                    this.PassiveSkill.LoadProperty(json);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses only the first element of active_skills, and returns true whenever that key is
        /// present.
        /// </summary>
        private bool ActiveSkillFromServer(JSONNode json, int skillLv)
        {
            {
                JSONNode active_skills_dicArray;
                if ((active_skills_dicArray = json[@"active_skills"]) != null)
                {
                    JSONNode skillNode = active_skills_dicArray[0];
                    if (skillNode != null)
                    {
                        var active_skill = new SkillInfo_v2(skillNode, skillLv);
                        active_skill.PetSkillType = SkillType.Active;
                        active_skill.LoadProperty(skillNode);
                        this.ActiveSkills.Add(active_skill);
                    }
                    return true;
                }
            }
            return false;
        }

        private bool PassSkillFromServer(JSONNode json, int skillLv)
        {
            {
                JSONNode passive_skill_dicArray;
                if ((passive_skill_dicArray = json[@"solid_passive_skills"]) != null)
                {
                    JSONNode skillNode = passive_skill_dicArray[0];
                    if (skillNode != null)
                    {
                        this.PassiveSkill = new SkillInfo_v2(skillNode, skillLv);
                        this.PassiveSkill.PetSkillType = SkillType.Passive;
                        this.PassiveSkill.LoadProperty(json);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one entry per level for lv from 0 to maxLv - 1, which is level lv + 1, starting
        /// from the base stats and flooring each entry to an int. Levels fall in areas of ten (area
        /// lv / 10). The loop stops at the first level past the god's area data: maxLv 30 with two
        /// areas gives 20 entries, and no area data gives empty tables.
        /// </summary>
        public void CalcAbilityTable(out List<int> atk, out List<int> hp, out List<int> rhp)
        {
            atk = new List<int>();
            hp = new List<int>();
            rhp = new List<int>();

            float curAtk = this.base_atk, curHp = this.base_hp, curRhp = this.base_rhp;

            List<GodLevelUpAreaData> areaDatas = GodLevelAreaDataGenerator.SharedGenerator.getAreaData(pet_id);

            if (areaDatas != null && areaDatas.Count > 0)
            {
                int areaIndex = 0, lastAreaIndex = -1;
                int secondsFromLastArea = 0;

                int minuteFromLastArea = 0, hourFromLastArea = 0;
                for (int lv = 0; lv < this.maxLv; ++lv)
                {
                    areaIndex = lv / 10; //10級為一個區塊
                    if (areaIndex < areaDatas.Count)
                    {
                        // The per-area counters restart whenever the loop enters a new area.
                        if (areaIndex != lastAreaIndex)
                        {
                            secondsFromLastArea = 0;
                            minuteFromLastArea = 0;
                            hourFromLastArea = 0;
                            lastAreaIndex = areaIndex;
                        }

                        // The ratio is looked up by the level's digit within its area, (lv + 1) %
                        // 10 as text: levels 1 to 9 use "1" to "9", and level 10 uses "0".
                        GodLevelUpAreaPointRatio currentPointRatio = areaDatas[areaIndex].GetAreaType().getPointRatio(((lv + 1) % 10).ToString());

                        if (currentPointRatio != null)
                        {
                            curAtk += secondsFromLastArea * currentPointRatio.AtkRatio;
                            curHp += minuteFromLastArea * currentPointRatio.HpRatio;
                            curRhp += hourFromLastArea * currentPointRatio.RhpRatio;
                        }
                    }
                    else
                    {
                        break;
                    }

                    atk.Add(Mathf.FloorToInt(curAtk));
                    hp.Add(Mathf.FloorToInt(curHp));
                    rhp.Add(Mathf.FloorToInt(curRhp));
                }
            }
        }

        /// <summary>
        /// 將data存在的baseinfo部分的資訊加入到serialized data中
        /// </summary>
        /// <param name="baseInfo"></param>
        private void importBaseInfo(GodBaseInfo baseInfo)
        {
            // A null baseInfo copies nothing. The clan and property lists are assigned by
            // reference, so this god shares those list objects with the god table's entry.
            if (baseInfo != null)
            {
                this.Name = baseInfo.Name;
                this.ClanList = baseInfo.ClanList;
                this.PropertyList = baseInfo.PropertyList;
                this.ExpType = baseInfo.ExpType;
                this.HP_growth = baseInfo.HP_growth;
                this.ATK_growth = baseInfo.ATK_growth;
                this.RHP_growth = baseInfo.RHP_growth;
                this.base_hp = baseInfo.base_hp;
                this.base_atk = baseInfo.base_atk;
                this.base_rhp = baseInfo.base_rhp;
                this.max_hp = baseInfo.max_hp;
                this.max_atk = baseInfo.max_atk;
                this.max_rhp = baseInfo.max_rhp;
                this.qualityType = baseInfo.qualityType;
                this.evolve_itemID1 = baseInfo.evolve_itemID1;
                this.evolve_itemID2 = baseInfo.evolve_itemID2;
                this.clan_set = baseInfo.clan_set;
                this.defaultStar = baseInfo.defaultStar;
                this.rarity = baseInfo.rarity;
                // GodBasicData is non-null only when baseInfo's exact type is GodBaseInfo or
                // GodSerializedData.
                if (baseInfo.GodBasicData != null)
                {
                    this.levelMaterialType = baseInfo.GodBasicData.levelMaterialType;
                }
            }
        }

        /// <summary>
        /// Replaces the passive skill with the one read from file at this level; when the file has
        /// no entry, the current skill stays.
        /// </summary>
        public void AddPassiveSkill(int skillId, int level)
        {
            JSONNode skillNode = SkillFromFile(skillId, level);
            if(skillNode != null)
            {
                this.PassiveSkill = new SkillInfo_v2(skillNode, level);
                this.PassiveSkill.PetSkillType = SkillType.Passive;
                this.PassiveSkill.LoadProperty(skillNode);
            }
        }

        /// <summary>
        /// Appends to ActiveSkills; nothing is added when the file has no entry for the level.
        /// </summary>
        public void AddActiveSkill(int skillId, int level)
        {
            JSONNode skillNode = SkillFromFile(skillId, level);
            if (skillNode != null)
            {
                var active_skill = new SkillInfo_v2(skillNode, level);
                active_skill.PetSkillType = SkillType.Active;
                active_skill.LoadProperty(skillNode);
                this.ActiveSkills.Add(active_skill);
            }
        }
    }
}
