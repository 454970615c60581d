/*
 * Runs a chapter's stage-selection map page. It fetches each chapter and difficulty's stage group
 * from the server into the shared MainGameController.RunningGame.dict_MapGroup cache, then builds
 * or refreshes the stage icons, their cleared, current or locked status, mission stars, drop tips
 * and crown progress. ShowDifficluty and updateMapContent read the cache and start AskGroupData
 * when an entry is missing. AskGroupData's success callback stores the ChapterData and calls
 * updateMapContent again. The page lifecycle overrides set up the arrows, difficulty bar,
 * expedition icon, cursors and the post-battle and tutorial prompts. ChangeMap moves to the
 * neighbouring chapter id, fetching its data first when it is not cached.
 */
using Newtonsoft.Json.Linq;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// Page controller identified by PageSignature.ChapterMap; Awake marks it as a root page that opens
/// the nav bar in normal mode.
/// </summary>
public class ChapterMap : PageControllerBase
{
    /// <summary>
    /// Set to true in didAppear; nothing in this class sets it back to false.
    /// </summary>
    public bool appear;
    /// <summary>
    /// Picks which dict_MapGroup entry, map image, icon list and panel updateMapContent uses;
    /// ShowDifficluty sets it before any refresh or fetch.
    /// </summary>
    public ChapterDifficulty currentDifficulty;

    /// <summary>
    /// Holds an integer as text: it is passed to int.Parse in several places, so a non-numeric
    /// value throws a FormatException, and it is also the key into dict_MapGroup.
    /// </summary>
    public string ChapterId;
    /// <summary>
    /// The icon list currently being driven; updateMapContent points it at the same list object as
    /// _stageIconsNormal or _stageIconsHard rather than copying either.
    /// </summary>
    public List<StageSelectionIcon> _stageIcons = new List<StageSelectionIcon>();
    public List<StageSelectionIcon> _stageIconsNormal = new List<StageSelectionIcon>();
    public List<StageSelectionIcon> _stageIconsHard = new List<StageSelectionIcon>();
    /// <summary>
    /// Positions from which the normal icons are built on the first refresh; the list is cleared
    /// afterwards, so later refreshes reuse the built icons instead of rebuilding them.
    /// </summary>
    public List<Vector3> iconPosition = new List<Vector3>();
    /// <summary>
    /// Hard-mode counterpart of iconPosition; its icons are parented under iconParentHard.
    /// </summary>
    public List<Vector3> iconPositionHard = new List<Vector3>();
    public Dictionary<string, JSONNode> cacheStage = new Dictionary<string, JSONNode>();

    public UISprite nowSelectStageSprite;
    public UIPanel _stageSelectionPanel;
    public UIPanel _stageSelectionPanelHard;
    public UIScrollView _scrollView;
    public GameObject tower;

    public GameObject _tapFinger;
    public Transform iconParent;
    public Transform iconParentHard;
    public UIPanel blackMask;

    public static bool gameplayBackToMenu = false;

    #region UI
    /// <summary>
    /// Static, so it outlives any single page instance; it makes the ViewChapterMap activity report
    /// fire once per chapter id, whichever difficulty is shown first.
    /// </summary>
    public static List<String> recordedIdList = new List<String>();

    public GameObject prefabArrow;
    public GameObject prefabStageSelect;
    public GameObject stageSelect;
    public GameObject prefabClockTower;
    JSONNode mapDataNode;
    public GameObject prefabFriendSelect;
    public GameObject friendSelect;
    public GameObject expeditionButton;
    /// <summary>
    /// Map image loader: loading and any change of path call LoadTex, and didDisappear and
    /// OnDestroy call Unload.
    /// </summary>
    public ImageFromFile mapLoader;
    public ChapterData chapterData;

    private bool _showUnlockClockTowerPopup = false;

    public bool shouldShowClockTower = false;
    #endregion

    public ArrowController m_ArrowController;
    public StoryPlayer storyPlayer;
    public ChapterCrownProgress chapterCrownProgress;

    /// <summary>
    /// Created in Awake from a Resources prefab; updateMapContent calls Setup on it directly, so it
    /// must exist before any refresh.
    /// </summary>
    private DifficultButtonBar difficultyBar;
    /// <summary>
    /// Active only while the Normal difficulty is shown.
    /// </summary>
    public GameObject stageLine;

    public override void pageSignature()
    {
        signature = PageSignature.ChapterMap;
    }

