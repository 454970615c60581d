/*
 * Fills the guild boss raid page from a battle node. The first coop battle becomes a
 * GuildCoopBattleObject that drives the boss HP bar, banner and battle button. The contribution
 * list drives the player's score, grade icons and rank, plus a grid of ranked members.
 * ImportBattleObject must run before OnStartBattle or AskHowManyInRoom, since both read
 * _battleObject. One second after import, the page asks the boss socket how many players are in
 * the room and shows that against the total member count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Beebyte.Obfuscator;

public class GuildBossNavPage : PageControllerBase
{
    public UILabel BattleNameLabel;
    public UILabel BattleCountLabel;
    public UILabel HPPercentageLabel;
    public UILabel ScoreLabel;
    public UILabel rankingLabel;
    public UILabel ResetLabel;
    public UILabel OpeningHourLabel;
    public UILabel JoinLabel;
    public UISprite BossHPGuage;
    public UISprite ScoreGuage;
    public UISprite AIcon;
    public UISprite BIcon;
    public UISprite CIcon;
    public UISprite DIcon;
    public UISprite SIcon;
    public UISprite SSICon;
    public UI2DSprite BannerSpirte;
    public UIButton PrepareBattleBtn;
    public UIGrid RankingGrid;

    [SerializeField]
    private GameObject _rankingCellPrefab;
    [SerializeField]
    private GameObject _rewardPopupPrefab;

    protected GuildCoopBattleObject _battleObject;
    protected JSONNode _battleData;
    protected TeamateData _myData;
    /// <summary>
    /// Members with a positive contribution, in response order; a member's position in this list is
    /// the displayed rank.
    /// </summary>
    protected List<TeamateData> _membersData = new List<TeamateData>();

    /// <summary>
    /// Counts every contribution entry, including members with zero contribution, and serves as the
    /// join label's total.
    /// </summary>
    private int menberCount = 0;

    public override void pageSignature()
    {
        signature = PageSignature.GuildBossNavPage;
    }

    string getGuildBossOpeningHourString()
    {
        string openingHour = string.Empty;
        // An empty or "0" start hour shows the localized closed text. Otherwise the hours are
        // joined, so "12" and "14" give "12 - 14".
        if (ServerSettingManager.Instance.guild_boss_start_hour == string.Empty ||
            ServerSettingManager.Instance.guild_boss_start_hour == "0")
        {
            openingHour = Localization.Get("close");
        }
        else
        {
            openingHour = ServerSettingManager.Instance.guild_boss_start_hour + " - " + ServerSettingManager.Instance.guild_boss_end_hour;
        }
        
        return openingHour;
    }

    public override void Start()
    {
        base.Start();

        title = Localization.Get("bossRaid_title");
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
    }

    public void ImportBattleObject(JSONNode battleNode)
    {
        // Only the first entry of coop_battle_list is used.
        _battleObject = new GuildCoopBattleObject(battleNode["coop_battle_list"][0]);

        ResetLabel.text = Localization.Get("dailyOpeningHour");
        OpeningHourLabel.text = getGuildBossOpeningHourString();        
        BattleNameLabel.text = _battleObject.BattleName;

        // The division is done in double to avoid integer truncation: 250 of 1000 HP fills the
        // gauge to 0.25.
        BossHPGuage.fillAmount = (float)( (double)_battleObject.BossCurrentHP / (double)_battleObject.TotalHP);

        if(_battleObject.BossCurrentHP <= 0)
        {
            PrepareBattleBtn.isEnabled = false;
            HPPercentageLabel.text = Localization.Get("killed");
        }
        else
        {
            // The "#,##0" format adds group separators, for example 1234567 as 1,234,567 under a
            // culture that uses commas.
            HPPercentageLabel.text = _battleObject.BossCurrentHP.ToString("#,##0") + "/" + _battleObject.TotalHP.ToString("#,##0");
        }

        if (battleNode["coop_battle_list"][0]["banner"] != null)
        {
            string bannerPath = battleNode["coop_battle_list"][0]["banner"].Value;
            BannerSpirte.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(bannerPath);
        }
        Utility.Log("battleNode: " + battleNode.ToString());
        if (battleNode["guild_contribution_list"] != null)
        {
            foreach (JSONNode item in battleNode["guild_contribution_list"].AsArray)
            {
                menberCount++;

                TeamateData membersData = PlayerDataManager.Manager.AddPlayer(item);
                // Only members who contributed are ranked. The current player is found by UserID
                // among them, so a player with no contribution leaves _myData null.
                if (membersData.GuildContribution > 0)
                {
                    if (membersData.UserID == MainGameController.RunningGame.playerInfo.UserID)
                    {
                        _myData = membersData;
                    }

                    _membersData.Add(membersData);
                }
            }
        }

        if (_myData != null)
        {
            ScoreLabel.text = _myData.GuildContribution.ToString("#,##0");
            // The gauge is full at 2600 contribution, so 1300 fills it halfway.
            ScoreGuage.fillAmount = _myData.GuildContribution / 2600.0f;

            // The grade comes from CoopContribution, while the score above shows
            // GuildContribution.
            GuildCoopBattleObject.RatingGrade grade = GuildCoopBattleObject.RatingGradeFromContribution(_myData.CoopContribution);

            Color grey = new Color(0.5f, 0.5f, 0.5f);

            // Each icon whose grade sorts above the player's grade in the enum is greyed, leaving
            // the reached grades in colour.
            if (grade < GuildCoopBattleObject.RatingGrade.SS)
            { SSICon.color = grey; }
            if (grade < GuildCoopBattleObject.RatingGrade.S)
            { SIcon.color = grey; }
            if (grade < GuildCoopBattleObject.RatingGrade.A)
            { AIcon.color = grey; }
            if (grade < GuildCoopBattleObject.RatingGrade.B)
            { BIcon.color = grey; }
            if (grade < GuildCoopBattleObject.RatingGrade.C)
            { CIcon.color = grey; }
            if (grade < GuildCoopBattleObject.RatingGrade.D)
            { DIcon.color = grey; ;}
        }
        else
        {
            ScoreLabel.text = "0";
            ScoreGuage.fillAmount = 0;

            Color grey = new Color(0.5f, 0.5f, 0.5f);
            // With no contribution from the player, the score is 0 and every grade icon is grey.
            DIcon.color = CIcon.color = BIcon.color = AIcon.color = SIcon.color = SSICon.color = grey;
        }
        

        int rankingIndex = 0;
        // IndexOf returns -1 when _myData is null or not in the list, so rankingNumber becomes 0
        // and the non-ranking text is shown.
        int rankingNumber = _membersData.IndexOf(_myData) + 1;
        foreach (TeamateData item in _membersData)
        {
            GameObject gObj = Instantiate(_rankingCellPrefab);
            FriendSelectionBase selection = gObj.GetComponent<FriendSelectionBase>();

            // Ranks 4 and above show their number on Flag2, while ranks 1 to 3 show a medal icon
            // on Flag.
            if ((rankingIndex + 1) > 3)
            {
                selection.PVPRaningLabel.text = (rankingIndex + 1).ToString("N0");
                selection.PVPRankingIcon.gameObject.SetActive(false);

                selection.PositionBGSprite.spriteName = "Flag2";
            }
            else
            {
                selection.PositionBGSprite.spriteName = "Flag";

                selection.PVPRankingIcon.gameObject.SetActive(true);

                switch (rankingIndex + 1)
                {
                    case 1:
                        selection.PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
                        break;
                    case 2:
                        selection.PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
                        break;
                    case 3:
                        selection.PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
                        break;
                }
            }
            

            selection.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildBossMemberRanking;
            selection.importTeamateData(item);

            // Cells without a leader pet are destroyed, but rankingIndex still advances, so later
            // members keep the rank of their list position.
            if (selection.teamateData.LeaderPetData == null)
            {
                Destroy(selection.gameObject);
            }
            else
            {
                selection.transform.parent = RankingGrid.transform;
                selection.transform.localScale = RankingGrid.transform.localScale;
                selection.transform.localPosition = Vector3.zero;
            }
            rankingIndex++;
        }

        rankingLabel.text = rankingNumber == 0 ? Localization.Get("guildBossRaidNonRanking") : Localization.Get("guildBossRaidRanking").Replace("@num","[90FF50FF]" + rankingNumber + "[-]");

        // With battleCount set to 3, the label reads "3/3" and the button's state depends on boss
        // HP alone.
        int battleCount = 3;
        BattleCountLabel.text = battleCount + "/" + 3;
        PrepareBattleBtn.isEnabled = battleCount > 0 && _battleObject.BossCurrentHP > 0;
        // SetState makes the button's look match its isEnabled value.
        PrepareBattleBtn.SetState(PrepareBattleBtn.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);

        RankingGrid.enabled = true;
        RankingGrid.Reposition();

        JoinLabel.text = 0 + "/" + menberCount;

        // Invoke finds the method by its name, so renaming AskHowManyInRoom breaks this delayed
        // call.
        Invoke("AskHowManyInRoom", 1);
        
    }

    public void OnStartBattle()
    {
        if (Utility.IsGuildBossBattleOpen())
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
            // PrepareBattle takes the object built in ImportBattleObject, and then the team page
            // opens in the mode for a battle without teammates.
            GameEngine_Battle.BattleManager.PrepareBattle(_battleObject);
            
            TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.BattleWithoutTeamate);
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("battleClosed"));
        }
    }

    public void OnRewadBtnClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        GameObject gObj = Instantiate(_rewardPopupPrefab);
        // Parented to this page's parent, so the popup sits beside the page rather than inside it.
        gObj.transform.parent = gameObject.transform.parent;
        gObj.transform.localScale = Vector3.one;
        gObj.transform.localPosition = Vector3.zero;
        gObj.GetComponent<PopupPageContainer>().Reorder(200);
    }

    [SkipRename]
    public void AskHowManyInRoom()
    {
        var battleLogID = _battleObject.Meta.BattleLogId;
        CoopBossSocket.AskHowManyInRoom(battleLogID, node =>
            {
                int count = 0;
                // A null reply or a missing player_count shows 0 joined.
                if (node != null && node["player_count"] != null)
                {
                    count = node["player_count"].AsInt;
                }
                JoinLabel.text = count + "/" + menberCount ;
            });
    }
}
