/*
 * Popup with two tabbed pages that preview PvP rewards. The season page requests reward data from
 * the server, shows the player's ranking and reward icons from the response, and feeds one
 * DataSeasonReward per setting band, numbered from 1, into a pooled scroll list. The personal page
 * is built locally: the player's Elo score maps to a rank, whose badge and rewards are shown,
 * followed by the rewards for each rank from S down to D, read from server settings. Start fetches
 * the scroll module before the request, since the response handler feeds it, and then selects the
 * first tab.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PvPSeasonRewardPopup : PopupPageContainer
{
    public GameObject seasonRewardPage;
    public GameObject personalRewardPage;

    public TabBar buttonBar;

    public UIButton tapSeason;
    public UIButton tapPersonal;

    [Header("- Season Reward -")]
    [SerializeField]
    protected UILabel m_CurrentRanking;
    [SerializeField]
    protected UIGrid m_MyRewardGrid;
    [SerializeField]
    protected RewardIconController m_RewardBoxPref;
    [SerializeField]
    protected UILabel m_CloseLabel;
    [SerializeField]
    protected UILabel m_SeasonEndLabel;
 
    UIScrollModule _scrollModule;

    [Header("- Daily Reward -")]
    public UISprite m_PersonalRanking;
    public UILabel currentClassLabel1;
    public UILabel currentClassLabel2;
    public UIGrid m_MyPersonalRewardGrid;
    public List<UIGrid> m_PersonalRewardGrids;

    void OnCellUpdate(GameObject go, object data)
    {
        var cell = go.GetComponent<PvPSeasonRewardEle>();
        // Cells use the default layout, not the death-match one.
        cell.SetupCellData((DataSeasonReward)data);
    }

    protected void Awake()
    {
        base.Awake();
    }
    

    protected void Start()
    {
        base.Start();
        
        this.TitleLabel.text = Localization.Get("pvpRewardPreview");
        m_SeasonEndLabel.text = Localization.Get("seasonRewardLabel");
        m_CurrentRanking.text = string.Empty;
        m_CloseLabel.text = Localization.Get("close");

        // setup scroll
        _scrollModule = GetComponent<UIScrollModule>();
        StartCoroutine(_scrollModule.initPool(4, OnCellUpdate, 1, 2));
        GetSeasonRewardData();
        SetPersonalRewardPageDetail();

        buttonBar.OnTabBarSelected = onTabBarSelected;
        // Simulates a click on the first tab so the season page starts out visible.
        this.buttonBar.ButtonDidClick(this.buttonBar.TabBtns[0]);
    }
    
    public void GetSeasonRewardData()
    {
        // The success path hides this indicator at the end of SetSeasonRewardPageDetail, and the
        // failure delegate hides it as well.
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.PVP_SeasonReward,
                        NetworkHandler.HTTP_METHOD_GET,
                        null, SetSeasonRewardPageDetail, delegate(){
                        Utility.hideHalfLoadingIndicator();
                        });
    }

    public void SetSeasonRewardPageDetail(JSONNode node)
    {
        if (node != null)
        {
            if (node["user"] != null)
            {
                // The localized label is a format string whose {0} receives the ranking. "[-]"
                // closes the outer colour before the ranking, which gets its own colour, and
                // "[623204]" reopens the outer colour after it.
                m_CurrentRanking.text = string.Format("[623204]" + Localization.Get("currentRankingLabel") + "[-]",
                                                "[-]" + Converter.ColorString((string)(node["user"]["user_ranking"]), "A20706") + "[623204]");
                // Icons are appended to m_MyRewardGrid without clearing it first, so each response
                // adds to whatever is already there.
                foreach (JSONNode child in node["user"]["reward"].AsArray)
                {
                    var rewardBox = Instantiate(m_RewardBoxPref);
                    rewardBox.SetupRewardData(new RewardData(child));
                    rewardBox.transform.parent = m_MyRewardGrid.transform;
                    rewardBox.transform.localScale = new Vector3(.9f, .9f, .9f);
                    rewardBox.setDepth(60);
                }
                
                m_MyRewardGrid.Reposition();
            }

            if (node["pvp_quarter_reward_settings"] != null)
            {
                var dataList =new List<System.Object>();
                // Band numbers start at 1 and follow the order of the server array.
                int i = 1;
                foreach (JSONNode child in node["pvp_quarter_reward_settings"].AsArray)
                {
                    DataSeasonReward data = new DataSeasonReward(child, i);
                    
                    dataList.Add(data);

                    i++;
                }

                _scrollModule.SetDataList(dataList);
            }
        }

        // Runs even when node is null, so the indicator is hidden in that case too.
        Utility.hideHalfLoadingIndicator();
    }
    //每日獎勵頁面
    public void SetPersonalRewardPageDetail()
    {
        var playerData = MainGameController.RunningGame.playerInfo;
        var myRank = Converter.EloScoreToRank(playerData.PvPInfo.ELOScore);

        // Any rank not listed, such as NONE, falls to the D badge.
        switch (myRank)
        {
            case PvPData.ERank.D:
            default:
                m_PersonalRanking.spriteName = "PVPIcon_Back_D";
                break;
            case PvPData.ERank.C:
                m_PersonalRanking.spriteName = "PVPIcon_Back_C";
                break;
            case PvPData.ERank.B:
                m_PersonalRanking.spriteName = "PVPIcon_Back_B";
                break;
            case PvPData.ERank.A:
                m_PersonalRanking.spriteName = "PVPIcon_Back_A";
                break;
            case PvPData.ERank.S:
                m_PersonalRanking.spriteName = "PVPIcon_Back_S";
                break;
        }


        // Looks rewards up by the rank's name, for example ERank.B gives key "B"; the dictionary
        // must hold an entry for that name or the indexer throws.
        var rewardList = ServerSettingManager.Instance.dict_PVPRewardPersonalRewardSetting[myRank.ToString()].rewards;

        foreach (RewardData data in rewardList)
        {
            RewardIconController pref = Instantiate(m_RewardBoxPref);
            pref.SetupRewardData(data);
            pref.transform.parent = m_MyPersonalRewardGrid.transform;
            pref.transform.localScale = new Vector3(.9f, .9f, .9f);
            pref.setDepth(60);
        }
        m_MyPersonalRewardGrid.Reposition();

        // Grid i shows the rewards of zoneString[i], so m_PersonalRewardGrids must be ordered S to
        // D and hold at most five grids.
        string[] zoneString = new string[] { "S", "A", "B", "C", "D" };
        for (int digit = 0; digit < m_PersonalRewardGrids.Count; ++digit)
        {
            UIGrid grid = m_PersonalRewardGrids[digit];
            string zoneKey = zoneString[digit];
            var rankRewardList = ServerSettingManager.Instance.dict_PVPRewardPersonalRewardSetting[zoneKey].rewards;

            foreach (RewardData data in rankRewardList)
            {
                RewardIconController pref = Instantiate(m_RewardBoxPref);
                pref.SetupRewardData(data);
                pref.transform.parent = grid.transform;
                pref.transform.localScale = new Vector3(.9f, .9f, .9f);
                pref.setDepth(60);
            }
            grid.Reposition();
        }
    }

    /// <summary>
    /// Index 0 is the season tab and 1 the personal tab; other indexes change nothing.
    /// </summary>
    protected void onTabBarSelected(int selectedIndex)
    {
        switch (selectedIndex)
        {
            case 0:
                OnClick_TabSeason();
                break;
            case 1:
                OnClick_TabPersonal();
                break;
        }
    }
 
    /// <summary>
    /// Each tab sets its own title and shows only its own page.
    /// </summary>
    public void OnClick_TabSeason()
    {
        TitleLabel.text = Localization.Get("pvpRankRewardPreview");
        seasonRewardPage.gameObject.SetActive(true);
        personalRewardPage.gameObject.SetActive(false);
    }

    public void OnClick_TabPersonal()
    {
        TitleLabel.text = Localization.Get("pvpPersonalRewardPreview");
        personalRewardPage.gameObject.SetActive(true);
        seasonRewardPage.gameObject.SetActive(false);

        currentClassLabel1.text = Localization.Get("currentClass");
        currentClassLabel2.text = Localization.Get("canGetReward");
        // The horizontal offset is half the width difference between the two labels, so widths 300
        // and 200 give x = 50; y is fixed at 400.
        m_PersonalRanking.transform.localPosition = new Vector3((currentClassLabel1.localSize.x - currentClassLabel2.localSize.x) / 2, 400, 0);
    }

}
