/*
 * Cell that shows one skill's name. SetupSkill stores the skill and sets the label, or for a null
 * skill shows "無" and clears the icon.
 */
using GameEngine_Pet.Classes;

public class PetSkillDescriptionCell : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    protected UILabel lb_skillName;
    [UnityEngine.SerializeField]
    protected UI2DSprite skillIcon;

    protected GameEngine_Pet.Classes.SkillInfo skillInfo;
    public GameEngine_Pet.Classes.SkillInfo mySkillInfo
    {
        get { return skillInfo; }
    }

    #region UI Life Cycle

    void Start()
    {

    }

    void Update()
    {

    }

    #endregion

    #region Skill Info Setup

    public void SetupSkill(SkillInfo skill)
    {
        if (skill != null)
        {
            // A null skill leaves the previously stored skillInfo in place, so mySkillInfo can
            // still return an earlier skill.
            skillInfo = skill;
            lb_skillName.text = skill.Name;
        }
        else
        {
            lb_skillName.text = "無";
            skillIcon.sprite2D = null;
        }
    }

    #endregion
}