    public override void Awake()
    {
		// The base Awake runs first so the page setup in the base class happens before this page
		// adds its own objects.
		base.Awake();

        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        isRootPage = true;

        startupUIMode = NavBar.NavBarMode._0Normal;
        // The scroll view starts disabled; the map does not scroll unless other code enables it.
        _scrollView.enabled = false;

        // Anchors the top and bottom of this page's panel to the UI root panel with zero offset,
        // so the map stretches vertically with the root.
        if (MainSceneController.Instance != null)
        {
            UIPanel uiRootPanel = MainSceneController.Instance.uiRoot.GetComponent<UIPanel>();
            UIPanel uiMapPanel = this.gameObject.GetComponent<UIPanel>();
            uiMapPanel.topAnchor.target = uiRootPanel.transform;
            uiMapPanel.topAnchor.absolute = 0;
            uiMapPanel.bottomAnchor.target = uiRootPanel.transform;
            uiMapPanel.bottomAnchor.absolute = 0;
        }

        // The expedition icon is created or refreshed here, and again in willAppear and
        // WillBeBack, so it follows the player's expedition state each time the page returns.
        ExpeditionIconCheck();

        stageSelect = (GameObject)Instantiate(prefabStageSelect);
        stageSelect.transform.parent = transform;
        stageSelect.transform.Reset();

        if (m_ArrowController != null)
        {
            // Arrow clicks call ChangeMap, passing the direction flag.
            m_ArrowController.OnArrowClickedDelegate = ChangeMap;
        }
        
        // The bar is spawned at world position (0, -405, 0) and then parented to this page; it
        // gets a reference back to the page so it can call into it.
        GameObject diffBar = (GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/DifficultButtonBar") as GameObject, new Vector3(0f, -405f, 0f), Quaternion.identity);
        if (diffBar != null)
        {
            diffBar.transform.parent = gameObject.transform;
            difficultyBar = diffBar.GetComponent<DifficultButtonBar>();
            difficultyBar.map = this;
        }
    }

    /// <summary>
    /// Resumes a story-related page action recorded earlier, but only when it carries a "stage"
    /// entry and no post-battle story is waiting; a waiting post-battle story is played instead.
    /// </summary>
    public override void restorePageActionImplementation()
    {
        //restore page
        RestorePageAction restorePageAction = MainGameController.RunningGame.RestorePageAction;
        if (restorePageAction.PageId == RestorePageId.Story && restorePageAction.Info.Contains("stage")
            && MainGameController.postBattleStory == null)
        {
            // With a battle recorded, the code rebuilds the battle's post info (stage and whether
            // this battle was already completed) and re-enters the battle flow after an AP check.
            if (restorePageAction.Info.Contains("battle"))
            {
                if (MainSceneController.Instance != null)
                {
                    Hashtable battlePostInfo = new Hashtable();
                    battlePostInfo.Add("stage", MainGameController.RunningGame.RestorePageAction.Info["stage"]);
                    GameEngine_Battle.BattleObject battle = (GameEngine_Battle.BattleObject)MainGameController.RunningGame.RestorePageAction.Info["battle"];
                    battlePostInfo.Add("complete", MainGameController.RunningGame.playerInfo.IsCompleteBattle(battle.BattleId));
                    int needAP = battle.Meta.ApCost;
                    {
                        // The AP checker is added to the main scene object only when it is
                        // missing. Its callback reads AP again and goes on only when the player
                        // has at least the battle's ApCost: it prepares the battle and pushes
                        // friend selection with the battle's bots.
                        var checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(MainSceneController.Instance.gameObject);
                        checkAP.CheckAP(needAP, () =>
                        {
                            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
                            if (playerInfo.APAmount >= needAP)
                            {
                                GameEngine_Battle.BattleManager.PrepareBattle(battle, battlePostInfo);
                                var page = FriendSelectionPage.PushPage(battle);
                                page.SetBotList(battle.BotList);
                            }
                        });
                    }
                }
            }
            else
            {
                // Without a battle, the stage detail popup opens again and the restore action is
                // ended; the battle branch does not end it here.
                showStageSelectionLayer((StageObject)MainGameController.RunningGame.RestorePageAction.Info["stage"]);
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
        else if (MainGameController.postBattleStory != null)
        {
            MainSceneController.Instance.storyPlayer.Show(MainGameController.postBattleStory, false, null);
        }
    }

    /// <summary>
    /// Coroutine that fetches one chapter and difficulty's stage group, caches it and refreshes the
    /// map, keeping a loading indicator up until a callback runs. For example, ChapterId "3" and a
    /// difficulty whose integer value is 1 turn %GROUP_ID% into "3" and %DIFFICULTY% into "1" in
    /// the URL.
    /// </summary>
    public IEnumerator AskGroupData(ChapterDifficulty difficulty)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        // One WaitForEndOfFrame instance is reused for every poll of the loop below.
        var wait = new WaitForEndOfFrame();
   

        string URL = APIPath.MapGroup.Replace("%GROUP_ID%", ChapterId).Replace("%DIFFICULTY%", ((int)difficulty).ToString());
        var mapGroup = new APIRequest(URL, NetworkHandler.HTTP_METHOD_GET);
        // Server errors are not shown to the player; the failure callback below handles them
        // instead.
        mapGroup.dontShowError = true;

        // Cleared by either callback; the loop below polls it once per frame, so the coroutine
        // ends only after one of them runs.
        bool wait2 = true;
        APIRequester.Instance.SendAPIRequestWithResponse(mapGroup, (SimpleJSON.JSONNode responseJSONNode) =>
        {
            // Inserts or replaces the cache entry for this chapter and difficulty, creating the
            // inner difficulty table the first time the chapter is seen.
            if (!MainGameController.RunningGame.dict_MapGroup.ContainsKey(ChapterId))
            {
                var newDiffDic = new System.Collections.Generic.Dictionary<ChapterDifficulty, ChapterData>();
                newDiffDic.Add(difficulty, new ChapterData(responseJSONNode, int.Parse(ChapterId), difficulty));

                ChapterData cd = new ChapterData(responseJSONNode, int.Parse(ChapterId), difficulty);

                MainGameController.RunningGame.dict_MapGroup.Add(ChapterId, newDiffDic);

            }
            else
            {
                if (MainGameController.RunningGame.dict_MapGroup[ChapterId].ContainsKey(difficulty))
                {
                    MainGameController.RunningGame.dict_MapGroup[ChapterId][difficulty] = new ChapterData(responseJSONNode, int.Parse(ChapterId), difficulty);
                }
                else
                {
                    MainGameController.RunningGame.dict_MapGroup[ChapterId].Add(difficulty, new ChapterData(responseJSONNode, int.Parse(ChapterId), difficulty));
                }
            }
            // Runs after the entry is cached, so updateMapContent's lookup succeeds and it does
            // not start another fetch.
            updateMapContent();
            wait2 = false;
        },
                (WWW www, APIError apiError) =>
        {
            // On failure the arrows are hidden and nothing is retried; the loading indicator is
            // still hidden after the loop.
            wait2 = false;
            m_ArrowController.gameObject.SetActive(false);
        }, null, 10, false);
        while (wait2)
        {
            yield return wait;
        }
        Utility.hideHalfLoadingIndicator();
        yield break;
    }




    void OnDestroy()
    {
        mapLoader.Unload();
    }

    /// <summary>
    /// Starts the map texture load before the base loading routine runs.
    /// </summary>
    protected override IEnumerator loading()
    {
        mapLoader.LoadTex();
        var mainScene = MainSceneController.Instance;
        return base.loading();
    }

    public override void didAppear()
    {
        base.didAppear();
        SetArrowController();
        if (chapterCrownProgress != null)
        {
            chapterCrownProgress.DidAppear();
        }
        appear = true;
        bool requiresMainSceneCheck = false;
        // During the DrawPet and PetLevelUp tutorial steps, closing the fragment tips leads to the
        // bottom-bar tutorial finger instead of tutorialCheck.
        switch (TutorialManager.CurrentTutorial.CurrentTutorialStep())
        {
            case TutorialStepID.DrawPet:
            case TutorialStepID.PetLevelUp:
                requiresMainSceneCheck = true;
                break;
        }
        // Falls back to the main scene's story player when none was assigned.
        if (storyPlayer == null)
        {
            storyPlayer = MainSceneController.Instance.storyPlayer;
        }
        Action showPopup = () =>
        {
            // Invoke finds ShowCursor by its name string, so renaming that method breaks this
            // delayed call; willDisappear cancels it if the page leaves first.
            Invoke("ShowCursor", 0.5f);

            bool canFragment = true;
            // The first time Kizuna is open and its unlock step is not yet recorded, the step is
            // marked done and the fragment tips are skipped on this appearance.
            if (KizunaManager.Opened && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockKizuna).AsBool())
            {
                TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockKizuna);
                canFragment = false;
            }

            if (canFragment)
            {
                ShowCanFragmentSummonTipsPopUp(requiresMainSceneCheck);
            }
        };
        // When a post-battle story is pending, the popup waits until that story ends. It then
        // clears the story and runs the popup after 0.5 seconds; otherwise the popup runs at once.
        if (MainSceneController.Instance.storyPlayer != null && MainGameController.postBattleStory != null)
        {
            MainSceneController.Instance.storyPlayer.SetAfter(() =>
            {
                MainGameController.postBattleStory = null;
                DelayAction(0.5f, showPopup);
            });
        }
        else
        {
            showPopup();
        }
        
    }

