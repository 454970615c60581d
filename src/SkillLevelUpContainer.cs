/*
 * Fills a skill level-up panel with the skill's name, its previous and new level, description and
 * icon, plus either a pet cooldown comparison or a god rune cost. SetPetData and SetGodData both
 * call SetData for the shared labels and then switch on the petCd or godCd group. For gods the
 * level comes from the star Id, and rune costs read from the server's god info are colored against
 * the previous level's cost. ShowSkillAllLevel forwards to an optional callback.
 */
using System;
using UnityEngine;
using GameEngine_Pet;

public class SkillLevelUpContainer : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel nameLabel;
    public UILabel beforeLevelLabel;
    public UILabel currentLevelLabel;
    public UIWidget descArea;
    public UILabel descriptionLabel;
    public GameObject petCd;
    public UILabel cdLast;
    public UILabel cdNext;
    public GameObject godCd;
    public UILabel needR;
    public UILabel needB;
    public UILabel needG;
    public UILabel needY;
    public UITexture skillIcon;

    public Action showAkillAllLevel;

    /// <summary>
    /// Shows currentLv minus one as the level before, so currentLv 3 reads 2 and then 3.
    /// </summary>
    public void SetData(int currentLv, GameEngine_Pet.Skill.SkillInfo_v2 skill, string title)
    {
        this.titleLabel.text = title;
        this.nameLabel.text = skill.Name;
        this.beforeLevelLabel.text = (currentLv - 1).ToString();
        this.currentLevelLabel.text = currentLv.ToString();
        this.descriptionLabel.text = skill.Description;
        this.skillIcon.mainTexture = AssetsManager.CreateSkillIconTextureWithIconId(skill.IconId);
    }

    public void SetPetData(int currentLv, GameEngine_Pet.Skill.SkillInfo_v2 oldSkill, GameEngine_Pet.Skill.SkillInfo_v2 skill, string title)
    {
        this.SetData(currentLv, skill, title);

        if (this.petCd != null) {
            this.petCd.SetActive(true);
        }

        if (this.godCd != null) {
            this.godCd.SetActive(false);
        }
        this.cdLast.text = oldSkill.cdMax.ToString();
        this.cdNext.text = skill.cdMax.ToString();
        // The new cooldown is hidden when it equals the old one; old 5 with new 4 shows both
        // labels.
        this.cdNext.gameObject.SetActive(!(oldSkill.cdMax.Value == skill.cdMax.Value));
        if (skill.PetSkillType == global::GameEngine_Pet.Skill.SkillType.Passive)
        {
            this.descArea.transform.localPosition = new Vector3(37f, -43f);
            this.descArea.width = 430;
            this.descArea.height = 100;
        }
    }

    public void SetGodData(GodSerializedData godData, 
                    GameEngine_Pet.Skill.SkillInfo_v2 oldSkill, 
                    GameEngine_Pet.Skill.SkillInfo_v2 skill,
                    string title)
    {
        // Star Id 2 gives level 3, shown as 2 and then 3.
        var currentLv = godData.starData.Id + 1;
        this.SetData(currentLv, skill, title);

        if (this.petCd != null)
        {
            this.petCd.SetActive(false);
        }

        if (this.godCd != null)
        {
            this.godCd.SetActive(skill.PetSkillType == global::GameEngine_Pet.Skill.SkillType.Active);
        }
        // activeInHierarchy is also false when a parent of godCd is inactive, and the rune block
        // is then skipped.
        if (this.godCd != null && this.godCd.activeInHierarchy)
        {
            GameEngine_Pet.GodBaseInfo godInfo = null;
            if (ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(godData.pet_id))
            {
                godInfo = ServerSettingManager.Instance.dict_AllGodBaseInfo[godData.pet_id];
            }
            Color positiveColor = new Color32(30, 255, 0, 255);
            Color defualtColor = new Color32(255, 252, 220, 255);
            // Level 3 reads its cost at key 2 and the previous cost at key 1; a missing previous
            // entry counts as 0 runes.
            if (godInfo != null && godInfo.skillConsum.ContainsKey(currentLv - 1))
            {
                GodBaseInfo.SkillConsum beforeLvConsum = godInfo.skillConsum.ContainsKey(currentLv - 2) == true ? godInfo.skillConsum[currentLv - 2] : null;
                int beforeR = beforeLvConsum == null ? 0 : beforeLvConsum.runeR.Value;
                int beforeB = beforeLvConsum == null ? 0 : beforeLvConsum.runeB.Value;
                int beforeG = beforeLvConsum == null ? 0 : beforeLvConsum.runeG.Value;
                int beforeY = beforeLvConsum == null ? 0 : beforeLvConsum.runeY.Value;
                var consume = godInfo.skillConsum[currentLv - 1];
                needR.text = consume.runeR.ToString();
                needB.text = consume.runeB.ToString();
                needG.text = consume.runeG.ToString();
                needY.text = consume.runeY.ToString();

                // Red when the previous cost is lower than the new one, positiveColor when it is
                // higher, the default when equal; before 10 and new 15 gives red.
                Func<int, int, Color> CompareColor = (x, y) =>
                {
                    switch (x.CompareTo(y))
                    {
                        case -1:
                            return Color.red;
                        case 1:
                            return positiveColor;
                    }
                    return defualtColor;
                };
                needR.color = CompareColor(beforeR, (int)consume.runeR);
                needB.color = CompareColor(beforeB, (int)consume.runeB);
                needG.color = CompareColor(beforeG, (int)consume.runeG);
                needY.color = CompareColor(beforeY, (int)consume.runeY);
            }
            else if (godInfo != null && godInfo.PropertyList.Count > 0)
            {
                var propDesignatedId = godInfo.PropertyList[0].ID;
                needR.text = propDesignatedId == 1 ? "100" : "0";
                needB.text = propDesignatedId == 2 ? "100" : "0";
                needG.text = propDesignatedId == 3 ? "100" : "0";
                needY.text = propDesignatedId == 4 ? "100" : "0";
                needR.color = defualtColor;
                needB.color = defualtColor;
                needG.color = defualtColor;
                needY.color = defualtColor;
            }
        }

        // Passive god skills get a taller description area than passive pet skills: 122 high at y
        // -32, against 100 high at y -43.
        if (skill.PetSkillType == global::GameEngine_Pet.Skill.SkillType.Passive)
        {
            this.descArea.transform.localPosition = new Vector3(37f, -32f);
            this.descArea.width = 430;
            this.descArea.height = 122;
        }
    }

    /// <summary>
    /// Does nothing when no callback has been set.
    /// </summary>
    public void ShowSkillAllLevel()
    {
        if (showAkillAllLevel != null)
        {
            showAkillAllLevel();
        }
    }
}
