/*
 * Holds the fields every character shares and fills them from a settings or server JSON node. The
 * constructor calls the virtual setupData, so a subclass's override runs during construction,
 * before that subclass's own constructor body. The typed accessors return this object as a
 * subclass, most of them only when the runtime type matches exactly. CalcAbility gives a stat at a
 * level from its base, maximum and growth.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using SimpleJSON;
using System.Linq;


/// <summary>
/// 人物都繼承這個類別. 搜刮造型庫也會調用到這個類別
/// </summary>
namespace GameEngine_Pet
{
    public class CharacterBaseInfo_v2
    {

        /// <summary>
        /// A single static subject shared by every character, used to signal that pet info changed.
        /// </summary>
        public static Subject<bool> petInfoChange = new Subject<bool>();

        public DateTime create_time;    //角色獲取時間

        public DateTime last_update_time;  // 更新時間

        public string Name;  //角色姓名

        public PetExpType ExpType;

        public float HP_growth;

        public float RHP_growth;

        public float ATK_growth;

        public float balance_parameter;

        public float base_hp;

        public float base_rhp;

        public float base_atk;

        public float max_hp;

        public float max_rhp;

        public float max_atk;

        public int starSoul;

        // 被動技能
        public string solid_passive_skill_id;

        public string qualityType;

        public string evolve_itemID1;

        public string evolve_itemID2;

        public int clan_set;

        public bool is_enemy = false;

        public int defaultStar;

        public Rarity rarity = Rarity.N;

        public CollectType collectType = CollectType.Summon;

        public string[] cgArray;

        public int ability = 0;

        public string pet_id = "-1";

        public List<CharacterProperty> PropertyList = new List<CharacterProperty>();

        public List<PetClan> ClanList = new List<PetClan>();


        /// <summary>
        /// setupData is virtual, so the most derived override runs here: derived field initializers
        /// have already run, but derived constructor bodies have not.
        /// </summary>
        public CharacterBaseInfo_v2(JSONNode petDataNode = null)
        {
            setupData(petDataNode);
        }

        /// <summary>The icon mode a pet of the list is shown in (the backpack's unsummoned pets).</summary>
        public PetIconController_v2.Mode iconMode = PetIconController_v2.Mode.Normal;

        /// <summary>
        /// A pet known only by its id, as the backpack lists a pet the player has not summoned.
        /// </summary>
        public CharacterBaseInfo_v2(string petId, PetIconController_v2.Mode iconMode) : this((JSONNode)null)
        {
            // The (JSONNode)null cast selects the JSON constructor, whose setupData(null) reads
            // nothing, so only the id and icon mode are set.
            this.pet_id = petId;
            this.iconMode = iconMode;
        }

        /// <summary>
        /// Returns null for any subclass of PetSerializedData_v2, unlike PetData, whose as cast
        /// accepts subclasses.
        /// </summary>
        public PetSerializedData_v2 SerialPetData
        {
            get
            {
                if (this.GetType() == typeof(PetSerializedData_v2))
                    return this as PetSerializedData_v2;
                return null;
            }
        }

        public PetSerializedData_v2 PetData
        {
            get { return this as PetSerializedData_v2; }
        }

        public string PetID
        {
            get { return pet_id; }
        }

        public GodSerializedData SerialGodData
        {
            get
            {
                if (this.GetType() == typeof(GodSerializedData))
                    return this as GodSerializedData;
                return null;
            }            
        }

        /// <summary>
        /// Exact-type check: a GodSerializedData gets null here, though it derives from
        /// BossSerializedData.
        /// </summary>
        public BossSerializedData SerialBossData
        {
            get
            {
                if (this.GetType() == typeof(BossSerializedData))
                    return this as BossSerializedData;
                return null;
            }
        }

        /// <summary>
        /// Only the two exact types pass, so a BossSerializedData, which is also a GodBaseInfo,
        /// gets null.
        /// </summary>
        public GodBaseInfo GodBasicData
        {
            get
            {
                if (this.GetType() == typeof(GodBaseInfo) || this.GetType() == typeof(GodSerializedData))
                    return this as GodBaseInfo;
                return null;
            }
        }

        /// <summary>
        /// Reads nothing from a null node or one whose value is the text "null". Absent keys keep
        /// the current field values, except that ExpType is always reset to the default and
        /// is_enemy is recomputed on every read.
        /// </summary>
        public virtual void setupData(JSONNode petDataNode = null)
        {
            if (petDataNode != null && petDataNode.Value != "null"){
                if (petDataNode["pet_id"] != null)
                    this.pet_id = petDataNode["pet_id"].Value;

                if (petDataNode["name"] != null)
                    this.Name = Localization.Get(petDataNode["name"].Value);

                // Each call adds one default clan and one default property while fewer than two
                // are held: a fresh object holds one of each after the first call and two after
                // the second.
                if (this.ClanList.Count < 2)
                    this.ClanList.Add(PetClan.Get(1));

                if (this.PropertyList.Count < 2)
                    this.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[1]);

                this.ExpType = ServerSetingDefaultValue.PetDefaultExpType; 

                if (petDataNode["hp_growth_parameter"] != null)
                    this.HP_growth = petDataNode["hp_growth_parameter"].AsFloat;

                if (petDataNode["atk_growth_parameter"] != null)
                    this.ATK_growth = petDataNode["atk_growth_parameter"].AsFloat;

                if (petDataNode["rhp_growth_parameter"] != null)
                    this.RHP_growth = petDataNode["rhp_growth_parameter"].AsFloat;

                if (petDataNode["base_hp"] != null)
                    this.base_hp = petDataNode["base_hp"].AsFloat;

                if (petDataNode["base_atk"] != null)
                    this.base_atk = petDataNode["base_atk"].AsFloat;

                if (petDataNode["base_rhp"] != null)
                    this.base_rhp = petDataNode["base_rhp"].AsFloat;

                if (petDataNode["max_hp"] != null)
                    this.max_hp = petDataNode["max_hp"].AsFloat;

                if (petDataNode["max_atk"] != null)
                    this.max_atk = petDataNode["max_atk"].AsFloat;

                if (petDataNode["max_rhp"] != null)
                    this.max_rhp = petDataNode["max_rhp"].AsFloat;

                if (petDataNode["quality_type"] != null)
                    this.qualityType = petDataNode["quality_type"].Value;

                if (petDataNode["evolve_itemID1"] != null)
                    this.evolve_itemID1 = petDataNode["evolve_itemID1"].Value;

                if (petDataNode["evolve_itemID2"] != null)
                    this.evolve_itemID2 = petDataNode["evolve_itemID2"].Value;

                if (petDataNode["clan_set"] != null)
                    this.clan_set = petDataNode["clan_set"].AsInt;

                if (petDataNode["solid_passive_skill_id"] != null)
                    this.solid_passive_skill_id = petDataNode["solid_passive_skill_id"].Value;

                // Any nonzero is_enemy value marks the character as an enemy.
                this.is_enemy = !(petDataNode["is_enemy"].AsInt == 0);

                // The rarity number also becomes defaultStar. Values 2 to 5 map to R through
                // SSR_Plus, 999 maps to Event, and anything else maps to N: rarity 4 gives SSR and
                // defaultStar 4.
                if (petDataNode["rarity"] != null)
                {
                    this.defaultStar = petDataNode["rarity"].AsInt;
                    switch (petDataNode["rarity"].AsInt)
                    {
                        case 2:
                            this.rarity = Rarity.R;
                            break;
                        case 3:
                            this.rarity = Rarity.SR;
                            break;
                        case 4:
                            this.rarity = Rarity.SSR;
                            break;
                        case 5:
                            this.rarity = Rarity.SSR_Plus;
                            break;
                        case 999:
                            this.rarity = Rarity.Event;
                            break;
                        default:
                            this.rarity = Rarity.N;
                            break;
                    }
                }

                // Only "1" and "2" are recognised; any other type keeps the current collect type,
                // which starts as Summon.
                if (petDataNode["type"] != null)
                {
                    string type = petDataNode["type"].Value;
                    switch (type)
                    {
                        case "1":
                            this.collectType = CollectType.Summon;
                            break;
                        case "2":
                            this.collectType = CollectType.Event;
                            break;
                    }
                }

                if(petDataNode["pvp_might"] != null)
                {
                    this.ability = petDataNode["pvp_might"].AsInt;
                }

                return;
            }
        }

        /// <summary>
        /// A node that is not an array, or an empty one, leaves cgArray as it was; otherwise
        /// cgArray is replaced by the nodes' values in order.
        /// </summary>
        public void ImportEventCgData(JSONNode petEventCgDataNode)
        {
            JSONArray cg_array = petEventCgDataNode.AsArray;
            if (cg_array != null && cg_array.Count > 0)
            {
                this.cgArray = new string[cg_array.Count];
                int index = 0;
                foreach (JSONNode each_node in cg_array)
                {
                    this.cgArray[index] = each_node.Value;
                    index++;
                }
            }
        }

        /// <summary>
        /// Adds spirits_added to starSoul; a node without it changes nothing.
        /// </summary>
        public void AddSpirit(JSONNode node)
        {
            JSONNode spirits_add = node["spirits_added"];
            if (spirits_add != null)
            {
                this.starSoul += spirits_add.AsInt;
            }
        }

        public override string ToString()
        {
            return string.Format("[PetBaseInfo_v2: pet_id={0}, Name={1}, starSoul={2}, is_enemy={3}]", this.pet_id, this.Name, this.starSoul, this.is_enemy);
        }

        /// <summary>
        /// Adds (lv - 1) steps to base, each step being the per-level gap (max - base) / (limit -
        /// 1) raised to growth. With base 100, max 1000, limit 10 and growth 1, level 5 gives 100 +
        /// 4 × 100 = 500 and level 10 gives 1000. Level 1 always gives base, and level limit lands
        /// on max only when growth is 1 or the gap is exactly 1.
        /// </summary>
        public static int CalcAbility(float @base, float max, int lv, float growth, int limit)
        {
            return Mathf.RoundToInt(@base + (lv - 1) * Mathf.Pow((max - @base) / (limit - 1), growth));
        }
    }
}