    public override void didDisappear()
    {
        mapLoader.Unload();
        base.didDisappear();
    }


    /// <summary>
    /// A null action is ignored, so no coroutine is started for it.
    /// </summary>
    public void DelayAction(float time, Action action)
    {
        if (action != null)
        {
            StartCoroutine(DelayActionProcess(time, action));
        }
    }
    public IEnumerator DelayActionProcess(float time, Action action)
    {
        yield return new WaitForSeconds(time);

        action();
    }
    /// <summary>
    /// Shows the fragment summon tips at most once, and only right after returning from gameplay.
    /// Every path ends in onPageClose, either at once or when the popup closes, so the tutorial
    /// follow-up always runs.
    /// </summary>
    public void ShowCanFragmentSummonTipsPopUp(bool requiresMainSceneCheck)
    {
        var onPageClose = new FragmentSummonTipsPopup.OnPageCloseDelegate(() =>
        {
            if (requiresMainSceneCheck)
            {
                MainSceneController.CheckTutorialFingerBottomBar();
            }
            else
            {
                tutorialCheck();
            }
        });
        // The flag is reset at the end of this branch whichever way it goes, so the check runs
        // once per return from gameplay.
        if (MainGameController.RunningGame.gameplayBackToMenu)
        {
            string EvoatructId = "1055";
            // The fixed pet id must exist in dict_AllPetBaseInfo, or the indexer throws.
            var UnitCharacterData = ServerSettingManager.Instance.dict_AllPetBaseInfo[EvoatructId];
            // The PlayerPrefs key is set and saved before the popup opens, so later calls skip the
            // popup even if the player closes it early.
            bool isTipAlreadyShow = PlayerPrefs.HasKey("HadShowFgTips");
            if (!isTipAlreadyShow)
            {
                // The requirement is read from the rarity table at the pet's star ID, or at -1
                // when the pet has no serialized data or its star ID is not in the table. The tips
                // show only when the pet has serialized data, its star ID is -1, and starSoul
                // reaches that requirement; for example, a requirement of 50 and a starSoul of 60
                // shows them.
                if (UnitCharacterData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[UnitCharacterData.rarity][
                    UnitCharacterData.SerialPetData != null && ServerSettingManager.Instance.dict_AllPetRaritySettings[UnitCharacterData.rarity].ContainsKey(UnitCharacterData.SerialPetData.starData.ID) ?
                        UnitCharacterData.SerialPetData.starData.ID : -1].PetSpiritNeeded &&
                    UnitCharacterData.SerialPetData != null && UnitCharacterData.SerialPetData.starData.ID == -1)
                {
                    PlayerPrefs.SetInt("HadShowFgTips", 1);
                    PlayerPrefs.Save();
                    // The popup is placed under this page at z = -100. Setup runs before the close
                    // handler is attached, so the follow-up runs only when the popup closes.
                    GameObject tips = (GameObject)Instantiate(Resources.Load("Prefabs/Other/FragmentSummonTipsPopup"));
                    tips.transform.parent = this.gameObject.transform;
                    tips.transform.localPosition = new Vector3(0, 0, -100f);
                    tips.transform.localScale = Vector3.one;
                    tips.GetComponent<FragmentSummonTipsPopup>().Setup();
                    tips.GetComponent<FragmentSummonTipsPopup>().OnPageClose += onPageClose;
                    SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
                }
                else
                {
                    // When the tips are not shown, the follow-up runs at once so the tutorial flow
                    // still goes on.
                    onPageClose();
                }
            }
            else
            {
                onPageClose();

            }
            MainGameController.RunningGame.gameplayBackToMenu = false;

        }
        else
        {
            onPageClose();
        }
    }

