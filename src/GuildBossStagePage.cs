/*
 * Runs a guild boss raid screen built as a tower of floors, one floor per enemy wave. The active
 * difficulty comes from PlayerPrefs and the guild's eligible difficulty. Setup then makes chained
 * server calls, waiting on each, to load missions, waves, the user's own buff and the guild's
 * active buffs. It then lays out the floor cells and selects the current floor. Selecting a floor
 * shows its rewards and its enemy pet panels, which are created once per floor and cached. Update
 * runs about once a second to refresh the raid countdown, the buff icons and the user's skill
 * buttons. The battle button hands the prepared battle object to the team arrangement page.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GuildBossStagePage : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened page; WillBeBack reads raidDataRefresh through it
    /// rather than through this.
    /// </summary>
    public static GuildBossStagePage instance;
    public UIScrollView rewardScrollView;

    public UIGrid rewardGrid;

    public UIScrollView floorScrollView;

    public UIScrollView skillIconScrollView;
    public UIGrid skillIconGrid;


    public UISprite towerHeadSprite;
    public UISprite towerBottonSprite;

    public UIPanel topUIPanel;

    public Transform towerParent;

    /// <summary>
    /// Crown sprites in the same order as the mission entries the server returns; RefreshGrowns
    /// switches slot i to "Crown_On" once mission i reaches its target score.
    /// </summary>
    public UISprite[] growns;

    // 樓層按鈕
    public List<GuildRaidFloorCell> floorCellList;

    public UISprite bgSprite;
    public GameObject clearGroup;
    public UIPanel floorPanel;
    public UIPanel endTimePanel;
    public UILabel endTimeLabel;
    public UILabel floorNameLabel;
    public UILabel floorIndexLabel;
    public UILabel activeSkillLabel;
    public UIButton activeSkillBtn;
    public UIButton refreshSkillBtn;
    public UILabel refreshCostLabel;
    public UILabel skillNameLabel;
    public ImageFromFile skillSprite;
    public UILabel battleAmountLabel;
    public UILabel BattleMaxLabel;
    public UIButton batlleBtn;
    public UIButton closeEnemyDetailBtn;
    public GuildRaidRewardPopUpPage rewardPopup;

    public MissionGuild mission;
    /// <summary>
    /// Count of floors cleared from the bottom, where a floor counts as cleared when every enemy
    /// has zero HP; set by updateBattleRemainText.
    /// </summary>
    public int clearFloorCount;

    /// <summary>
    /// Taken from server settings in Awake; Setup reads its coop_battle_list entry keyed by the
    /// difficulty number as a string.
    /// </summary>
    SimpleJSON.JSONNode raidNode;
    GuildCoopBattleObject _battleObject;
    PetBattleDetailPopup _petBattleDetailPopup;
    SkillAlert _skillAlert;

    bool infoPopupTouched;
    
    /// <summary>
    /// Zero-based difficulty that selects the battle entry, the server requests, the tower art and
    /// the title; stored under "CurrentGuildRaidDifficulty".
    /// </summary>
    public int currentDifficulty;
    /// <summary>
    /// Raised when the eligible difficulty differs from the saved maximum and is above 0; Setup
    /// shows the unlock notice once and then clears it.
    /// </summary>
    bool unlockNewDifficulty;

    /// <summary>
    /// When true, WillBeBack reruns Setup at the eligible difficulty and then clears the flag.
    /// </summary>
    public bool raidDataRefresh;

    /// <summary>
    /// The user's own buff; a failed request sets it to null, which disables both skill buttons.
    /// </summary>
    GuildRaidSkillData _userSkillData;
    /// <summary>
    /// Guild buffs for the current difficulty, replaced by SetSkills and extended by socket
    /// updates; Update turns the unexpired ones into icons.
    /// </summary>
    List<GuildRaidSkillData> _skillList;

    [Header(" - Prefabs - ")]
    public GameObject floorPrefab;
    public GameObject hpBarPrefab;
    public GameObject skillListPopupPrefab;
    public GameObject skillUpdatePopupPrefab;
    public GameObject skillIconPrefab;
    public GameObject difficultyPopupPrefab;

    /// <summary>
    /// Holds the running NextPage coroutine; the battle button stops any earlier one so that only
    /// one hand-off runs at a time.
    /// </summary>
    Coroutine coNextPage;

    /// <summary>
    /// Index of the selected floor, and also the floorPetDict key whose panels are visible; -1
    /// until updateBattleRemainText or Setup sets it.
    /// </summary>
    int floorIndex = -1;
    /// <summary>
    /// Enemy panels cached per floor index; SelectFloor fills it lazily and Setup destroys the
    /// panels and replaces the map.
    /// </summary>
    Dictionary<int, List<PetPanel>> floorPetDict = new Dictionary<int, List<PetPanel>>();

    List<GameEngine_Battle.BattleWave> waves = new List<GameEngine_Battle.BattleWave>();

    /// <summary>
    /// With a frequency of 1, the body of Update runs at most once per second of Time.time.
    /// </summary>
    float updateFrequency = 1;
    float lastUpdatetime = 1;

    /// <summary>
    /// Standby positions indexed by an enemy's stand position minus one, with index 5 used for
    /// bosses; eight entries, so indices 0 to 7 are valid.
    /// </summary>
    Vector3[] enyPos = new Vector3[]
    {
        new Vector3(90, 357, 400),
        new Vector3(120, 241, 200),
        new Vector3(200, 378, 500),
        new Vector3(230, 310, 300),
        new Vector3(260, 200, 100),
        new Vector3(190, 295, 300),
        new Vector3(185, 350, 400),
        new Vector3(215, 190, 200)
    };

    /// <summary>
    /// Keys have the form "[buffID][endTime]userID", so the same buff cast by two users, or with
    /// two end times, gets two icons.
    /// </summary>
    Dictionary<string, GuildRaidSkillIcon> iconDict = new Dictionary<string, GuildRaidSkillIcon>();

    private void Awake()
    {
        instance = this;
        // get difficulty

        if (!PlayerPrefs.HasKey("GuildRaidMaxDifficulty") || MainGameController.RunningGame.playerGuildData.EligibleDifficulty != PlayerPrefs.GetInt("GuildRaidMaxDifficulty"))
        {
            // Reached when no maximum was saved or the eligible difficulty changed. The page then
            // moves to the eligible difficulty, and any change to a value above 0 flags the unlock
            // notice. Example: saved maximum 1, eligible 2 gives currentDifficulty 2 and the
            // notice. Otherwise the last chosen difficulty is restored if saved, else the field
            // keeps its default of 0.
            if (MainGameController.RunningGame.playerGuildData.EligibleDifficulty > 0)
            {
                unlockNewDifficulty = true;
            }
            currentDifficulty = MainGameController.RunningGame.playerGuildData.EligibleDifficulty;
        }
        else if (PlayerPrefs.HasKey("CurrentGuildRaidDifficulty"))
        {
            currentDifficulty = PlayerPrefs.GetInt("CurrentGuildRaidDifficulty");
        }

        // Both keys are written on every Awake, so the next visit compares against today's
        // eligibility and resumes the difficulty chosen here.
        PlayerPrefs.SetInt("GuildRaidMaxDifficulty", MainGameController.RunningGame.playerGuildData.EligibleDifficulty);
        PlayerPrefs.SetInt("CurrentGuildRaidDifficulty", currentDifficulty);
        PlayerPrefs.Save();

        // use this node for battle setup
        raidNode = ServerSettingManager.Instance.guildRaidNode;

        floorPetDict = new Dictionary<int, List<PetPanel>>();
        // Reward data is loaded into the popup up front, and the popup is closed if it was left
        // open so the page starts without it.
        rewardPopup.SetRewardData();
        if (rewardPopup.gameObject.activeInHierarchy)
        {
            rewardPopup.OnClose();
        }
    }

    /// <summary>
    /// Fetches the user's guild missions. Each score is written into the shared
    /// userGuildRaidMissionDict, and crowns and popup labels are updated. The MissionGuild
    /// component is then reloaded and asked to check completion. Pass false when the caller already
    /// shows its own loading indicator, as Setup does.
    /// </summary>
    public void RefreshGrowns(bool needLoadingIcon = true)
    {
        if (needLoadingIcon)
        {
            Utility.showLoadingIndicator(false, 0.5f);
        }

        APIRequest request = new APIRequest(APIPath.GetUserGuildMission, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
            {
                // i walks the response entries in order and indexes growns, missionCrowns and
                // missionLabels in parallel, so those arrays need at least as many slots as the
                // server sends entries.
                int i = 0;
                if (MainGameController.RunningGame.userGuildRaidMissionDict == null)
                {
                    MainGameController.RunningGame.userGuildRaidMissionDict = new Dictionary<string, int>();
                }

                if (responseJSONNode["user_guild_boss_mission"] != null)
                {
                    SimpleJSON.JSONNode missonAry = responseJSONNode["user_guild_boss_mission"].AsArray;

                    // An empty mission array marks every label as "no_quest" and lights no crown.
                    if (missonAry.Count == 0)
                    {
                        for (int loopi = 0; loopi < rewardPopup.missionLabels.Length; loopi++)
                        {
                            rewardPopup.missionLabels[loopi].text = Localization.Get("no_quest");
                        }
                    }
                    else
                    {
                        foreach (SimpleJSON.JSONNode user_mission in responseJSONNode["user_guild_boss_mission"].AsArray)
                        {
                            string missionKey = user_mission["mission_id"].Value;
                            int missionScore = user_mission["current_score"].AsInt;

                            MainGameController.RunningGame.userGuildRaidMissionDict[missionKey] = missionScore;

                            if (ServerSettingManager.Instance.dict_AllGuildMissionSetting.ContainsKey(missionKey))
                            {
                                GuildMissionSetting missionSetting = ServerSettingManager.Instance.dict_AllGuildMissionSetting[missionKey];

                                //刷新皇冠狀態
                                if (missionScore >= missionSetting.targetScore)
                                {
                                    // Crowns are only switched on here; a crown already on stays
                                    // on even if a later score is lower.
                                    UISprite crownSprite = growns[i];
                                    string spriteName = "Crown_On";
                                    rewardPopup.missionCrowns[i].spriteName = spriteName;
                                    crownSprite.spriteName = spriteName;
                                }
                                rewardPopup.missionLabels[i].text = missionSetting.description;

                                i++;
                            }
                            else
                            {
                                // 如果有出現異常值，就把任務pass掉不顯示
                                rewardPopup.missionLabels[i].text = Localization.Get("no_quest");
                                // A mission id missing from the settings still uses up a slot, so
                                // later missions keep their positions.
                                i++;
                            }
                        }
                    }
                    // The component is added only if missing, then reloaded, so later calls to
                    // GuildCastMission and GuildMissionAllFinish have a mission object to use.
                    mission = gameObject.AddMissingComponent<MissionGuild>();
                    mission.Reload();
                    StartCoroutine(GuildMissionAllFinish());

                    if (needLoadingIcon)
                    {
                        Utility.hideHalfLoadingIndicator();
                    }
                }
                else
                {
                    for (int num = 0; num < rewardPopup.missionLabels.Length; num++)
                    {
                        rewardPopup.missionLabels[num].text = Localization.Get("no_quest");
                    }
                }


            }, (response, apiError) =>
            {// addition error process
                // On a request error the indicator is hidden and labels, crowns and missions are
                // left as they were.
                Utility.hideHalfLoadingIndicator();
            }, null, 10f, false);
    }

    /// <summary>
    /// Adds one to the local guildCast counter and posts it as progress for mission "5". It then
    /// checks completion and, when refresh is true, reloads missions. mission must already be set
    /// by RefreshGrowns. Either callback clears wait, so a failed post still continues to the
    /// completion check.
    /// </summary>
    public IEnumerator GuildCastMission(bool refresh = true)
    {
        mission.guildCast += 1;
        Hashtable postData = new Hashtable();

        postData["mission_id"] = "5";
        postData["progress"] = mission.guildCast;
        bool wait = true;
        APIRequest.APICall(APIPath.UpdateGuildBossMission, NetworkHandler.HTTP_METHOD_POST, postData, (node) =>
        {
            wait = false;
        }, () =>
        {
            wait = false;
        }
        );
        // Polls once per frame until a callback has fired.
        while (wait)
        {
            yield return null;
        }
        yield return StartCoroutine(GuildMissionAllFinish(false));
        if (refresh)
        {
            RefreshGrowns();
        }
    }

    /// <summary>
    /// Asks MissionGuild to check completion from index 0 and yields one frame, so callers can wait
    /// on it with yield return.
    /// </summary>
    public IEnumerator GuildMissionAllFinish(bool refresh = true)
    {
        mission.CheckComplete(0);
        yield return null;
    }


    /// <summary>
    /// Reloads the whole page for currentDifficulty. Each server call waits on WaitAPIFinish before
    /// the next starts, so waves and buffs are in place before floors are built and selected.
    /// </summary>
    public IEnumerator Setup()
    {
        Utility.showLoadingIndicator(false);

        // Example: difficulty 2 reads raidNode["coop_battle_list"]["2"]; the battle name and end
        // date shown later come from this object.
        _battleObject = new GuildCoopBattleObject(raidNode["coop_battle_list"][currentDifficulty.ToString()]);

        // Disabling the component pauses Update, and with it the timer and icon refresh, while
        // data is half loaded; it is enabled again once the floors are built.
        enabled = false;

        // destory pets
        // 把目前有的怪都先刪掉
        {
            // Old enemy panels and buff icons belong to the previous load. They are destroyed and
            // both maps replaced, so SelectFloor and Update rebuild them for the new difficulty.
            var allPetsAry = floorPetDict.Values.ToArray();
            for (int i = 0; i < allPetsAry.Length; i++)
            {
                List<PetPanel> petpanels = allPetsAry[i];
                for (int j = 0; j < petpanels.Count; j++)
                {
                    if (petpanels[j] != null)
                    {
                        DestroyObject(petpanels[j].gameObject);
                    }
                }
            }



            var guildRaidSkillIconObjectAry = iconDict.Values.ToArray();
            for (int i = 0; i < guildRaidSkillIconObjectAry.Length; i++)
            {
                GuildRaidSkillIcon skillIconObject = guildRaidSkillIconObjectAry[i];

                Destroy(skillIconObject.gameObject);
            }

            iconDict = new Dictionary<string, GuildRaidSkillIcon>();
            floorPetDict = new Dictionary<int, List<PetPanel>>();
        }

        topUIPanel.gameObject.SetActive(false);
        floorPanel.gameObject.SetActive(false);
        // Missions reload without their own indicator; WaitAPIFinish holds Setup until that
        // request is done.
        RefreshGrowns(false);
        yield return StartCoroutine(APIRequester.WaitAPIFinish());

        Hashtable postData = new Hashtable();
        postData.Add("difficulty", currentDifficulty);
        postData.Add("guild_id", MainGameController.RunningGame.playerGuildData.GuildId);

        APIRequest request = new APIRequest(APIPath.GetGuildBossWaveDetail, NetworkHandler.HTTP_METHOD_POST, postData);

        Utility.showLoadingIndicator(false);

        APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
            {
                // Each wave becomes one floor. A failed request, or one without "waves", leaves
                // the previous waves list in place.
                if (responseJSONNode["waves"] != null)
                {
                    waves = new List<GameEngine_Battle.BattleWave>();
                    foreach (SimpleJSON.JSONNode waveNode in responseJSONNode["waves"].AsArray)
                    {
                        waves.Add(new GameEngine_Battle.BattleWave(waveNode, false));
                    }
                }
            }, 
            (www, apiError) =>
            {

            },
            null, 
            10f, true);

        yield return StartCoroutine(APIRequester.WaitAPIFinish());

        APIRequest getCurrentSkillRequest = new APIRequest(APIPath.GetGuildRaidCurrentUserBuff, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(
            getCurrentSkillRequest, 
            (responseJSONNode) =>
            {
                GuildRaidSkillData skillData = null;
                // A success without user_buff_data leaves _userSkillData unchanged. The socket
                // callback for buff activations is registered only on this success path.
                if (responseJSONNode["user_buff_data"] != null)
                {
                    skillData = new GuildRaidSkillData(responseJSONNode["user_buff_data"]);
                }

                if (skillData != null)
                {
                    SetCurrentkill(skillData);
                }

                CoopBossSocket.Instance.onSkillActive = SkillsStatusUpdate;
        }, 
            (www, apiError) =>
            {
                // A failed lookup clears the user's buff and disables both skill buttons.
                SetCurrentkill(null);
            },
            null, 
            10f, false);

        yield return StartCoroutine(APIRequester.WaitAPIFinish());

        postData = new Hashtable();
        postData.Add("difficulty", currentDifficulty);

        APIRequest getSkillRequest = new APIRequest(APIPath.GetGuildRaidCurrentBuffs, NetworkHandler.HTTP_METHOD_GET, postData);

        Utility.showLoadingIndicator(false, 0.5f);

        APIRequester.Instance.SendAPIRequestWithResponse(getSkillRequest, (responseJSONNode) =>
        {
            List<GuildRaidSkillData> skillDataList = new List<GuildRaidSkillData>();
            if (responseJSONNode["current_buff_list"] != null)
            {
                foreach (var node in responseJSONNode["current_buff_list"].AsArray)
                {
                    skillDataList.Add(new GuildRaidSkillData(node));
                }
            }

            SetSkills(skillDataList);
        }, 
            (www, apiError) =>
            {

            }, 
            null, 10f, false);

        yield return StartCoroutine(APIRequester.WaitAPIFinish());

        floorPanel.gameObject.SetActive(true);

        // Difficulties 1 and 2 share the hard background but use different tower art; every other
        // value gets the default set.
        switch (currentDifficulty)
        {
            case 1:
                bgSprite.spriteName = "Boss_BG_Hard";
                towerHeadSprite.spriteName = "Tower_Top_Hard";
                towerBottonSprite.spriteName = "Tower_Bottom_Hard";
                break;
            case 2:
                bgSprite.spriteName = "Boss_BG_Hard";
                towerHeadSprite.spriteName = "Tower_Top_Abyss";
                towerBottonSprite.spriteName = "Tower_Bottom_Abyss";
                break;
            default:
                bgSprite.spriteName = "Boss_BGTest";
                towerHeadSprite.spriteName = "Tower_Top";
                towerBottonSprite.spriteName = "Tower_Bottom";
                break;
        }

        // Must run before the floor loop, because it sets floorIndex to the first uncleared floor
        // that the cells are compared against.
        updateBattleRemainText();
        for (int i = 0; i < waves.Count; i++)
        {
            GameEngine_Battle.BattleWave wave = waves[i];

            // Existing cells are reused by position, and new ones are instantiated only past the
            // end of the list.
            var cellObject = floorCellList.Count <= i ? Instantiate(floorPrefab) : floorCellList[i].gameObject;

            if (floorCellList.Count <= i)
            {
                floorCellList.Add(cellObject.GetComponent<GuildRaidFloorCell>());
            }

            cellObject.SetActive(true);
            cellObject.transform.parent = towerParent;
            cellObject.transform.localScale = Vector3.one;
            // Floors are stacked 95 units apart from y = 40, and the tower top goes 53 above the
            // highest floor. Example: with 3 waves, floors sit at 40, 135 and 230, and the top at
            // 283.
            cellObject.transform.localPosition = new Vector3(0, i * 95 + 40, 0);
            // The third argument is true for every floor at or below floorIndex. Example: with 5
            // floors where floors 0 and 1 are cleared, floorIndex is 2, so cells 0 to 2 get true.
            floorCellList[i].SetUp(i, wave, floorIndex >= i, currentDifficulty);
            floorCellList[i].selectCallBack = SelectFloor;

            if (i + 1 == waves.Count)
            {
                towerHeadSprite.transform.localPosition = new Vector3(0, i * 95 + 93, 0);
            }
        }

        // Cells beyond the wave count are hidden and reparented under the page, so they drop out
        // of the tower until a later Setup needs them again.
        for (int i = 0; i < floorCellList.Count; i++)
        {
            GameObject cellObject = floorCellList[i].gameObject;
            if (waves.Count <= i)
            {
                cellObject.SetActive(false);
                cellObject.transform.parent = transform;
            }
        }

        // Falls back to the bottom floor if floorIndex was never set, so the Select call below has
        // a valid index.
        if (floorIndex < 0)
        {
            floorIndex = 0;
        }

        floorScrollView.verticalScrollBar.value = 1;
        floorCellList[floorIndex].Select(true);
        
        enabled = true;

        // The title is the localized raid name with "@difficulty" replaced by the localized
        // difficulty name; the unlock notice below reuses this text.
        NavBar.Instance.TitleLabel.text = Localization.Get("guildRaidName").Replace("@difficulty", Localization.Get("difficulty" + currentDifficulty));

        Utility.hideHalfLoadingIndicator();
        // 檢查未來解鎖新難度時提示出來
        if (unlockNewDifficulty)
        {
            Utility.ShowAlertMessageBox(
                Localization.Get("notice"),
                Localization.Format("unlockObject", NavBar.Instance.TitleLabel.text), string.Empty,
                null
                );
            unlockNewDifficulty = false;
        }
    }

    /// <summary>
    /// The throttle below returns early except about once a second, so the countdown, buff icons
    /// and skill buttons all refresh at that rate.
    /// </summary>
    void Update()
    {
        // ============================================================================== 修改timer

        if (Time.time >= lastUpdatetime + updateFrequency)
        {
            lastUpdatetime = Time.time;
        }
        else
        {
            return;
        }

        if (_battleObject != null)
        {
            var now = System.DateTime.Now;
            if (now < _battleObject.raidEndDate)
            {
                TimeSpan timeSpan = _battleObject.raidEndDate - GameTime.Instance.ServerTime;
                // More than a day left shows days plus hours; otherwise H:MM:SS. Example: 0 days 3
                // h 7 min 9 s shows "3:07:09".
                if (timeSpan.Days > 0)
                {
                    endTimeLabel.text = timeSpan.Days + Localization.Get("day") + timeSpan.Hours + Localization.Get("hour");
                }
                else
                {
                    endTimeLabel.text = timeSpan.Hours.ToString("D1") + ":" + timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
                }
            }
            else
            {
                endTimeLabel.text = Localization.Get("ended");
            }
        }


        var serverTime = GameTime.Instance.ServerUnixForCountDown;
        // Keeps only buffs with a known setting, a positive end time and an end time later than
        // the server time. Equal keys collapse to one entry.
        if (_skillList != null && _skillList.Count > 0)
        {
            bool needUpdate = false;
            var skillDict = new Dictionary<string, GuildRaidSkillData>();
            foreach (var skill in _skillList)
            {
                if (ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting.ContainsKey(skill.buffID) && skill.buffEndTime > 0 && skill.buffEndTime > serverTime)
                {
                    var key = string.Format("[{0}][{1}]{2}", skill.buffID, skill.buffEndTime, skill.userID);
                    skillDict[key] = skill;
                }
            }

            // Icons whose key is no longer active are destroyed and dropped from iconDict; this
            // pass runs only when there are fewer active entries than icons.
            if (skillDict.Count < iconDict.Count)
            {
                List<string> removeList = new List<string>();
                var keys = iconDict.Keys.ToList();
                foreach (var key in keys)
                {
                    if (!skillDict.ContainsKey(key))
                    {
                        // remove
                        removeList.Add(key);
                    }
                }

                foreach (var key in removeList)
                {
                    Destroy(iconDict[key].gameObject);
                    needUpdate = true;
                    iconDict.Remove(key);
                }
            }

            {
                GuildRaidSkillIcon icon = null;

                // Active buffs without an icon get a new one under the grid. Every active icon
                // then gets its buff id and remaining time text.
                foreach (var kv in skillDict)
                {
                    if (iconDict.ContainsKey(kv.Key))
                    {
                        icon = iconDict[kv.Key];
                    }
                    else
                    {
                        icon = Instantiate(skillIconPrefab).GetComponent<GuildRaidSkillIcon>();
                        if (icon != null)
                        {
                            iconDict[kv.Key] = icon;
                            icon.name = kv.Key;
                            icon.transform.parent = skillIconGrid.transform;
                            icon.transform.localScale = Vector3.one;
                            needUpdate = true;
                        }
                    }

                    if (icon != null)
                    {
                        iconDict[kv.Key].SetData(kv.Value.buffID, Utility.TimeString(kv.Value.buffEndTime, serverTime, false));
                    }
                }

                if (needUpdate)
                {
                    skillIconGrid.Reposition();
                    skillIconScrollView.ResetPosition();
                    // Called by method name after 0.05 s, so renaming ResetSkillScrollBar would
                    // silently break this call.
                    Invoke("ResetSkillScrollBar", 0.05f);
                }
            }
        }

        // An end time of 0 shows "active" and enables the activate button. Otherwise the label
        // shows the cooldown, clamped at 0, and refresh is enabled once the end time has passed.
        // Example: end 1000 at server time 940 shows 00:01:00 with refresh disabled.
        if (_userSkillData != null)
        {
            var remainSec = _userSkillData.buffEndTime - serverTime;
            activeSkillLabel.text = _userSkillData.buffEndTime != 0 ? Localization.Get("cooldownTime") + "\n" + TimeSpan.FromSeconds(remainSec <= 0 ? 0 : remainSec) : Localization.Get("active");

            SetupButtonStatus(activeSkillBtn, _userSkillData.buffEndTime == 0);
            SetupButtonStatus(refreshSkillBtn, _userSkillData.buffEndTime < serverTime);
        }
    }

    public void CloseEnemyDetail()
    {
        topUIPanel.gameObject.SetActive(false);
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ResetSkillScrollBar()
    {
        skillIconScrollView.horizontalScrollBar.value = 0;
    }

    /// <summary>
    /// data must be a RewardData; the cast throws for any other type.
    /// </summary>
    public void UpdateRewardCell(GameObject go, object data)
    {
        var icon = go.GetComponent<RewardIconController>();
        icon.SetupRewardData((RewardData)data);
    }
    /// <summary>
    /// 選到不同關卡時顯示當前關卡的報酬與怪物
    /// </summary>
    /// <param name="floorCell"></param>
    public void SelectFloor(GuildRaidFloorCell floorCell)
    {

        // Only the previous cell is deselected, and only when a different floor is picked.
        // floorIndex must already be a valid index, as Setup ensures.
        if (floorCell.index != floorIndex)
        {
            floorCellList[floorIndex].Select(false);
        }

        clearGroup.SetActive(floorCell.isClear);

        var wave = floorCell.wave;

        var dataList = new List<object>();

        // Reward icons are rebuilt from the Resources prefab on every selection. They are listed
        // only when rewards exist for this difficulty, at 0.75 scale.
        rewardGrid.RemoveAllChild();

        if (ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards.ContainsKey(currentDifficulty))
        {
            for (int i = 0; i < ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[currentDifficulty][floorCell.index].Count; i++)
            {
                var rewardData = ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[currentDifficulty][floorCell.index][i];
                var icon = ((GameObject)Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"))).GetComponent<RewardIconController>();
                icon.SetupRewardData(rewardData);
                icon.transform.parent = rewardGrid.transform;
                icon.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                icon.name = "RewardIcon_" + i;
            }

            rewardGrid.Reposition();

            rewardScrollView.horizontalScrollBar.value = 0;
        }

        // The old floor's enemies are hidden before the new floor's are shown. This uses
        // floorIndex before it is updated at the end of the method.
        if (floorPetDict.ContainsKey(floorIndex))
        {
            foreach (PetPanel panel in floorPetDict[floorIndex])
            {
                panel.gameObject.SetActive(false);
            }
        }

        if (floorPetDict.ContainsKey(floorCell.index))
        {
            foreach (PetPanel panel in floorPetDict[floorCell.index])
            {
                panel.gameObject.SetActive(true);
            }
        }
        else
        {
            // First visit to a floor creates one panel per enemy and caches the list, even if
            // empty; null panels are skipped.
            var panels = new List<PetPanel>();
            var petData = wave.Enemies;
            for (int i = 0; i < petData.Count; i++)
            {
                PetPanel panel = CreatePetPanelObject(petData[i]);
                if (panel != null)
                {
                    panels.Add(panel);
                }
            }

            floorPetDict.Add(floorCell.index, panels);
        }

        // Updated last, so the hide step above still saw the previous floor.
        floorIndex = floorCell.index;

        floorIndexLabel.text = floorCell.floorIndexLabel.text;
    }

    /// <summary>
    /// Returns whatever the callback assigned before AssetsManager.CreatePetPanelObject returned,
    /// and null otherwise. The callback sets the pet up as an idle enemy and places it by stand
    /// position. It also swaps in the raid HP bar and adds a long-press trigger that opens the
    /// detail popup.
    /// </summary>
    public PetPanel CreatePetPanelObject(GameEngine_Pet.PetSerializedData_v2 petData)
    {
        PetPanel panel = null;
        AssetsManager.CreatePetPanelObject(
            petData, 
            gameObject,
            (value) =>
            {
                panel = value;

                panel.setIsPlayer(false);

                Pet pet = panel._petObject.GetComponent<Pet>();
                pet.PetData = petData;
                pet.IsEnemy = true;
                pet.IdlePlay();
                MeshRenderer meshRenderer = pet.SkeletonAnim.GetComponent<MeshRenderer>();
                if (meshRenderer != null && meshRenderer.sharedMaterial != null)
                {
                    meshRenderer.sortingOrder = 5;
                }
                // A negative x scale mirrors the skeleton, and its x offset is negated to match
                // the flipped side.
                pet.SkeletonAnim.transform.localScale = new Vector3(-65, 65, 0);
                pet.SkeletonAnim.transform.localPosition = new Vector3(pet.SkeletonAnim.transform.localPosition.x * -1, pet.SkeletonAnim.transform.localPosition.y, pet.SkeletonAnim.transform.localPosition.z);
                pet.SetupSkill(false);

                // Bosses use slot 5; other enemies use stand position minus one, clamped to 0.
                int posIndex = petData.IsBoss ? 5 : petData.standPositionIndex - 1;

                if (posIndex < 0)
                {
                    posIndex = 0;
                }
                panel.transform.localPosition = new Vector3(0, -130, 0);

                // Slot used for the standby position. It keeps stand position minus one when
                // positive; otherwise bosses get 5 and others get posIndex. Examples: stand 3
                // gives slot 2; a boss at stand 1 gives 5; a boss at stand 4 keeps slot 3. Stand
                // positions above 8 would fall outside enyPos.
                int offset_Index_forEnyPos = petData.standPositionIndex - 1;

                if (offset_Index_forEnyPos <= 0)
                {
                    if (pet.PetData.IsBoss)
                    {
                        offset_Index_forEnyPos = 5;
                    }
                    else {
                        offset_Index_forEnyPos = posIndex;
                    }
                }

                panel.setStandByPostion(enyPos[offset_Index_forEnyPos]);

                // The panel's built-in HP bar is hidden and replaced by the raid prefab at the
                // same parent and position; panel._hpBarObject then points to the new bar.
                var hpbarObject = Instantiate(hpBarPrefab);
                hpbarObject.transform.parent = panel._hpBarObject.transform.parent;
                hpbarObject.transform.localPosition = panel._hpBarObject.transform.localPosition;
                hpbarObject.transform.localScale = Vector3.one;
                panel._hpBarObject.SetActive(false);
                panel._hpBarObject = hpbarObject;
                PetHpBar hpBar = panel._hpBarObject.GetComponent<PetHpBar>();
                hpBar.GetComponent<UIPanel>().sortingOrder = 5;
                hpBar.Setup(pet);

                // The bar is capped at local y 168 and then at a fixed world y, so tall enemies
                // keep their bars within those limits.
                if (hpBar.transform.localPosition.y > 168)
                {
                    hpBar.transform.localPosition = new Vector3(hpBar.transform.localPosition.x, 168, hpBar.transform.localPosition.z);
                }
                if (hpBar.transform.position.y > 0.58978873f)
                {
                    hpBar.transform.position = new Vector3(hpBar.transform.position.x, 0.58978873f, hpBar.transform.position.z);
                }

                // The collider matches the pet's UISprite size so long presses register. The
                // trigger calls ShowPetDetailAndSkill by name with this pet.
                BoxCollider collider = panel._petObject.AddComponent<BoxCollider>();
                collider.size = new Vector3(pet.GetComponent<UISprite>().width, pet.GetComponent<UISprite>().height, 0);

                JalleVel.NGUI_Editor.Interaction.SymeniaEventTrigger eventTrigger = panel._petObject.AddComponent<JalleVel.NGUI_Editor.Interaction.SymeniaEventTrigger>();
                EventDelegate eventDelegate = new EventDelegate(this, "ShowPetDetailAndSkill");
                eventDelegate.parameters[0] = new EventDelegate.Parameter(pet);
                eventTrigger.onLongPress.Add(eventDelegate);
            });

        return panel;
    }

    /// <summary>
    /// Opens the top panel with the pet detail popup, and with a skill alert when the first active
    /// skill has properties. Launching is disabled unless every battle condition holds. Pets from
    /// CreatePetPanelObject have IsEnemy set, so for them launch is always disabled.
    /// </summary>
    public void ShowPetDetailAndSkill(Pet pet)
    {
        topUIPanel.gameObject.SetActive(true);

        bool showSkill = true;

        GameEngine_Pet.Skill.SkillInfo_v2 skill = pet.PetData.ActiveSkills.First(null);
        if (skill == null || skill.Properties == null || skill.Properties.Count <= 0)
        {
            showSkill = false;
        }
        else
        {
            bool isInBattle = true;

            isInBattle &= !pet.IsEnemy;
            isInBattle &= skill != null && skill.Properties != null && skill.Properties.Count > 0;
            isInBattle &= !pet.negative.Silenced;
            isInBattle &= !pet.negative.Paralysis;
            isInBattle &= !pet.negative.Sleep;
            isInBattle &= !pet.negative.Restrict;
            isInBattle &= !pet.negative.IceSeal;
            isInBattle &= pet.PetData.ActiveSkills.Count > 0;
            isInBattle &= pet.GetSkillCD() <= 0;


            // The alert is created once. Its cancel callback destroys the detail popup, hides the
            // top panel and clears _skillAlert, so the next long press builds a fresh one.
            if (_skillAlert == null)
            {
                GameObject skillAlertObject = (GameObject)Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SkillAlert"));
                skillAlertObject.name = "SkillAlert";
                skillAlertObject.transform.parent = topUIPanel.transform;
                skillAlertObject.transform.localScale = Vector3.one;
                skillAlertObject.transform.localPosition = Vector3.zero;

                _skillAlert = skillAlertObject.GetComponent<SkillAlert>();
                _skillAlert._pet = pet;
                _skillAlert.disableLaunch = !isInBattle;
                _skillAlert._description.transform.parent.GetComponent<UIPanel>().sortingOrder = 22;
                _skillAlert.onLaunchCancelled = (isCancelled) =>
                {
                    if (_petBattleDetailPopup != null)
                    {
                        Destroy(_petBattleDetailPopup.gameObject);
                    }
                    topUIPanel.gameObject.SetActive(false);
                    _skillAlert = null;
                };
            }

            if (_skillAlert != null)
            {
                _skillAlert._pet = pet;
                _skillAlert.seat = -1;
                _skillAlert.disableLaunch = !isInBattle;
                _skillAlert.UpdateUI();
                UIPanel panel = _skillAlert.GetComponent<UIPanel>();
                panel.sortingOrder = 20;
                panel.depth = 20;
            }
        }

        // The detail popup is reused across presses. It sits 170 units up when the skill alert is
        // shown, else centred.
        if (_petBattleDetailPopup == null)
        {
            GameObject popupObject = Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetBattleDetail/PetBattleDetailMenuPopup") as GameObject);
            _petBattleDetailPopup = popupObject.GetComponent<PetBattleDetailPopup>();
        }

        _petBattleDetailPopup.transform.parent = topUIPanel.transform;
        _petBattleDetailPopup.transform.localPosition = new Vector3(0, showSkill ? 170 : 0, 0);
        _petBattleDetailPopup.transform.localScale = Vector3.one;
        infoPopupTouched = true;
        _petBattleDetailPopup.ImportPet(pet, -1);
    }

    /// <summary>
    /// Does nothing if the new-day relogin check fires or the battle window is closed; a second
    /// press restarts the hand-off instead of running two.
    /// </summary>
    public void OnBattleBtnCleck()
    {
        if (MainSceneController.Instance.CheckNewDayRelogin()) return;

        if (IsBattleTime())
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
            if (coNextPage != null)
            {
                StopCoroutine(coNextPage);
            }
            coNextPage = StartCoroutine(NextPage());
        }
    }

    /// <summary>
    /// Waits for the global socket, attaches the user's buff as the battle boost and prepares the
    /// battle. It then clears the teammate and opens team arrangement without a teammate.
    /// </summary>
    IEnumerator NextPage()
    {
        yield return StartCoroutine(GlobalSocket.WaitSocket());

        _battleObject.boostData = _userSkillData;
        GameEngine_Battle.BattleManager.PrepareBattle(_battleObject);
        MainGameController.RunningGame.playerInfo.selectedTeamateData = null;
        TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.BattleWithoutTeamate);

        coNextPage = null;
    }

    public void SetSkills(List<GuildRaidSkillData> skillList)
    {
        _skillList = skillList;
    }

    /// <summary>
    /// Socket callback for a buff activation. Buffs from another difficulty are ignored. The end
    /// time is parsed from text, and a parse failure leaves 0, which Update filters out. _skillList
    /// must already have been set through SetSkills.
    /// </summary>
    public void SkillsStatusUpdate(SimpleJSON.JSONNode node)
    {
        GuildRaidSkillData skillData = new GuildRaidSkillData(node);

        if (skillData.difficulty != currentDifficulty)
        {
            return;
        }

        long.TryParse(node["buff_end_time"].Value, out skillData.buffEndTime);

        _skillList.Add(skillData);

        SetSkills(_skillList);
    }

    /// <summary>
    /// Null disables both skill buttons and shows a cost of 0. Otherwise the refresh cost starts at
    /// 10 and doubles per restCount, so restCount 3 gives 80. The buttons follow the same rules as
    /// in Update.
    /// </summary>
    public void SetCurrentkill(GuildRaidSkillData skillData)
    {
        _userSkillData = skillData;
        if (_userSkillData == null)
        {
            refreshCostLabel.text = "0";

            SetupButtonStatus(activeSkillBtn, false);
            SetupButtonStatus(refreshSkillBtn, false);
            return;
        }


        var setting = _userSkillData.setting;

        var authCost = 10;
        for (int i = 0; i < _userSkillData.restCount; i++)
        {
            authCost *= 2;
        }

        var serverTime = GameTime.Instance.ServerUnixForCountDown;

        SetupButtonStatus(activeSkillBtn, _userSkillData.buffEndTime == 0);
        SetupButtonStatus(refreshSkillBtn, _userSkillData.buffEndTime < serverTime);

        skillNameLabel.text = setting.name;
        skillSprite.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(skillData.buffID));
        refreshCostLabel.text = authCost.ToString();
    }

    /// <summary>
    /// Any exception, for example from a null button, is swallowed, so a missing button leaves the
    /// state unchanged.
    /// </summary>
    public void SetupButtonStatus(UIButton button, bool enable)
    {
        try
        {
            button.isEnabled = enable;
            button.SetState(enable ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
        }
        catch { }
    }

    public void ShowMissionAndRewardPopup()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // Raised to order 200 before opening so the popup draws above the page, then centred.
        rewardPopup.Reorder(200);
        rewardPopup.OpenPopup();

        rewardPopup.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Shares its setup with the refresh popup; only this one calls SetupForActive. Closing either
    /// popup feeds the updated buff back through SetCurrentkill.
    /// </summary>
    public void ShowGuildRaidSkillActivePopup()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (!IsBattleTime()) return;

        var go = CommonMethod.ShowPopUpPage(skillUpdatePopupPrefab);
        var popup = go.GetComponent<GuildRaidSkillUpdatePopup>();
        popup.page = this;
        popup.SetupPopup(_userSkillData, _battleObject, currentDifficulty);
        popup.SetupForActive();
        popup.onCloseUpdate = SetCurrentkill;
    }

    public void ShowGuildRaidSkillRefreshPopup()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (!IsBattleTime()) return;

        var go = CommonMethod.ShowPopUpPage(skillUpdatePopupPrefab);
        var popup = go.GetComponent<GuildRaidSkillUpdatePopup>();
        popup.page = this;
        popup.SetupPopup(_userSkillData, _battleObject, currentDifficulty);
        popup.onCloseUpdate = SetCurrentkill;
    }

    public void ShowGuildRaidSkillList()
    {
        var go = CommonMethod.ShowPopUpPage(skillListPopupPrefab);
        var skillsPopup = go.GetComponent<GuildRaidSkillsPopup>();
        skillsPopup.SetupPopup(currentDifficulty);
    }

    /// <summary>
    /// Clears the socket callback so later buff events do not reach a destroyed page.
    /// </summary>
    void OnDestroy()
    {
        CoopBossSocket.Instance.onSkillActive = null;
    }

    public void WillApper()
    {
        //已經是在載入頁面
    }

    public void DidApper()
    {
        // Setting a different value first makes the second assignment a real change, so the bar is
        // updated even when it was already 0.
        rewardScrollView.horizontalScrollBar.value = 0.1f;
        rewardScrollView.horizontalScrollBar.value = 0;

        StartCoroutine(DelayDidApper());
    }

    /// <summary>
    /// Shows battles left out of a fixed 3 and finds the first floor with any enemy above 0 HP.
    /// Example: 4 floors with 0 and 1 cleared gives clearFloorCount 2 and floorIndex 2. All cleared
    /// gives floorIndex 3, clearFloorCount 4 and a disabled battle button.
    /// </summary>
    void updateBattleRemainText()
    {
        var battleLeft = MainGameController.RunningGame.playerGuildData.MemberList[MainGameController.RunningGame.playerInfo.UserID].DataGuildMember.BossBattleLeft;
        battleAmountLabel.text = battleLeft.ToString();
        BattleMaxLabel.text = "/" + 3;
        floorNameLabel.text = _battleObject.BattleName;

        for (int i = 0; i < waves.Count; i++)
        {
            bool isClearLevel = true;
            foreach (var petData in waves[i].Enemies)
            {
                if (petData.CurrentHP > 0)
                {
                    isClearLevel = false;
                    break;
                }
            }

            if (!isClearLevel)
            {
                clearFloorCount = i;
                floorIndex = i;
                break;
            }

            if (i + 1 == waves.Count)
            {
                floorIndex = i;
                clearFloorCount = i + 1;
            }
        }
        var isClear = clearFloorCount == waves.Count;
        batlleBtn.isEnabled = battleLeft > 0 && !isClear;
    }

    /// <summary>
    /// Waits a frame and raises the page's sorting orders. WillBeBack lowers the same panels by the
    /// same amounts, so the two calls must stay paired. The top panel is set to fixed values
    /// instead, and enemy renderers and HP bars are reset to order 5.
    /// </summary>
    public IEnumerator DelayDidApper()
    {
        yield return new WaitForEndOfFrame();
        GetComponent<UIPanel>().sortingOrder += 2;
        rewardScrollView.GetComponent<UIPanel>().sortingOrder += 3;
        skillIconScrollView.GetComponent<UIPanel>().sortingOrder += 2;


        floorPanel.sortingOrder += 2;
        endTimePanel.sortingOrder += 3;

        topUIPanel.sortingOrder = 20;
        topUIPanel.depth = 19;
        // 修改當日戰鬥次數等訊息

        if (_battleObject != null)
        {
            // Battle counts are recomputed here only if Setup has not yet set floorIndex.
            if (floorIndex == -1)
            {
                updateBattleRemainText();
            }
        }

        if (floorPetDict != null)
        {
            var panelList = floorPetDict.Values.ToList();
            foreach (var petPanelList in panelList)
            {
                foreach (var petPanel in petPanelList)
                {
                    MeshRenderer meshRenderer = petPanel.PetObj.SkeletonAnim.GetComponent<MeshRenderer>();
                    if (meshRenderer != null && meshRenderer.sharedMaterial != null)
                    {
                        meshRenderer.sortingOrder = 5;
                    }
                    petPanel._hpBarObject.GetComponent<UIPanel>().sortingOrder = 5;
                }
            }
        }
    }

    /// <summary>
    /// When raidDataRefresh is set, the unlock check is run again and the page always moves to the
    /// eligible difficulty before Setup reloads it. It then undoes the sorting increases made in
    /// DelayDidApper.
    /// </summary>
    public IEnumerator WillBeBack()
    {
        if (instance.raidDataRefresh)
        {
            if (!PlayerPrefs.HasKey("GuildRaidMaxDifficulty") || MainGameController.RunningGame.playerGuildData.EligibleDifficulty != PlayerPrefs.GetInt("GuildRaidMaxDifficulty"))
            {
                if (MainGameController.RunningGame.playerGuildData.EligibleDifficulty > 0)
                {
                    unlockNewDifficulty = true;
                }
            }

            currentDifficulty = MainGameController.RunningGame.playerGuildData.EligibleDifficulty;

            yield return StartCoroutine(Setup());
            instance.raidDataRefresh = false;
        }

        yield return new WaitForEndOfFrame();

        GetComponent<UIPanel>().sortingOrder -= 2;
        rewardScrollView.GetComponent<UIPanel>().sortingOrder -= 3;
        skillIconScrollView.GetComponent<UIPanel>().sortingOrder -= 2;
        floorPanel.sortingOrder -= 2;
        endTimePanel.sortingOrder -= 3;

    }

    /// <summary>
    /// Shows the closed-battle notice when the raid window is shut; callers return early on false.
    /// </summary>
    public bool IsBattleTime()
    {
        var isOpen = Utility.IsGuildBossBattleOpen();

        if (!isOpen)
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("2013_BATTLE_CLOSED"));
        }

        return isOpen;
    }

    /// <summary>
    /// Lists every difficulty from 0 up to and including the eligible one. Example: eligible 2
    /// gives three choices, 0, 1 and 2.
    /// </summary>
    public void ShowSelectDifficultyPopup()
    {
        var values = new List<object>();
        var keys = new List<string>();

        for (int i = 0; i <= MainGameController.RunningGame.playerGuildData.EligibleDifficulty; i++)
        {
            values.Add(i);
            keys.Add(Localization.Get("difficulty" + i));
        }

        var popup = CommonMethod.ShowPopUpPage(difficultyPopupPrefab);
        popup.GetComponent<SelectOnePopup>().Setup(Localization.Get("chooseDifficulty"), 
            keys, 
            values, 
            SelectDifficulty);
    }

    public void SelectDifficulty(object data)
    {
        // data must be a boxed int from the list above. Picking the current difficulty does
        // nothing; any other value is saved and the page is rebuilt through Setup.
        int value = (int)data;
        if (currentDifficulty == value)
            return;
        
        currentDifficulty = value;
        
        PlayerPrefs.SetInt("CurrentGuildRaidDifficulty", currentDifficulty);
        PlayerPrefs.Save();

        StartCoroutine(Setup());
    }
}
