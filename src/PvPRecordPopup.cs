/*
 * Popup listing the player's PvP battle records in two tabs, attack and defense, inside a pooled
 * scroll list. SetupRecordData parses the server JSON into two PvPRecord lists and shows the
 * current tab, and tab clicks swap which list feeds the scroll module. Each recycled cell is wired
 * to OnWatchReplayClick, which builds a replay battle from the record and starts it. initPage sets
 * up the cell pool, labels and tab callback once, and Awake must already have fetched the
 * UIScrollModule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class PvPRecordPopup : PopupPageContainer
{

    [SerializeField]
    protected UILabel _LabelClose;

    // tab
    [SerializeField]
    protected TabBar _tabBar;

    [SerializeField]
    protected UILabel _tabLabel1;

    [SerializeField]
    protected UILabel _tabLabel2;

    protected UIScrollModule _scrollModule;

    private enum RecordTab
    {
        Offence,
        Defence,
    };

    /// <summary>
    /// Offence is the default; the enum values line up with tab indexes, Offence 0 and Defence 1,
    /// which OnTabClicked relies on when casting.
    /// </summary>
    private RecordTab _currentTab = RecordTab.Offence;

    private List<System.Object> _offenceRecordList;
    private List<System.Object> _defenceRecordList;
    public  UITable table;
    public UIProgressBar scrollbar; 
    
    void RecordCellUpdate(GameObject go, object data)
    {
        var cell  = go.GetComponent<PvPRecordElement> ();
        // Reassigned on every update because each pooled cell is reused for different records.
        cell.OnPVPRecordClicked = this.OnWatchReplayClick;
        cell.SetupRecordData( (PvPRecord)data );
    }

    protected override void Awake()
    {
        base.Awake();
        _scrollModule = GetComponent<UIScrollModule>();
    }

    private bool _inited;

    public void initPage()
    {
        // The guard stops repeated calls from starting a second pool coroutine.
        if (!_inited)
        {
            _inited = true;
            TitleLabel.text = Localization.Get("pvpRecord");
            _LabelClose.text = Localization.Get("close");

            // setup scroll
            StartCoroutine(_scrollModule.initPool(5, RecordCellUpdate, 1, 2));

            // tab
            _tabBar.OnTabBarSelected = OnTabClicked;
            _tabLabel1.text = Localization.Get("pvp_record_attack");
            _tabLabel2.text = Localization.Get("pvp_record_defense");
        }
    }

    public void OnWatchReplayClick(PvPRecord record)
    {
        GameEngine_Battle.BattleObject battle = new GameEngine_Battle.BattleObject();

        // Marks the battle as a PvP replay of the recorded log against the recorded opponent data,
        // before the battle manager prepares and starts it.
        battle.Meta.BattleLogId = record.BattleLogId;
        battle.Meta.OpponentReplay = record.PData;
        battle.Meta.IsReplay = true;

        battle.IsPVPBattle = true;

        GameEngine_Battle.BattleManager.PrepareBattle(battle);
        GameEngine_Battle.BattleManager.StartBattle();
        UserActivityStream.Instance.ViewPage("PVP_ReplayBattle");

        MainGameController.StartBattle();   
    
    }

    public void SetupRecordData(JSONNode node)
    {
        this._offenceRecordList = new List<System.Object>();
        foreach ( var attack in node["attack_records"].AsArray )
        {
            // Entries without pvp_data are skipped, so list positions need not match the server
            // array.
            if (attack["pvp_data"] != null)
            {
                var record = new PvPRecord(attack);
                this._offenceRecordList.Add(record);
            }
        }

        this._defenceRecordList = new List<System.Object>();
        var isFirstDeff = true;
        foreach (var defence in node["defend_records"].AsArray)
        {
            if (defence["pvp_data"] != null)
            {
                PvPRecord record = new PvPRecord(defence);
                this._defenceRecordList.Add(record);
                // Only the first kept defense record sets lastDefBattleTime, both in memory and in
                // PlayerPrefs as the raw battle_time string; the server's ordering decides which
                // record that is.
                if (isFirstDeff)
                {
                    isFirstDeff = false;
                    MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime = record.BattleTime;
                    PlayerPrefs.SetString("lastDefBattleTime", defence["battle_time"].Value);
                    PlayerPrefs.Save();
                }
            }
        }


        // Refreshes whichever tab is current, so a response arriving while Defence is selected
        // shows defense records.
        this.UpdateRecordList();
    }

    void OnTabClicked(int index)
    {
        // Clicking the already selected tab does nothing.
        if (index != (int)_currentTab)
        {
            _currentTab = (RecordTab)index;
            UpdateRecordList();
        }
    }

    private void UpdateRecordList()
    {
        switch (this._currentTab)
        {
            case RecordTab.Offence:
                _scrollModule.SetDataList(_offenceRecordList);
                break;
            case RecordTab.Defence:
                _scrollModule.SetDataList(_defenceRecordList);
                break;
        }
    }
}
