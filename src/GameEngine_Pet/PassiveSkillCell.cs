using UnityEngine;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet
{
    /// <summary>
    /// One passive skill slot of the awaken panel: the skill's name and description, and the
    /// button that rerolls the slot (hidden for the fixed skill in slot 0).
    /// </summary>
    public class PassiveSkillCell : MonoBehaviour
    {
        public UILabel NameLabel;
        public UILabel DescriptionLabel;
        public UIButton RefreshBtn;

        public void ImportSkillInfo(SkillInfo_v2 skill, string petSerialId, int slotIndex)
        {
            NameLabel.text = skill.Name;
            DescriptionLabel.text = skill.Description;
        }
    }
}
