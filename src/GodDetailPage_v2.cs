/*
 * Drives a page that shows one god's details. Setting MyGodData fills the rarity badge, the
 * mode-dependent buttons and the prompts. Loading then builds or reuses the Spine model, story and
 * voice for that god. On appearing, the page either shows its UI at once when the entry animation
 * already ended, or runs DetailEnter, which plays Entry, waits for the EntryEnd event to set
 * godEntry, then slides the panels in. Level-up opens a child page whose close callback reimports
 * the data. Star-up posts a request and, on a matching response, plays an effect, shows a result
 * popup and rebuilds the UI. The isAnimation and isFullView flags are shared across these flows so
 * that taps are ignored during transitions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using Newtonsoft.Json.Linq;

public class GodDetailPage_v2 : PageControllerBase
{
    /// <summary>
    /// God currently shown, set through MyGodData so the UI is rebuilt. Most handlers dereference
    /// it without a null check, so data must be imported before the page loads.
    /// </summary>
    protected GameEngine_Pet.GodBaseInfo myGod = null;
    /// <summary>
    /// Invoked from willDisappear with the shown god and whether a level-up or star-up changed it
    /// during this visit.
    /// </summary>
    public delegate void CloseGodDetailPageDelegate(GameEngine_Pet.GodBaseInfo godData, bool hadUpdate);
    /// <summary>
    /// Raised by closeCardView when the user closes the page in Summoning mode while the card view
    /// is not full screen.
    /// </summary>
    public delegate void SkipToNextGodDetail();
   
    #region Variables
    /// <summary>
    /// Copied from myGod.pet_id in loading; OnDestroy unloads the assets under this id, so it stays
    /// empty if the page never loaded.
    /// </summary>
    public string godId = string.Empty;
    /// <summary>
    /// Cleared by the level-up page's close callback so WillBeBack skips the back-button slide on
    /// that return; willDisappear sets it back to true.
    /// </summary>
    private bool moveBackButton = true;
    public CloseGodDetailPageDelegate onGodDetailClose;
    public SkipToNextGodDetail onSkipToNext;
    /// <summary>
    /// Chosen by setupGodData through changeMode; setupGodData leaves Summoning in place instead of
    /// switching an owned god to SummonedGod.
    /// </summary>
    protected DisplayMode mode = DisplayMode.SummonedGod;
    #endregion
   
    #region Updatable variables
    /// <summary>
    /// Battle power icon; changeMode ends by hiding it whatever the mode, and setupGodData also
    /// hides it for another player's god.
    /// </summary>
    public TeamPropertyIcon battlePower;
    #endregion
    #region Properties
    /// <summary>
    /// Assigning stores the god and immediately rebuilds badge, buttons and prompts through
    /// setupGodData.
    /// </summary>
    public GameEngine_Pet.GodBaseInfo MyGodData
    {
        get
        {
            return myGod;
        }
        set
        {
            myGod = value;
            setupGodData();
        }
    }

    #endregion
  
    public override void pageSignature()
    {
        // Make Page Unique signature
        signature = PageSignature.GodDetailPage_v2;
    }
    #region Life Cycle
    private void OnDestroy()
    {
        AssetsManager.UnloadGod(godId);
    }
    /// <summary>
    /// Reuses the model when it belongs to the same god, keeping its godEntry state, so a repeat
    /// visit does not replay the entry animation.
    /// </summary>
    protected override IEnumerator loading()
    {
        //Make sure the panel rendered below the navbar
        GetComponent<UIPanel>().sortingOrder = 7;

        godId = myGod.pet_id;
        hadUpdate = false;
       
        middleUI.HideUI();
        bottomUI.HideUI();

        // A model left over from a different god is unloaded and destroyed first, so the block
        // below builds a fresh one.
        if (godShowing != null && godShowing.petId != godId)
        {
            AssetsManager.UnloadGod(godShowing.petId);
            Destroy(godShowing.gameObject);
            godShowing = null;
        }
        if (godShowing == null)
        {
            //Start to Move animation Concurrently with other async callback, even though it's delayed.
            bottomUI.godId = string.Empty; //reset god id
            middleUI.Set(myGod);
            bottomUI.Set(myGod);
            // Cleared so didAppear runs DetailEnter and waits for the new model's EntryEnd event.
            godEntry = false;
            CreateGodPanel(godId);
            // The model's mesh gets sorting order 6 relative to the panel's 7 set above;
            // DetailEnter lowers it to 5 once Entry starts.
            if (godSpine != null && godSpine.SkeletonAnim != null)
                godSpine.SkeletonAnim.gameObject.GetComponent<MeshRenderer>().sortingOrder = 6;
            story.Load(godId);
            voice.Load(godId);
        }

        //Cover Animation to Black
        if (!godEntry)
            cover.alpha = 1f;


        //Page In
        GetComponent<UIPanel>().alpha = 1f;

        //Reposition Right button
        if (right_btn_group != null)
        {
            right_btn_group.Reposition();
        }
        // All setup here is synchronous, so the coroutine ends on its first step.
        yield break;
    }


    /// <summary>
    /// A restored action is handled first: when the saved info flags god_level_up, the level-up
    /// page opens and the method returns without ending the restore; any other info ends the
    /// restore and continues.
    /// </summary>
    public override void didAppear()
    {
        base.didAppear();
        NavBar.Instance.ShowChatButton(false);
        RestorePageAction rpa = MainGameController.RunningGame.RestorePageAction;
        if (rpa.Info != null)
        {
            bool isActionExecute = false;
            if (rpa.Info.ContainsKey("god_level_up") && (bool)rpa.Info["god_level_up"])
            {
                OnClick_Levelup();
            }
            else
            {
                isActionExecute = true;
            }

            if (isActionExecute)
                MainGameController.RunningGame.RestorePageActionEnd();
            else return;
        }
        {
            // Sorting order is reapplied every time the page appears.
            GetComponent<UIPanel>().sortingOrder = 7;
        }
        // godEntry already true means the entry animation finished earlier on this same model, so
        // the UI is shown instantly through SkipUI.
        if (godEntry)
        {
            SkeletonAnimation animation = godSpine.SkeletonAnim;
            if (animation != null)
                animation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;
            SkipUI();
        }
        else StartCoroutine(DetailEnter());
    }

 

    /// <summary>
    /// Waits a frame, restarts the model with Entry followed by a looping Idle, and fades the black
    /// cover out over 0.15 seconds. It then polls once per frame until onPetAnimationFinish sees
    /// EntryEnd and sets godEntry, and only then slides the UI in through PlayUI.
    /// </summary>
    public IEnumerator DetailEnter()
    {
        isAnimation = true;
        yield return new WaitForEndOfFrame();
        if (godSpine != null && !godEntry)
        {
            SkeletonAnimation animation = godSpine.SkeletonAnim;
            if (animation != null)
            {

                //无论如何都播放一次Entry
                animation.enabled = true;
                // Clearing the tracks first makes Entry start from its first frame even when the
                // model was already idling.
                animation.state.ClearTracks();
                animation.state.SetAnimation(0, "Entry", false);
                // Idle is queued on the same track with zero delay so it loops as soon as Entry
                // ends.
                animation.state.AddAnimation(0, "Idle", true, 0f);
                animation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;
            }
            // Reset so the wait below depends on this playback's EntryEnd rather than an earlier
            // one.
            godEntry = false;
        }
        TweenAlpha.Begin(cover.gameObject, 0.15f, 0f);
        while(!godEntry)yield return new WaitForEndOfFrame();
        yield return StartCoroutine(PlayUI());
        yield break;
    }
   
    /// <summary>
    /// Builds the Spine panel for myGod under _animationContainer and hooks its finish callback;
    /// when creation yields no panel, godSpine keeps its previous value.
    /// </summary>
    private void CreateGodPanel(string petID)
    {
        AssetsManager.CreateGodDetialAnimationSpine(myGod, _animationContainer.gameObject, out godShowing);
        if (godShowing != null)
        {
            godSpine = godShowing._petObject.GetComponent<Pet>();
            godSpine.Finish = onPetAnimationFinish;
        }
    }

    /// <summary>
    /// Spine event handler: Walk and Idle events are ignored, PlaySound plays the clip named in the
    /// event's string, and AttackEnd returns track 0 to a looping Idle.
    /// </summary>
    protected void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        string eventName = e.Data.Name;
        if (eventName.Contains("Walk") || eventName.Contains("Idle"))
        {
            return;
        }
        else if (eventName == "PlaySound")
        {
            SoundManger.PlaySound(e.String);
        }
        else if (eventName == "AttackEnd")
        {
            godSpine.SkeletonAnim.state.SetAnimation(0, "Idle", true);
        }
    }

    /// <summary>
    /// Slides both panels in, then either shows the back button if it is hidden or, in Summoning
    /// mode, calls showCardView. isAnimation stays set for 0.3 seconds so taps during the slide are
    /// ignored.
    /// </summary>
    public IEnumerator PlayUI()
    {
        isAnimation = true;

        bottomUI.SlideIn();
        middleUI.SlideIn();

        if (mode != DisplayMode.Summoning)
        {
            NavBackButton nBB = NavBar.Instance.navBackButton;
            if (!nBB.isShown) nBB.Visible(true);
        }
        else
        {
            showCardView(true);
        }

       
        yield return new WaitForSeconds(0.3f);

        isAnimation = false;
    }

    /// <summary>
    /// Instant counterpart of DetailEnter plus PlayUI: it removes the cover and shows both panels
    /// without sliding.
    /// </summary>
    public void SkipUI()
    {
        cover.alpha = 0f;
        bottomUI.ShowUI();
        middleUI.ShowUI();
        isAnimation = false;
    }

    #endregion

    /// <summary>
    /// Passing true tells closeCardView this is a system call, so it does not raise onSkipToNext.
    /// </summary>
    protected void onAnimationEnd()
    {
        if (mode == DisplayMode.Summoning)
        {
            closeCardView(true);
        }
    }

    #region Static Factory Method
    /// <summary>
    /// Loads the control panel prefab from Resources and returns its page component; the instance
    /// has no god until importData or MyGodData is called.
    /// </summary>
    public static GodDetailPage_v2 createGodDetail()
    {
        GameObject page = Instantiate(Resources.Load("Prefabs/Pages UI/GodDetail/GodDetailControlPanel") as GameObject);
        return page.GetComponent<GodDetailPage_v2>();
    }
    #endregion

    #region Get data func
    /// <summary>
    /// Sets the god through the property, which rebuilds the UI, then recolours the cover black
    /// while keeping its current alpha.
    /// </summary>
    public void importData(GameEngine_Pet.GodBaseInfo godData)
    {
        MyGodData = godData;
        //hide when it hasn't been set the position
        cover.color = new Color(0, 0, 0, cover.alpha);
    }

    /// <summary>
    /// Opens the item redirect popup for this god's fragments. With redirect data it passes the god
    /// id and the GodDetail restore page id; without it, the popup only shows the god's icon and
    /// name.
    /// </summary>
    protected void showRedirectDialog()
    {
        GameObject redirectPop = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject);
        RedirectPopup popInst = redirectPop.GetComponent<RedirectPopup>();
        if (popInst != null)
        {
            RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(RewardType.GodFragment, myGod.pet_id);
            if (redirectData != null)
            {
                Hashtable ht = new Hashtable();
                ht.Add("god_id", myGod.pet_id);
                ht.Add("page_id", RestorePageId.GodDetail);
                popInst.setupPopup(redirectData, ht);
            }
            else
            {
                popInst.rewardIcon.SetGodIcon(myGod, true);
                popInst.rewardName.text = myGod.Name;
            }
        }
    }

    /// <summary>
    /// Star-up sequence: shows the blocker and blocks the back button, plays the LvUp Spine effect
    /// for one second, and opens the result popup. It then applies the new node to myGod and
    /// rebuilds the UI with force. setUpTargetPetInfo receives myGod before setupData applies the
    /// new node to it.
    /// </summary>
    protected IEnumerator starUp(JSONNode newGodNode)
    {
        ///* Play Effect */
        //在构造新神之前，先播放升星动画, 播放完毕之后，再现实ui和resulj超装
        GameObject animationObject = null;
        SkeletonAnimation anim = null;
        GameObject starUpResultInst = null;
        PetLimitBreakResultPopup backEndInst = null;
        GameEngine_Pet.GodSerializedData godData = null;
        //显示人为遮挡
        bocker.SetActive(true);

        //星级动画有再通电UI之前播放，有点口子，临时堵上
        MainSceneController.Instance.blockBackButton = true;
        yield return new WaitForSeconds(0.15f);
        //Animation Code--------------------------------
        animationObject = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        animationObject.transform.parent = transform;
        animationObject.transform.localScale = new Vector3(8, 8, 1);
        animationObject.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(animationObject, 400, true);
        anim = animationObject.GetComponentInChildren<SkeletonAnimation>();
        if (anim != null)
        {
            anim.state.SetAnimation(0, "play", false);
            // Self-destruction after 4 seconds is scheduled only when a SkeletonAnimation was
            // found in the effect.
            GameObject.Destroy(animationObject, 4f);
        }
        yield return new WaitForSeconds(1f);
        //data process
        godData = new GameEngine_Pet.GodSerializedData(newGodNode);
        starUpResultInst = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/PetLimitBreak/PetLimitBreakResultPopup") as GameObject);
        backEndInst = starUpResultInst.GetComponent<PetLimitBreakResultPopup>();
        //傳入使用升星素材神明及升星後神明資料
        backEndInst.setUpTargetPetInfo(myGod, godData);
        bocker.SetActive(false);

        //restore ui
        myGod.setupData(newGodNode);
        // The star-up prompt is rechecked for the new star data before the forced rebuild below.
        MainGameController.RunningGame.godInspector.checkSpecifyPrompt(myGod.pet_id);
        prompt_starUp.checkPrompt(true);
        setupGodData(true);

        // The back button is unblocked only after the whole sequence completes.
        MainSceneController.Instance.blockBackButton = false;
    }

    /// <summary>
    /// Ignored while animating or already in full view. Otherwise it closes an open story, marks
    /// full view, switches the nav bar to full screen (animated unless skipAnimation is set) and
    /// runs the layout coroutine, with back mapped to closeCardView.
    /// </summary>
    public void showCardView(bool skipAnimation = false)
    {
        if (!isAnimation && !isFullView)
        {
            if (story.isShow)
            {
                story.OnClick_CloseStory();
            }
            isFullView = true;
            NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen, !skipAnimation);
            StartCoroutine(cardViewLayoutAnimations());

            backButtonHandler = () =>
            {
                closeCardView();
            };
        }
    }
    /// <summary>
    /// In full view, leaves it by restoring the nav bar mode (full screen in Summoning, hidden
    /// bottom bar otherwise) and rerunning DetailEnter, which replays Entry and slides the UI back
    /// in. Outside full view, only a user call in Summoning mode raises onSkipToNext.
    /// </summary>
    public void closeCardView(bool systemCall = false)
    {
        if (!isAnimation)
        {
            if (isFullView)
            {
                isFullView = false;
                NavBar.Instance.UIMode = mode == DisplayMode.Summoning
                    ? NavBar.NavBarMode._6FullScreen
                    : NavBar.NavBarMode._1HiddenBottomBar;
                StartCoroutine(DetailEnter());

                backButtonHandler = null;
            }
            else
            {
                //button will only be clicked by users
                if (mode == DisplayMode.Summoning)
                {
                    if (!systemCall)
                    {
                        if (onSkipToNext != null) onSkipToNext();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the top bar, title bar and back button, then unless skipAnimation is set slides both
    /// panels out and waits 0.3 seconds while isAnimation blocks other transitions.
    /// </summary>
    protected IEnumerator cardViewLayoutAnimations(bool skipAnimation = false)
    {
        isAnimation = true;

        NavBar navBar = NavBar.Instance;
        navBar.navTopBar.Visible(false, !skipAnimation);
        navBar.navTitleBar.Visible(false, !skipAnimation);
        navBar.navBackButton.Visible(false, !skipAnimation);
        if (!skipAnimation)
        {
            bottomUI.SlideOut();
            middleUI.SlideOut();
            yield return new WaitForSeconds(0.3f);
        }

        if (mode == DisplayMode.Summoning)
        {
            closeCardView(true);
        }

        isAnimation = false;
    }

    /// <summary>
    /// Rebuilds the page from myGod: title, rarity badge, mode, buttons, both panels and both
    /// prompts. Serial data with a star id of 0 or more marks a summoned god. If the player owns it
    /// and it appears in battleTeams[7], the mode becomes Explore; otherwise SummonedGod, unless
    /// already Summoning. Another owner gives OtherPlayersGod; no serial data or a negative star id
    /// gives NonSummonGod.
    /// </summary>
    protected void setupGodData(bool force = false)
    {
        if (null != myGod || force)
        {
            title = myGod.Name;


            raritySprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            // SSR_Plus uses a 132 by 110 badge; every other rarity uses 192 by 120.
            if (myGod.rarity != GameEngine_Pet.Rarity.SSR_Plus)
            {
                raritySprite.width = 192;
                raritySprite.height = 120;
            }
            else
            {
                raritySprite.width = 132;
                raritySprite.height = 110;
            }
            switch (myGod.rarity)
            {
                case GameEngine_Pet.Rarity.R:
                    raritySprite.spriteName = "rare_r";
                    break;
                case GameEngine_Pet.Rarity.SR:
                    raritySprite.spriteName = "rare_sr";
                    break;
                case GameEngine_Pet.Rarity.SSR:
                    raritySprite.spriteName = "rare_ssr";
                    break;
                case GameEngine_Pet.Rarity.SSR_Plus:
                    raritySprite.spriteName = "rare_ssr+";
                    break;
                case GameEngine_Pet.Rarity.Event:
                    raritySprite.spriteName = "rare_event";
                    break;
                // Covers N and any rarity value not listed above.
                default: //GameEngine_Pet.Rarity.N:
                    raritySprite.spriteName = "rare_n";
                    break;
            }

            // Saved so WillBeBack can tell whether a child page changed the god's star souls and a
            // rebuild is needed.
            fragmentCount = myGod.starSoul;

            if (myGod.SerialGodData != null && myGod.SerialGodData.starData.Id >= 0)
            {
                if (myGod.SerialGodData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID))
                {
                    bool alreadyInTeam = false;
                    PlayerBattleTeam regularTeam = null;
                    // The team is read only when battleTeams has more than 7 entries; otherwise
                    // alreadyInTeam stays false.
                    if (MainGameController.RunningGame.playerInfo.battleTeams.Count > 7)
                    {
                        regularTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
                    }
                    if (regularTeam != null && regularTeam.GodList != null)
                    {
                        foreach (GameEngine_Pet.GodSerializedData god in regularTeam.GodList)
                        {
                            if (god.pet_id == this.myGod.pet_id)
                            {
                                alreadyInTeam = true;
                                break;
                            }
                        }
                    }
                    if (alreadyInTeam && mode != DisplayMode.Explore)
                        changeMode(DisplayMode.Explore);
                    else if (mode != DisplayMode.Summoning) changeMode(DisplayMode.SummonedGod);
                }
                else
                {
                    changeMode(DisplayMode.OtherPlayersGod);

                    // Zeroed after fragmentCount was saved, so for a god holding 30 souls
                    // WillBeBack later compares 0 with 30 and forces a rebuild.
                    myGod.starSoul = 0;
                    battlePower.gameObject.SetActive(false); //others' god will not show battle point
                }
                prompt_starUp.setupProperty(myGod.pet_id, PromptInspector.PromptType.God_CanStartUp);


            }
            else
            {
                changeMode(DisplayMode.NonSummonGod);
            }
        }

        middleUI.Set(myGod);
        bottomUI.Set(myGod);

        // Outside Explore, the star-up button shows only when editing is allowed, the star id is
        // under the server limit and the player owns this god; in Explore it keeps the state
        // changeMode gave it.
        if (mode != DisplayMode.Explore)
        {
            btn_starUp.gameObject.SetActive(
                canEdit &&
                myGod.SerialGodData != null &&
                myGod.SerialGodData.starData.Id < ServerSettingManager.Instance.god_star_limit &&
                MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(myGod.SerialGodData.pet_id));
        }
        prompt_starUp.setupProperty(myGod.pet_id, PromptInspector.PromptType.God_CanStartUp);
        prompt_levelUp.setupProperty(myGod.pet_id, PromptInspector.PromptType.God_CanLevelUp);

        prompt_starUp.checkPrompt(true);
        prompt_levelUp.checkPrompt(true);
    }

    /// <summary>
    /// Stores the mode and sets the button row for it. SummonedGod and Explore allow editing unless
    /// a team arrangement, explore team or coop waiting page is in the navigation stack. With
    /// editing allowed, the skill button sits at x 100; otherwise it sits at the origin.
    /// </summary>
    protected void changeMode(DisplayMode mode)
    {
        this.mode = mode;
        battlePower.gameObject.SetActive(true);
        switch (mode)
        {
            case DisplayMode.SummonedGod:
            case DisplayMode.Explore:
                canEdit = true;
                foreach (PageControllerBase pg in MainGameController.RunningGame.pageManager.navPagesList)
                {
                    if (pg is TeamArrangementPage || pg is ExploreTeamArrangementPage ||
                        pg is CoopRoomWaitingNavPage ||
                        (pg is GodDetailPage_v2 && pg != this && pg is PetDetailPage_v2))
                    {
                        canEdit = false;
                        break;
                    }
                }

                if (canEdit)
                    btn_skill.transform.localPosition = new Vector3(100, 0, 0);
                else
                    btn_skill.transform.localPosition = Vector3.zero;
                btn_skill.gameObject.SetActive(true);
                btn_levelUp.gameObject.SetActive(canEdit);
                btn_getWay.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(true);
                btn_starUp.gameObject.SetActive(canEdit);
                break;
            case DisplayMode.NonSummonGod:
                btn_skill.gameObject.SetActive(false);
                btn_levelUp.gameObject.SetActive(false);
                btn_getWay.gameObject.SetActive(true);
                btn_starUp.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(false);
                battlePower.gameObject.SetActive(false);
                break;
            case DisplayMode.OtherPlayersGod:
                btn_skill.gameObject.SetActive(false);
                btn_levelUp.gameObject.SetActive(false);
                btn_getWay.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(false);
                btn_starUp.gameObject.SetActive(false);
                break;
            case DisplayMode.Summoning:
                btn_skill.gameObject.SetActive(false);
                btn_levelUp.gameObject.SetActive(false);
                btn_getWay.gameObject.SetActive(false);
                btn_starUp.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(true);
                break;
        }
        battlePower.gameObject.SetActive(false); //battle point is useless in another scene(ex Team Arrange)
        // Repositioning the grid packs the buttons whose active state just changed.
        if (right_btn_group != null)
        {
            right_btn_group.Reposition();
        }
    }
    #endregion

    public PetPanel godShowing;
    public Pet godSpine;


    /// <summary>
    /// Finish callback from the model: EntryEnd ends the wait in DetailEnter and makes a later
    /// didAppear call SkipUI.
    /// </summary>
    protected void onPetAnimationFinish(Pet sender, Spine.Event spineEvent)
    {
        if (spineEvent.Data.Name == "EntryEnd")
        {
            godEntry = true;
        }
    }
    [SerializeField]
    protected UIWidget _animationContainer = null;

    /// <summary>
    /// Set by the EntryEnd event and cleared in loading whenever a new model is built.
    /// </summary>
    public bool godEntry = false;

    #region Life Cycle Override
    /// <summary>
    /// Resets full view and mode to SummonedGod. It reports the god to onGodDetailClose unless the
    /// next page is the level-up page, whose own close callback reimports the data on return.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(nextPage != null);

        moveBackButton = true;
        isFullView = false;
        mode = DisplayMode.SummonedGod;

        if (onGodDetailClose != null && (nextPage == null || nextPage.GetType() != typeof(GodLevelUpPage)))
        {
            onGodDetailClose(myGod, hadUpdate);
            NavBar.Instance.ShowChatButton(MainGameController.RunningGame.playerInfo.guildData != null);
        }
    }

    public override void didDisappear()
    {
        base.didDisappear();
        godSpine.soundManager.StopAll();
        SoundManger.Instance.StopVoice();
    }

    /// <summary>
    /// Same as importData except the cover becomes opaque white instead of black.
    /// </summary>
    public void ImportSummonGodData(GameEngine_Pet.GodBaseInfo godData, int godFragments = 0)
    {
        importData(godData);
        cover.color = Color.white;
    }

    /// <summary>
    /// On return from a child page, rebuilds only when starSoul differs from the value saved in
    /// setupGodData, for example 40 saved and 25 now. It slides the back button unless the level-up
    /// callback cleared moveBackButton.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        bool needUpdate = myGod.starSoul != fragmentCount;
        if (needUpdate) setupGodData(true);

        if (moveBackButton) StartCoroutine(NavBar.Instance.navBackButton.MoveVertical());
    }
    #endregion
    #region Components and Subwindows
    [SerializeField]
    protected GameObject _skillPopupPref = null;

    public GodDetailBottomUI bottomUI;
    public GodDetailMiddleUI middleUI;
    public UISprite raritySprite;


    #endregion

    #region Game Animation
    protected bool _godAttackingAnimation = false;
    protected bool _isAnimationEnded = false;
    /// <summary>
    /// True while the card view has hidden the panels and nav bar; reset in willDisappear.
    /// </summary>
    public bool isFullView = false;
    /// <summary>
    /// Set during the enter, slide and card-view transitions; showCardView, closeCardView and
    /// OnClick_Story do nothing while it is set.
    /// </summary>
    public bool isAnimation = false;
    #endregion

    #region Actions and Buttons


    public UIWidget cover; //黑幕

    public UIButton btn_skill;
    public UIButton btn_levelUp;
    public UIButton btn_getWay;
    public UIButton btn_cardView;
    public UIButton btn_starUp;


    public UIGrid right_btn_group;
    /// <summary>
    /// Shown for the star-up sequence and hidden once the result popup opens or when the sequence
    /// is cancelled.
    /// </summary>
    public GameObject bocker; //ugly, anti-fool method


    /// <summary>
    /// Reset in loading, set by a matching star-up response or a level-up close, and passed to
    /// onGodDetailClose.
    /// </summary>
    public bool hadUpdate = false; //changed

    /// <summary>
    /// Star-soul count captured in setupGodData; WillBeBack compares it with the current value.
    /// </summary>
    private int fragmentCount;
    /// <summary>
    /// Computed in changeMode for SummonedGod and Explore and kept from before in other modes;
    /// setupGodData reads it for the star-up button.
    /// </summary>
    private bool canEdit;

    public delegate void OnClosedDelegate();

    public OnClosedDelegate OnClosed;

    /// <summary>
    /// Opens the skill popup only when the button carries a MenuButton and the god has serial data.
    /// </summary>
    public void OnClick_Skill()
    {
        MenuButton menuBtn = btn_skill.GetComponent<MenuButton>();
        if (menuBtn != null)
        {
            if (myGod.SerialGodData != null)
            {
                GameObject skillWindow = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject);
                SkillDetailPopupPage skillDetailPopupPageScript = skillWindow.GetComponent<SkillDetailPopupPage>();
                skillDetailPopupPageScript.SetGodData(myGod.SerialGodData);
            }
        }
    }
    /// <summary>
    /// Pushes the level-up page from the button's connected prefab while the current level is under
    /// the maximum; otherwise it plays the blocked sound and shows an alert. The close callback ORs
    /// in the level-up flag so an earlier update is kept, suppresses the back-button slide and
    /// reimports the returned data.
    /// </summary>
    public void OnClick_Levelup()
    {
        MenuButton menuBtn = btn_levelUp.GetComponent<MenuButton>();
        if (menuBtn != null && myGod.SerialGodData != null)
        {
            PlayerData playInfo = MainGameController.RunningGame.playerInfo;
            if (myGod.SerialGodData.currentLv < myGod.SerialGodData.maxLv)
            {
                GameObject page = Instantiate(menuBtn.connectPagePrefab);

                GodLevelUpPage levelUpPage = page.GetComponent<GodLevelUpPage>();
                levelUpPage.importGodData(myGod.SerialGodData);
                levelUpPage.pageIsClosed = (_godData, hadLevelUp) =>
                    {
                        moveBackButton = false;
                        hadUpdate |= hadLevelUp;
                        importData(_godData);
                    };
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(levelUpPage, null, true);
            }
            else
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                Utility.ShowAlertMessageBox(Localization.Get("god_levelup"), Localization.Get("god_levelup_max"), string.Empty, null, NGUIText.Alignment.Center);
            }
        }

    }
    public void OnClick_GetWay()
    {

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        showRedirectDialog();
    }
    /// <summary>
    /// Enters the card view without animating the nav bar.
    /// </summary>
    public void OnClick_CardView()
    {
        showCardView(true);
    }

    [Header("- God Story -")]
    public GodDetailStory story;
    [Header("- God Voice -")]
    public GodDetailVoice voice;
    
    /// <summary>
    /// Opens the story only when idle and not already open. The bottom panel slides out unless the
    /// card view already hid it, and back then closes the story.
    /// </summary>
    public void OnClick_Story()
    {
        if (!isAnimation && !story.isShow)
        {
            if (!isFullView)
            {
                bottomUI.SlideOut();
            }
            story.OnClick_PetStory();

            backButtonHandler = () => OnClick_CloseStory();
        }
    }
    /// <summary>
    /// The bottom panel slides back only if the story was open, but the back handler is cleared
    /// either way.
    /// </summary>
    public void OnClick_CloseStory()
    {
        if (story.isShow)
        {
            bottomUI.SlideIn();
            story.OnClick_CloseStory();
        }

        backButtonHandler = null;
    }

    /// <summary>
    /// Valid star ids run from 0 up to god_star_limit minus 1, and starSoul must reach
    /// PetGodSpiritNeeded for the god's rarity at the current star index. Example: with a limit of
    /// 5, star 2, 50 needed and 60 held, a request goes out carrying star 2. Too few souls opens a
    /// redirect popup, a negative star id opens the redirect dialog, and a star at the limit shows
    /// an alert.
    /// </summary>
    public void OnClick_StarUp()
    {
        GameEngine_Pet.GodSerializedData gsData = myGod.SerialGodData;
        if (gsData != null)
        {
            GodStarData star = gsData.starData;
            if (star.Id >= 0 && star.Id < ServerSettingManager.Instance.god_star_limit)
            {
                PlayerData playInfo = MainGameController.RunningGame.playerInfo;
                if (gsData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[myGod.rarity][star.Id].PetGodSpiritNeeded)
                {
                    Utility.Trace("Can Star Up");
                    Hashtable requestHT = new Hashtable();
                    requestHT.Add("pet_god_id", gsData.pet_id);
                    requestHT.Add("user_id", playInfo.UserID);
                    requestHT.Add("pet_god_star", gsData.starData.Id);
                    APIRequest req = new APIRequest(APIPath.GodStarUp, NetworkHandler.HTTP_METHOD_POST, requestHT);
                    Utility.showLoadingIndicator();
                    // Success and update responses both go to handleGodStarUp, reading
                    // pet_god_serial under pet_god on success and directly on update; failure only
                    // hides the loading indicator.
                    APIRequester.Instance.SendAPIRequestWithResponse(req,
                        (responseJSONNode) => //success
                        {
                            handleGodStarUp(responseJSONNode["pet_god"]["pet_god_serial"]);
                        },
                        (www, apiError) => //fail
                        {
                            Utility.Trace("[Star Up fail]!!!!!");
                            Utility.hideHalfLoadingIndicator();
                        },
                        (updateObj) => //update
                        {
                            Utility.hideHalfLoadingIndicator();
                            handleGodStarUp(updateObj["pet_god_serial"]);
                        },10);
                }
                else
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                    RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(RewardType.GodFragment, gsData.pet_id);
                    if (redirectData != null)
                    {
                        GameObject redirectPop = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject);
                        RedirectPopup popInst = redirectPop.GetComponent<RedirectPopup>();
                        if (popInst != null)
                        {
                            Hashtable ht = new Hashtable();
                            ht.Add("god_id", myGod.pet_id);
                            ht.Add("page_id", RestorePageId.GodDetail);
                            popInst.setupPopup(redirectData, ht);
                        }
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        showRedirectDialog();
                    }
                }
            }
            else if (star.Id < 0)
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                showRedirectDialog();
            }
            else if (star.Id >= ServerSettingManager.Instance.god_star_limit)
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("god_starup_max"), string.Empty, null, NGUIText.Alignment.Center);
            }
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            showRedirectDialog();
        }

    }

    /// <summary>
    /// The sound and the indicator hide run before any check. The sequence runs only when the
    /// response's pet_god_id matches this god; it then marks the page updated and runs starUp as an
    /// observable tied to this component through AddTo, hiding the blocker if it is cancelled.
    /// </summary>
    private void handleGodStarUp(JSONNode updateObj)
    {
        Utility.hideHalfLoadingIndicator();

        SoundManger.PlaySound(SoundManger.SoundEffectType.func_god_starUp);

        JSONNode godUpdateJson = updateObj;
        if (godUpdateJson != null)
        {
            if (myGod.SerialGodData != null && godUpdateJson["pet_god_id"] != null && godUpdateJson["pet_god_id"].Value.Equals(myGod.SerialGodData.pet_id))
            {
                hadUpdate = true;
                starUp(godUpdateJson)
                    .ToObservable()
                    .DoOnCancel(() => {
                        bocker.SetActive(false);
                    })
                    .Subscribe()
                    .AddTo(this);
            }
        }
    }
    #endregion

    #region Constants
    [Header("God Prompt")]
    public PromptRoot prompt_levelUp = null;
    public PromptRoot prompt_starUp = null;

    [Header("- Prefabs -")]
    public GameObject prefabIcon = null;

    #endregion

    /// <summary>
    /// SummonedGod is the player's own god, NonSummonGod has no summoned data, OtherPlayersGod
    /// belongs to another user, and Explore is an owned god found in battleTeams[7]. Summoning
    /// shows only the card-view button.
    /// </summary>
    protected enum DisplayMode
    {
        SummonedGod,
        NonSummonGod,
        OtherPlayersGod,
        Summoning,
        Explore,
    }
}
