/*
 * Shows one opponent stage of the PvP tower in a popup, and holds that opponent's data in
 * PVPBattleInfo. PVPBattleInfo is built from a server JSON node, which supplies the team, player
 * data, rewards, guild building levels and kizuna data. Setup fills the labels, the HP bar and the
 * pet, god and reward icons from it. It enables the challenge button only for the stage that
 * matches the manager's current level. ConfirmClick hands the stored info to the manager's
 * battle-ready page and closes the popup, and GetTotalHP sums each pet's HP after guild, kizuna
 * and glyph bonuses.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;


public class PVPTowerEnemyDetailPopup : PopupPageContainer
{
    public PetIconController_v2 petIconPrefab;
    public GodIcon godIconPrefab;
    public RewardIconController rewardIconPrefab;
    public UILabel nameLabel;
    public UILabel speedLabel;
    public UISprite deathMacthTitle;
    public TeamPropertyIcon property1;
    public UIGrid petGrid;
    public UIGrid rewardGrid;
    public HpBar hpBar;
    public UIScrollView rewardScroll;
    public UIButton challengeButton;
    PVPBattleInfo battleInfo;

    protected override void Start ()
    {
        base.Start();
    }

    public void Setup(PVPBattleInfo battleInfo)
    {
        this.battleInfo = battleInfo;
        // index is zero-based, so the first stage reads as stage 1 out of the battle list's count.
        TitleLabel.text     = Localization.Format("PVPTowerStage", battleInfo.index + 1, PVPTowerManager.instance.battleList.Count);
        nameLabel.text      = Localization.Get("PVPTower_" + battleInfo.serverPrefix) + battleInfo.playerName;
        Utility.GetDeathMatchTitle(battleInfo.playerData.UserID, deathMacthTitle);
        // A non-positive fullHP means the total is unknown: the bar is drawn full and its text is
        // masked as ???/???.
        if (battleInfo.fullHP > 0)
        {
            hpBar.Set(battleInfo.currentHP, battleInfo.fullHP, true);
        }
        else
        {
            hpBar.Set(battleInfo.currentHP, battleInfo.currentHP);
            hpBar.label.text = string.Format("{0}/{1}", "???", "???");
        }

        var speed   = 0;
        var fight1  = 0;
        for (int i = 0; i < battleInfo.team.PetList.Count; i++)
        {
            var icon = Instantiate(petIconPrefab, petGrid.transform) as PetIconController_v2;
            icon.setupIcon(battleInfo.team.PetList[i], PetIconController_v2.Mode.PetDetailIcon, false, true);
            icon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            icon.lb_level.gameObject.SetActive(true);

            // For each pet, its glyph speed bonuses are summed and then floored before they are
            // added. fight1 adds each pet's floored ability and, below, each god's ability.
            speed       += Mathf.FloorToInt(GlyphHelper.GetEquipedGlyph(battleInfo.team.PetList[i]).Sum(x => GlyphHelper.BattleAbility(x).speed));
            fight1      += Mathf.FloorToInt(battleInfo.team.PetList[i].ability);
        }
        for(int i = 0; i < battleInfo.team.GodList.Count; i++)
        {
            var godIcon = Instantiate(godIconPrefab, petGrid.transform) as GodIcon;
            godIcon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            godIcon.SetGodIcon(battleInfo.team.GodList[i]);
            fight1          += battleInfo.team.GodList[i].ability;
            // God icons are placed in the grid but hidden at once, so only pets show.
            godIcon.gameObject.SetActive(false);
        }
        property1.gameObject.SetActive(false);

        for (int i = 0; i < battleInfo.rewards.Count; i++)
        {
            var icon = Instantiate(rewardIconPrefab, rewardGrid.transform) as RewardIconController;
            icon.SetupRewardData(battleInfo.rewards[i]);
        }
        rewardScroll.ResetPosition();
        // Only the stage at the manager's current level can be challenged; other stages open for
        // viewing only.
        challengeButton.isEnabled = battleInfo.index == PVPTowerManager.instance.currentLevel;
    }

    public void ConfirmClick()
    {
        PVPTowerManager.instance.SwitchToBattleReadyPage(battleInfo);
        OnClose();
    }
}

/// <summary>
/// Value type: copies share the same team, rewards, dictionary and JSON references, because those
/// fields are reference types.
/// </summary>
public struct PVPBattleInfo
{
    public int                      index;
    public string                   playerName;
    public string                   userId;
    public string                   serverPrefix;
    public PlayerBattleTeam         team;
    public PlayerData               playerData;
    public int                      currentHP;
    public int                      fullHP;
    public List<RewardData>         rewards;
    Dictionary<string, GuildBuildingItem> guildBuildings;
    JSONNode                        kizunaData;

    // user_id, display_name, glyph_list_s, pet_info, node_helper_info, morale, max_chakra, chakra, reincarnation
    public PVPBattleInfo(int index, JSONNode node)
    {
        this.index              = index;
        playerName              = node["display_name"].Value;
        userId                  = node["user_id"].Value;
        serverPrefix            = node["server_prefix"].Value;
        team                    = new PlayerBattleTeam(node);
        currentHP               = node["current_hp"].AsInt;
        fullHP                  = node["client_full_hp"].AsInt;
        rewards                 = node["rewards_list"].AsArray.Childs.Select(x => new RewardData(x)).ToList();
        playerData              = new PlayerData(node);
        guildBuildings          = new Dictionary<string, GuildBuildingItem>();
        kizunaData              = new JSONNode();
        // Guild buildings are read only when guild_addition is present. Each building key known to
        // the server settings that also appears in the node gets its level and a bonus of (level -
        // 1) times the per-level addition; e.g. level 3 at 5 per level gives 10.
        if (node["guild_addition"] != null)
        {
            foreach (var item in ServerSettingManager.Instance.dict_GuildBuildingsInfo)
            {
                if (node[item.Key] != null)
                {
                    var buildingItem    = new GuildBuildingItem(item.Value);
                    buildingItem.Level  = node[item.Key]["lv"].AsInt;
                    buildingItem.Addition = (buildingItem.Level - 1) * buildingItem._additionPerLv;
                    guildBuildings[item.Key] = buildingItem;
                }
            }
        }

        // kizunaData stays an empty node unless the opponent's team skill data is sent.
        if (node["opponent_team_skill_complement"] != null)
        {
            kizunaData = node["opponent_team_skill_complement"];
        }
    }


    public float GetTotalHP()
    {
        float totalHp = 0;
        float godHp = 0;

        if (team.GodList.Count > 0)
        {
            var god = team.GodList.First();
            godHp = god.max_hp * Config.godInTeamPercent((int)god.currentLv);
        }

        foreach (GameEngine_Pet.PetSerializedData_v2 pet in team.PetList)
        {
            float hp = pet.max_hp;
            foreach (var item in guildBuildings)
            {
                // Only building key 3 changes HP, by adding Addition percent; e.g. 1000 max HP
                // with Addition 10 becomes 1100.
                switch (item.Key)
                {
                    case "3":
                        float guildHP = (hp * item.Value.Addition / 100);
                        hp += guildHP;
                        break;
                }
            }
            // Active kizunas are applied in order to the running HP, which is passed truncated to
            // int. Each bonus is therefore computed from HP already raised by the earlier guild
            // and kizuna bonuses.
            List<Kizuna.Battle> kizunas = KizunaManager.GetActive(pet.pet_id, kizunaData);
            foreach (Kizuna.Battle kizuna in kizunas)
            {
                if (kizuna != null)
                {
                    if (kizuna.affect is KizunaAffect.AffectHP || kizuna.affect is KizunaAffect.Affect3Wei)
                    {
                        if (kizuna.affect is KizunaAffect.AffectHP)
                        {
                            hp += KizunaAffect.AffectHP.GetAffect((int)hp, kizuna.value, true);
                        }
                        if (kizuna.affect is KizunaAffect.Affect3Wei)
                        {
                            hp += KizunaAffect.Affect3Wei.GetAffect((int)hp, kizuna.value, true);
                        }
                    }
                }
            }

            // Flat glyph HP is added after those bonuses, so they do not raise it. The PvP
            // multiplier then scales the whole per-pet sum before it goes into the total.
            BattleAbility battleability = GlyphHelper.PetGlyphBattleAbility(pet);
            hp += battleability.hpMax;
            hp *= Config.pvpHpMultiple;
            totalHp += hp;
        }
        return totalHp;
    }
}
