/*
 * Runs the raid boss battle HUD. It polls the room's player count over the socket every 10 seconds
 * and opens the boost panel from the boost button. It groups the active raid buffs by buff id into
 * RaidBuffGroup objects, shown in the uiBuffs.simple grid. dictBuffs maps each buff id to its
 * group, and RefreshBuffs rebuilds it from mode's buff data. Icons and the boost panel call back
 * into this object to trigger that rebuild.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class RaidUI : MonoBehaviour
{
    public BattleMode_GuildBoss mode;

    [Header("- Raid Members -")]
    public UIWidget groupMembers;
    public UILabel memberCount;
    public bool waitSocket;

    [Header("- Raid Boost -")]
    public UIWidget groupBoost;
    public UIButton btnBoost;
    public ImageFromFile btnIcon;
    public RaidUIBoost uiBoost;

    [Header("- Raid Buffs -")]
    public RaidUIBuffsView uiBuffs;
    public GameObject prefabBuffIcon;
    public GameObject prefabBuffGroup;
    /// <summary>
    /// Buff id to its on-screen group. Each group exists only while it still has live buffs.
    /// </summary>
    Dictionary<int, RaidBuffGroup> dictBuffs = new Dictionary<int, RaidBuffGroup>();

    public bool isShow
    {
        get
        {
            return uiBoost != null && uiBoost.gameObject.activeInHierarchy;
        }
    }

    public void OnClick_Boost()
    {
        if (Utility.IsLoading)
        {
            return;
        }

        // The boost panel opens only during normal play, when boost data exists, no skill is being
        // chosen and auto battle is off. It is drawn at sorting order 11, above the board mask.
        GameSystem_LinkMatch sys = (GameSystem_LinkMatch)mode.core;
        if (sys._gameState != GameState.GAME_PLAYING)
        {
            return;
        }

        if (mode.raidBoostData != null && mode.core._gameState != GameState.GAME_SELECTING_SKILL && !sys.hasAutoBattleFlag)
        {
            uiBoost.ui = this;
            uiBoost.Set(mode.raidBoostData);
            uiBoost.panel.sortingOrder = 11;
            uiBoost.gameObject.SetActive(true);
            sys.ShowBoardMask(true);
        }
    }

    [ContextMenu("Refresh Buffs")]
    public void RefreshBuffs()
    {
        long time = GameTime.Instance.ServerUnixForCountDown;

        // Collects the keys of buffs whose end time has passed by server time, then removes them
        // outside the loop so the dictionary is not changed while it is being walked.
        List<string> removeUsers = new List<string>(mode.raidBuffs.Where((user, buff) => buff != null && buff.endTime <= time));
        foreach (var k in removeUsers)
        {
            mode.raidBuffs.Remove(k);
        }

        // - Destory zero count group -
        List<int> count_toRemove = new List<int>(dictBuffs.Where((t, grp) => grp.Count <= 0));
        foreach (var key in count_toRemove)
        {
            RaidBuffGroup grp = dictBuffs[key];
            GameObject obj = grp.gameObject;

            // Empty groups are destroyed at once, so they are gone before the grid repositions
            // later in this call.
            GameObject.DestroyImmediate(obj);

            dictBuffs.Remove(key);
        }

        // - Create needed group -
        IEnumerable<RaidBuff> buffs = mode.GetRaidBuffs<RaidBuff>();
        foreach (var buff in buffs)
        {
            // Buff ids arrive as strings and are parsed to the integer key used by dictBuffs. A
            // non-numeric id throws here.
            int buffId = int.Parse(buff.id);

            RaidBuffGroup grp = null;
            if (dictBuffs.ContainsKey(buffId))
            {
                grp = dictBuffs[buffId];
            }
            
            if (grp == null)
            {
                GameObject parent = GameObject.Instantiate(prefabBuffGroup);
                parent.transform.parent = uiBuffs.simple.transform;
                parent.transform.Reset();

                grp = parent.GetComponent<RaidBuffGroup>();
                grp.ui = this;

                grp.groupId = buffId;
                grp.groupName = string.Format("{0}.{1}", buffId, buff.GetType().Name);

                dictBuffs[buffId] = grp;
            }

            // Within a group, buffs are keyed by their belong value, so a later buff with the same
            // belong replaces the earlier one.
            grp.buffs[buff.belong] = buff;
        }

        // - Remove timeout group -
        {
            List<int> timeout = new List<int>();
            foreach (var pair in dictBuffs)
            {
                RaidBuffGroup grp = pair.Value;
                if (!grp.Refresh())
                {
                    timeout.Add(pair.Key);
                }
            }

            foreach (var key in timeout)
            {
                RaidBuffGroup grp = dictBuffs[key];
                GameObject obj = grp.gameObject;

                // Destroy only takes effect at the end of the frame. Detaching and deactivating
                // the group first keeps it out of this frame's grid reposition.
                obj.transform.parent = null;
                obj.SetActive(false);
                GameObject.Destroy(obj);

                dictBuffs.Remove(key);
            }
        }

        uiBuffs.simple.repositionNow = true;
        uiBuffs.ScrollTo(0);
    }

    void Start()
    {
        RefreshBoost();
        RefreshBuffs();
        // Starts the member-count poll, which reschedules itself after every reply.
        Invoke("AskHowManyInRoom", 10f);
    }

    public void RefreshBoost()
    {
        BoxCollider box = btnBoost.GetComponent<BoxCollider>();
        // The collider follows the button state, so a disabled boost button cannot take clicks.
        // Its icon is tinted with the disabled color.
        box.enabled = btnBoost.state == UIButtonColor.State.Normal;

        if (btnBoost.state == UIButtonColor.State.Disabled)
        {
            UITexture tex = btnBoost.transform.FindHiddenComponent<UITexture>("Circle", "Icon");
            if (tex != null)
            {
                tex.color = btnBoost.disabledColor;
            }
        }

        if (mode.raidBoostData != null)
        {
            btnIcon.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(mode.raidBoostData.buffID));
        }
    }

    /// <summary>
    /// Parses a socket boost message, adds it to mode and rebuilds the buff view. A failure while
    /// parsing or adding is swallowed, so the HUD keeps running.
    /// </summary>
    public void AddRaidBuff(JSONNode node)
    {
        if (node == null)
        {
            return;
        }

        try
        {
            CoopBossSocket.RaidBoost boostJson = CoopBossSocket.RaidBoost.FromJson(node);
            mode.AddRaidBuff(boostJson);
            RefreshBuffs();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Invoke finds this method by its name string, so the name must stay as written.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void AskHowManyInRoom()
    {
        // While loading or waiting on the socket, the call returns without scheduling the next
        // poll.
        if (waitSocket || Utility.IsLoading)
        {
            return;
        }

        string battleLogId = mode.battle.Meta.BattleLogId;
        CoopBossSocket.AskHowManyInRoom(battleLogId, x =>
        {
            // A null reply, or one without player_count, shows 0.
            int playerCount = 0;
            if (x != null && x["player_count"] != null)
            {
                playerCount = x["player_count"].AsInt;
            }

            memberCount.text = playerCount.ToString();
            waitSocket = false;
            Invoke("AskHowManyInRoom", 10f);
        });
    }
}
