/*
 * Shows a guild raid skill icon with a time string, loading the image from the skill id. The first
 * SetData hides the layer label, while the second writes a layer count into it.
 */
using UnityEngine;

public class GuildRaidSkillIcon : MonoBehaviour
{
    public string id;

    public ImageFromFile icon;

    public UILabel layerLabel;
    public UILabel timeLabel;

    public void SetData(string id, string timeStr)
    {
        this.id = id;
        layerLabel.gameObject.SetActive(false);
        timeLabel.text = timeStr;
        icon.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(id));
    }

    public void SetData(string id,int layer, string timeStr)
    {
        this.id = id;
        layerLabel.text = layer.ToString();
        timeLabel.text = timeStr;
        icon.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(id));
    }
}
