/*
 * Runs a welfare page for a one-time growth pack, mall package 35. Buyers claim rewards at
 * player-level milestones, and a second tab shows server-wide rewards unlocked by how many players
 * bought the pack. Milestones are read once from config into static dictionaries. Each milestone's
 * claimed state is decoded from three bitmask ints in the user's growth record. CheckAvail decides
 * visibility, Init builds the cell pools, PageIn sets up the buy button and tabs, and the claim,
 * purchase and count-query coroutines refresh the lists after each server reply.
 */
using Newtonsoft.Json.Linq;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Welfare_GrowingPack : WelfareSub
{
    public UIScrollModule scrollModule;
    public UIWidget buyButton;
    public UILabel packPrice;
    public UILabel priceUnit;
    public UISprite gemIcon;
    public UILabel timeLabel;
    public UILabel eventCount;
    private MallPackageSetting package;
    private GlobalRewardSetting globalRewardSetting;
    /// <summary>
    /// Stays false unless ApiRecord sets it. CheckAvail hides the page while it is true.
    /// </summary>
    public bool hasAllGot = false;
    /// <summary>
    /// True when the purchase record for package 35 has a positive purchaseCount. It gates
    /// milestone claims and the buy flow.
    /// </summary>
    public bool hasPurchase = false;
    /// <summary>
    /// Set while a purchase is in flight so repeated clicks cannot open a second payment. The
    /// failure callback resets it; the success path leaves it set, and hasPurchase then
    /// short-circuits the button.
    /// </summary>
    public bool isPurchase = false;
    /// <summary>
    /// True after ApiRecord when the pack is bought and at least one milestone is not yet
    /// Collected.
    /// </summary>
    public bool notGotAll = false;
    public GameObject margin;
    #region New erea
    public TabBar buttonBar;
    public UIPanel ServerBounesBtnGroup;
    public UIScrollModule ServerBounesScrollModule;
    public UISprite ShowGrowingPackBtn;
    public UISprite ShowServerBounesBtn;

    /// <summary>
    /// Number of players who bought the pack, as reported by the server. It is shown in eventCount
    /// and used as the shared progress of every server-bonus row.
    /// </summary>
    private int serverEventCount;
    /// <summary>
    /// TabBar callback. Index 0 shows the growth milestones and index 1 the server bonuses; any
    /// other index is ignored.
    /// </summary>
    protected void onTabBarSelected(int selectedIndex)
    {
        switch (selectedIndex)
        {
            case 0:
                ToGrowingPack();
                break;
            case 1:
                ToServerBounes();
                break;
        }
    }

    /// <summary>
    /// Handle to the running count query, so PageOut can stop it if the page closes before the
    /// reply arrives.
    /// </summary>
    Coroutine QueryCoroutine;

    public void ToGrowingPack()
    {
        page.topLoader.LoadTex("/menu/Welfare/Banner/Welfare_TopBG_2.png");
        // The other tab's grid is cleared and hidden so only one scroll list is live at a time.
        ServerBounesScrollModule.ClearGrid();
        ServerBounesScrollModule.gameObject.SetActive(false);
        scrollModule.gameObject.SetActive(true);

        SetupRewardData();
        if (eventCount != null)
            eventCount.gameObject.SetActive(false);
    }

    public void ToServerBounes()
    {
        page.topLoader.LoadTex("/menu/Welfare/Banner/Welfare_TopBG_7.png");
        scrollModule.ClearGrid();
        scrollModule.gameObject.SetActive(false);
        // The bonus list must be active before SetupServerBounesRewardData runs, because that
        // method returns early when the module is inactive in the hierarchy.
        ServerBounesScrollModule.gameObject.SetActive(true);
        SetupServerBounesRewardData();
        if (eventCount != null)
        {
            eventCount.gameObject.SetActive(true);
            // The count is appended after a colon, e.g. a count of 120 is passed as ":120".
            eventCount.text = Localization.Format("purchased_user_count", ":" + serverEventCount);
        }
    }
    #endregion
    /// <summary>
    /// from, to and duration default to the widest range, so with no end set GetRemainTime reports
    /// an almost unbounded span.
    /// </summary>
    public DateTime from = DateTime.MinValue;
    public DateTime to = DateTime.MaxValue;
    public TimeSpan duration = TimeSpan.MaxValue;
    /// <summary>
    /// Returns the time from server time to the end of the window, floored at zero. For example,
    /// with to at 18:00 and server time 17:30 it returns 30 minutes; at or after 18:00 it returns
    /// TimeSpan.Zero.
    /// </summary>
    public TimeSpan GetRemainTime()
    {
        DateTime now = GameTime.Instance.ServerTime;
        if (now.CompareTo(to) < 0)
        {
            return to.Subtract(now);
        }
        else
        {
            return TimeSpan.Zero;
        }
    }

    public override string Title
    {
        get
        {
            return Localization.Get("welfare_growing");
        }
    }

    public override string FileBanner
    {
        get
        {
            return "Welfare_TopBG_2.png";
        }
    }

    public override string FileCatalog
    {
        get
        {
            return "Welfare_2.png";
        }
    }

    protected internal override IEnumerator CheckAvail()
    {
        yield return StartCoroutine(base.CheckAvail());
        // EventId is set before ApiRecord, because ApiRecord sends it when it has to fetch the
        // record from the server.
        EventId = "35";
        ApiSetting();
        Dictionary<int, MallPackageSetting> packageList = ServerSettingManager.Instance.dict_MallPackageSetting;
        if (packageList.ContainsKey(35))
            package = packageList[35];

        // If package is null, the && short-circuits, so levelRequirement is never read on a null
        // package.
        isAvail = (package != null);
        isAvail = isAvail && MainGameController.RunningGame.playerInfo.Level >= package.levelRequirement;

        if (isAvail)
        {
            if (package.costType == RewardType.Gem)
            {
                packPrice.text = package.assetValue.ToString();
            }
            else
            {
                // Real-money packs show the currency prefix with two decimals, e.g. 4.99. Gem
                // packs show the raw asset value.
                packPrice.text = Converter.GetCurrency() + package.price.ToString("0.00");
            }
            PurchasedPackage packageRecord = package.FindPurchaseRecord();
            hasPurchase = packageRecord != null && packageRecord.purchaseCount > 0;

            // Passing the cached record decodes it locally. If the cache is null, ApiRecord
            // fetches it and stores it back on RunningGame.
            yield return StartCoroutine(ApiRecord(MainGameController.RunningGame.userPackageGrowthRecord));

            // A buyer sees the page only while some milestone is unclaimed. A non-buyer keeps it
            // visible so the pack can be bought.
            if (hasPurchase)
            {
                isAvail = notGotAll;
            }
            isAvail &= !hasAllGot;
        }
    }
    /// <summary>
    /// Static check for a badge. It returns false when package 35 is missing or has not been
    /// bought. Otherwise it refreshes milestone statuses from the cached record and returns true at
    /// the first milestone that is reached but unclaimed. If none is found, it falls back to
    /// whether the page has never been opened.
    /// </summary>
    public static bool HadNew()
    {
        ApiSetting();
        Dictionary<int, MallPackageSetting> packageList = ServerSettingManager.Instance.dict_MallPackageSetting;
        MallPackageSetting package = null;
        if (packageList.ContainsKey(35))
            package = packageList[35];
        if (package == null)
            return false;
        PurchasedPackage packageRecord = package.FindPurchaseRecord();
        if (packageRecord == null || packageRecord.purchaseCount <= 0)
            return false;
        int id = 0;
        int bit = 0;
        bool got = false;
        int bit1 = 0;
        int bit2 = 0;
        int bit3 = 0;

        JSONNode response = MainGameController.RunningGame.userPackageGrowthRecord;
        if (response != null)
        {
            JSONNode recoredNode = response;

            if (recoredNode != null)
            {
                if (recoredNode["reward_data_1"] != null)
                    bit1 = recoredNode["reward_data_1"].AsInt;
                if (recoredNode["reward_data_2"] != null)
                    bit2 = recoredNode["reward_data_2"].AsInt;
                if (recoredNode["reward_data_3"] != null)
                    bit3 = recoredNode["reward_data_3"].AsInt;
            }
        }
        int level = MainGameController.RunningGame.playerInfo.Level;
        foreach (KeyValuePair<string, LevelMissionData> pair in dictLevels)
        {
            if (int.TryParse(pair.Key, out id))
            {
                got = false;
                // Each numeric key maps to one bit. For example, key 3 lies in the first word (3 /
                // 32 = 0) and tests bit 2 of reward_data_1.
                bit = id - 1;
                switch (id / 32)
                {
                    case 0:
                        got = ((bit1 & (1 << bit)) != 0);
                        break;
                    case 1:
                        got = ((bit2 & (1 << bit)) != 0);
                        break;
                    case 2:
                        got = ((bit3 & (1 << bit)) != 0);
                        break;
                }
                if (got)
                {
                    pair.Value.Status = LevelMissionData.MissionStatus.Collected;
                }
                else
                {
                    // A milestone that is not claimed is Completed once the player's level reaches
                    // TotalCount, otherwise Active. For example, TotalCount 20 at level 25 gives
                    // Completed.
                    pair.Value.Status = pair.Value.TotalCount > level ? LevelMissionData.MissionStatus.Active : LevelMissionData.MissionStatus.Completed;
                }
                if (pair.Value.Status == LevelMissionData.MissionStatus.Completed)
                    return true;
            }
        }
        return NewEvent();
    }
    /// <summary>
    /// The badge is driven by the static HadNew, so it can be computed without this page instance
    /// being set up.
    /// </summary>
    public override bool HadNewNotification()
    {
        return HadNew();
    }
    public static bool NewEvent()
    {
        // PageIn writes the "Welfare2" key on first open, so this is true only until the page has
        // been shown once.
        return !PlayerPrefs.HasKey("Welfare2");
    }
    public override bool IsNewEvent()
    {
        return NewEvent();
    }
    /// <summary>
    /// Milestones and their reward settings are keyed by the config's string ids and shared by
    /// every instance, so the static HadNew can read them.
    /// </summary>
    private static Dictionary<string, LevelMissionData> dictLevels = new Dictionary<string, LevelMissionData>();
    private static Dictionary<string, LevelRewardSetting> dictRewards = new Dictionary<string, LevelRewardSetting>();
    /// <summary>
    /// On the first call, or whenever the milestone cache is empty, rebuilds both dictionaries from
    /// the reward config and links each milestone to the reward setting with the same key. Later
    /// calls only promote Active milestones to Completed once the player's level reaches
    /// TotalCount; they never demote a status. If the config has no "package_growth_setting",
    /// dictLevels stays empty and the next call tries to build again.
    /// </summary>
    private static void ApiSetting()
    {
        if (dictLevels != null && dictLevels.Count > 0)
        {
            int currL = MainGameController.RunningGame.playerInfo.Level;
            foreach (KeyValuePair<string, LevelMissionData> pair in dictLevels)
            {
                // Only Status, a member of the stored objects, is changed here; the dictionary
                // itself is not modified, so the enumeration stays valid.
                if (dictLevels[pair.Key].TotalCount <= currL && dictLevels[pair.Key].Status == LevelMissionData.MissionStatus.Active)
                {
                    dictLevels[pair.Key].Status = LevelMissionData.MissionStatus.Completed;
                }
            }
        }
        else
        {
            JSONNode configJN = Config.CurrentSetting[ConfigKey.kRewardSetting];
            if (configJN["package_growth_setting"] != null)
            {
                dictLevels.Clear();
                int currLevel = MainGameController.RunningGame.playerInfo.Level;
                JSONNode missionsJN = configJN["package_growth_setting"];
                foreach (KeyValuePair<string, JSONNode> rewardPair in missionsJN.JSONDict)
                {
                    LevelMissionData mission = new LevelMissionData(rewardPair.Value);
                    if (mission.TotalCount <= currLevel)
                        mission.Status = LevelMissionData.MissionStatus.Completed;
                    dictLevels[rewardPair.Key] = mission;
                }
            }
            if (configJN["package_growth_reward_setting"] != null)
            {
                dictRewards.Clear();
                JSONNode rewardsJN = configJN["package_growth_reward_setting"];
                foreach (KeyValuePair<string, JSONNode> rewardPair in rewardsJN.JSONDict)
                {
                    dictRewards[rewardPair.Key] = new LevelRewardSetting(rewardPair.Value);
                    if (dictLevels.ContainsKey(rewardPair.Key))
                    {
                        // A reward is attached only when a milestone with the same key exists, so
                        // reward entries without a matching milestone are kept only in
                        // dictRewards.
                        dictLevels[rewardPair.Key].SettingData = dictRewards[rewardPair.Key];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the global purchase count for eventId into serverEventCount, polling a flag once per
    /// frame until the request completes. finishAction runs after success or failure alike; on
    /// failure serverEventCount keeps its previous value.
    /// </summary>
    IEnumerator QueryEventProgress(int eventId , Action finishAction)
    {
        Hashtable hash = new Hashtable();
        bool wait = true;
        bool claimSuccess = false;
        Utility.showLoadingIndicator();
        hash["event_id"] = eventId;
        APIRequest.APICall(APIPath.GetGlobalRewardCount, NetworkHandler.HTTP_METHOD_GET, hash, response =>
            {
                serverEventCount = response["count"].AsInt;
                wait = false;
                claimSuccess = true;
            },
            () =>
            {
                wait = false;
            },
            10f, false, false, true, null
        );
        while (wait)
        {
            yield return null;
        }
        Utility.hideHalfLoadingIndicator();
        if(finishAction != null)
        {
            finishAction();
        }
    }
    /// <summary>
    /// Resolves the three claimed-bit words from the given record node, or fetches them from the
    /// server when none is given. It then recomputes every milestone's status and the notGotAll and
    /// hasAllGot flags. All three words default to 0 when absent, which means nothing is claimed.
    /// </summary>
    IEnumerator ApiRecord(JSONNode recoredNode = null)
    {
        Hashtable hash = new Hashtable();
        bool wait = true;
        int bit1 = 0;
        int bit2 = 0;
        int bit3 = 0;
        if (recoredNode != null)
        {
            JSONNode node = recoredNode;

            if (node != null)
            {
                if (node["reward_data_1"] != null)
                    bit1 = node["reward_data_1"].AsInt;
                if (node["reward_data_2"] != null)
                    bit2 = node["reward_data_2"].AsInt;
                if (node["reward_data_3"] != null)
                    bit3 = node["reward_data_3"].AsInt;
            }
        }
        else
        {
            hash["event_id"] = EventId;
            APIRequest.APICall("reward/get_user_package_growth_record", NetworkHandler.HTTP_METHOD_GET, hash, response =>
            {
                // The fetched record is cached on RunningGame, so HadNew and later CheckAvail
                // calls can decode it without another request.
                JSONNode node = MainGameController.RunningGame.userPackageGrowthRecord = response["user_package_growth_record"];

                if (node != null)
                {
                    if (node["reward_data_1"] != null)
                        bit1 = node["reward_data_1"].AsInt;
                    if (node["reward_data_2"] != null)
                        bit2 = node["reward_data_2"].AsInt;
                    if (node["reward_data_3"] != null)
                        bit3 = node["reward_data_3"].AsInt;
                }
                wait = false;
            },
            () =>
            {
                wait = false;
            },
            10f, false, false, false, null
            );
            while (wait)
            {
                yield return null;
            }
        }
        notGotAll = false;
        hasAllGot = false;
        int id = 0;
        int bit = 0;
        bool got = false;
        int level = MainGameController.RunningGame.playerInfo.Level;
        foreach (KeyValuePair<string, LevelMissionData> pair in dictLevels)
        {
            if (int.TryParse(pair.Key, out id))
            {
                got = false;
                // The word is chosen by id / 32 and the bit by id % 32 - 1. For example, id 5
                // tests bit 4 of reward_data_1, and id 34 tests bit 1 of reward_data_2.
                bit = id % 32 - 1;
                switch (id / 32)
                {
                    case 0:
                        got = ((bit1 & (1 << bit)) != 0);
                        break;
                    case 1:
                        got = ((bit2 & (1 << bit)) != 0);
                        break;
                    case 2:
                        got = ((bit3 & (1 << bit)) != 0);
                        break;
                }
                if (got)
                {
                    pair.Value.Status = LevelMissionData.MissionStatus.Collected;
                } else
                {
                    pair.Value.Status = pair.Value.TotalCount > level ? LevelMissionData.MissionStatus.Active : LevelMissionData.MissionStatus.Completed;
                }                
            }
            // This runs for every entry, including keys that are not numeric, whose Status is then
            // left unchanged.
            notGotAll |= pair.Value.Status != LevelMissionData.MissionStatus.Collected && hasPurchase;
            hasAllGot &= pair.Value.Status == LevelMissionData.MissionStatus.Collected;            
        }
    }

    /// <summary>
    /// Claims server bonus settingId for eventId, shows the returned reward_list in a popup and, on
    /// success, rebuilds the bonus list so the row shows as claimed. The request flag is polled
    /// each frame, as in the other coroutines.
    /// </summary>
    IEnumerator APIClaimGlobalReward(int eventId,int settingId)
    {
        Hashtable hash = new Hashtable();
        bool wait = true;
        bool claimSuccess = false;
        Utility.showLoadingIndicator();
        hash["event_id"] = eventId;
        hash["setting_id"] = settingId;
        APIRequest.APICall(APIPath.ClaimGlobalReward, NetworkHandler.HTTP_METHOD_POST, hash, response =>
        {
            Utility.ShowRewardListPopup(
                response["reward_list"].AsArray.Childs.Select(x => new RewardData(x)).ToArray());
            wait = false;
            claimSuccess = true;
        },
            () =>
            {
                wait = false;
            }
        );
        while(wait)
        {
            yield return null;
        }
        Utility.showLoadingIndicator();
        if (claimSuccess)
        {
            SetupServerBounesRewardData();
        }
        Utility.hideHalfLoadingIndicator();
    }

    /// <summary>
    /// Claims milestone id. On success, re-fetches the growth record from the server (no node is
    /// passed), refreshes the badge and the milestone list, shows a success toast and reloads mail.
    /// A failed request only clears the loading state.
    /// </summary>
    IEnumerator ApiClaim(string id)
    {
        Hashtable hash = new Hashtable();
        bool wait = true;
        bool claimSuccess = false;
        Utility.showLoadingIndicator();
        hash["id"] = id;
        APIRequest.APICall("reward/claim_package_growth_reward", NetworkHandler.HTTP_METHOD_POST, hash, response2 =>
        {
            wait = false;
            claimSuccess = true;
        },
            () =>
            {
                wait = false;
            }
        );
        while (wait)
        {
            yield return null;
        }
        Utility.showLoadingIndicator();
        if (claimSuccess)
        {
            yield return StartCoroutine(ApiRecord());
            UpdateNotification();
            SetupRewardData();
            PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", (int)MessageDepth.MessageBox, false);
            MainSceneController.GetMails();
        }
        Utility.hideHalfLoadingIndicator();
    }

    protected override IEnumerator Init()
    {
        yield return StartCoroutine(base.Init());
        scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        // The milestone list is pooled with UpdateQuestCellFunction as its cell binder.
        yield return StartCoroutine(scrollModule.initPool(4, UpdateQuestCellFunction, 1, 2));
        if (ServerBounesScrollModule != null)
        {
            ServerBounesScrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            yield return StartCoroutine(ServerBounesScrollModule.initPool(4, UpdateServerBounesCell, 1, 2));
        }
    }
    /// <summary>
    /// Binds a pooled server-bonus cell. EventDelegate.Set replaces earlier handlers, so a reused
    /// cell only claims its current reward.
    /// </summary>
    private void UpdateServerBounesCell(GameObject go, object data)
    {
        var reward = (SpendingRewardElement.SpendingRewardData)data;
        var component = go.GetComponent<SpendingRewardElement>();
        component.data = reward;
        component.UpdateCell();
        UIEventTrigger btnEventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(component.m_BtnModule.Btn.gameObject);
        EventDelegate.Set(btnEventTrigger.onClick, () => {
            int levelReq = 0;
            if (package != null)
            {
                levelReq = package.progressionLevel;
            }
            // Claims are refused without feedback when the player's progressionLevel is below the
            // package's progressionLevel.
            if (levelReq > MainGameController.RunningGame.playerInfo.progressionLevel) {
                return;
            }
            StartCoroutine(APIClaimGlobalReward(globalRewardSetting.eventId, reward.id));
        });
    }
    /// <summary>
    /// Binds a pooled milestone cell. Claiming needs the pack to be bought; otherwise a notice
    /// asking the player to buy it is shown. The click handler is replaced on each rebind, so
    /// recycled cells claim the right ID.
    /// </summary>
    private void UpdateQuestCellFunction(GameObject go, object data) {
        var reward = (LevelMissionData)data;
        LevelRewardElement component = go.GetComponent<LevelRewardElement>();
        component.SetupQuestCell(reward);
        UIEventTrigger btnEventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(component.m_BtnModule.Btn.gameObject);
        EventDelegate.Set(btnEventTrigger.onClick, delegate ()
        {
            if (hasPurchase)
            {
                StartCoroutine(ApiClaim(reward.ID.ToString()));
            }
            else
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("packageGrowBuy"), string.Empty, null, NGUIText.Alignment.Center);
            }
        });
    }

    /// <summary>
    /// Once bought, the button only switches to the milestone tab. Otherwise it checks the
    /// progression level and gem balance before starting one payment at a time.
    /// </summary>
    public void OnClick_BuyPack()
    {
        if (hasPurchase)
        {
            ToGrowingPack();
            return;
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (package.progressionLevel > MainGameController.RunningGame.playerInfo.progressionLevel)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("vipNotMeetGrowthPackage"), 3f, "ff0000", (int)MessageDepth.MessageBox, false);
            return;
        }
        PayPack pack = new PayPack
        {
            id = package.id,
            name = package.name,
            price = package.price,
            productId = package.productId,
            iconPath = package.iconUrl,
            adjustTrackToken = package.adjustToken,
            adjustPrice = package.adjustPrice,
            isPayCash = package.costType == RewardType.RealMoney,
            currencyType = package.currencyType
        };
        // For gem packs, an insufficient balance returns here, before any state or button changes.
        if (package.costType == RewardType.Gem && !MainGameController.RunningGame.playerInfo.HasEnoughAsset(package.costType, string.Empty, (int)package.price))
        {
            return;
        }
        if (!isPurchase)
        {
            isPurchase = true;
            buyButton.GetComponent<UIButton>().isEnabled = false;
            // After payment succeeds, the user's package record is refreshed before hasPurchase is
            // set, so FindPurchaseRecord and the claim gates agree with the server.
            PayKit.PayForIt<PayPack>(pack, delegate (JSONNode response)
            {
                Utility.showLoadingIndicator();
                Action callback = delegate ()
                {
                    hasPurchase = true;
                    page.ShowCatalog(page.which);
                    UpdateNotification();
                    buyButton.GetComponent<UIButton>().isEnabled = true;
                    buyButton.gameObject.SetActive(false);
                    // The server-wide count changes with this purchase, so it is re-queried and
                    // the bonus list rebuilt with the new value.
                    StartCoroutine(QueryEventProgress(globalRewardSetting.eventId, delegate ()
                    {
                        eventCount.text = Localization.Format("purchased_user_count", ":" + serverEventCount);
                        SetupServerBounesRewardData();
                    }));
                    Utility.hideHalfLoadingIndicator();
                };
                MainGameController.GetUserPackageRecord(callback, () =>
                {
                    Utility.hideHalfLoadingIndicator();
                });
            }, delegate ()
            {
                isPurchase = false;
                page.ShowCatalog(page.which);
                buyButton.GetComponent<UIButton>().isEnabled = true;
            }, true);
        }
    }

    /// <summary>
    /// Opens the page. It marks it as seen, rebuilds the milestone list and re-reads the purchase
    /// state. For a non-buyer it slides the buy button in. It then looks up the global reward event
    /// for package 35 and starts the count query. Tab 0 is selected last, which runs ToGrowingPack.
    /// </summary>
    public override IEnumerator PageIn()
    {
        if (!PlayerPrefs.HasKey("Welfare2"))
        {
            PlayerPrefs.SetString("Welfare2", "1");
            PlayerPrefs.Save();
        }
        yield return StartCoroutine(base.PageIn());
        scrollModule.gameObject.SetActive(true);
        page.contentGrid.gameObject.SetActive(true);
        enabled = true;
        yield return null;
        SetupRewardData();
        PurchasedPackage packageRecord = package.FindPurchaseRecord();
        hasPurchase = (packageRecord != null && packageRecord.purchaseCount > 0);
        if (!hasPurchase)
        {
            // The buy button slides from x 500 to x 176 over 0.25 seconds; PageOut plays the same
            // slide in reverse.
            Vector3 va = new Vector3(500f, 240f);
            Vector3 vb = new Vector3(176f, 240f);
            buyButton.gameObject.SetActive(true);
            buyButton.transform.localPosition = va;
            // Gem packs show the gem icon; real-money packs show the currency label instead.
            if (package.costType == RewardType.Gem)
            {
                gemIcon.gameObject.SetActive(true);
                priceUnit.gameObject.SetActive(false);
            }
            else
            {
                gemIcon.gameObject.SetActive(false);
                priceUnit.gameObject.SetActive(true);
            }
            yield return StartCoroutine(Utility.Timer(0.25f, delegate (float t)
            {
                buyButton.transform.localPosition = Vector3.Lerp(va, vb, t);
            }));
        }
        // Picks the first global reward setting that targets mall id 35 and whose next time slot
        // is either absent or currently in time.
        globalRewardSetting = InfoManagerOf<GlobalRewardSetting>.instance.InfoMap.Values.FirstOrDefault(x => x.targetMallId.Contains(35) && (x.timeSlot.GetNext() == null || x.timeSlot.GetNext().inTime(0)));
        if (globalRewardSetting.eventId != 0)
        {
            QueryCoroutine = StartCoroutine(QueryEventProgress(globalRewardSetting.eventId,
            delegate ()
            {
                // The tab buttons fade in only if this page is still the one shown when the count
                // reply arrives. They are raised to sorting order 6 and go from alpha 0 to 1 over
                // 0.2 seconds.
                if (page.which == this && ServerBounesBtnGroup != null)
                {
                    ServerBounesBtnGroup.gameObject.SetActive(true);
                    ServerBounesBtnGroup.sortingOrder = 6;
                    StartCoroutine(Utility.Timer(0.2f, delegate (float t)
                    {
                        ServerBounesBtnGroup.alpha = Mathf.Lerp(0, 1f, t);
                    }));
                }
                QueryCoroutine = null;
            }));
        } else
        {
            ServerBounesBtnGroup.gameObject.SetActive(false);
        }
        buttonBar.OnTabBarSelected = onTabBarSelected;
        // Clicking the first tab through the bar keeps the bar's selected state in step with the
        // visible list.
        buttonBar.ButtonDidClick(buttonBar.TabBtns[0]);
    }

    /// <summary>
    /// Turns itself off once the time left is zero or more than a day. With the default to of
    /// DateTime.MaxValue, the remainder is far above one day, so it disables on its first frame.
    /// </summary>
    void Update()
    {
        TimeSpan remainTime = GetRemainTime();
        if (remainTime == TimeSpan.Zero || remainTime.TotalDays > 1)
        {
            enabled = false;
        }
    }
    /// <summary>
    /// At zero remaining time the label shows the time-up text; otherwise it shows a prefix
    /// followed by the remaining seconds formatted by TimeLeftString.
    /// </summary>
    void UpdateTImeLabel(TimeSpan remainTime)
    {
        if (remainTime == TimeSpan.Zero)
        {
            timeLabel.text = Localization.Get("Timeup");
        }
        else
        {
            timeLabel.text = Localization.Get("battleBeforeEndTime") + Utility.TimeLeftString((long)remainTime.TotalSeconds);
        }
    }

    /// <summary>
    /// Builds one row per condition of the current global event. Every row uses serverEventCount as
    /// shared progress and the package's progressionLevel as its requirement. It does nothing when
    /// there is no event id or time slot, or when the bonus list is inactive. Outside the event's
    /// time window it sends an empty list.
    /// </summary>
    private void SetupServerBounesRewardData()
    {
        List<object> server_bouneslist = new List<object>();

        GlobalRewardSetting event_setting = globalRewardSetting;
        if (event_setting.eventId == 0 || event_setting.timeSlot == null) {
            return;
        }

        if (!ServerBounesScrollModule.gameObject.activeInHierarchy) {
            return;
        }

        if (event_setting.timeSlot.inTime(0))
        {
            int level = 0;
            level = package.progressionLevel;
            foreach (GlobalRewardConditionSetting condition in event_setting.conditions)
            {
                SpendingRewardElement.SpendingRewardData spendingData = new SpendingRewardElement.SpendingRewardData()
                {
                    id = condition.settingId,
                    howMuch = (SecretInt)condition.targetCount,
                    title = Localization.Format("globalReward1Title", condition.targetCount),
                    rewardList = condition.rewardList.ToList(),
                    paid = (SecretInt)serverEventCount,
                    isClaimed = GlobalRewardHelper.isClaimed(condition),
                    needProgressionLevel = level
                };
                server_bouneslist.Add(spendingData);
            }
        }
        // Unclaimed rows come before claimed ones (false sorts before true), then rows are ordered
        // by target count ascending. For example, unclaimed 100 and 500 come before a claimed 50.
        server_bouneslist.Sort((a, b) =>
        {
            SpendingRewardElement.SpendingRewardData orderA = (SpendingRewardElement.SpendingRewardData)a;
            SpendingRewardElement.SpendingRewardData orderB = (SpendingRewardElement.SpendingRewardData)b;
            if (orderA.isClaimed != orderB.isClaimed) {
                return orderA.isClaimed.CompareTo(orderB.isClaimed);
            }
            return ((int)orderA.howMuch).CompareTo((int)orderB.howMuch);
        });
        ServerBounesScrollModule.SetDataList(server_bouneslist, true, -300);
    }

    /// <summary>
    /// Sends every cached milestone to the milestone list, sorted by SortQuestData. It reads
    /// dictLevels only and does not refresh statuses itself.
    /// </summary>
    private void SetupRewardData()
    {
        List<object> dataList = new List<object>();
        foreach (string key in dictLevels.Keys)
        {
            dataList.Add(dictLevels[key]);
        }
        dataList.Sort(new Comparison<object>(SortQuestData));
        scrollModule.SetDataList(dataList, true, -300);
    }

    /// <summary>
    /// Orders milestones by the underlying value of their Status enum, then by TotalCount ascending
    /// within the same status.
    /// </summary>
    private int SortQuestData(object a, object b)
    {
        LevelMissionData questA = (LevelMissionData)a;
        LevelMissionData questB = (LevelMissionData)b;
        if (questA.Status != questB.Status)
        {
            return (questA.Status).CompareTo(questB.Status);
        }
        return questA.TotalCount.CompareTo(questB.TotalCount);
    }

    /// <summary>
    /// Hides the loading indicator and stores reward_data_1 and reward_data_2 on the player as
    /// unsigned ints. uint.Parse throws if either value is not a valid unsigned number. It then
    /// rebuilds the list and shows the success toast.
    /// </summary>
    private void ClaimLevelRewardCallback(JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        if (responseNode["reward_data_1"] != null)
        {
            playerInfo.allLevelMissionStatus1 = uint.Parse(responseNode["reward_data_1"].Value);
        }
        if (responseNode["reward_data_2"] != null)
        {
            playerInfo.allLevelMissionStatus2 = uint.Parse(responseNode["reward_data_2"].Value);
        }
        SetupRewardData();
        PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", (int)MessageDepth.MessageBox, false);
    }

    public override IEnumerator PageOut()
    {
        // Stops the pending count query, so its finish callback cannot show the tab buttons after
        // the page has left.
        if (QueryCoroutine != null)
        {
            StopCoroutine(QueryCoroutine);
        }
        scrollModule.ClearGrid();
        scrollModule.gameObject.SetActive(false);

        if (ServerBounesScrollModule != null)
        {
            ServerBounesScrollModule.ClearGrid();
            ServerBounesScrollModule.gameObject.SetActive(false);
        }

        if (ServerBounesBtnGroup != null)
        {
            ServerBounesBtnGroup.gameObject.SetActive(false);
        }
        // The buy button slides back out only if it is visible, which means the pack was not
        // bought when the page opened.
        if (buyButton.gameObject.activeInHierarchy)
        {
            Vector3 va = new Vector3(500f, 240f);
            Vector3 vb = new Vector3(176f, 240f);
            yield return StartCoroutine(Utility.Timer(0.25f, delegate (float t)
            {
                buyButton.transform.localPosition = Vector3.Lerp(vb, va, t);
            }));
            buyButton.gameObject.SetActive(false);
        }
        // Disabling the component stops Update; base.PageOut runs after all local cleanup.
        enabled = false;
        if (eventCount != null)
            eventCount.gameObject.SetActive(false);
        yield return StartCoroutine(base.PageOut());
    }
}