    public override IEnumerator willAppear()
    {
        ExpeditionIconCheck();
        return base.willAppear();
    }
    /// <summary>
    /// Hides the cursors and cancels pending Invoke calls, so the delayed ShowCursor cannot fire
    /// after leaving; CancelInvoke does not stop coroutines started through DelayAction. The crown
    /// progress is hidden here and shown again in WillBeBack.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        HideCursor();
        CancelInvoke();
        if (chapterCrownProgress != null)
        {
            chapterCrownProgress.gameObject.SetActive(false);
        }
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        if (chapterCrownProgress != null)
        {
            chapterCrownProgress.gameObject.SetActive(true);
        }

        ExpeditionIconCheck();
    }

    /// <summary>
    /// Keeps an expedition map icon only while the player is on an expedition. The icon gets this
    /// method as its callback so it can ask for a fresh check; an existing icon only has its finish
    /// time refreshed.
    /// </summary>
    public void ExpeditionIconCheck()
    {
        if (MainGameController.RunningGame.playerInfo.IsExpedition)
        {
            if (expeditionButton == null)
            {
                // The new icon is instantiated with no parent and scaled to one.
                var expedition = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Pages UI/Expedition/ExpeditionMapIcon") as GameObject);
                expedition.transform.localScale = Vector3.one;
                var expeditionBtnFlag = expedition.GetComponent<ExpeditionMapIcon>();
                expeditionBtnFlag.ExpeditonIconControl = ExpeditionIconCheck;
                expeditionButton = expedition;
            }
            else
            {
                expeditionButton.GetComponent<ExpeditionMapIcon>().ExpeditonIconControl = ExpeditionIconCheck;  // the map's own icon too
                expeditionButton.GetComponent<ExpeditionMapIcon>().UpdateFinishTime();
            }
        }
        else
        {
            if (expeditionButton != null)
            {
                // The icon is destroyed when no expedition is running.
                UnityEngine.Object.Destroy(expeditionButton);
            }
        }
    }

    /// <summary>
    /// Shows each stage icon's current-stage cursor and leader marker, raising their render order;
    /// didAppear calls it by name through Invoke after a 0.5 second delay.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    void ShowCursor()
    {
        foreach (var icon in _stageIcons)
        {
            if (icon._currentStageCursorObj != null)
            {
                icon._currentStageCursorObj.SetActive(true);
                icon._currentStageCursorObj.ResetRenderOrder(5, true);
            }
            if (icon.mapLeader != null)
            {
                icon.mapLeader.SetActive(true);
                icon.mapLeader.gameObject.ResetRenderOrder(5, true);
            }
        }
    }
    /// <summary>
    /// Hides the same cursor and leader objects that ShowCursor shows; it runs on page exit and
    /// whenever a stage icon is tapped.
    /// </summary>
    void HideCursor()
    {
        foreach (var icon in _stageIcons)
        {
            if (icon._currentStageCursorObj != null) icon._currentStageCursorObj.SetActive(false);
            if (icon.mapLeader != null) icon.mapLeader.SetActive(false);
        }

    }


    /// <summary>
    /// Ends at once; the ReceiveGodPet tutorial path starts it after its second guide text.
    /// </summary>
    IEnumerator showPetPopUp()
    {
        yield break;
    }
    /// <summary>
    /// Marks the ReceiveGodPet step as true. The callback hides the loading indicator and checks
    /// the bottom-bar finger whatever success value it receives.
    /// </summary>
    void OnCollectPetGodConfirm()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.ReceiveGodPet, true.ToString(),
            success =>
            {
                Utility.hideHalfLoadingIndicator();
                MainSceneController.CheckTutorialFingerBottomBar();
            }
        );
    }

    /// <summary>
    /// Picks the guide for the current tutorial step: most steps show localized guide text, then a
    /// forced finger on a target. The cloned nav buttons used as targets are destroyed once tapped.
    /// </summary>
    void tutorialCheck()
    {
        var tutorialStepID = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        var pagesManager = MainGameController.RunningGame.pageManager;
        switch (tutorialStepID)
        {
            // Points at the first stage icon, so at least one icon must exist.
            case TutorialStepID.PreStageBattle1:
                GuideDialog.ShowGuideText(Localization.Get("tutorial_10"), GuideDialogPosition.Center, ()=> {
                    GuideDialog.DismissGuideText();
                    pagesManager.TutorialControl.ShowFingerOnTarget(_stageIcons[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                    {
                        
                    }, false,
                    null);
                }
                    );
                
                break;
            // Points at the second stage icon, so at least two icons must exist.
            case TutorialStepID.CompanionAnimationUnlocked:
                pagesManager.TutorialControl.ShowFingerOnTarget(_stageIcons[1].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                {
                    
                }, false,
                null);

                break;
            case TutorialStepID.ProStageBattle1:
                GuideDialog.ShowGuideText(Localization.Get("tutorial_17"), GuideDialogPosition.Bottom, () => {
                    GuideDialog.DismissGuideText();
                    // A clone of the main button is placed over the nav bar's main icon to act as
                    // the finger target; the tap callback hides and destroys the clone.
                    GameObject prefab = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
                    pagesManager.TutorialControl.ShowFingerOnTarget(prefab.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                    {
                        prefab.SetActive(false);
                        Destroy(prefab);
                    }, false,
                    null);
                }
                    );
                break;
            case TutorialStepID.PetStarUp:
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.1"), GuideDialogPosition.Bottom, () => {
                    GuideDialog.DismissGuideText();
                    GameObject prefab = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);
                    pagesManager.TutorialControl.ShowFingerOnTarget(prefab.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                    {
                        Destroy(prefab);
                    }, false,
                    null);
                }
                    );
                break;
            // Two guide texts are chained: the second opens when the first is dismissed, and only
            // then is the pet popup coroutine started.
            case TutorialStepID.ReceiveGodPet:
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_7.03.1"), GuideDialogPosition.Bottom, () => {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_7.03.2"), GuideDialogPosition.Bottom, () => {
                        GuideDialog.DismissGuideText();
                        StartCoroutine(showPetPopUp());
                    });
                }
                    );
                break;
            case TutorialStepID.GodPetSummon:
                break;

            // The step enum's default value: the first icon's sprite is changed, the finger points
            // at it, tapping it freezes the page layer, and the scene loading screen is closed.
            case default(TutorialStepID):
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_12.01.1"), GuideDialogPosition.Bottom, delegate ()
                {

                    SoundManger.Instance.StopVoice();
                    GuideDialog.DismissGuideText();
                    _stageIcons[0].ChangeIconSprite("Button_MapPoint");
                    pagesManager.TutorialControl.ShowFingerOnTarget(_stageIcons[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                    {
                        pagesManager.SetFreezeLayer(true);
                    }, false,
                    null);
                    SceneLoading.Close();

                }
                    );
                break;
        }
    }

    public void BackFromPagesBackButton()
    {
                updateMapContent();
    }

    /// <summary>
    /// Sets currentDifficulty before either path, because updateMapContent reads the field rather
    /// than taking a parameter.
    /// </summary>
    public void ShowDifficluty(ChapterDifficulty difficulty)
    {
        currentDifficulty = difficulty;

        if (MainGameController.RunningGame.dict_MapGroup.ContainsKey(ChapterId) && MainGameController.RunningGame.dict_MapGroup[ChapterId].ContainsKey(difficulty))
        {
            updateMapContent();
            return;
        }
        else
        {
            StartCoroutine(AskGroupData(difficulty));
        }
    }

    /// <summary>
    /// Rebuilds the whole map for currentDifficulty: difficulty bar, arrows, map image, icons,
    /// stage statuses, mission stars, drop tips and crown progress. When the data is not cached it
    /// starts a fetch and returns; the fetch calls this method again once the data is stored.
    /// </summary>
    public void updateMapContent()
    {
		difficultyBar.Setup (MainGameController.RunningGame.playerInfo.IsUnlockedHard (int.Parse (ChapterId)),
			MainGameController.RunningGame.playerInfo.IsUnlockedExpert (int.Parse (ChapterId)));

		// When the fetch fails, this method is not called again and the map stays as it was.
		if (!MainGameController.RunningGame.dict_MapGroup.ContainsKey (ChapterId) || !MainGameController.RunningGame.dict_MapGroup [ChapterId].ContainsKey (currentDifficulty)) {
			StartCoroutine (AskGroupData (currentDifficulty));
			return;
		}

        SetArrowController();

        if(stageLine != null)
        {
            if(currentDifficulty == ChapterDifficulty.Normal)
            {
                stageLine.SetActive(true);
            }
            else
            {
                stageLine.SetActive(false);
            }
        }

        // The chapter part of the path is the literal "1", so only the difficulty name changes it;
        // Hard gives "/map/map1_Hard.png".
        string MapSprite = "/map/map" + "1" + "_" + currentDifficulty + ".png";
        // The texture is reloaded only when the path changes, so refreshes at the same difficulty
        // keep the loaded image.
        if (mapLoader.filePath != MapSprite)
        {
            mapLoader.filePath = MapSprite;

            mapLoader.Unload();
            mapLoader.LoadTex();
        }

        if (!MainGameController.RunningGame.dict_MapGroup.ContainsKey(ChapterId)) return;
		chapterData = MainGameController.RunningGame.dict_MapGroup [ChapterId][currentDifficulty];

		var playerInfo = MainGameController.RunningGame.playerInfo;

		JToken myBattleProgress = null;

		// Finds this chapter's entry in the player's battle_mission meta; it maps battle ids to
		// arrays of completed missions.
		if (playerInfo.MetaNode ["battle_mission"] != null) {
			foreach (KeyValuePair<string, JToken> battleProgress in ((JObject)playerInfo.MetaNode ["battle_mission"])) {
				if (battleProgress.Key == chapterData.chapterId) {
					myBattleProgress = battleProgress.Value;
					break;
				}
			}
		} 

        // Icons are built only while positions remain. Labels count from 1, so chapter "3" gets "3
        // - 1", "3 - 2" and so on; each tap goes to OnStageIconSelected.
        if (iconPosition.Count != 0)
        {
            _stageIcons.ForEach((go) =>
            {
                Destroy(go);
            });
            _stageIcons.Clear();

            var stageCounter = 1;
            foreach (var pos in iconPosition)
            {
                //Create icon
                var go = (GameObject)Instantiate(Resources.Load("Prefabs/PageControllers/MainPage/NewStageSelectionIcon") as GameObject);
                // The difficulty given to each icon is the one current at build time.
                go.GetComponent<StageSelectionIcon>().SetDifficulty(currentDifficulty);
                go.transform.parent = iconParent;
                go.transform.position = pos;
                UIEventListener.Get(go).onClick = OnStageIconSelected;

                go.GetComponentInChildren<UILabel>(true).text = ChapterId + " - " + stageCounter;
                _stageIcons.Add(go.GetComponent<StageSelectionIcon>());

                stageCounter++;
            }

            iconPosition.Clear();
        }
        if (iconPositionHard.Count != 0)
        {
            _stageIconsHard.ForEach((go) =>
            {
                Destroy(go);
            });
            _stageIconsHard.Clear();

            var stageCounter = 1;
            foreach (var pos in iconPositionHard)
            {
                //Create icon
                var go = (GameObject)Instantiate(Resources.Load("Prefabs/PageControllers/MainPage/NewStageSelectionIcon") as GameObject);
                go.GetComponent<StageSelectionIcon>().SetDifficulty(currentDifficulty);
                go.transform.parent = iconParentHard;
                go.transform.position = pos;
                UIEventListener.Get(go).onClick = OnStageIconSelected;

                go.GetComponentInChildren<UILabel>(true).text = ChapterId + " - " + stageCounter;
                _stageIconsHard.Add(go.GetComponent<StageSelectionIcon>());

                stageCounter++;
            }

            iconPositionHard.Clear();
        }

		int completeStageNum = 0;

		var totalCollect = 0;
		var totalStar = 0;

		{
			var playerInfo2 = MainGameController.RunningGame.playerInfo;

			// The first time, the normal list becomes the same list object as _stageIcons, so both
			// names refer to the built normal icons.
			if (_stageIconsNormal.Count == 0) {
				_stageIconsNormal = _stageIcons;
			}

			// Difficulties other than Normal and Hard leave _stageIcons and both panels as they
			// were.
			if (currentDifficulty == ChapterDifficulty.Normal) {
				_stageIcons = _stageIconsNormal;
				_stageSelectionPanel.gameObject.SetActive (true);
				_stageSelectionPanelHard.gameObject.SetActive (false);
			} else if (currentDifficulty == ChapterDifficulty.Hard) {
				_stageIcons = _stageIconsHard;
				_stageSelectionPanel.gameObject.SetActive (false);
				_stageSelectionPanelHard.gameObject.SetActive (true);
			}

			if (chapterData != null) {
				Title = chapterData.title;
			
				// Icons beyond the chapter's stage count are locked, made unclickable and hidden;
				// for example, 10 icons and 8 stages hide the last 2.
				for (int i = 0; i < _stageIcons.Count; i++) {
					if (i >= chapterData.StageList.Count) {
						_stageIcons [i].SetDifficulty (currentDifficulty);
						_stageIcons [i].Status = StageSelectionStatus.StatusLocked;
						_stageIcons [i].GetComponent<BoxCollider> ().enabled = false;
						_stageIcons [i].gameObject.SetActive (false);
						continue;
					}
					StageObject s = chapterData.StageList [i];
					if (s != null) {
						if (i < _stageIcons.Count) {
							_stageIcons [i].gameObject.SetActive (true);
							_stageIcons [i].StageObj = s;

							if(!string.IsNullOrEmpty(s.UnlockCompanionID))
							{
								_stageIcons[i].SetCompanionTips(s.UnlockCompanionID);
							}

							bool completeStage = s.Completed;

							List<string> battleIdList = new List<string>();

							// Every stage with a mission tab adds 3 to the collectable total,
							// however many battles it has. Its stars are the summed lengths of its
							// battles' mission arrays; battles "101" → [1,2] and "102" → [3] give
							// 3 stars.
							if (_stageIcons [i].missionTab != null) {
								int everyMissionNum = 3;
								int completeMissionNum = 0;

								totalCollect += everyMissionNum;

								foreach (var battle in s.battleId) {
									battleIdList.Add (battle);
									if (myBattleProgress != null) {
										// The chapter's progress entries are searched in full for
										// each of the stage's battle ids.
										foreach (KeyValuePair<string, JToken> battleProgress in ((JObject)(myBattleProgress))) {
											if (battleProgress.Key == battle) {
												JArray missionPassArray = battleProgress.Value.ToObject<JArray> ();
												completeMissionNum += missionPassArray.Count;

												totalStar += missionPassArray.Count;
											}
										}
									} 
								}
								// A MissionProgress object is created and parented under the icon
								// only when the icon has none yet; later refreshes reuse it.
								_stageIcons [i].missionProgressController = Resources.Load ("Prefabs/PageControllers/MainPage/MissionProgress") as GameObject;

								// Inactive children are searched too, so a hidden progress object
								// is found and reused rather than duplicated.
								MissionProgressController progressControl = _stageIcons [i].GetComponentInChildren<MissionProgressController> (true);
								if (progressControl == null) {
									// The progress object is spawned and then moved to local (0,
									// -45, 0) under the icon.
									GameObject missionProgressGO = (GameObject)Instantiate (_stageIcons [i].missionProgressController, new Vector3 (0f, -40f, 0f), Quaternion.identity);
									missionProgressGO.transform.parent = _stageIcons [i].transform;
									missionProgressGO.transform.localPosition = new Vector3 (0f, -45f, 0f);
									progressControl = missionProgressGO.GetComponent<MissionProgressController> ();
								}

								progressControl.setStar (completeMissionNum);
							}

							// A completed stage is shown as cleared and counted toward
							// completeStageNum, and its unlock tips are hidden.
							if (s.Completed) {
								_stageIcons [i].SetDifficulty (currentDifficulty);
								_stageIcons [i].Status = StageSelectionStatus.StatusCleared;
								completeStageNum++;
								if (_stageIcons [i].unlockTips != null) {
									_stageIcons [i].unlockTips.SetActive (false);
								}
							} else {
								// The first stage is current whenever it is not completed.
								if (i == 0) {
									_stageIcons [i].SetDifficulty (currentDifficulty);
									_stageIcons [i].Status = StageSelectionStatus.StatusCurrent;
									_stageIcons [i].StageObj.Enabled = true;
								} else {
									_stageIcons [i].SetDifficulty (currentDifficulty);
									_stageIcons [i].Status = StageSelectionStatus.StatusLocked;

									// A later stage becomes current only when the icon before it
									// is cleared. Icons are processed in index order, so that
									// status is already set: with stages 1 and 2 cleared, stage 3
									// is current and stage 4 stays locked.
									if (_stageIcons [i - 1].Status == StageSelectionStatus.StatusCleared) {
										_stageIcons [i].Status = StageSelectionStatus.StatusCurrent;
										_stageIcons [i].StageObj.Enabled = true;
									}
								}

								// Unlock tips are shown on every uncleared stage except the one
								// whose StageId is "8".
								if (_stageIcons [i].unlockTips != null && s.StageId != "8") {
									_stageIcons [i].unlockTips.SetActive (true);
								}
							}
							// Drop tips are set only when the icon's sprite is not "lock_icon";
							// they list rewards for the stage's battle ids and are hidden when the
							// list is empty.
							if (_stageIcons [i].GetComponent<UISprite> ().spriteName != "lock_icon") {
								if (_stageIcons [i].dropTips != null) {
                                    var reward = RedirectSetting.Instance.GetBattleReward(battleIdList.ToArray());
									List<BattleReward> willShowItem = new List<BattleReward>(reward);

									bool show = willShowItem.Count > 0;
									StageDropTips tips = _stageIcons [i].dropTips;
									tips.gameObject.SetActive (show);
									if (show) {
										tips.Set (willShowItem);
									}
								}
							}
						}
						// After each stage, every locked icon's collider is disabled; this method
						// never re-enables colliders.
						foreach (var icon in _stageIcons) {
							if (icon.Status == StageSelectionStatus.StatusLocked) {
								icon.GetComponent<BoxCollider> ().enabled = false;
							}
						}
					}
				}
			}

			// The crown progress container is created once, at local y = 370, and then reused.
			if (chapterCrownProgress == null) {
				chapterCrownProgress = ((GameObject)Instantiate (Resources.Load ("Prefabs/Pages UI/StageSelection/CrownProgressContainer"))).GetComponent<ChapterCrownProgress> ();
				chapterCrownProgress.transform.parent = this.transform;
				chapterCrownProgress.transform.localPosition = new Vector3 (0, 370f, 0);
			}
			if (chapterCrownProgress != null) {
				chapterCrownProgress.SetRewardBoxData(chapterData, chapterData.chapterId, totalStar, totalCollect);
			}
			// Reports the view with the chapter, difficulty, star total and cleared stage count,
			// only the first time the chapter id is seen.
			if (!recordedIdList.Contains (chapterData.chapterId)) {
				recordedIdList.Add (chapterData.chapterId);
				UserActivityStream.Instance.ViewChapterMap (int.Parse (ChapterId), chapterData.difficulty.ToString(), totalStar, completeStageNum);
			}
		}
    }


    /// <summary>
    /// Builds the leader pet's panel for the map. ChapterMap_UserGuide prefers pet "1006" when the
    /// player owns it; otherwise the player's leader pet is used. If CreatePetPanelObject has not
    /// run its callback by the time it returns, panelGO is still null and an instance of
    /// prefabArrow is returned instead.
    /// </summary>
    protected GameObject InsTeamLeader()
    {
        GameObject panelGO = null;
        var playerInfo = MainGameController.RunningGame.playerInfo;
        GameEngine_Pet.PetSerializedData_v2 leaderPet = null;
        if (this is ChapterMap_UserGuide)
        {
            if(playerInfo.PetList.ContainsKey("1006"))
            {
                leaderPet = playerInfo.PetList["1006"];
            }
        }
        if (leaderPet == null)
        {
            leaderPet = playerInfo.LeaderPetData;
        }

        if (leaderPet != null)
        {
            AssetsManager.CreatePetPanelObject(leaderPet, this.gameObject, (panel) =>
            {
                panel.setIsPlayer(true);
                panelGO = panel._petObject;
                var pet = panel.PetObj;
                pet.IdlePlay();
            });
        }

        if (panelGO == null)
        {
            panelGO = (GameObject)Instantiate(prefabArrow);
        }

        return panelGO;
    }

    /// <summary>
    /// Always returns true, so ChangeMap always goes ahead.
    /// </summary>
    bool isWorldMapEnabled()
    {
        return true;
    }

    /// <summary>
    /// In tutorial 1, tapping the first icon moves the local tutorial id to 2 and hides the
    /// tutorial overlay before the stage popup opens.
    /// </summary>
    public void OnStageIconSelected(GameObject _g)
    {
        HideCursor();
        PagesManager.RecycleFinger();

        if (MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID == 1
            && _g == _stageIcons[0].gameObject)
        {
            MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID = 2;

            var pagesManager = MainGameController.RunningGame.pageManager;
            pagesManager.TutorialControl.Hide();
        }

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        showStageSelectionLayer(_g.GetComponent<StageSelectionIconBase>().StageObj);
    }

    /// <summary>
    /// Fetches the stage's battles and opens the detail popup for the first one. First() throws on
    /// an empty list, and chapterData must already be set by updateMapContent, since the battle is
    /// stamped with its group id and difficulty.
    /// </summary>
    public void showStageSelectionLayer(StageObject stageObj)
    {
        var mainScene = MainSceneController.Instance;
        if (mainScene && stageObj != null)
        {
            MainGameController.RunningGame.GetStageBattleList(stageObj, (List<GameEngine_Battle.BattleObject> battleList) =>
            {
                var battle = battleList.First();
                battle.groupId = chapterData.groupId;

                battle.difficulty = chapterData.difficulty;

                GameObject stagePopUpObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup") as GameObject);


                StageDetailPopup stagePopUp = stagePopUpObj.GetComponent<StageDetailPopup>();
                stagePopUp.StageObj = stageObj;
                stagePopUp.nowmode = currentDifficulty.ToString();
                stagePopUp.Setup(battle);


            }, gameObject);
        }
        else
        {
            Utility.Log("MainSceneController not found.");
        }
    }

    public void FadeInMask()
    {
        StartCoroutine(FadeMask(0f, 1f, 0.2f));
    }

    public void FadeOutMask()
    {
        StartCoroutine(FadeMask(1f, 0f, 0.2f));
    }

    /// <summary>
    /// Fades the mask alpha from a to b over dur seconds, one step per frame. p is the elapsed
    /// fraction clamped to [0, 1], so 0.1 s into a 0.2 s fade sets alpha halfway; the loop stops
    /// once p reaches 1.
    /// </summary>
    public IEnumerator FadeMask(float a, float b, float dur = 0.2f)
    {
        var wait = new WaitForEndOfFrame();
        float t0 = Time.time;
        float p = 0;
        while (p.CompareTo(1f) < 0)
        {
            p = Mathf.Clamp01((Time.time - t0) / dur);
            blackMask.alpha = Mathf.Lerp(a, b, p);
            yield return wait;
        }
    }

    /// <summary>
    /// Moves to the previous chapter when left is true and to the next otherwise, so "4" becomes
    /// "3" or "5". willDisappear runs first to hide the cursors and the crown progress. An uncached
    /// target is fetched and cached with the same insert-or-replace logic as AskGroupData before
    /// loading; a failed fetch only hides the arrows.
    /// </summary>
    public void ChangeMap(bool left = true)
    {
        if (isWorldMapEnabled())
        {
            willDisappear(false, null);
            int currentChapter = int.Parse(ChapterId);
            string goChapter = left ? (currentChapter - 1).ToString() : (currentChapter + 1).ToString();

            if (!MainGameController.RunningGame.dict_MapGroup.ContainsKey(goChapter) || !MainGameController.RunningGame.dict_MapGroup[goChapter].ContainsKey(currentDifficulty))
            {
                string URL = APIPath.MapGroup.Replace("%GROUP_ID%", goChapter).Replace("%DIFFICULTY%", ((int)currentDifficulty).ToString());
                var mapGroup = new APIRequest(URL, NetworkHandler.HTTP_METHOD_GET);
                mapGroup.dontShowError = true;

                APIRequester.Instance.SendAPIRequestWithResponse(mapGroup, (SimpleJSON.JSONNode responseJSONNode) =>
                {
                    if (!MainGameController.RunningGame.dict_MapGroup.ContainsKey(goChapter))
                    {
                        Dictionary<ChapterDifficulty, ChapterData> difficultyTable = new Dictionary<ChapterDifficulty, ChapterData>();
                        difficultyTable.Add(currentDifficulty, new ChapterData(responseJSONNode, int.Parse(goChapter), currentDifficulty));

                        ChapterData cd = new ChapterData(responseJSONNode, int.Parse(goChapter), currentDifficulty);

                        MainGameController.RunningGame.dict_MapGroup.Add(goChapter, difficultyTable);

                    }
                    else
                    {
                        if (MainGameController.RunningGame.dict_MapGroup[goChapter].ContainsKey(currentDifficulty))
                        {
                            MainGameController.RunningGame.dict_MapGroup[goChapter][currentDifficulty] = new ChapterData(responseJSONNode, int.Parse(goChapter), currentDifficulty);
                        }
                        else
                        {
                            MainGameController.RunningGame.dict_MapGroup[goChapter].Add(currentDifficulty, new ChapterData(responseJSONNode, int.Parse(goChapter), currentDifficulty));
                        }
                    }
                    MainSceneController.LoadGroupMap(left ? (currentChapter - 1).ToString() : (currentChapter + 1).ToString(), currentDifficulty, PagesManagerLayerMaskColor.Black);
                },
                (WWW www, APIError apiError) =>
                {
                    m_ArrowController.gameObject.SetActive(false);
                }, null, 10, false);
            }
            else
            {
                MainSceneController.LoadGroupMap(left ? (currentChapter - 1).ToString() : (currentChapter + 1).ToString(), currentDifficulty, PagesManagerLayerMaskColor.Black);
            }
        }
    }

    /// <summary>
    /// Sets the arrows' page count only while the controller is active in the hierarchy. Normal
    /// uses completed_chapter + 1, capped at finalGroupId when that is positive: 5 completed with a
    /// final id of 5 gives 5. Hard counts chapters 1 through finalGroupId with Hard unlocked, and
    /// any other difficulty gives 0.
    /// </summary>
    public void SetArrowController()
    {
        if (m_ArrowController != null && m_ArrowController.gameObject.activeInHierarchy)
        {
            int chapterCounter = 0;
            if (currentDifficulty == ChapterDifficulty.Normal)
            {
                chapterCounter = MainGameController.RunningGame.playerInfo.MetaNode ["completed_chapter"].ToObject<int>() + 1;
                if (ServerSettingManager.Instance.finalGroupId > 0 && chapterCounter > ServerSettingManager.Instance.finalGroupId)
                {
                    chapterCounter = ServerSettingManager.Instance.finalGroupId;
                }
            }
            else if (currentDifficulty == ChapterDifficulty.Hard)
            {
				for (int i = 1; i <= ServerSettingManager.Instance.finalGroupId; i++)
                {
                    if (MainGameController.RunningGame.playerInfo.IsUnlockedHard(i))
                    {
                        chapterCounter++;
                    }
                }

            }
                        
            m_ArrowController.TotalPages = chapterCounter;

            // The current page is the chapter number itself, so chapter ids are used directly as
            // page numbers.
            m_ArrowController.CurrentPage = int.Parse(ChapterId);


			m_ArrowController.SetButtonForMap(int.Parse(ChapterId));
        }
    }
}
