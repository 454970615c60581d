/*
 * Fills one page of a skill detail view for a single star level, given either a god's data or a
 * pet's data. Each overload creates its icon prefab once, then sets the star count to index and
 * loads skills at skill level index - 1 through PetSerializedData_v2.SkillFromFile. The two
 * SkillElement children are shown only when the matching skill exists. The god path also fills
 * rune cost labels from server base info. The pet path marks a cooldown in green when it is lower
 * than at the previous level. It uses the owned pet's data when there is any; otherwise it falls
 * back on base info and config entries looked up by petId.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;

public class SkillDetail : MonoBehaviour
{
    /// <summary>
    /// Star level shown by this page, starting at 1; the skill level read from file is always one
    /// less.
    /// </summary>
    public int index;
	public SkillElement skillElement1;
	public SkillElement skillElement2;
    /// <summary>
    /// Created on first use and then reused; the god overload uses only _godIcon and the pet
    /// overload uses only _petIcon.
    /// </summary>
    private GodIcon _godIcon;
    private PetIconController_v2 _petIcon;

    /// <summary>
    /// Rune cost labels, written only by the god overload.
    /// </summary>
    public UILabel needR;
    public UILabel needB;
    public UILabel needG;
    public UILabel needY;

    public void SetSkillData (GodSerializedData godData, int index)
    {
        this.index = index;
        
        // Created only once, so repeated calls while paging do not stack extra icons under this
        // object.
        if (_godIcon == null)
        {
            _godIcon = (Instantiate (Resources.Load ("Prefabs/Common/GodIconPrefab")) as GameObject).GetComponent<GodIcon> ();
            _godIcon.transform.parent = transform;
            _godIcon.transform.localPosition = new Vector3 (0f, 270f, 0f);
            _godIcon.transform.localScale = Vector3.one;
            
            Utility.AddRenderOrder (_godIcon.gameObject, 240);
        }
        
        _godIcon.SetGodIcon(godData,true,1);
        _godIcon.SetStar (index);
        
        skillElement1.gameObject.SetActive(godData.ActiveSkills.Count > 0);
        var JsonNodeObj = MainGameController.RunningGame.SkillSetting ["skill_base_info"];

        GodBaseInfo globalPetData = null;
        if (ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey (godData.pet_id))
        {
            globalPetData = ServerSettingManager.Instance.dict_AllGodBaseInfo [godData.pet_id];
        }

        // skillConsum is keyed by skill level, so index 3 looks up key 2. With no entry, the first
        // property ID picks which label shows 100: ID 2 gives B = 100 and the others 0. When there
        // is no base info at all, the labels keep their text from the previous call.
        if (globalPetData != null && globalPetData.skillConsum.ContainsKey(index - 1))
        {
            var consume = globalPetData.skillConsum[index - 1];
            needR.text = consume.runeR.ToString();
            needB.text = consume.runeB.ToString();
            needG.text = consume.runeG.ToString();
            needY.text = consume.runeY.ToString();
        }
        else if (globalPetData != null && globalPetData.PropertyList.Count > 0)
        {
            int elementType = globalPetData.PropertyList[0].ID;
            needR.text = elementType == 1 ? "100" : "0";
            needB.text = elementType == 2 ? "100" : "0";
            needG.text = elementType == 3 ? "100" : "0";
            needY.text = elementType == 4 ? "100" : "0";
        }
        
        skillElement1.gameObject.SetActive(godData.ActiveSkills.Count > 0);
        if (godData.ActiveSkills.Count > 0)
        {
            int skillID = godData.ActiveSkills [0].SkillID;
            int skillLv = index - 1;
            // Skill data for skill level index - 1, read for the first active skill only.
            JSONNode skillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv);
            Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode, index-1);
			skillElement1.SetupSkillElement(skillInfo,null, true, false);
        }
        
        skillElement2.gameObject.SetActive(godData.PassiveSkill != null);
        if (godData.PassiveSkill != null)
        {
            int skillID = godData.PassiveSkill.SkillID;
            int skillLv = index - 1;
            JSONNode skillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv);
            Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode, index-1);
            // Marking the skill passive makes SkillElement hide the cooldown header and skip the
            // cooldown text.
            skillInfo.PetSkillType = Skill.SkillType.Passive;
			skillElement2.SetupSkillElement(skillInfo,null, false);
        }
    }

    /// <summary>
    /// Pet overload: petData may be null, in which case the pet is described from base info found
    /// by petId.
    /// </summary>
    public void SetSkillData (PetSerializedData_v2 petData, int index, string petId)
    {
        this.index = index;

        if (_petIcon == null)
        {
            _petIcon = (Instantiate (Resources.Load ("Prefabs/Common/PetIconPrefab")) as GameObject).GetComponent<PetIconController_v2> ();
            _petIcon.transform.parent = transform;
            _petIcon.transform.localPosition = new Vector3 (0f, 270f, 0f);
            _petIcon.transform.localScale = Vector3.one;

            Utility.AddRenderOrder (_petIcon.gameObject, 240);
        }

        if (petData != null)
        {
            _petIcon.setupIcon(petData, PetIconController_v2.Mode.PetDetailIcon, false, true);
            _petIcon.createStar(index);

            var JsonNodeObj = MainGameController.RunningGame.SkillSetting ["skill_base_info"];

			skillElement1.gameObject.SetActive(petData.ActiveSkills.Count > 0);
			if (petData.ActiveSkills.Count > 0)
			{
				int skillID = petData.ActiveSkills[0].SkillID;
				int skillLv = index - 1;
                JSONNode skillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv);
                Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode, index - 1);

                // At skill level 0 lastCD equals currentCD, so it is never green. For example, cd
                // 5 at level 2 against cd 6 at level 1 turns green.
                int currentCD = skillNode["cd"].AsInt;
                int lastCD = currentCD;
                if (skillLv > 0){
                    JSONNode lastskillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv-1);
                    lastCD = lastskillNode["cd"].AsInt;
                }
                
                skillElement1.SetupSkillElement(skillInfo, Localization.Get("normalActiveSkill"), false, currentCD < lastCD);
			}
			
			// Here the second element shows the pet's PvP skill, not a passive skill.
			skillElement2.gameObject.SetActive(petData.PvpSkills.Count > 0);
			if (petData.PvpSkills.Count > 0)
			{
				int skillID = petData.PvpSkills[0].SkillID;
				int skillLv = index - 1;
                JSONNode skillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv);
                Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode, index - 1);
               
                int currentCD = skillNode["cd"].AsInt;
                int lastCD = currentCD;
                if (skillLv > 0){
                    JSONNode lastskillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv-1);
                    lastCD = lastskillNode["cd"].AsInt;
                }
                skillElement2.SetupSkillElement(skillInfo, Localization.Get("pvpSkill"), false, currentCD < lastCD);
			}
        }
        else
        {
            // Without owned data, petId must be a key of dict_AllPetBaseInfo for the icon and the
            // skill lookups.
            CharacterBaseInfo_v2 globalPetData = ServerSettingManager.Instance.dict_AllPetBaseInfo [petId];
            _petIcon.setupIcon (globalPetData, PetIconController_v2.Mode.PetDetailIcon, false, true);
            _petIcon.createStar (index);

            List<string> normalActiveSkill = new List<string> ();
            List<string> pvpActiveSkill = new List<string> ();
            // The pet_setting config holds three sections; each maps a pet id to a skill_id and a
            // pvp_skill_id.
            var petSetting = Config.CurrentSetting [ConfigKey.kPetSetting] ["pet_setting"];
            var JsonNodeObj = MainGameController.RunningGame.SkillSetting ["skill_base_info"];

            if (JsonNodeObj != null)
            {
                foreach (string activeSkillType in new string[] { "pet_active_skill", "pet_passive_skill", "pet_passive_skill2" })
                {
                    var activeSkill = petSetting [activeSkillType];
                    // Entries that are missing, or whose value is the literal string "null", are
                    // skipped.
                    if (activeSkill != null && activeSkill [petId] != null && !activeSkill [petId].Value.Equals ("null"))
                    {
                        // An id is kept only if skill_base_info has it; sections are read in array
                        // order, so the first id found is the one displayed.
                        if (JsonNodeObj [activeSkill [petId] ["skill_id"].Value] != null)
                        {
                            normalActiveSkill.AddUnqiue (activeSkill [petId] ["skill_id"].Value);
                        }

                        if (JsonNodeObj [activeSkill [petId] ["pvp_skill_id"].Value] != null)
                        {
                            pvpActiveSkill.AddUnqiue (activeSkill [petId] ["pvp_skill_id"].Value);
                        }
                    }
                }
            }
			skillElement1.gameObject.SetActive(normalActiveSkill.Count > 0);
			if (normalActiveSkill.Count > 0)
			{
				// int.Parse throws a FormatException if the stored id is not numeric.
				int skillID = int.Parse(normalActiveSkill[0]);
				int skillLv = index - 1;
                JSONNode skillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv);
                Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode, index - 1);

                int currentCD = skillNode["cd"].AsInt;
                int lastCD = currentCD;
                if (skillLv > 0){
                    JSONNode lastskillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv-1);
                    lastCD = lastskillNode["cd"].AsInt;
                }
                skillElement1.SetupSkillElement(skillInfo, Localization.Get("normalActiveSkill"), false, currentCD < lastCD);
			}
			
			skillElement2.gameObject.SetActive(pvpActiveSkill.Count > 0);
			if (pvpActiveSkill.Count > 0)
			{
                int skillID = int.Parse(pvpActiveSkill[0]);
                int skillLv = index - 1;
                JSONNode skillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv);
                Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode, index - 1);

                int currentCD = skillNode["cd"].AsInt;
                int lastCD = currentCD;
                if (skillLv > 0){
                    JSONNode lastskillNode = PetSerializedData_v2.SkillFromFile(skillID,skillLv-1);
                    lastCD = lastskillNode["cd"].AsInt;
                }
                skillElement2.SetupSkillElement(skillInfo, Localization.Get("pvpSkill"), false, currentCD < lastCD);    
			}
        }
    }
}
