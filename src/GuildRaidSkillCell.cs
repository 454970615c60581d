/*
 * Shows one guild raid skill in a list: its icon loaded by buff id, its localized name and
 * filled-in description, and its duration converted from seconds to whole minutes (1800 becomes
 * "30" plus the minute word).
 */
using UnityEngine;

public class GuildRaidSkillCell : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel desriptionLabel;
    public UILabel timeLabel;

    public ImageFromFile skillSprite;

    private GuildRaidSkillSetting _setting;

    public void SetData(GuildRaidSkillSetting setting)
    {
        _setting = setting;
        skillSprite.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(setting.buff_ID));
        nameLabel.text = _setting.name;
        desriptionLabel.text = _setting.GetDescription();

        timeLabel.text = (_setting.duration / 60).ToString() + Localization.Get("minuteLong");
    }
}
