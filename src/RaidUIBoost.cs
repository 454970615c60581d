/*
 * Shows the details of the guild raid boost skill and activates it. Set fills the panel from the
 * server skill settings and enables the button only when mode allows another boost. Confirm starts
 * one Call coroutine, which waits for the socket reply, applies the buff through RaidUI, marks the
 * boost used and counts it for the mission. It then closes the panel and refreshes the boost
 * button.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

public class RaidUIBoost : MonoBehaviour
{
    [HideInInspector]
    public RaidUI ui;

    public GuildRaidSkillData boostData;

    public UIPanel panel;
    public UILabel name;
    public UILabel duration;
    public ImageFromFile icon;
    public UILabel description;
    public UIButton BoostButton;
    public UILabel BoostLabel;
    // - Runtime Data -
    [HideInInspector]
    public string battleId = string.Empty;

    /// <summary>
    /// Holds the running Call coroutine. While it is set, further confirm clicks are ignored.
    /// </summary>
    public Coroutine co;
    public void Set(GuildRaidSkillData boost)
    {
        var raidData = ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting[boost.buffID];
        boostData = boost;
        name.text = raidData.name;
        icon.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(boost.buffID));
        description.text = raidData.GetDescription();
        // The skill duration divided by 60, followed by the localized minute word. For example,
        // 600 gives "10".
        duration.text = (raidData.duration / 60) + Localization.Get("minuteLong");


        BoostButton.isEnabled = ui.mode.CouldRaidBoost();
        BoostLabel.text = ui.mode.CouldRaidBoost() ? Localization.Get("active") : Localization.Get("used");
    }

    public void OnClick_Cancel()
    {
        gameObject.SetActive(false);
        //背景遮罩關閉
        ((GameSystem_LinkMatch)ui.mode.core).ShowBoardMask(false);
    }

    public void OnClick_Confirm()
    {
        if (co == null)
        {
            co = StartCoroutine(Call());
        }
    }

    protected IEnumerator Call()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        // The socket callback clears this flag, and the loop below yields once per frame until it
        // does. A null reply still ends the wait, but changes nothing.
        bool wait = true;
        CoopBossSocket.ActiveGuildRaidSKill(boostData, ui.mode.battle.Meta.BattleLogId, node =>
        {
            if (node != null)
            {
                ui.AddRaidBuff(node);
                ui.mode.raidBoostUsed = true;
                ui.mode.missionMarker.guildCast++;
                ui.mode.missionMarker.SendComplete();
            }
            wait = false;
        });

        while (wait)
        {
            yield return null;
        }


        Utility.hideHalfLoadingIndicator();
        co = null;
        ui.RefreshBuffs();

        // A short pause after the buff view is rebuilt. Then the panel closes, which also removes
        // the board mask.
        yield return new WaitForSeconds(0.05f);
        OnClick_Cancel();
        ui.RefreshBoost();
    }
}
