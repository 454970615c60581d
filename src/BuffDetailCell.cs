/*
 * Fills one buff-list row from a Status_Buff: a colored description, an optional remaining-time
 * label and an icon loaded by path; Height exposes the row widget's height.
 */
using UnityEngine;
using GameEngine_Pet.Skill;

public class BuffDetailCell : MonoBehaviour
{
    public UIWidget widget;
    public UIWidget back;
    public UILabel DescLabel;
    public UILabel lastTimeLabel;

    public UITexture Icon;
    public ImageFromFile loader;

    public void Set(Status_Buff buff) {

        // Passive buffs are always green; other buffs are green when positive, red when negative
        // and stay white when neither flag is set.
        Color color = Color.white;
        if(buff.isPassive)
            color = new Color32(17, 255, 0, 255);
        else
        {
            if (buff.isPositive)
                color = new Color32(17, 255, 0, 255);
            else if (buff.isNegative)
                color = new Color32(255, 0, 17, 255);
        }

        DescLabel.text = buff.GetDetailDesc();
        DescLabel.color = color;
        DescLabel.height = 20;

        lastTimeLabel.gameObject.SetActive(buff.showRemain);

        if (buff.isPassive && buff.isCountdown == false) {
            lastTimeLabel.text = Localization.Get("buff_passive");
        }
        else {
            lastTimeLabel.text = buff.GetTurnRemain();
        }

        var ic = buff.GetIcon();
        // Without an icon name, the fallback is picked by isPositive alone, so negative and
        // neutral buffs share "s2".
        if (string.IsNullOrEmpty(ic)) {
            ic = buff.isPositive ? "s1" : "s2";
        }
        loader.LoadTex("/buff/icon/" + ic + ".png");
    }

    public int Height
    {
        get
        {
            return widget.height;
        }
    }
}
