/*
 * Shows one skill: its icon, name, type title, level, trimmed description, and either a cooldown
 * or a requirement row. SetupSkillElement clears the element first and then fills it from a
 * SkillInfo_v2. isSkillConsum switches between the cooldown label and the requirement value label,
 * and the cooldown header appears only for active skills. cdGreen colours the cooldown text.
 */
using System;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using UnityEngine;

public class SkillElement : MonoBehaviour
{
    [SerializeField]
    protected PetSkillIcon m_SkillIcon = null;
    
    [SerializeField]
    protected UILabel m_LabelSkillName = null;
    
    [SerializeField]
    protected UILabel m_LabelSkillType = null;
    
    [SerializeField]
    protected UILabel m_LabelSkillDescription = null;

	public UILabel skillLevelLabel;
    public UILabel skillCDReduceType;
    public UILabel skillCDReduceValueLabel;
    public UILabel skillCDLabel;
    
    /// <summary>
    /// Optional callback, called only by ShowSkillAllLevelDetail when it is set.
    /// </summary>
    public Action showAllLevelSkillDetail;
    public UIScrollView scrollView;
    
    void Start ()
    {
    }

    void Update ()
    {
    }
    
    public void SetupSkillElement(Skill.SkillInfo_v2 skillInfo, string title = null,  bool isSkillConsum = false, bool cdGreen = false)
    {
        ClearList ();
        
        m_SkillIcon.SetupIcon (skillInfo.IconId, skillInfo.lv);
         
        bool isAcitveSkill = skillInfo.PetSkillType == Skill.SkillType.Active;
        // With no title given, the type label falls back on the name of the skill type.
        if (title == null)
        {
            m_LabelSkillType.text = Converter.GetSkillTypeName (skillInfo.PetSkillType);
        }
        else
        {
            m_LabelSkillType.text = title;
        }
        
        // isSkillConsum shows the requirement value label instead of the cooldown label and
        // switches the header key from "pet_cooldown" to "godRequire".
        skillCDReduceValueLabel.gameObject.SetActive(isSkillConsum);
        skillCDLabel.gameObject.SetActive(!isSkillConsum);

        if (isSkillConsum)
        {
            skillCDReduceType.Set ("godRequire");
        }else
        {
            skillCDReduceType.Set ("pet_cooldown");
        }

		skillLevelLabel.text = skillInfo.lv.ToString();
        // The header and cooldown text are set only for active skills; for passive skills the
        // cooldown label keeps its earlier text.
        skillCDReduceType.gameObject.SetActive(isAcitveSkill);
        if (isAcitveSkill)
        {
            m_LabelSkillName.text = skillInfo.Name;
            m_LabelSkillDescription.text = skillInfo.Description.Trim ();
            skillCDLabel.text = skillInfo.cd.ToString ();
        } else
        {
            m_LabelSkillName.text = skillInfo.Name;
            m_LabelSkillDescription.text = skillInfo.Description.Trim ();
        }
        
        // Resets the scroll so a long description starts at the top.
        scrollView.ResetPosition ();
        scrollView.verticalScrollBar.value = 0f;

        // Green when the cooldown dropped from the previous level, brown otherwise.
        skillCDLabel.color = cdGreen ? new Color32 (9, 124, 37, 255) : new Color32 (101, 48, 3, 255);
    }

    public void ClearList ()
    {
        m_SkillIcon.SetupIcon (string.Empty, 0);
        
        m_LabelSkillName.text = string.Empty;
        
        m_LabelSkillType.text = string.Empty;
        
        m_LabelSkillDescription.text = string.Empty;
    }
    
    public void ShowSkillAllLevelDetail ()
    {
        if (showAllLevelSkillDetail != null)
        {
            showAllLevelSkillDetail ();
        }
    }
}
