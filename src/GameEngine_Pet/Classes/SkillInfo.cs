/*
 * Builds skill records from SimpleJSON nodes and turns each effect into readable text by filling a
 * type's template. SkillInfo reads a skill node, wraps each entry of its property array in an
 * EffectProperty and hands it to a SkillTypeDescription. That description's ToString fills the
 * "$t", "$m", "$v", "$p", "$r", "$a", "$b" and "$s" tokens of the SkillType template from matching
 * parameter objects. SkillInfo keeps one description per pair-up ID, sorts them by type priority
 * and joins their text into Description. SkillTypeDescription also works as an editor: a type is
 * imported first, then parameters, and its stage is re-checked after each import until Ready, when
 * exportSQLParameterDict yields column/value pairs.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameEngine_Pet.Classes
{
    /// <summary>
    /// Holds one skill's identity, cooldown, optional activation condition and effects. Description
    /// is not computed on read; the add and remove methods rebuild it so it stays in step with
    /// SkillTypeDescriptionList.
    /// </summary>
    public class SkillInfo
    {
        public int ID { get; protected set; }
        public string Name { get; protected set; }
        public string Description { get; protected set; }

        /// <summary>
        /// Cooldown turn count read from the "cd" key; it stays 0 for a skill built by the ID
        /// constructor.
        /// </summary>
        public SecretInt CDTurns = 0;
        /// <summary>
        /// Every entry has a distinct PairupID, which addSkillTypeDescription enforces, and the
        /// list is kept ordered by skillType.Priority. Each add replaces this field with a new
        /// sorted list.
        /// </summary>
        private List<SkillTypeDescription> _skillTypeDescriptionList = new List<SkillTypeDescription>();

        /// <summary>
        /// ConditionLimit, ConditionProperty, ConditionDescription and RoundLimit are set only when
        /// the JSON node carries the matching keys. Otherwise they keep these defaults, and
        /// ConditionProperty stays null.
        /// </summary>
        public SecretInt ConditionLimit = 0;
        public EffectProperty ConditionProperty;
        public string ConditionDescription = string.Empty;
        public SecretInt RoundLimit = 0;

        /// <summary>
        /// Every entry of the JSON property array lands here, including ones whose description was
        /// dropped for a repeated pair-up ID, so this list can be longer than
        /// SkillTypeDescriptionList.
        /// </summary>
        public List<EffectProperty> Properties = new List<EffectProperty>();

        /// <summary>
        /// Returns the live list. Because addSkillTypeDescription swaps in a new list, a reference
        /// taken before an add does not see later additions.
        /// </summary>
        public List<SkillTypeDescription> SkillTypeDescriptionList
        {
            get
            {
                return _skillTypeDescriptionList;
            }
        }

        /// <summary>
        /// Expects skill_id, skill_name, cd and a property array. Each property becomes an
        /// EffectProperty, is offered to addSkillTypeDescription and is always appended to
        /// Properties, whether or not its description was kept.
        /// </summary>
        public SkillInfo(JSONNode dataNode)
        {
            ID = dataNode["skill_id"].AsInt;
            Name = dataNode["skill_name"].Value;
            CDTurns.Value = dataNode["cd"].AsInt;

            foreach (JSONNode prop in dataNode["property"].AsArray)
            {
                EffectProperty eff = new EffectProperty(prop);
                // Types "16" and "22" get their characteristic replaced by a fixed
                // SkillAffectCharacteristic(5), overriding any affect_characteristic from the
                // JSON. The replacement comes before the description is built, so the description
                // sees it. eff.Type must be non-null at this point.
                if (eff.Type.ID == "16" || eff.Type.ID == "22")
                {
                    eff.AffectCharacteristic = new SkillAffectCharacteristic(5);
                }

                // A property whose pair_up_id matches an earlier one adds no second description.
                addSkillTypeDescription(new SkillTypeDescription(eff));
                Properties.Add(eff);
            }

            // The null comparisons skip keys the node does not carry, which leaves the defaults in
            // place.
            if (dataNode["condition_limit"] != null)
            {
                ConditionLimit.Value = dataNode["condition_limit"].AsInt;
            }
            if (dataNode["round_limit"] != null)
            {
                RoundLimit.Value = dataNode["round_limit"].AsInt;
            }
            // When the condition node has no children, no ConditionProperty is built. Otherwise
            // its text is rendered once here and stored; it is not refreshed later.
            if (dataNode["condition"].Count > 0)
            {
                ConditionProperty = new EffectProperty(dataNode["condition"]);
                ConditionDescription = new SkillTypeDescription(ConditionProperty).ToString();
            }
        }

        /// <summary>
        /// Builds a placeholder skill with one EffectProperty of type "999" and no descriptions.
        /// Description is therefore empty and SkillTypeDescriptionList has no entries, while
        /// CDTurns and the condition fields keep their defaults.
        /// </summary>
        public SkillInfo(int ID, string skillName = null)
        {
            this.ID = ID;
            this.Name = skillName;

            Properties.Add(new EffectProperty());
            Properties[0].Type = new SkillType("999");
            Description = string.Empty;
        }


        /// <summary>
        /// Rejects a description whose PairupID is already present. The comparison is by string
        /// value, so two null IDs also count as equal. Otherwise it adds the description, re-sorts
        /// and rebuilds Description. OrderBy is stable, so equal priorities keep insertion order:
        /// types built from a bare ID all have priority 0 and stay in the order they were added.
        /// </summary>
        public void addSkillTypeDescription(SkillTypeDescription inputSkillTypeDescription)
        {
            for (int i = 0; i < _skillTypeDescriptionList.Count; i++)
            {
                if (_skillTypeDescriptionList[i].PairupID == inputSkillTypeDescription.PairupID)
                {
                    return;
                }
            }
            _skillTypeDescriptionList.Add(inputSkillTypeDescription);
            // Sorting reads skillType.Priority, so every entry needs a non-null skillType.
            _skillTypeDescriptionList = _skillTypeDescriptionList.OrderBy(x => x.skillType.Priority).ToList();
            Description = getCurrentDescription();
        }

        /// <summary>
        /// Removal matches by reference, because SkillTypeDescription does not override Equals.
        /// Description is rebuilt even when nothing was removed.
        /// </summary>
        public void removeSkillTypeDescription(SkillTypeDescription inputSkillTypeDescription)
        {
            if (_skillTypeDescriptionList.Contains(inputSkillTypeDescription))
            {
                _skillTypeDescriptionList.Remove(inputSkillTypeDescription);
            }
            Description = getCurrentDescription();
        }

        /// <summary>
        /// Joins each entry's ToString in list order, with "同時" between neighbours: entries
        /// rendering "A", "B" and "C" give "A同時B同時C". An empty list yields an empty string. The
        /// method also writes Description itself while building.
        /// </summary>
        private string getCurrentDescription()
        {
            // Cleared first so each call builds from scratch rather than appending to the previous
            // text.
            Description = string.Empty;
            for (int i = 0; i < _skillTypeDescriptionList.Count; i++)
            {
                string conjunction = i == 0 ? string.Empty : "同時";
                Description += conjunction + _skillTypeDescriptionList[i];
            }
            return Description;
        }

        /// <summary>
        /// Returns only Name, which is null for the ID constructor when no name is passed.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Flat container for one effect row: a type, an optional affect type and up to two slots for
    /// each parameter kind, mirroring the slots of SkillTypeDescription.
    /// </summary>
    public class EffectProperty
    {
        /// <summary>
        /// The value slots start as zero-valued SkillValue objects rather than null.
        /// SkillTypeDescription.checkStage treats a zero value the same as a missing one.
        /// </summary>
        public SkillValue AffectValue1 = new SkillValue(0f);
        public SkillValue AffectValue2 = new SkillValue(0f);

        /// <summary>
        /// SkillInfo compares this to drop repeated descriptions, and it becomes the description's
        /// PairupID.
        /// </summary>
        public string PairUpId = null;
        public SkillType Type = null;
        public SkillAffectType AffectType = null;

        public SkillAffectProperty AffectProperty1 = null;
        public SkillAffectProperty AffectProperty2 = null;

        public SkillAffectRune AffectRune1 = null;
        public SkillAffectRune AffectRune2 = null;

        public SkillAffectCharacteristic AffectCharacteristic = null;

        public SkillAffectPlayerAction AffectPlayerAction = null;

        public SkillAffectAbilityValue AffectAbilityValue1 = null;
        public SkillAffectAbilityValue AffectAbilityValue2 = null;

        public SkillAffectBuff AffectBuff1 = null;
        public SkillAffectBuff AffectBuff2 = null;

        /// <summary>
        /// Leaves every field at its initializer; SkillInfo's placeholder constructor sets Type
        /// afterwards.
        /// </summary>
        public EffectProperty()
        { }

        /// <summary>
        /// Each field is set only when the node's string value for its key is not the literal text
        /// "null"; otherwise the initializer value stays. Type and affect type IDs are kept as
        /// strings, values are parsed with AsFloat, and the other references with AsInt.
        /// </summary>
        public EffectProperty(JSONNode dataNode)
        {
            PairUpId = dataNode["pair_up_id"].Value;

            if (dataNode["skill_type_id"].Value != "null") Type = new SkillType(dataNode["skill_type_id"].Value);
            if (dataNode["affect_type_id"].Value != "null") AffectType = new SkillAffectType(dataNode["affect_type_id"].Value);

            if (dataNode["affect_value_1"].Value != "null") AffectValue1 = new SkillValue(dataNode["affect_value_1"].AsFloat);
            if (dataNode["affect_value_2"].Value != "null") AffectValue2 = new SkillValue(dataNode["affect_value_2"].AsFloat);

            if (dataNode["affect_property1"].Value != "null") AffectProperty1 = new SkillAffectProperty(dataNode["affect_property1"].Value);
            if (dataNode["affect_property2"].Value != "null") AffectProperty2 = new SkillAffectProperty(dataNode["affect_property2"].Value);

            if (dataNode["affect_rune1"].Value != "null") AffectRune1 = new SkillAffectRune(dataNode["affect_rune1"].Value);
            if (dataNode["affect_rune2"].Value != "null") AffectRune2 = new SkillAffectRune(dataNode["affect_rune2"].Value);

            if (dataNode["affect_characteristic"].Value != "null") AffectCharacteristic = new SkillAffectCharacteristic(dataNode["affect_characteristic"].AsInt);

            if (dataNode["affect_player_action"].Value != "null") AffectPlayerAction = new SkillAffectPlayerAction(dataNode["affect_player_action"].AsInt);

            if (dataNode["affect_ability_value1"].Value != "null") AffectAbilityValue1 = new SkillAffectAbilityValue(dataNode["affect_ability_value1"].AsInt);
            if (dataNode["affect_ability_value2"].Value != "null") AffectAbilityValue2 = new SkillAffectAbilityValue(dataNode["affect_ability_value2"].AsInt);

            // Both buff slots are built with the StatusEffect.buff kind; the node carries no
            // separate kind for them.
            if (dataNode["affect_buffs1"].Value != "null") AffectBuff1 = new SkillAffectBuff(dataNode["affect_buffs1"].AsInt, SkillAffectBuff.StatusEffect.buff);
            if (dataNode["affect_buffs2"].Value != "null") AffectBuff2 = new SkillAffectBuff(dataNode["affect_buffs2"].AsInt, SkillAffectBuff.StatusEffect.buff);
        }
    }

    /// <summary>
    /// Type row. Its Description is the template whose "$x" tokens get filled from parameters. The
    /// one-argument constructor leaves Description empty.
    /// </summary>
    public class SkillType : SkillTypeParameter
    {
        /// <summary>
        /// With the one-argument constructor, name also stays null and priority stays 0.
        /// </summary>
        protected string id;
        protected string name;
        protected int priority;
        protected string description = string.Empty;
        protected string icon_url;

        public SkillType(string id)
        {
            this.id = id;
        }

        public SkillType(string id, string name, int priority, string description, string icon_url)
        {
            this.id = id;
            this.name = name;
            this.priority = priority;
            this.description = description;
            this.icon_url = icon_url;
        }

        public string ID
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Sort key for SkillInfo's description list; lower values come first.
        /// </summary>
        public int Priority
        {
            get
            {
                return this.priority;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public override string Description
        {
            get
            {
                return this.description;
            }
        }

        public string IconUrl
        {
            get
            {
                return this.icon_url;
            }
        }


        /// <summary>
        /// Formats as ID, a period and a space, then the name. With a null name, type "16" gives
        /// "16. ".
        /// </summary>
        public override string ToString()
        {
            return string.Empty + this.ID + ". " + this.Name;
        }
    }

    public class SkillTypeDescriptionException : System.Exception
    {
        public SkillTypeDescriptionException() { }
        public SkillTypeDescriptionException(string message) : base(message) { }
        public SkillTypeDescriptionException(string message, System.Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Fills a SkillType template from parameter slots and tracks, through stage, how far the
    /// filling has got. The stages run Need_Skill_Type, then Need_Skill_t when the template holds
    /// "$t" with no affect type, then a parameter stage, then Ready once every counted token has a
    /// usable value. Numbered slots such as p1 and p2 serve the first and second occurrence of a
    /// token.
    /// </summary>
    public class SkillTypeDescription
    {
        public SkillType skillType;
        public SkillAffectType skill_t;
        public SkillAffectCharacteristic skill_m;
        public SkillAffectProperty skill_p1;
        public SkillAffectProperty skill_p2;
        public SkillAffectRune skill_r1;
        public SkillAffectRune skill_r2;
        public SkillValue skill_v1;
        public SkillValue skill_v2;
        public SkillAffectPlayerAction skill_a;
        public SkillAffectAbilityValue skill_b1;
        public SkillAffectAbilityValue skill_b2;
        public SkillAffectBuff skill_s1;
        public SkillAffectBuff skill_s2;

        /// <summary>
        /// Recomputed by checkStage. importParameter reads it before recomputing, so at that moment
        /// it reflects the state left by the previous call.
        /// </summary>
        protected SKILL_DESCRIPTION_STAGE stage;

        /// <summary>
        /// Shared result buffer for WhatParameterNeeded, mapping each token kind to its occurrence
        /// count in the template. Every call clears, refills and returns it by reference, so a
        /// dictionary obtained earlier changes whenever checkStage, Stage, ToString or
        /// importParameter runs again.
        /// </summary>
        protected Dictionary<SKILL_PARAMETER_TYPE, int> dict_missing_parameters = new Dictionary<SKILL_PARAMETER_TYPE, int>();

        /// <summary>
        /// 使用前必須檢查參數是否為null即尚未賦值
        /// </summary>
        public SkillTypeDescription()
        {
            // With no type set, this puts the object in Need_Skill_Type and nulls every slot.
            checkStage();
        }

        /// <summary>
        /// Takes the type and every slot straight from the EffectProperty, including its
        /// zero-valued SkillValue defaults. SkillType and SkillValue are classes, so both objects
        /// share those instances. SqlColumnName is not assigned here, only by importParameter.
        /// </summary>
        public SkillTypeDescription(EffectProperty properties)
        {
            PairupID = properties.PairUpId;
            skillType = properties.Type;

            skill_t = properties.AffectType;
            skill_m = properties.AffectCharacteristic;
            skill_p1 = properties.AffectProperty1;
            skill_p2 = properties.AffectProperty2;
            skill_r1 = properties.AffectRune1;
            skill_r2 = properties.AffectRune2;
            skill_v1 = properties.AffectValue1;
            skill_v2 = properties.AffectValue2;

            skill_a = properties.AffectPlayerAction;

            skill_b1 = properties.AffectAbilityValue1;
            skill_b2 = properties.AffectAbilityValue2;

            skill_s1 = properties.AffectBuff1;
            skill_s2 = properties.AffectBuff2;

            checkStage();
        }

        /// <summary>
        /// Re-runs checkStage on each read, so it also reflects slot changes made by writing the
        /// public fields directly.
        /// </summary>
        public SKILL_DESCRIPTION_STAGE Stage
        {
            get
            {
                checkStage();
                return stage;
            }
        }

        /// <summary>
        /// SkillInfo compares this as a string, and exportSQLParameterDict parses it as an integer.
        /// </summary>
        public string PairupID { get; set; }

        /// <summary>
        /// The template with "$t" replaced by the affect type's description. It is empty when there
        /// is no type, and the raw template when there is no "$t" or skill_t is null. Token
        /// counting runs on this text, so tokens inside the affect type's description are counted
        /// as well.
        /// </summary>
        protected string DescriptionWithSkill_t
        {
            get
            {
                if (skillType == null) return string.Empty;
                if (skillType.Description.Contains("$t"))
                {
                    if (skill_t == null) return skillType.Description;
                    return skillType.Description.Replace("$t", skill_t.Description);
                }
                return skillType.Description;
            }
        }

        /// <summary>
        /// Stage is assigned before WhatParameterNeeded runs, because that method returns an empty
        /// result for Need_Skill_Type and Need_Skill_t. Counts can only be read once a parameter
        /// stage is set.
        /// </summary>
        private void checkStage()
        {
            if (skillType == null)
            {
                stage = SKILL_DESCRIPTION_STAGE.Need_Skill_Type;
                skill_t = null;
                skill_m = null;
                skill_p1 = null;
                skill_p2 = null;
                skill_r1 = null;
                skill_r2 = null;
                skill_v1 = null;
                skill_v2 = null;
                skill_a = null;
                skill_b1 = null;
                skill_b2 = null;
                skill_s1 = null;
                skill_s2 = null;
                return;
            }
            else
            {
                // The presence of "$t" decides the branch: with it, the affect type must be set
                // before any other parameter is counted.
                if (skillType.Description.Contains("$t"))
                {
                    if (skill_t == null) stage = SKILL_DESCRIPTION_STAGE.Need_Skill_t;
                    else stage = SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter;
                }
                else
                {
                    stage = SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t;
                }
            }

            // A template with no tokens yields an empty dictionary, so readyFlag stays true and
            // the stage becomes Ready at once. For example, "Deal $v, then $v" counts Value 2, so
            // skill_v1 and skill_v2 must both be non-null and non-zero.
            if (stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t)
            {
                Dictionary<SKILL_PARAMETER_TYPE, int> dict_missingPatameter = WhatParameterNeeded();
                bool readyFlag = true;
                foreach (var item in dict_missingPatameter)
                {
                    int counter = item.Value;
                    switch (item.Key)
                    {
                        // Characteristic and PlayerAction have one slot each, and that slot is
                        // checked whatever the count.
                        case SKILL_PARAMETER_TYPE.Characteristic:
                            if (skill_m == null)
                            {
                                readyFlag = false;
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.Property:
                            // For two-slot kinds only counts of 1 and 2 are checked. A count of 3
                            // or more matches neither branch and does not hold back Ready.
                            if (counter == 1 && skill_p1 == null)
                            {
                                readyFlag = false;
                            }
                            else if (counter == 2)
                            {
                                if (skill_p1 == null || skill_p2 == null)
                                {
                                    readyFlag = false;
                                }
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.Rune:
                            if (counter == 1 && skill_r1 == null)
                            {
                                readyFlag = false;
                            }
                            else if (counter == 2)
                            {
                                if (skill_r1 == null || skill_r2 == null)
                                {
                                    readyFlag = false;
                                }
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.Value:
                            // A zero value counts as missing, so the zero-valued defaults from
                            // EffectProperty keep the stage below Ready.
                            if (counter == 1)
                            {
                                if (skill_v1 == null) readyFlag = false;
                                else if ((float)skill_v1.Value == 0) readyFlag = false;
                            }
                            else if (counter == 2)
                            {
                                if (skill_v1 == null) readyFlag = false;
                                else if ((float)skill_v1.Value == 0) readyFlag = false;
                                if (skill_v2 == null) readyFlag = false;
                                else if ((float)skill_v2.Value == 0) readyFlag = false;
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.PlayerAction:
                            if (skill_a == null)
                            {
                                readyFlag = false;
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.AbilityValue:
                            if (counter == 1)
                            {
                                if (skill_b1 == null)
                                {
                                    readyFlag = false;
                                }
                            }
                            else if (counter == 2)
                            {
                                if (skill_b1 == null) readyFlag = false;
                                if (skill_b2 == null) readyFlag = false;
                            }
                            break;
                        case SKILL_PARAMETER_TYPE.Buff:
                            if (counter == 1)
                            {
                                if (skill_s1 == null)
                                {
                                    readyFlag = false;
                                }
                            }
                            else if (counter == 2)
                            {
                                if (skill_s1 == null) readyFlag = false;
                                if (skill_s2 == null) readyFlag = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // The stage only rises to Ready here. If any slot is missing, it stays at the
                // parameter stage set above.
                if (readyFlag)
                {
                    stage = SKILL_DESCRIPTION_STAGE.Ready;
                }
            }
        }

        /// <summary>
        /// Sets one slot and re-checks the stage. Needs are read from the stage left by the
        /// previous call, so the order must be Skill_Type first, then Affect_Type when the template
        /// has "$t", then the rest. A parameter offered before its token is counted is silently
        /// ignored. A null parameter always clears its slot. A non-null one is cast to the slot's
        /// type, which throws InvalidCastException on a mismatch, and gets its SqlColumnName
        /// stamped for export.
        /// </summary>
        public void importParameter(SKILL_PARAMETER_IMPORT parameterImportType, object parameter)
        {
            Dictionary<SKILL_PARAMETER_TYPE, int> _dict_parameterNeeded = WhatParameterNeeded();
            if (_dict_parameterNeeded == null) return;

            switch (parameterImportType)
            {
                case SKILL_PARAMETER_IMPORT.Skill_Type:
                    if (parameter == null)
                    {
                        // The checkStage call at the end then also nulls every other slot.
                        skillType = null;
                        stage = SKILL_DESCRIPTION_STAGE.Need_Skill_Type;
                    }
                    else
                    {
                        // Setting a new type keeps the existing slots; checkStage then judges them
                        // against the new template.
                        skillType = (SkillType)parameter;
                        skillType.SqlColumnName = "skill_type_id";
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Affect_Type:
                    if (parameter == null)
                    {
                        skill_t = null;
                    }
                    else
                    {
                        // An affect type is kept only when the template has "$t"; otherwise any
                        // earlier one is dropped. skillType must already be set here.
                        if (skillType.Description.Contains("$t"))
                        {
                            skill_t = (SkillAffectType)parameter;
                            skill_t.SqlColumnName = "affect_type_id";
                            stage = SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter;
                        }
                        else skill_t = null;
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Characteristic:
                    if (parameter == null)
                    {
                        skill_m = null;
                    }
                    else
                    {
                        // Slot 1 of a kind is accepted when the template holds at least one of its
                        // tokens; slot 2 needs at least two.
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Characteristic))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Characteristic] > 0)
                            {
                                skill_m = (SkillAffectCharacteristic)parameter;
                                skill_m.SqlColumnName = "affect_characteristic";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Property1:
                    if (parameter == null)
                    {
                        skill_p1 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Property))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Property] >= 1)
                            {
                                skill_p1 = (SkillAffectProperty)parameter;
                                skill_p1.SqlColumnName = "affect_property1";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Property2:
                    if (parameter == null)
                    {
                        skill_p2 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Property))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Property] >= 2)
                            {
                                // For example, a template with a single "$p" accepts Property1 but
                                // leaves Property2 unchanged.
                                skill_p2 = (SkillAffectProperty)parameter;
                                skill_p2.SqlColumnName = "affect_property2";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Rune1:
                    if (parameter == null)
                    {
                        skill_r1 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Rune))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Rune] >= 1)
                            {
                                skill_r1 = (SkillAffectRune)parameter;
                                skill_r1.SqlColumnName = "affect_rune1";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Rune2:
                    if (parameter == null)
                    {
                        skill_r2 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Rune))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Rune] >= 2)
                            {
                                skill_r2 = (SkillAffectRune)parameter;
                                skill_r2.SqlColumnName = "affect_rune2";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Value1:
                    if (parameter == null)
                    {
                        skill_v1 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Value))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Value] >= 1)
                            {
                                skill_v1 = (SkillValue)parameter;
                                skill_v1.SqlColumnName = "affect_value_1";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Value2:
                    if (parameter == null)
                    {
                        skill_v2 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Value))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Value] >= 2)
                            {
                                skill_v2 = (SkillValue)parameter;
                                skill_v2.SqlColumnName = "affect_value_2";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.PlayerAction:
                    if (parameter == null)
                    {
                        skill_a = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.PlayerAction))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.PlayerAction] > 0)
                            {
                                skill_a = (SkillAffectPlayerAction)parameter;
                                skill_a.SqlColumnName = "affect_player_action";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.AbilityValue1:
                    if (parameter == null)
                    {
                        skill_b1 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.AbilityValue))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.AbilityValue] >= 1)
                            {
                                skill_b1 = (SkillAffectAbilityValue)parameter;
                                skill_b1.SqlColumnName = "affect_ability_value1";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.AbilityValue2:
                    if (parameter == null)
                    {
                        skill_b2 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.AbilityValue))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.AbilityValue] >= 2)
                            {
                                skill_b2 = (SkillAffectAbilityValue)parameter;
                                skill_b2.SqlColumnName = "affect_ability_value2";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Buff1:
                    if (parameter == null)
                    {
                        skill_s1 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Buff))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Buff] >= 1)
                            {
                                skill_s1 = (SkillAffectBuff)parameter;
                                skill_s1.SqlColumnName = "affect_buffs1";
                            }
                    }
                    break;

                case SKILL_PARAMETER_IMPORT.Buff2:
                    if (parameter == null)
                    {
                        skill_s2 = null;
                    }
                    else
                    {
                        if (_dict_parameterNeeded.ContainsKey(SKILL_PARAMETER_TYPE.Buff))
                            if (_dict_parameterNeeded[SKILL_PARAMETER_TYPE.Buff] >= 2)
                            {
                                skill_s2 = (SkillAffectBuff)parameter;
                                skill_s2.SqlColumnName = "affect_buffs2";
                            }
                    }
                    break;

                default:
                    break;
            }
            // Re-evaluates the stage against the new slots, so Stage, ToString and
            // exportSQLParameterDict see the change.
            checkStage();
            analyzeDescription();
        }

        protected void analyzeDescription()
        {

        }

        /// <summary>
        /// Adds this kind's token count to the shared dictionary, but only in the stages where the
        /// template is usable. Dictionary.Add throws on a repeated key; WhatParameterNeeded avoids
        /// that by clearing first and asking for each kind once.
        /// </summary>
        protected void checkParameterNeeded(SKILL_PARAMETER_TYPE parameType)
        {
            if (stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t || stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Ready)
            {
                string splitChar = string.Empty;
                switch (parameType)
                {
                    case SKILL_PARAMETER_TYPE.Characteristic:
                        splitChar = "$m";
                        break;
                    case SKILL_PARAMETER_TYPE.Property:
                        splitChar = "$p";
                        break;
                    case SKILL_PARAMETER_TYPE.Rune:
                        splitChar = "$r";
                        break;
                    case SKILL_PARAMETER_TYPE.Value:
                        splitChar = "$v";
                        break;
                    case SKILL_PARAMETER_TYPE.PlayerAction:
                        splitChar = "$a";
                        break;
                    case SKILL_PARAMETER_TYPE.AbilityValue:
                        splitChar = "$b";
                        break;
                    case SKILL_PARAMETER_TYPE.Buff:
                        splitChar = "$s";
                        break;
                    default:
                        return;
                }
                // Counts come from the "$t"-expanded template; for example, "Heal $v and $v" gives
                // Value 2.
                if (DescriptionWithSkill_t.Contains(splitChar))
                {
                    int[] parameLocations = indexsOfString(splitChar, DescriptionWithSkill_t);
                    int counter = parameLocations.Length;
                    if (counter > 0)
                    {
                        dict_missing_parameters.Add(parameType, counter);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds and returns the shared dictionary. It is empty while a type or a required
        /// affect type is missing; otherwise it has one entry per token kind present, with its
        /// count. A kind whose token is absent gets no entry at all rather than a zero.
        /// </summary>
        public Dictionary<SKILL_PARAMETER_TYPE, int> WhatParameterNeeded()
        {
            dict_missing_parameters.Clear();

            if (stage == SKILL_DESCRIPTION_STAGE.Need_Skill_Type || stage == SKILL_DESCRIPTION_STAGE.Need_Skill_t)
            {
                return dict_missing_parameters; //return empty Dictionary
            }

            if (stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t || stage == SKILL_DESCRIPTION_STAGE.Ready)
            {
                // checkParameter
                //    Characteristic Property Rune Value PlayerAction AbilityValue Buff
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Value);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Property);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Rune);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Characteristic);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.PlayerAction);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.AbilityValue);
                checkParameterNeeded(SKILL_PARAMETER_TYPE.Buff);
            }

            return dict_missing_parameters;
        }

        /// <summary>
        /// Splitting on the token gives one more piece than there are occurrences, so the array
        /// length is the occurrence count. Each element is the length of the piece before an
        /// occurrence, not an absolute index: "a$vbb$vc" split on "$v" gives "a", "bb" and "c", so
        /// the result is 1, 2. Callers use only the length.
        /// </summary>
        private int[] indexsOfString(string parameter, string targetString)
        {
            List<int> indexList = new List<int>();
            string[] splitString = targetString.Split(new string[] { parameter }, System.StringSplitOptions.None);
            for (int i = 0; i < splitString.Length - 1; i++)
            {
                indexList.Add(splitString[i].Length);
            }
            return indexList.ToArray();
        }

        /// <summary>
        /// Renders text for the current stage. Need_Skill_Type gives an empty string and
        /// Need_Skill_t the raw template with tokens left in. The parameter stages give the
        /// template filled as far as the slots allow, so a partly built description still renders.
        /// </summary>
        public override string ToString()
        {
            checkStage();
            if (stage == SKILL_DESCRIPTION_STAGE.None) return string.Empty;

            if (stage == SKILL_DESCRIPTION_STAGE.Need_Skill_t)
            {
                return skillType.Description;
            }

            if (stage == SKILL_DESCRIPTION_STAGE.Need_Parameter_With_NO_Skill_t || stage == SKILL_DESCRIPTION_STAGE.Skill_t_Need_Other_Parameter || stage == SKILL_DESCRIPTION_STAGE.Ready)
            {
                string description = DescriptionWithSkill_t;

                // Counts are taken before any substitution, so text inserted by an earlier pass is
                // not counted for later passes.
                var missingParameters = WhatParameterNeeded();

                // Kinds are filled in the fixed order $m, $v, $p, $r, $a, $b, $s, and each pass
                // works on the previous pass's output.
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.Characteristic, 
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_m }, 
                                                        "$m");
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.Value,
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_v1, skill_v2 }, 
                                                        "$v");
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.Property,
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_p1, skill_p2 }, 
                                                        "$p");
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.Rune,
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_r1, skill_r2 }, 
                                                        "$r");
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.PlayerAction,
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_a }, 
                                                        "$a");
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.AbilityValue,
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_b1, skill_b2 }, 
                                                        "$b");
                description = getDescriptionByParameter(description, 
                                                        SKILL_PARAMETER_TYPE.Buff, 
                                                        missingParameters, 
                                                        new SkillTypeParameter[] { skill_s1, skill_s2 }, 
                                                        "$s");
                return description;
            }

            return string.Empty;
        }

        /// <summary>
        /// With a count of 1, every occurrence is replaced by slot 0's description, or left as is
        /// when slot 0 is null. With a count from 2 up to the number of slots, the text is split on
        /// the token and rebuilt with slot i's description between piece i and piece i+1, or the
        /// token itself when that slot is null. A count above the slot count leaves the text
        /// untouched. For example, "Deal $v then $v" with slots describing as "X" and "Y" gives
        /// "Deal X then Y".
        /// </summary>
        private string getDescriptionByParameter(string currentDescription, SKILL_PARAMETER_TYPE parameType, Dictionary<SKILL_PARAMETER_TYPE, int> dict_parameters, SkillTypeParameter[] parameters, string splitPatame)
        {
            string resultDecription = currentDescription;
            if (dict_parameters.ContainsKey(parameType) && dict_parameters[parameType] <= parameters.Length && dict_parameters[parameType] > 0)
            {
                if (dict_parameters[parameType] == 1)
                {
                    if (parameters[0] != null) resultDecription = resultDecription.Replace(splitPatame, parameters[0].Description);
                }
                else if (dict_parameters[parameType] >= 2)
                {
                    // Count occurrences split the text into count+1 pieces, so index i+1 stays in
                    // range.
                    string[] descriptionPieceArray = resultDecription.Split(new string[] { splitPatame }, System.StringSplitOptions.None);

                    string concatDescription = descriptionPieceArray[0];
                    for (int i = 0; i < dict_parameters[parameType]; i++)
                    {
                        concatDescription += (parameters[i] == null ? splitPatame : parameters[i].Description) + descriptionPieceArray[i + 1];
                    }

                    resultDecription = concatDescription;
                }
            }
            return resultDecription;
        }

        /// <summary>
        /// Returns null unless the re-checked stage is Ready. Otherwise it adds one entry per
        /// non-null slot, keyed by SqlColumnName, with the ID for reference slots and the value's
        /// text for value slots. Keys come only from importParameter, so each filled slot needs a
        /// column name set there that differs from the others; Dictionary.Add throws on a null or
        /// repeated key.
        /// </summary>
        public Dictionary<string, string> exportSQLParameterDict()
        {
            if (this.Stage == Classes.SKILL_DESCRIPTION_STAGE.Ready)
            {
                Dictionary<string, string> resultDict = new Dictionary<string, string>();
                // PairupID must parse as an integer, because int.Parse throws otherwise.
                // pair_up_id is exported only when the parsed value is above zero.
                if (int.Parse(this.PairupID) > 0) resultDict.Add("pair_up_id", this.PairupID);
                if (this.skillType != null) resultDict.Add(this.skillType.SqlColumnName, this.skillType.ID + "");
                if (this.skill_t != null) resultDict.Add(this.skill_t.SqlColumnName, this.skill_t.ID + "");
                if (this.skill_m != null) resultDict.Add(this.skill_m.SqlColumnName, this.skill_m.ID + "");
                if (this.skill_p1 != null) resultDict.Add(this.skill_p1.SqlColumnName, this.skill_p1.ID + "");
                if (this.skill_p2 != null) resultDict.Add(this.skill_p2.SqlColumnName, this.skill_p2.ID + "");
                if (this.skill_r1 != null) resultDict.Add(this.skill_r1.SqlColumnName, this.skill_r1.ID + "");
                if (this.skill_r2 != null) resultDict.Add(this.skill_r2.SqlColumnName, this.skill_r2.ID + "");
                if (this.skill_v1 != null) resultDict.Add(this.skill_v1.SqlColumnName, this.skill_v1.Value + "");
                if (this.skill_v2 != null) resultDict.Add(this.skill_v2.SqlColumnName, this.skill_v2.Value + "");
                if (this.skill_a != null) resultDict.Add(this.skill_a.SqlColumnName, this.skill_a.ID + "");
                if (this.skill_b1 != null) resultDict.Add(this.skill_b1.SqlColumnName, this.skill_b1.ID + "");
                if (this.skill_b2 != null) resultDict.Add(this.skill_b2.SqlColumnName, this.skill_b2.ID + "");
                if (this.skill_s1 != null) resultDict.Add(this.skill_s1.SqlColumnName, this.skill_s1.ID + "");
                if (this.skill_s2 != null) resultDict.Add(this.skill_s2.SqlColumnName, this.skill_s2.ID + "");

                return resultDict;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Base of every fillable parameter, including SkillType. Description is the text substituted
    /// for its token, and SqlColumnName is the export key stamped by importParameter.
    /// </summary>
    public abstract class SkillTypeParameter
    {
        public abstract string Description { get; }
        public string SqlColumnName { get; set; }
    }

    /// <summary>
    /// Value parameter whose Description is the string form of Value; checkStage treats a zero
    /// Value as unset. Only the constructor or a subclass can set Value.
    /// </summary>
    public class SkillValue : SkillTypeParameter
    {
        public SkillValue(float value)
        {
            Value = value;
        }

        public SecretFloat Value { get; protected set; }

        public override string Description
        {
            get
            {
                return Value.ToString();
            }
        }
    }
}
