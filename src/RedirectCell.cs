/*
 * Drives one tappable shortcut cell in a redirect list. The cell sends the player either to a
 * specific battle or to another game system, such as a shop, the guild, PvP or an event page. One
 * of the two setupCell overloads fills the icon and labels. checkSystemOpen and IsOpenTime then
 * decide whether the shortcut is usable, and if it is not, SetBlockUI destroys the cell. A tap
 * goes through clicked, which uses the shared Utility.IS_CLICKED flag as a debounce, then through
 * ClickCallBack, which rechecks the time window and starts the goToPage coroutine. goToPage either
 * looks up the stage and battle (fetching chapter data over the API, or through AskGroupData for
 * missing story stages) and opens a stage detail popup, or switches on targetSystem and subSystem
 * to push the matching page, and clears the flag when it finishes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Battle;
using Beebyte.Obfuscator;
using System.Collections;
using SimpleJSON;

/// <summary>
/// 跳轉功能的cell.
/// </summary>
public class RedirectCell : MonoBehaviour {

    /// <summary>
    /// Shown instead of SpriteIcon for cells whose icon is a loaded image file, such as battle
    /// icons, the wheel and the pet event. The battle setupCell reads this sprite and loads an
    /// image only while it is still null.
    /// </summary>
    [SerializeField]
    private UI2DSprite _2DSpriteIcon;

    /// <summary>
    /// Backing behind _2DSpriteIcon. It is toggled together with that icon: active when the image
    /// icon is used, hidden when the atlas-based SpriteIcon is used.
    /// </summary>
    [SerializeField]
    private UISprite _2DSpriteBG;

    /// <summary>
    /// Atlas-based icon. setupSpriteBySystem picks its atlas and sprite name for each target
    /// system, and the explore battle cell sets it directly.
    /// </summary>
    [SerializeField]
    private UISprite SpriteIcon;

    /// <summary>
    /// Overlay whose active state and alpha SetBlockUI derives from _canRedirect.
    /// </summary>
    [SerializeField]
    private UIWidget blockedLayerContainer;

    /// <summary>
    /// Atlas for most menu icons, including guild, shop, summon, achievement, explore and event
    /// shop, plus the soul shop icons.
    /// </summary>
    [SerializeField]
    private UIAtlas navAtlas;

    /// <summary>
    /// Atlas shared by the PvP, DeathMatch and PVPTower icons.
    /// </summary>
    [SerializeField]
    private UIAtlas pvpAtlas;

    /// <summary>
    /// Atlas for the ClockTower subsystem "1" crown and the WhatSexEventShop icon.
    /// </summary>
    [SerializeField]
    private UIAtlas commonAtlas;

    #region Redirect - Battle
    [Header("Battle Redirect")]
    [SerializeField]
    private UIWidget battleUIContainer;

    /// <summary>
    /// Title line. Battle cells show the chapter name plus the battle number here; system cells
    /// show a localized title.
    /// </summary>
    [SerializeField]
    private UILabel lb_chapterName;

    /// <summary>
    /// Second line: the battle name for battle cells, or a localized description for system cells.
    /// </summary>
    [SerializeField]
    private UILabel lb_battleName;

    /// <summary>
    /// Caption under the image icon, for example the localized battle type. It is cleared for icons
    /// that carry their own meaning.
    /// </summary>
    [SerializeField]
    private UILabel lb_IconText;

    [SerializeField]
    private GameObject battleConfirmPopupPrefab;

    [SerializeField]
    private GameObject CoopBattleConfirmPopupPrefab;

    [SerializeField]
    private GameObject prefabClockTower;
    #endregion

    #region Redirect - Shop
    [Header("Shop Redirect")]
    [SerializeField]
    private UIWidget shopUIContainer;

    [SerializeField]
    private UILabel lb_shopMessage;
    #endregion

    /// <summary>
    /// 跳轉到戰鬥的資訊.
    /// </summary>
    public RedirectBattleInfo battleRedirectedData;
    //redirect 的額外資訊
    protected Hashtable redirectInfo;
    /// <summary>
    /// Slot data for system redirects. EventShop uses its id to pick the stage out of the chapter
    /// response and its textValue in the title. It stays null for battle cells.
    /// </summary>
    protected RedirectData.TimeSlotData timeSlotData;

    //---------------------------通用設定--------------------------

    public GameSystem targetSystem;

    //顯示的時間timeslot
    public List<RedirectTimeSlot> timeSlotList;

    /// <summary>
    /// True only when the target system is unlocked and the server time falls in an allowed slot.
    /// Both setupCell overloads compute it, and SetBlockUI destroys the cell when it is false.
    /// ClickCallBack also clears it when the slot has closed since setup.
    /// </summary>
    private bool _canRedirect;

    /// <summary>
    /// Per-system variant code kept as a string: for example, "4" makes a GUILD cell the guild boss
    /// entry and "9" makes a Pet cell the spirit shop. setupSpriteBySystem and checkSystemOpen read
    /// this field rather than a parameter, so it must be assigned before they run.
    /// </summary>
    private string subSystem;

    /// <summary>
    /// Invoked when the redirect target is already the page on screen (WelfarePage for Achievement
    /// "3"/"5" and for EXCHANGE), and by the WhatSexEventShop popup when it closes. The owner of
    /// the redirect list supplies it.
    /// </summary>
    public Action closePopUp;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Tap handler. Utility.IS_CLICKED is a static flag, so while any tap is being handled, further
    /// taps are ignored here. The real work runs 0.2 seconds later.
    /// </summary>
    public void clicked()
    {
        if (!Utility.IS_CLICKED)
        {
            Utility.IS_CLICKED = true;
            // Invoke looks the method up by this name string, so renaming ClickCallBack without
            // changing the literal makes taps do nothing.
            Invoke("ClickCallBack", 0.2f);
        }
    }

    /// <summary>
    /// Delayed half of a tap. It runs IsOpenTime again because the slot may have ended since setup;
    /// in that case the cell is marked blocked, which destroys it, instead of navigating.
    /// </summary>
    [SkipRename]
    public void ClickCallBack()
    {
        if (_canRedirect)
        {
            if (IsOpenTime())
            {
                // Started on MainSceneController rather than on this cell, so the coroutine's
                // lifetime follows that controller instead of this cell's active state.
                MainSceneController.Instance.StartCoroutine(goToPage());
            }
            else
            {
                _canRedirect = false;
                SetBlockUI();
                // The flag must be released on every exit path, or every redirect cell stays
                // unresponsive.
                Utility.IS_CLICKED = false;
            }
        }
        else
        {
            // A blocked cell still took the flag in clicked, so it is released here too.
            Utility.IS_CLICKED = false;
        }
    }

    /// <summary>
    /// Plays a short press animation, then navigates. A non-null battleRedirectedData marks a
    /// battle cell. Explore opens the material stage page. Gift, coins, energy and normal stage
    /// types fetch the chapter and open the matching battle's detail popup. Story stages pick a
    /// difficulty from the chapter name. Every other cell is routed by targetSystem and subSystem.
    /// </summary>
    protected IEnumerator goToPage()
    {
        // Squeezes to 0.9 for 0.02 s, overshoots to 1.1 for 0.08 s, then settles at one for 0.03
        // s. Each wait matches its tween length, so navigation starts about 0.13 s after the
        // coroutine begins.
        CommonMethod.scaleTo(this.gameObject, new Vector3(0.9f, 0.9f, 0.8f), 0.02f);
        yield return new WaitForSeconds(0.02f);
        CommonMethod.scaleTo(this.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.08f, easeType: UITweener.Method.EaseOut);
        yield return new WaitForSeconds(0.08f);
        CommonMethod.scaleTo(this.gameObject, Vector3.one, 0.03f);
        yield return new WaitForSeconds(0.03f);
        if (battleRedirectedData != null)
        {
            // battle_type is tested before stage_type, so an explore battle never reaches the
            // stage lookups below.
            if (battleRedirectedData.battle_type == "explore")
            {
                MainPageController.instance.onMaterialStageClicked(null);
            }
            else if (battleRedirectedData.stage_type == "gift" ||
                battleRedirectedData.stage_type == "coins" ||
                battleRedirectedData.stage_type == "energy" ||
                battleRedirectedData.stage_type == "normal") {
                // The chapter endpoint's %CHAPTER_ID% placeholder is replaced by this battle's
                // chapter id.
                string queryLink = APIPath.Chapter.Replace("%CHAPTER_ID%", battleRedirectedData.chapter_id);

                bool wait = true;
                bool error = false;
                StageObject stageObj = null;
                SimpleJSON.JSONNode response = null;
                APIRequest request = new APIRequest(queryLink, NetworkHandler.HTTP_METHOD_GET);

                // Both callbacks clear wait, so the loop below always ends. Only the failure
                // callback sets error, which leaves stageObj null.
                APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode) {
                    response = responseJSONNode;
                    wait = false;
                }, delegate (WWW www, APIError apiError) {
                    wait = false;
                    error = true;
                });

                // Polls once per frame until a callback fires, turning the callback API into a
                // sequential step of this coroutine.
                while (wait)
                {
                    yield return null;
                }
                if (!error && response != null)
                {
                    List<StageObject> stageObjects = new List<StageObject>();
                    SimpleJSON.JSONArray stageList = null;

                    // A response without a stage_list array leaves stageObj null, which ends the
                    // coroutine below.
                    if (response["stage_list"] != null)
                    {
                        stageList = (response["stage_list"] as SimpleJSON.JSONArray);
                    }
                    if (stageList != null)
                    {
                        PlayerData playerData = MainGameController.RunningGame.playerInfo;
                        foreach (JSONNode node in stageList)
                        {
                            StageObject stage = new StageObject(node);
                            // Matching is by string id: the first stage whose StageId equals the
                            // redirect's stage_id wins and the loop stops.
                            if (stage.StageId == battleRedirectedData.stage_id)
                            {
                                stageObj = new StageObject(node);
                                break;
                            }
                        }
                    }
                }
                // If the stage was not found or the request failed, the flag is released and the
                // coroutine stops without opening anything; the reset at the end is not reached.
                if (stageObj == null)
                {
                    Utility.IS_CLICKED = false;
                    yield break;
                }
                // The battle list arrives through a callback. The coroutine does not wait for it
                // and goes on to the final flag reset.
                MainGameController.RunningGame.GetStageBattleList(stageObj, delegate (List<BattleObject> battleList) {
                    BattleObject show_battle = null;
                    foreach (BattleObject battle in battleList)
                    {
                        // If no battle in the stage matches battle_id, the callback returns and no
                        // popup appears.
                        if (battle.BattleId == battleRedirectedData.battle_id)
                        {
                            show_battle = battle;
                            break;
                        }
                    }
                    if (show_battle == null)
                        return;
                    var p = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup") as GameObject);
                    var stageDetailPopup = p.GetComponent<StageDetailPopup>();
                    // For these stage types nowmode receives the battle's BattleNumber, while
                    // story stages pass a difficulty name.
                    stageDetailPopup.nowmode = show_battle.BattleNumber;
                    stageDetailPopup.Setup(show_battle);
                    stageDetailPopup.EventSetup(stageObj);
                    // Raises the render order by 200 so the popup draws above the page holding
                    // this cell.
                    Utility.AddRenderOrder(stageDetailPopup.gameObject, 200);
                }, gameObject);
            }
            else if (battleRedirectedData.stage_type == "story")
            {
                // A null result means the stage is not in local data. That case fetches the
                // chapter in AskGroupData instead.
                StageObject stageObj = MainGameController.RunningGame.FindStage(battleRedirectedData.stage_id);

                //取得StageObject,拿來計算舊battle的ChapterDifficulty
                ChapterDifficulty assetModel = ChapterDifficulty.Normal;
                // Difficulty is inferred from the English or Chinese difficulty word in the
                // chapter name. Normal is checked first, then Hard, then Expert, and Normal is
                // also the fallback. Example: "Chapter 3 Hard" has no Normal word but contains
                // Hard, giving ChapterDifficulty.Hard.
                if (battleRedirectedData.chapter_name.IndexOf("Normal") != -1 || battleRedirectedData.chapter_name.IndexOf("普通") != -1)
                {
                    assetModel = ChapterDifficulty.Normal;

                }
                else if (battleRedirectedData.chapter_name.IndexOf("Hard") != -1 || battleRedirectedData.chapter_name.IndexOf("困難") != -1)
                {
                    assetModel = ChapterDifficulty.Hard;
                }
                else if (battleRedirectedData.chapter_name.IndexOf("Expert") != -1 || battleRedirectedData.chapter_name.IndexOf("專家") != -1)
                {
                    assetModel = ChapterDifficulty.Expert;
                }

                if(stageObj == null)//不存在這個stage的情況下..
                {
                    // Started on this cell itself, so it stops if the cell is destroyed or
                    // deactivated before the request returns.
                    StartCoroutine(AskGroupData(assetModel, 
                        battleRedirectedData.chapter_id, battleRedirectedData.group_id));
                }
                else
                {
                    MainGameController.RunningGame.GetStageBattleList(stageObj, delegate (List<BattleObject> battleList) {
                    //此代表這個battle是強制在該game mode被引入的
                    BattleObject firstBattle = battleList.First();
                    // First() needs a non-empty battle list, and int.Parse needs group_id to be a
                    // decimal integer string. If either fails, it throws inside the callback
                    // before the popup is created.
                    firstBattle.groupId = int.Parse(battleRedirectedData.group_id);
                    firstBattle.difficulty = assetModel;
                    #region classic action
                    var p = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup") as GameObject);
                    var stageDetailPopup = p.GetComponent<StageDetailPopup>();
                    stageDetailPopup.StageObj = stageObj;

                    // Story stages pass the difficulty name, for example "Hard", as nowmode.
                    stageDetailPopup.nowmode = assetModel.ToString();
                    stageDetailPopup.Setup(firstBattle);
                    Utility.AddRenderOrder(stageDetailPopup.gameObject, 200);
                    #endregion
                    }, gameObject);
                }
            }
        }
        else
        {
            // Non-battle cells. Most branches re-check access at tap time because checkSystemOpen
            // ran only at setup, and some use conditions different from the ones used at setup.
            switch (targetSystem)
            {
                case GameSystem.GUILD:
                    // Checked in order: a blocked guild system shows its guide tip; a player
                    // without a guild gets a dialog that opens the guild page; otherwise the
                    // subsystem picks the guild boss or the guild shop.
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        BlockSysGuide blockData = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Guild];
                        string tips = blockData.Tips;
                        PopupAlert.ShowAlertMessage(tips, 2f);
                    }
                    else if (MainGameController.RunningGame.playerInfo.GuildId == string.Empty)
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        string popupTitle = Localization.Get("Redirect_Guild_Not_Join_Title");
                        string popupMessage = Localization.Get("Redirect_Guild_Not_Join_Message");
                        // The confirm action opens the guild page; no cancel action is passed.
                        Utility.ShowConfirmDialog(popupTitle, popupMessage, delegate () {
                            MainGameController.RunningGame.GetMainScene().OnClick_PageGuild();
                        }, null);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        switch (this.subSystem)
                        {
                            // Subsystem "4" is the guild boss entry. Any other value, including
                            // the default "0", opens the guild shop.
                            case "4":
                                if (Config.bossBattleOpened)
                                {
                                    // The loading indicator stays up until one of the two
                                    // callbacks hides it.
                                    Utility.showLoadingIndicator(false, 0.5f);
                                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                                    APIRequest request = new APIRequest(APIPath.GetGuildBossBattle, NetworkHandler.HTTP_METHOD_GET);
                                    APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode) {
                                        Utility.hideHalfLoadingIndicator();
                                        // The boss page opens only when the server lists at least
                                        // one co-op battle. The whole response is stored on
                                        // ServerSettingManager.guildRaidNode before the page is
                                        // instantiated.
                                        if (responseJSONNode["coop_battle_list"].Count > 0)
                                        {
                                            ServerSettingManager.Instance.guildRaidNode = responseJSONNode;
                                            GameObject go = Instantiate(Resources.Load("Prefabs/Pages UI/Guild/GuildRaid/GuildBossNavPage_V2") as GameObject);
                                            GuildBossNavPage_V2 page = go.GetComponent<GuildBossNavPage_V2>();
                                            UserActivityStream.Instance.ViewPage("GuildBoss_View");
                                            // The new page is attached under this cell's parent
                                            // transform.
                                            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, this.gameObject.transform.parent);
                                        }
                                        else
                                        {
                                            PopupAlert.ShowAlertMessage(Localization.Get("popup_no_guildboss"), 2f, "ff0000");
                                        }
                                    }, delegate (WWW www, APIError apiError) {
                                        Utility.hideHalfLoadingIndicator();
                                    });
                                }
                                else
                                {
                                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                                    PopupAlert.ShowAlertMessage(Localization.Get("popup_haha"), 2f);
                                }
                                break;
                            default:
                                GameObject go2 = Instantiate(Resources.Load("Prefabs/Pages UI/Guild/GuildShopNavPage") as GameObject);
                                GuildShopNavPage pageConfig = go2.GetComponent<GuildShopNavPage>();
                                UserActivityStream.Instance.ViewPage("GuildShop_View");
                                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pageConfig, this.gameObject.transform.parent);
                                break;
                        }
                    }
                    break;
                case GameSystem.PvP:
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        BlockSysGuide blockdata = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PVP];
                        string tips = blockdata.Tips;
                        PopupAlert.ShowAlertMessage(tips, 2f);
                    }
                    else if (MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore <= 0.1 ||
                        !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
                    {
                        // Shown when the ELO score is at most 0.1 or the PVPBattle1 tutorial step
                        // is unfinished. checkSystemOpen only requires PVPIntro, so a cell can
                        // pass setup and still show this alert.
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        PopupAlert.ShowAlertMessage(Localization.Get("pvp_shop_block"), 2f);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        // Records PVP_Shop, with no extra info, as the page to restore before the
                        // PvP panel opens.
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP_Shop;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                        var pageConfig = MainSceneController.Instance._controllerContainer;
                        // If MainPageController or the controller container is missing, nothing
                        // opens, but the restore action above is already recorded.
                        if (MainPageController.instance != null && pageConfig != null)
                        {
                            var pvpCtnTrans = pageConfig.transform;
                            var go = Instantiate(MainPageController.instance._pvpMainPanelPrefab);
                            var _pvpNavPage = go.GetComponent<PVPMainNavPage>();
                            _pvpNavPage.UpdateStartIndex(2);
                            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(_pvpNavPage, pvpCtnTrans);
                            UserActivityStream.Instance.ViewPage("PVP_Shop_View");
                        }
                    }
                    break;
                case GameSystem.Summon:
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Summon))
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        BlockSysGuide blockData = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Summon];
                        string tips = blockData.Tips;
                        PopupAlert.ShowAlertMessage(tips, 2f);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        // Same pattern as PvP: record Summon as the restore page, then open the
                        // summon page.
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.Summon;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                        MainGameController.RunningGame.GetMainScene().OnClick_PageSummon();
                    }
                    break;
                case GameSystem.Explore:
                    // Same action as an explore battle cell, with no unlock check at tap time.
                    MainPageController.instance.onMaterialStageClicked(null);
                    break;
                case GameSystem.EventShop:
                    // Used only as a null test; the transform below comes from GetMainScene
                    // instead.
                    MainSceneController m = MainSceneController.Instance;
                    var dict = MainGameController.RunningGame.dict_blockSysGuide;
                    // A ClockTower block entry shows its tip and stops. Unlike the other blocked
                    // branches, no sound is played.
                    if (dict.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower))
                    {
                        BlockSysGuide blockSysGuide = dict[GameSystemBlocker.BlockedSystemType.ClockTower];
                        PopupAlert.ShowAlertMessage(blockSysGuide.Tips, 2f);
                    }
                    else if (m)
                    {
                        Transform controllerContainerTrans = MainGameController.RunningGame.GetMainScene()._controllerContainer.transform;

                        //Instantiate prefab panel and push it to the page manager.
                        Utility.showLoadingIndicator(false, 0.5f);
                        // The event shop always loads chapter "998", the same id that the battle
                        // setupCell routes to ClockTower. It then looks for the stage whose id
                        // equals timeSlotData.id, so this cell needs non-null timeSlotData.
                        string queryLink = APIPath.Chapter.Replace("%CHAPTER_ID%", "998");
                        APIRequest request = new APIRequest(queryLink, NetworkHandler.HTTP_METHOD_GET);
                        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode) {
                            Utility.hideHalfLoadingIndicator();
                            StageObject stageObj = null;
                            SimpleJSON.JSONArray stageList = null;

                            if (responseJSONNode["stage_list"] != null)
                            {
                                stageList = (responseJSONNode["stage_list"] as SimpleJSON.JSONArray);
                            }
                            if (stageList != null)
                            {
                                // Same stage search as in the battle branch, but written inside
                                // the response callback rather than after a wait loop.
                                foreach (JSONNode node in stageList)
                                {
                                    StageObject stage = new StageObject(node);
                                    if (stage.StageId == this.timeSlotData.id)
                                    {
                                        stageObj = stage;
                                        break;
                                    }
                                }
                            }

                            if (MainSceneController.Instance != null && stageObj != null)
                            {
                                // The ClockTower page opens only for stages that have an event
                                // shop content setting; otherwise the tap shows nothing.
                                if (ServerSettingManager.Instance.dict_EventShopContentSetting.ContainsKey(stageObj.StageId))
                                {
                                    UserActivityStream.Instance.ViewPage("ClockTower_View");
                                    GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerStagePagePanel"));
                                    ClockTowerStagePage pageConfig = go.GetComponent<ClockTowerStagePage>();
                                    pageConfig.SetStage(stageObj);
                                    MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pageConfig, controllerContainerTrans);
                                }
                            }
                            else
                            {
                                Utility.Log("MainSceneController not found.");
                            }
                        }, delegate (WWW www, APIError apiError) {
                            Utility.hideHalfLoadingIndicator();
                        });
                    }
                    break;
                case GameSystem.PVPTower:
                    // Subsystem "3" records the PvP tower shop as the restore target. Every
                    // PVPTower tap then opens the mode select page.
                    if (subSystem == "3")
                    {
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP_Tower_Shop;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                    }
                    PVPTowerManager.instance.SwithcToModeSelectPage();
                    break;
                case GameSystem.Pet:
                    // Only subsystem "9" acts; other Pet values reach break. The flag becomes true
                    // when any pet has starData.ID of at least pet_star_limit and a positive
                    // starSoul. Example: with a limit of 5, a pet with ID 6 and starSoul 2 sets
                    // it.
                    if (subSystem == "9")
                    {
                        bool isShowPetPanel = false;
                        foreach (KeyValuePair<string, GameEngine_Pet.PetSerializedData_v2> pet in MainGameController.RunningGame.playerInfo.PetList)
                        {
                            if(pet.Value.starData.ID >= ServerSettingManager.Instance.pet_star_limit &&
                                pet.Value.starSoul > 0)
                            {
                                isShowPetPanel = true;
                                break;
                            }
                        }

                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        GameObject pageGO = (GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/SpiritRecycle/SpiritRecyclePage"));
                        SpiritRecyclePage spiritRecyclePage = pageGO.GetComponent<SpiritRecyclePage>();
                        spiritRecyclePage.ShowPetListPrompt(isShowPetPanel);
                        // Pushed under this cell's own transform, unlike the guild pages, which
                        // use the parent.
                        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(spiritRecyclePage, this.transform);
                    }
                    break;
                case GameSystem.God:
                    // Only subsystem "5" acts. It opens the same spirit page with redirectToGod
                    // set before the push.
                    if (subSystem == "5")
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                        GameObject pageGO = (GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/SpiritRecycle/SpiritRecyclePage"));
                        SpiritRecyclePage spiritRecyclePage = pageGO.GetComponent<SpiritRecyclePage>();
                        spiritRecyclePage.redirectToGod = true;
                        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(spiritRecyclePage, this.transform);
                    }
                    break;
                case GameSystem.Mall:
                    MainSceneController.Instance.OnClick_PageShop();
                    break;
                case GameSystem.Achievement:
                    switch (subSystem)
                    {
                        case "3":
                        case "5":
                            // Subsystems "3" and "5" lead to the welfare page. If it is already
                            // the current content layer, closePopUp is called instead so the
                            // player lands back on it.
                            if (MainGameController.RunningGame.pageManager._currentDisplayConetentLayer.Signature != PageSignature.WelfarePage)
                            {
                                GameObject go = Instantiate(Resources.Load("Prefabs/Pages UI/Welfare/WelfarePage") as GameObject);
                                WelfarePage welfarePage = go.GetComponent<WelfarePage>();
                                if (welfarePage != null)
                                {
                                    //Update TopUp / Spending / SingleConsumer CurrentEventID
                                    MainGameController.UpdateTopupEventID();
                                    MainGameController.UpdateSpendingEventID();
                                    MainGameController.UpdateSingleConsumerEventID();
                                    MainGameController.RunningGame.pageManager.PushNewNavPageLayer(welfarePage, this.transform);
                                    UserActivityStream.Instance.ViewPage("Welfare_View");
                                }
                            }
                            else
                            {
                                if(closePopUp != null)
                                    closePopUp.Invoke();
                            }
                            break;
                        default:
                            // Any other Achievement subsystem opens the reward page.
                            MainPageController.instance.OnRewardClick(null);
                            break;
                    }
                    break;
                case GameSystem.DeathMatch:
                    // Subsystem "1" records the DeathMatch shop as the restore target; every
                    // DeathMatch tap then switches to the main page.
                    if (subSystem == "1")
                    {
                        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.DeathMatch_Shop;
                        MainGameController.RunningGame.RestorePageAction.Info = null;
                    }
                    DeathMatchManager.instance.SwtichMainPage();
                    break;
                case GameSystem.WheelOfFortune:
                    // The event is re-checked at tap time: an id, a time slot and the current time
                    // inside that slot are all required, otherwise the tap does nothing. Subsystem
                    // "2" opens the wheel shop; any other value opens the wheel.
                    WheelEventSetting currentEvent = WheelEventManager.Instance.GetCurrentEvent();
                    if (!string.IsNullOrEmpty(currentEvent.id)
                        && currentEvent.timeSlot != null
                        && currentEvent.timeSlot.inTime()
                        )
                    {
                        if (subSystem == "2")
                            MainPageController.instance.OpenWheelShopPage();
                        else
                            MainPageController.instance.OpenWheelPage();
                    }
                    break;
                case GameSystem.PetEvent:
                    // Proceeds only when the current event id has settings. The server's
                    // pet_event_user data is applied to EventManager before the page is built.
                    var eventId = EventManager.CurrentEventId();
                    if (EventManager.Instance.EventSettings.ContainsKey(eventId))
                    {
                        var hashtable = new Hashtable();
                        hashtable.Add("eventId", eventId);
                        APIRequest.APICall(APIPath.GetUserEventData, NetworkHandler.HTTP_METHOD_GET, hashtable, delegate (SimpleJSON.JSONNode response) {
                            EventManager.Instance.UpdateUserEventData(response["pet_event_user"]);
                            GameObject go = Instantiate(Resources.Load("Prefabs/Event/EventMainPage") as GameObject);
                            EventMainPage pageConfig = go.GetComponent<EventMainPage>();
                            // When SetData returns false, the page is not pushed and an alert is
                            // shown. After a push, subsystems "3" and "4" jump to the shop or
                            // reward view.
                            if(pageConfig.SetData())
                            {
                                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pageConfig, this.transform);
                                if (subSystem == "3")
                                {
                                    pageConfig.OnClickShopButton();
                                }
                                else if (subSystem == "4")
                                {
                                    pageConfig.OnClickRewardButton();
                                }
                            }
                            else
                            {
                                PopupAlert.ShowAlertMessage(Localization.Get("eventNotOpen"), 2f, "ff0000");
                            }
                        });
                    }
                    break;
                case GameSystem.Carnival:
                    // Opens the carnival shop only if the carnival is open at tap time.
                    if (CarnivalManager.instance.IsOpen())
                    {
                        MainPageController.instance.OnClick_CarnivalShopBtn();
                    }
                    break;
                case GameSystem.EXCHANGE:
                    // Same rule as Achievement "3"/"5": open the welfare page unless it is already
                    // showing, otherwise close the popup.
                    if (MainGameController.RunningGame.pageManager._currentDisplayConetentLayer.Signature != PageSignature.WelfarePage)
                    {
                        MainPageController.instance.OnClick_Welfare();
                    }
                    else
                    {
                        if (closePopUp != null)
                            closePopUp.Invoke();
                    }
                    break;
                case GameSystem.WhatSexEventShop:
                    var shopPopup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/WhatSex/WhatSexShopPopup") as GameObject);
                    var shopPopupComponent = shopPopup.GetComponent<WhatSexShopPopup>();
                    // The popup receives its gem and gold package lists from WhatSexManager right
                    // after it is created.
                    shopPopupComponent.gemPackages = WhatSexManager.GetGemPackage();
                    shopPopupComponent.goldPackages = WhatSexManager.GetNutakuGoldPackage();
                    // This cell needs closePopUp assigned, because the close delegate calls it
                    // without a null check.
                    shopPopupComponent.onCloseDelegate = delegate() {
                        closePopUp();
                    };
                    break;
            }
        }
        // Runs as soon as the chosen branch has started its work, not after its network callbacks
        // or popups finish.
        Utility.IS_CLICKED = false;
    }

    /// <summary>
    /// 取得現在是否為開放時段.
    /// </summary>
    /// <returns></returns>
    public bool IsOpenTime()
    {
        // Returns false when the battle's stage has a player timeslot that is not active.
        // Otherwise it returns true when the slot list is null or empty, or when at least one slot
        // matches. Type 1 is a daily window, type 2 a weekly window on regular_day, and type 3 an
        // absolute date range; any other type never matches.
        bool isOpen = false;
        DateTime serverTime = GameTime.Instance.ServerTime;

        var playerData = MainGameController.RunningGame.playerInfo;

        // A stage-level timeslot takes priority: if the player's schedule for this stage_id is not
        // currently active, the cell is closed whatever timeSlotList says. Stages without an entry
        // skip this check.
        if (battleRedirectedData != null && battleRedirectedData.stage_id != null
            && playerData.stageTimeslots.ContainsKey(battleRedirectedData.stage_id)
            && !playerData.stageTimeslots[battleRedirectedData.stage_id].inTime(0, false))
        {
            return false;
        }

        // A null or empty list means no time restriction.
        if (timeSlotList != null && timeSlotList.Count > 0)
        {
            foreach (RedirectTimeSlot destTime in timeSlotList)
            {
                switch (destTime.type)
                {
                    case 1:
                        // A zero start means from midnight, a zero end means until midnight, and
                        // the end is exclusive. Example: start 10:00 and end 12:00 is open from
                        // 10:00 through 11:59:59; start 18:00 with a zero end is open from 18:00
                        // to the end of the day.
                        if (destTime.startTime == TimeSpan.Zero || serverTime.TimeOfDay >= destTime.startTime)
                        {
                            if (destTime.endTime == TimeSpan.Zero || serverTime.TimeOfDay < destTime.endTime)
                            {
                                isOpen = true;
                            }
                        }
                        break;
                    case 2:
                        // DayOfWeek casts with Sunday as 0, so regular_day 6 is Saturday. Only on
                        // the matching day is the same daily window test applied.
                        if ((int)serverTime.DayOfWeek == destTime.regular_day)
                        {
                            if (destTime.startTime == TimeSpan.Zero || serverTime.TimeOfDay >= destTime.startTime)
                            {
                                if (destTime.endTime == TimeSpan.Zero || serverTime.TimeOfDay < destTime.endTime)
                                {
                                    isOpen = true;
                                }
                            }
                        }
                        break;
                    case 3:
                        // Start inclusive, end exclusive, both compared against the full server
                        // DateTime.
                        if (serverTime >= destTime.startDateTime && serverTime < destTime.endDateTime)
                        {
                            isOpen = true;
                        }
                        break;
                }

                // Slots are OR-ed: the first matching slot ends the loop.
                if (isOpen)
                    break;
            }
        }
        else
        {
            isOpen = true;
        }

        return isOpen;
    }

    public void SetBlockUI()
    {
        // When _canRedirect is false, the overlay is shown fully opaque and the cell's GameObject
        // is destroyed, so blocked shortcuts disappear rather than stay greyed out. ClickCallBack
        // relies on this to remove a cell whose slot has closed.
        blockedLayerContainer.gameObject.SetActive(!this._canRedirect);
        blockedLayerContainer.alpha = (this._canRedirect) ? 0f : 1f;

        if (!this._canRedirect)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// 若為作戰資訊, 呼叫此function來設定cell.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="systemID"></param>
    /// <param name="subSystem">另外設的system</param>
    public void setupCell( RedirectBattleInfo data, System.Collections.Hashtable redirectInfo = null, GameSystem systemID = GameSystem.BATTLE, string subSystem = "0")
    {
        // Starts open; the checks at the end can only turn it off.
        _canRedirect = true;

        // Chapters "997" and "998" are always treated as ClockTower, whatever systemID is passed.
        // checkSystemOpen then decides from the battle data alone.
        if (data.chapter_id == "997" || data.chapter_id == "998")
        {
            targetSystem = GameSystem.ClockTower;
        }
        else
        {
            targetSystem = systemID;
        }
        // Stored before setupSpriteBySystem and checkSystemOpen run, because both read the field.
        this.subSystem = subSystem;
        // Uses the battle's own slot list; IsOpenTime reads it at setup and again on every tap.
        timeSlotList = data.timeSlotList;
        // Explore battles show the quest icon from navAtlas. In this branch redirectInfo is not
        // stored on the field.
        if(data.battle_type == "explore")
        {
            battleRedirectedData = data;
            battleUIContainer.gameObject.SetActive(true);
            shopUIContainer.gameObject.SetActive(false);
            _2DSpriteBG.gameObject.SetActive(false);
            SpriteIcon.gameObject.SetActive(true);
            SpriteIcon.atlas = navAtlas;
            SpriteIcon.spriteName = "Main_Button_Quest";
            lb_chapterName.text = Localization.Get("explore");
            lb_battleName.text = Localization.Get("exploreReward");
        }
        else
        {
            battleUIContainer.gameObject.SetActive(true);
            shopUIContainer.gameObject.SetActive(false);
            _2DSpriteBG.gameObject.SetActive(true);
            SpriteIcon.gameObject.SetActive(false);
            this.battleRedirectedData = data;
            this.redirectInfo = redirectInfo;
            //check null object is necessary. It is to fix a scroll view bug.
            if (_2DSpriteIcon.sprite2D == null)
            {
                // Because of the null check above, a cell set up a second time keeps the icon and
                // caption from its first setup.
                string resPath = string.Empty;
                string resText = string.Empty;
                //if subsystem is 1, it is Cape Quest
                if (subSystem == "1")
                {
                    // Subsystem "1" shows an atlas icon from setupSpriteBySystem instead of a
                    // loaded image. For ClockTower that is the crown from commonAtlas.
                    setupSpriteBySystem(targetSystem);
                    _2DSpriteBG.gameObject.SetActive(false);
                    SpriteIcon.gameObject.SetActive(true);
                }
                else
                {
                    // Picks an icon file and caption by battle type. Unknown types fall to the
                    // story icon through default. Co-op types show the elite icon when
                    // Config.coopEnable is off. Normal and elite battles use a dedicated icon with
                    // no caption for a few fixed stage ids, and the elite icon otherwise.
                    switch (data.battle_type)
                    {
                        case "story":
                        default:
                            resPath = "/battle/StoryIcon.png";
                            resText = Localization.Get("story");
                            break;
                        case "coop":
                        case "guild_coop":
                            if (Config.coopEnable)
                            {
                                resPath = "/battle/CoopIcon.png";
                                resText = Localization.Get("coop");
                            }
                            else
                            {
                                resPath = "/battle/EliteIcon.png";
                                resText = Localization.Get("elite");
                            }

                            break;
                        case "normal":
                        case "elite":
                            switch (data.stage_id)
                            {
                                case "34":
                                    resPath = "/battle/Icon_QuestClub.png";
                                    resText = string.Empty;
                                    break;
                                case "1069":
                                    resPath = "/battle/Icon_QuestElemental.png";
                                    resText = string.Empty;
                                    break;
                                case "40003":
                                    resPath = "/battle/Icon_QuestEnergy.png";
                                    resText = string.Empty;
                                    break;
                                case "40004":
                                    resPath = "/battle/Icon_QuestCoin.png";
                                    resText = string.Empty;
                                    break;
                                case "40005":
                                    resPath = "/battle/Icon_QuestGift.png";
                                    resText = string.Empty;
                                    break;
                                default:
                                    resPath = "/battle/EliteIcon.png";
                                    resText = Localization.Get("elite");
                                    break;
                            }
                            break;
                        case "evo":
                            resPath = "/battle/EvoIcon.png";
                            resText = Localization.Get("evo");
                            break;
                    }
                    _2DSpriteIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(resPath);
                    lb_IconText.text = resText;
                }
            }
        }

        // Runs for every battle cell after the branches above. Example: chapter_name "Forest" and
        // battle_number "3" give "Forest 3"; chapter "998" shows the name alone.
        lb_chapterName.text = data.chapter_name + ((data.chapter_id == "998") ? string.Empty : " " + data.battle_number);

        // Subsystem "1" replaces the second line with a fixed mission description. For chapter
        // "998" it also moves the battle name into the title.
        if (subSystem == "1")
        {
            if (data.chapter_id == "998")
            {
                lb_chapterName.text = data.battle_name;
            }
            lb_battleName.text = Localization.Get("redirect_battle_mission_desc"); 
        }
        else
        {
            lb_battleName.text = data.battle_name;
        }

        // Both checks use the stored subSystem and slot list. Failing either one leads SetBlockUI
        // to destroy the cell.
        if (!checkSystemOpen(targetSystem, data, redirectInfo) || !IsOpenTime())
        {
            _canRedirect = false;
        }

        SetBlockUI();
    }

    /// <summary>
    /// 若非作戰資訊, 使用此方法.
    /// </summary>
    /// <param name="systemID"></param>
    /// <param name="redirectInfo"></param>
    public void setupCell(  GameSystem systemID, System.Collections.Hashtable redirectInfo = null, 
                            string subSystem = "0", RedirectData.TimeSlotData timeSlotData = null)
    {
        // Reset so a reused cell is judged afresh; the checks below may turn it off.
        _canRedirect = true;
        this.timeSlotData = timeSlotData;
        // Without timeSlotData the slot list is empty, which IsOpenTime treats as always open.
        if (timeSlotData != null) timeSlotList = timeSlotData.timeslot;
        else timeSlotList = new List<RedirectTimeSlot>();
        this.subSystem = subSystem;

        // Starts in atlas-icon mode. setupSpriteBySystem (for PetEvent) and the WheelOfFortune
        // case below may switch to the image icon.
        battleUIContainer.gameObject.SetActive(true);
        shopUIContainer.gameObject.SetActive(false);
        _2DSpriteBG.gameObject.SetActive(false);
        SpriteIcon.gameObject.SetActive(true);

        //icon
        setupSpriteBySystem(systemID);
        // goToPage switches on this value when the cell is tapped.
        targetSystem = systemID;

        // Fills the title and description for each system. Unmatched subsystems (Pet other than
        // "9", God other than "5", DeathMatch other than "1", PetEvent other than "3"/"4") leave
        // the labels as they were.
        switch (systemID)
        {
            case GameSystem.GUILD:
                if (this.subSystem == "4")
                {
                    lb_chapterName.text = Localization.Get("redirect_guild_raid");
                    lb_battleName.text = Localization.Get("redirect_guild_raid_desc");
                }
                else
                {
                    lb_chapterName.text = Localization.Get("redirect_guild_shop");
                    lb_battleName.text = Localization.Get("redirect_guild_shop_desc");
                }
                break;
            case GameSystem.Mall:
                lb_chapterName.text = Localization.Get("redirect_package_shop");
                lb_battleName.text = Localization.Get("redirect_package_shop_desc");
                break;
            case GameSystem.Pet:
                if (subSystem == "9")
                {
                    lb_chapterName.text = Localization.Get("redirect_spirit_shop");
                    lb_battleName.text = Localization.Get("redirect_spirit_shop_desc");
                }
                break;
            case GameSystem.God:
                if (subSystem == "5")
                {
                    lb_chapterName.text = Localization.Get("redirect_god_spirit_shop");
                    lb_battleName.text = Localization.Get("redirect_god_spirit_shop_desc");
                }
                break;
            case GameSystem.PvP:
                lb_chapterName.text = Localization.Get("redirect_pvp_shop");
                lb_battleName.text = Localization.Get("redirect_pvp_shop_desc");
                break;
            case GameSystem.Summon:
                lb_chapterName.text = Localization.Get("redirect_summon");
                lb_battleName.text = Localization.Get("redirect_summon_desc");
                break;
            case GameSystem.Achievement:
                switch (subSystem)
                {
                    case "3":
                    case "5":
                        lb_chapterName.text = Localization.Get("redirect_growth_package");
                        // Subsystem "3" uses the second description key and "5" the first, under
                        // the same title.
                        lb_battleName.text = Localization.Get((subSystem == "3") ? "redirect_growth_package_desc_2" : "redirect_growth_package_desc");
                        break;
                    default:
                        lb_chapterName.text = Localization.Get("redirect_achievement");
                        lb_battleName.text = Localization.Get("redirect_achievement_desc");
                        break;
                }
                break;
            case GameSystem.DeathMatch:
                if (subSystem == "1")
                {
                    lb_chapterName.text = Localization.Get("redirect_death_match_shop");
                    lb_battleName.text = Localization.Get("redirect_death_match_shop_desc");
                }
                break;
            case GameSystem.WheelOfFortune:
                if(subSystem == "0")
                {
                    lb_chapterName.text = Localization.Get("wheelTitle");
                    lb_battleName.text = Localization.Get("wheelSpin");
                }
                else
                {
                    lb_chapterName.text = Localization.Get("wheelTitle");
                    lb_battleName.text = Localization.Get("wheelShop");
                }
                // The wheel uses its own image icon, replacing the atlas icon chosen above.
                _2DSpriteBG.gameObject.SetActive(true);
                SpriteIcon.gameObject.SetActive(false);
                _2DSpriteIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath("/spin/redirect_icon.png");
                lb_IconText.text = string.Empty;
                break;
            case GameSystem.Explore:
                lb_chapterName.text = Localization.Get("explore");
                lb_battleName.text = Localization.Get("exploreReward");
                break;
            case GameSystem.EventShop:
                // The title is formatted with timeSlotData.textValue, or with an empty string when
                // no slot data was given.
                lb_chapterName.text = Localization.Format("redirect_event_shop", timeSlotData == null ? string.Empty : timeSlotData.textValue);
                lb_battleName.text = Localization.Get("redirect_event_shop_desc");
                break;
            case GameSystem.PetEvent:
                if(subSystem == "3")
                {
                    lb_chapterName.text = Localization.Get("redirect_pet_event_shop");
                    lb_battleName.text = Localization.Get("redirect_pet_event_shop_desc");
                }
                else if (subSystem == "4")
                {
                    lb_chapterName.text = Localization.Get("redirect_pet_event_reward");
                    lb_battleName.text = Localization.Get("redirect_pet_event_reward_desc");
                }
                break;
            case GameSystem.PVPTower:
                if(subSystem == "3")
                {
                    lb_chapterName.text = Localization.Get("redirect_pvp_tower_shop");
                    lb_battleName.text = Localization.Get("redirect_pvp_tower_shop_desc");
                }
                else
                {
                    lb_chapterName.text = Localization.Get("redirect_pvp_tower");
                    lb_battleName.text = Localization.Get("redirect_pvp_tower_desc");
                }
                break;
            case GameSystem.Carnival:
                lb_chapterName.text = Localization.Get("Carnival");
                lb_battleName.text = Localization.Get("Carnival_Shop");
                break;
            case GameSystem.EXCHANGE:
                lb_chapterName.text = Localization.Get("collectAndExchangeItem");
                lb_battleName.text = Localization.Get("collectAndExchangeItem_desc");
                break;
            case GameSystem.WhatSexEventShop:
                lb_chapterName.text = Localization.Get("WhatSexEventShop");
                lb_battleName.text = Localization.Get("WhatSexEventShop_desc");
                break;
        }

        // Battle data is passed as null here, so BATTLE and ClockTower cells set up through this
        // overload always come out closed. EventShop is opened by the shared tail of
        // checkSystemOpen.
        if (!this.checkSystemOpen(systemID, null, redirectInfo) || !this.IsOpenTime())
        {
            this._canRedirect = false;
        }

        SetBlockUI();
    }

    #region Helper Method
    /// <summary>
    /// Sets only the icon. BATTLE, and Pet, God or ClockTower with other subsystems, leave it
    /// unchanged. Carnival and EXCHANGE change the sprite name but keep whatever atlas SpriteIcon
    /// already has. PetEvent switches the cell to the image icon and clears its caption.
    /// </summary>
    protected void setupSpriteBySystem(GameSystem systemID)
    {
        switch (systemID)
        {
            case GameSystem.BATTLE:
                break;
            case GameSystem.GUILD:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "menubar_guild_icon";
                break;
            case GameSystem.Mall:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "menubar_shop_icon";
                break;
            case GameSystem.Pet:
                if(subSystem == "9")
                {
                    SpriteIcon.atlas = navAtlas;
                    SpriteIcon.spriteName = "Menu_Icon_Soulshop";
                }
                break;
            case GameSystem.God:
                if (subSystem == "5")
                {
                    SpriteIcon.atlas = navAtlas;
                    SpriteIcon.spriteName = "Menu_Icon_Soulshop";
                }
                break;
            case GameSystem.PvP:
                SpriteIcon.atlas = pvpAtlas;
                SpriteIcon.spriteName = "Icon_PVP";
                break;
            case GameSystem.Summon:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "menubar_summon_icon";
                break;
            case GameSystem.Achievement:
                SpriteIcon.atlas = navAtlas;
                switch (subSystem)
                {
                    case "3":
                    case "5":
                        SpriteIcon.spriteName = "WelfareEvent";
                        break;
                    default:
                        SpriteIcon.spriteName = "main_Acheviement";
                        break;
                }
                break;
            case GameSystem.DeathMatch:
                SpriteIcon.atlas = pvpAtlas;
                SpriteIcon.spriteName = "Icon_PVP";
                break;
            case GameSystem.ClockTower:
                if (subSystem == "1")
                {
                    SpriteIcon.atlas = commonAtlas;
                    SpriteIcon.spriteName = "Crown_On";
                }
                break;
            case GameSystem.Explore:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "Main_Button_Quest";
                break;
            case GameSystem.EventShop:
                SpriteIcon.atlas = navAtlas;
                SpriteIcon.spriteName = "menubar_shop_icon";
                break;
            case GameSystem.PetEvent:
                _2DSpriteBG.gameObject.SetActive(true);
                SpriteIcon.gameObject.SetActive(false);
                _2DSpriteIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath("/battle/Icon_QuestEvent.png");
                lb_IconText.text = string.Empty;
                break;
            case GameSystem.PVPTower:
                SpriteIcon.atlas = pvpAtlas;
                SpriteIcon.spriteName = "Icon_PVP";
                break;
            case GameSystem.Carnival:
                SpriteIcon.spriteName = "main_sp_carnival";
                break;
            case GameSystem.EXCHANGE:
                SpriteIcon.spriteName = "WelfareEvent";
                break;
            case GameSystem.WhatSexEventShop:
                SpriteIcon.atlas = commonAtlas;
                SpriteIcon.spriteName = "LoveMSG_icon01";
                break;
        }

    }

    /// <summary>
    /// 根據不同的System去檢查後台是否已經解鎖.
    /// </summary>
    /// <param name="system"></param>
    /// <returns></returns>
    protected bool checkSystemOpen(GameSystem system, RedirectBattleInfo data = null, System.Collections.Hashtable redirectInfo = null)
    {
        // Decides at setup whether the target is unlocked. Most systems return from their own
        // case. BATTLE, ClockTower and EventShop break to the shared tail below, where EventShop
        // is always open and battle data decides the other two.
        bool isOpen = false;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;

        switch (system)
        {
            case GameSystem.BATTLE:
                //無法跳轉
                break;
            case GameSystem.GUILD:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
                {
                    // Open only when the guild system is not blocked and the player belongs to a
                    // guild, that is, GuildId is not empty.
                    if (MainGameController.RunningGame.playerInfo.GuildId != string.Empty)
                        isOpen = true;
                }
                return isOpen;
            case GameSystem.Mall:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Shop))
                {
                    // Subsystem "2" points at a package holding one specific reward. The id is
                    // taken from redirectInfo, using god_id first, then pet_id, then item_data's
                    // Item_id. The cell is open only if a currently purchasable package has a
                    // reward with that AssetId, and redirectInfo must be non-null here.
                    if(subSystem == "2")
                    {
                        string resultID = string.Empty;

                        if (redirectInfo["god_id"] != null)
                        {
                            resultID = redirectInfo["god_id"].ToString();
                        }
                        else if (redirectInfo["pet_id"] != null)
                        {
                            resultID = redirectInfo["pet_id"].ToString();
                        }
                        else if (redirectInfo["item_data"] != null) 
                        {
                            ItemData itemData = redirectInfo["item_data"] as ItemData;
                            resultID = itemData.Item_id;
                        }

                        foreach (MallPackageSetting package in MainGameController.GetCanBuyPackage(false))
                        {
                            foreach (RewardData reward in package.rewards)
                            {
                                if (resultID == reward.AssetId)
                                {
                                    // Returns on the first match, skipping the remaining packages.
                                    return true;
                                }
                            }
                        }
                        isOpen = false;
                    }
                    else
                    {
                        // Any other Mall subsystem only needs the shop to be unblocked.
                        isOpen = true;
                    }
                }
                return isOpen;
            case GameSystem.Pet:
                // Pet and God open only for their spirit shop subsystems, "9" and "5", with no
                // block or tutorial check.
                if(subSystem == "9")
                {
                    isOpen = true;
                }
                return isOpen;
            case GameSystem.God:
                if (subSystem == "5")
                {
                    isOpen = true;
                }
                return isOpen;
            case GameSystem.PvP:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
                {
                    // Requires the PVPIntro step; the tap handler additionally checks PVPBattle1
                    // and the ELO score.
                    if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPIntro).AsBool())
                    {
                        isOpen = true;
                    }
                }
                return isOpen;
            case GameSystem.Summon:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Summon))
                {
                    isOpen = true;
                }
                return isOpen;
            case GameSystem.Achievement:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem))
                {
                    isOpen = true;
                }
                return isOpen;
            case GameSystem.ClockTower:
                // Falls through to the tail, where only battle data can open it.
                break;
            case GameSystem.Explore:
                if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Explore))
                {
                    if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.ExploreIntro).AsBool())
                    {
                        isOpen = true;
                    }
                }
                return isOpen;
            case GameSystem.EventShop:
                break;
            case GameSystem.DeathMatch:
                // Returns isOpen unchanged, which is false at this point.
                return isOpen;
            case GameSystem.WheelOfFortune:
                WheelEventSetting currentEvent = WheelEventManager.Instance.GetCurrentEvent();
                // Same three conditions that the tap handler checks again.
                isOpen = (string.IsNullOrEmpty(currentEvent.id) || currentEvent.timeSlot == null || !currentEvent.timeSlot.inTime()) ? false : true;
                return isOpen;
            case GameSystem.PetEvent:
                var eventId = EventManager.CurrentEventId();
                if (EventManager.Instance.EventSettings.ContainsKey(eventId))
                {
                    isOpen = true;
                }
                return isOpen;
            case GameSystem.Carnival:
                isOpen = CarnivalManager.instance.IsOpen();
                return isOpen;
            case GameSystem.EXCHANGE:
                string result = string.Empty;
                // Open if any exchange item setting has an active time slot; the loop stops at the
                // first one. An empty dictionary leaves it false.
                foreach (KeyValuePair<int, ExchangeItemSetting> kvp in ServerSettingManager.Instance.dict_AllExchangeItemSettings)
                {
                    ExchangeItemSetting exchange = kvp.Value;
                    isOpen = exchange.ExchangeSettings.ExchangeSettingTimeSlot.inTime();
                    if (isOpen) break;
                }
                return isOpen;
            case GameSystem.PVPTower:
                // Uses a level threshold from server settings, and a level equal to the threshold
                // counts.
                if(MainGameController.RunningGame.playerInfo.Level >= ServerSettingManager.Instance.pvpTowerNormalUnlockLevel)
                {
                    isOpen = true;
                }
                return isOpen;
            case GameSystem.WhatSexEventShop:
                isOpen = true;
                return isOpen;
            default:
                return isOpen;
        }

        if (system == GameSystem.EventShop)
        {
            isOpen = true;
        }

        // Reached only by BATTLE, ClockTower and EventShop.
        if (data != null)
        {
            // Explore battles need the ExploreIntro tutorial step.
            if (data.battle_type == "explore")
            {
                if (TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.ExploreIntro).AsBool())
                {
                    isOpen = true;
                }
            }
            else if (data.pre_battle_id == "-1")//例外的狀況.
            {
                // ClockTower chapters with no previous battle need the PortalIntro step. Other
                // such battles are open only if the battle itself is recorded as completed.
                if (CoreGameHelper.IsClockTowerChaper(data.chapter_id))
                {
                    if(TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PortalIntro).AsBool())
                    {
                        isOpen = true;
                    }
                }
                else
                {
                    // A completed_battle_id entry counts as completed when it exists and its
                    // string value is not "0".
                    isOpen = (playerData.MetaNode["completed_battle_id"][data.battle_id] != null && 
                        playerData.MetaNode["completed_battle_id"][data.battle_id].ToObject<string>() != "0");
                }
            }
            //Battle
            //1. 為挑戰過此battle
            //2. 挑戰過此chapter
            else if (playerData.MetaNode["completed_battle_id"][data.pre_battle_id] != null &&
                playerData.MetaNode["completed_battle_id"][data.pre_battle_id].ToObject<string>() != "0")
            {
                // Usual path: the previous battle must be completed. Hard chapters, recognized by
                // the English or Chinese word, also need the group's hard mode unlocked.
                if (data.chapter_name.Contains("Hard") || data.chapter_name.Contains("困難"))
                {
                    int groupID = 99999;
                    // TryParse writes 0 to groupID when parsing fails, so the 99999 start value
                    // never reaches IsUnlockedHard.
                    int.TryParse(data.group_id, out groupID);
                    if (playerData.IsUnlockedHard(groupID))
                    {
                        isOpen = true;
                    }
                }
                else
                {
                    isOpen = true;
                }
            }
        }

        // False unless one of the branches above set it.
        return isOpen;
    }
    #endregion


    /// <summary>
    /// Fetches a chapter that is missing locally, caches it in dict_Chapter, and then opens the
    /// stage detail popup the same way as the story branch of goToPage. A loading indicator stays
    /// up until either callback fires.
    /// </summary>
    public IEnumerator AskGroupData(ChapterDifficulty difficulty, string chapterId, string groupId)
    {
        Utility.showLoadingIndicator(false, .5f);

        // A single WaitForEndOfFrame instance is reused for every frame of the wait loop below.
        WaitForEndOfFrame frame = new WaitForEndOfFrame();

        bool wait = true;
        string queryLink = APIPath.Chapter.Replace("%CHAPTER_ID%", chapterId);
        APIRequest request = new APIRequest(queryLink, NetworkHandler.HTTP_METHOD_GET);
        // The request layer is told not to show errors; the failure callback only ends the wait.
        request.dontShowError = true;

        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode) {
            // dict_Chapter is keyed by group id, then by difficulty. A missing group gets a new
            // inner dictionary, and an existing entry for the same difficulty is replaced by the
            // fresh data.
            if (!MainGameController.RunningGame.dict_Chapter.ContainsKey(groupId))
            {
                Dictionary<ChapterDifficulty, ChapterData> value = new Dictionary<ChapterDifficulty, ChapterData>();
                value.Add(difficulty, new ChapterData(responseJSONNode, int.Parse(groupId), difficulty));
                ChapterData mm = new ChapterData(responseJSONNode, int.Parse(groupId), difficulty);
                MainGameController.RunningGame.dict_Chapter.Add(groupId, value);
            }
            else
            {
                if (MainGameController.RunningGame.dict_Chapter[groupId].ContainsKey(difficulty))
                {
                    MainGameController.RunningGame.dict_Chapter[groupId][difficulty] = new ChapterData(responseJSONNode, int.Parse(groupId), difficulty);
                }
                else
                {
                    MainGameController.RunningGame.dict_Chapter[groupId].Add(difficulty, new ChapterData(responseJSONNode, int.Parse(groupId), difficulty));
                }
            }

            // Runs only after dict_Chapter has been updated with the fetched chapter.
            StageObject stageObj = MainGameController.RunningGame.FindStageByChapter(battleRedirectedData.stage_id);
            // Same popup setup as the story branch: the group id and difficulty are written onto
            // the first battle before Setup.
            MainGameController.RunningGame.GetStageBattleList(stageObj, delegate (List<BattleObject> battleList) {
                BattleObject firstBattle = battleList.First();
                firstBattle.groupId = int.Parse(battleRedirectedData.group_id);
                firstBattle.difficulty = difficulty;
                #region classic action
                var p = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup") as GameObject);
                var stageDetailPopup = p.GetComponent<StageDetailPopup>();
                stageDetailPopup.StageObj = stageObj;

                stageDetailPopup.nowmode = difficulty.ToString();
                stageDetailPopup.Setup(firstBattle);
                Utility.AddRenderOrder(stageDetailPopup.gameObject, 200);
                #endregion
            }, gameObject);

            // Cleared once the battle list request has been started, not when the popup opens.
            wait = false;
        }, delegate (WWW www, APIError apiError) {
            wait = false;
        });
        while (wait)
        {
            yield return frame;
        }
        // Hidden after both success and failure, once the wait ends.
        Utility.hideHalfLoadingIndicator();
    }
}
