/*
 * Displays one pet's detail screen: its artwork, Spine animations, the info, PvE and PvP skill
 * panels, and the action buttons for buddy, quality up, level up, star up, card view and glyph.
 * Assigning MyPetData runs setupPetData. That method releases the previous pet's assets when the
 * id changes, fills the info and skill lists from serialized data or from config JSON, picks a
 * DisplayMode through changeMode and runs tutorialCheck. The page manager drives the rest: loading
 * builds the pet panel and background, didAppear runs DetailEnter or the summoning procedure, and
 * willDisappear reports back through onPetDetailClose. Star up goes from a confirm dialog to an
 * API call, then handlePetStarUp, then the starUp coroutine, which reloads the data and reruns
 * setupPetData. The fields mode, canEdit, isAnimation, isFullView, bShown and backButtonHandler
 * are shared by these paths and gate which of them may run.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using Spine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using SimpleJSON;

/// <summary>
/// Page controller whose lifecycle overrides (loading, didAppear, WillBeBack, willDisappear,
/// didDisappear) are called by the page manager; the public OnClick_ methods are the button and
/// animation entry points.
/// </summary>
public class PetDetailPage_v2 : PageControllerBase
{
    /// <summary>
    /// Invoked from willDisappear with the pet being shown and whether a level up, quality up or
    /// star up changed it during this visit.
    /// </summary>
    public delegate void ClosePetDetailPageDelegate(CharacterBaseInfo_v2 petData, bool hadUpdate);
    /// <summary>
    /// Invoked from closeCardView in Summoning mode when the user taps outside a full view, then
    /// cleared so it fires at most once per assignment.
    /// </summary>
    public delegate void SkipToNextPetDetail();

    /// <summary>
    /// Backing field; WillBeBack and starUp write it directly or update it through setupData and
    /// then call setupPetData themselves, so the setter's side effect is not relied on there.
    /// </summary>
    protected CharacterBaseInfo_v2 myPet;
    /// <summary>
    /// Setting runs setupPetData(false), which rebuilds the page only when the id differs from
    /// petID, petID is empty or modeChanged is set; assigning the same pet again just refreshes the
    /// trailing button and prompt state.
    /// </summary>
    public CharacterBaseInfo_v2 MyPetData
    {
        get { return myPet; }
        set
        {
            myPet = value;
            setupPetData(false);
        }
    }

    public ClosePetDetailPageDelegate onPetDetailClose;
    public SkipToNextPetDetail onSkipToNext;
    
    /// <summary>
    /// Chosen by changeMode; each value fixes which action buttons are visible and whether canEdit
    /// is true.
    /// </summary>
    public enum DisplayMode
    {
        SummonedPet,
        NonSummonPet,
        OtherPlayersPet,
        Summoning,
        Explore
    }

    /// <summary>
    /// Written only by changeMode; before the first call it holds the enum's zero value,
    /// SummonedPet.
    /// </summary>
    protected DisplayMode mode;

    public TeamPropertyIcon battlePower;//显示宠物的战力
    public UIWidget cover;
    public UIPanel coverPanel;  // Mainly for sigle stage explort to show nav bar
    public UIScrollView bottomScrollView;
    public PetDetailBottomUI bottomUI;
    public PetDetailMiddleUI middleUI;
    public UIPanel nameUI;
    public UILabel nameLabel;
    public UIButton LeaderBtn; //,buddy
    public UIButton btnL;   // my buddy 
    public UIButton btnM;   // qualityup
    public UIButton btnR;   // levelup
    public UIButton btn_getWay;     // the "Get?" on the bottom middle
    public UIButton btn_starUp;
    public UIButton btn_cardView;
    public UIButton btn_glyph;
    public ImageFromFile petLoader;
    public UISprite rankingSprite;

    public UIGrid right_btn_group;

    protected bool canPlayAnimate = true;

    [SerializeField]
    protected UIWidget _animationContainer;

    /// <summary>
    /// Container that CreatePetBigBG places the background Spine into.
    /// </summary>
    public UIWidget petBGContainer;
    /// <summary>
    /// petShowing and PetSpine are the front pet panel and its Spine wrapper made by
    /// CreatePetPanel; petBG and PetBGSpine are the background made by CreatePetBigBG and animated
    /// per star by ChangeBGSpine.
    /// </summary>
    public PetPanel petShowing;
    public Pet PetSpine;
    public PetPanel petBG;
    public Pet PetBGSpine;
    /// <summary>
    /// Set by the first DetailEnter so the background star saved in PlayerPrefs is applied once,
    /// not on every re-entry.
    /// </summary>
    private bool petEntry;

    /// <summary>
    /// changeMode resets it for every mode; tutorialCheck and the star-up button visibility in
    /// setupPetData both require it.
    /// </summary>
    private bool canEdit = true;//是否可以编辑，在只有父主页存在的情况下才可编辑

    /// <summary>
    /// True once the bottom and middle UI have slid in; loading and cardViewLayoutAnimations clear
    /// it so the next DetailEnter slides them in again, and DetailEnter skips the slide while it is
    /// set.
    /// </summary>
    private bool bShown;

    /// <summary>
    /// Stops OnPetAnimationTapped from restarting Attack; cleared by the AttackEnd Spine event, by
    /// OnClick_PetStory and by didAppear.
    /// </summary>
    protected bool _petAttackingAnimation;
    /// <summary>
    /// CreatePetPanel activates the new pet body only when this is true; onAnimationEnd sets it.
    /// </summary>
    protected bool _isAnimationEnded;

    /// <summary>
    /// popupQuality is assigned in OnClick_Middle and refreshed with the current pet's data in
    /// WillBeBack when it exists.
    /// </summary>
    public PetPotentialPopup popupPotential;
    public PetQualityPage popupQuality;
    public LevelUpPageController_v2 popupLevelUp;

    protected GameObject _fingerObj;
    /// <summary>
    /// Looked up in setupPetData from dict_blockSysGuide and left null when no entry exists;
    /// ClickCheck refuses a click before the upgrade tutorial ends only when the blocker passed to
    /// it is non-null.
    /// </summary>
    protected BlockSysGuide levelupBlocker, qualityupBlocker, starupBlocker, kizunaBlocker;
    /// <summary>
    /// Rarity text effect made by startSummoningProcedure, hidden by NameEnter and destroyed by
    /// endSummoning.
    /// </summary>
    private GameObject wordObj;

    /// <summary>
    /// Turned on for the star-up request and the starUp coroutine, and off when the request fails
    /// or finishes.
    /// </summary>
    public GameObject bocker;//结算中阻挡一切的拦路虎

    /// <summary>
    /// Fragment count from ImportSummonPetData; forced to 0 when the pet has no star soul or the
    /// draw is a multi draw.
    /// </summary>
    public int _addedFragments;
    /// <summary>
    /// True while the full card view is shown; closeCardView uses it to choose between leaving the
    /// full view and skipping to the next summon.
    /// </summary>
    public bool isFullView;
    /// <summary>
    /// True during DetailEnter and cardViewLayoutAnimations; showCardView, closeCardView and
    /// OnClick_PetStory ignore calls while it is set, so transitions cannot overlap.
    /// </summary>
    public bool isAnimation;
    /// <summary>
    /// Set by changeMode when the mode actually changed; setupPetData rebuilds on it even when the
    /// pet id is unchanged.
    /// </summary>
    public bool modeChanged;
    /// <summary>
    /// Reset in didAppear, set by petGrowingFinished and handlePetStarUp, and reported through
    /// onPetDetailClose.
    /// </summary>
    public bool hadUpdate;
    public bool isMultiDraw;

    /// <summary>
    /// Id whose assets are currently loaded; empty means nothing loaded. setupPetData compares it
    /// with myPet.pet_id to decide whether to release old assets and rebuild.
    /// </summary>
    public string petID = string.Empty;

    /// <summary>
    /// Panel positions saved by OnClick_ShowFull and restored by DetailEnter; Vector3.zero means
    /// nothing was saved, and willDisappear resets them so the next visit starts from the default
    /// layout.
    /// </summary>
    public Vector3 infoPos = Vector3.zero;
    public Vector3 pvePos = Vector3.zero;
    public Vector3 pvpPos = Vector3.zero;
    public Vector3 glyphPos = Vector3.zero;
    
    /// <summary>
    /// The three panels sit side by side in the bottom scroll strip; DetailEnter places them at x =
    /// 0, 640 and 1280.
    /// </summary>
    public PetDetailInfo info;
    public PetDetailPveSkill pve;
    public PetDetailPvpSkill pvp;
    public PetDetailGlyphEffect glyphEffect;

    /// <summary>
    /// Set by starUp when the result popup is shown; tutorialCheck then treats the star-up hint as
    /// already given.
    /// </summary>
    private bool isStarUpFinish;

    #region - Prompt -

    /// <summary>
    /// Red-dot prompts for this pet, bound to the pet id in setupPetData and re-checked there and
    /// after a star up.
    /// </summary>
    [Header("- Prompt -")]
    public PromptRoot prompt_qualityUp;
    public PromptRoot prompt_starUp;

    #endregion

    #region - Pet Story -

    [Header("- Pet Story -")]
    public PetDetailStory story;

    #endregion

    #region - Pet Voice -

    [Header("- Pet Voice -")]
    public PetDetailVoice voice;

    #endregion

    #region - Pet EventAlbum -

    [Header("- Pet EventAlbum -")]
    public PetDetailEventAlbum eventAlbum;

    #endregion

    #region - Pet Full View -

    /// <summary>
    /// Tweens played forward when entering the card view and in reverse when leaving it.
    /// </summary>
    [Header("- Pet Full View -")]
    public UITweener fullviewObj;
    public UITweener closeFullviewButton;
    /// <summary>
    /// Set up in setupPetData with the pet's star id (0 without serialized data); tutorialCheck
    /// points a finger at its button[1].
    /// </summary>
    public PetDetailFullViewButton fullViewBtnController;

    #endregion

    #region - Kizuna -

    /// <summary>
    /// Prefab for the buddy popup; OnClick_Left creates the popup once and reuses kizuna
    /// afterwards.
    /// </summary>
    [Header("- 羈絆 -")]
    public GameObject prefabKizunaPopup;
    /// <summary>
    /// Level-up popup opened by OnClick_Right; tutorialCheck shows the level-up finger only while
    /// this is null.
    /// </summary>
    private GameObject popUpObj;
    public KizunaPopup kizuna;

    #endregion

    #region - Prefabs -
    [Header("- Prefabs -")]
    public GameObject prefabIcon;
    #endregion
    /// <summary>
    /// Identifies this page to the page manager.
    /// </summary>
    public override void pageSignature()
    {
        this.signature = PageSignature.PetDetailPage_v2;
    }

    /// <summary>
    /// Releases the background loaded for petID when the page object is destroyed, for example by
    /// closeClicked.
    /// </summary>
    private void OnDestroy() {
        AssetsManager.UnloadPetBG(petID);
    }                                                                   

    /// <summary>
    /// First-time setup coroutine: unregisters child popups, sets render order, hides the UI,
    /// builds the pet's panel and background, then lays out buttons and the leader state.
    /// </summary>
    protected override IEnumerator loading()
    {
        // Popup containers that are part of this prefab are removed from the page manager's popup
        // list so they are not handled as separate popup pages.
        PopupPageContainer[] allPopupPage = transform.GetComponentsInChildren<PopupPageContainer>();
        foreach (PopupPageContainer popup in allPopupPage)
        {
            MainGameController.RunningGame.pageManager.removePopupPage(popup);
        }

        // Config the rendering order for pet body.
        GetComponent<UIPanel>().sortingOrder = 7;
        // Skill panels at 9 draw above the page at 7; the cover at 13 sits above everything so its
        // fade hides the pet while it loads.
        pve.view.panel.sortingOrder = 9;
        pvp.view.panel.sortingOrder = 9;
        coverPanel.sortingOrder = 13;
        fullviewObj.GetComponent<UIPanel>().sortingOrder = 9;

        // Hide the bottom ui first.
        nameUI.gameObject.SetActive(false);
		// Kept hidden until DetailEnter slides them in; clearing bShown makes that slide happen.
		bottomUI.HideUI ();
        middleUI.HideUI();
        bShown = false;
        // Fully opaque cover, faded to 0 at the end of DetailEnter.
        cover.alpha = 1;

        // Waits one frame before finding labels and creating the pet.
        yield return null;

        //换one! -> バディーを使う
        UILabel btn3_label = btnL.transform.FindHiddenComponent<UILabel>("Label");
        UILocalize.Set(btn3_label, "pet_buddy");

        // Create the pet prefab.
        if (petShowing == null)
        {
            // The background is created synchronously; the pet panel is awaited so PetSpine exists
            // before its sorting order is raised below.
            CreatePetBigBG(this.myPet.pet_id);
            yield return StartCoroutine(CreatePetPanel(this.myPet.pet_id));

            petID = myPet.pet_id;

            story.Load(petID);
            voice.Load(petID);
            // The event album is loaded only for SummonedPet and Explore, the modes in which the
            // pet is the player's own.
            if (mode == DisplayMode.SummonedPet || mode == DisplayMode.Explore)
            {
                eventAlbum.Load(myPet);
            }
        }
        else
        {
            // A panel left from a different pet is destroyed and cleared here; this pass does not
            // create a new one.
            if (petShowing.petId != myPet.pet_id)
            {
                AssetsManager.UnloadPetBG(myPet.pet_id);
                Destroy(petShowing.gameObject);
                petShowing = null;
            }
        }

        // Draws the pet's Spine mesh at 11, above the background Spine at 8.
        if(PetSpine != null && PetSpine.SkeletonAnim != null)
        {
            GameObject spineObj = PetSpine.SkeletonAnim.gameObject;
            MeshRenderer meshRender = spineObj.GetComponent<MeshRenderer>();
            meshRender.sortingOrder = 11;
        }

        // Re-lays out the right-hand buttons after changeMode has shown or hidden some of them.
        if (right_btn_group != null)
        {
            right_btn_group.Reposition();
        }

        // Depends on mode, so it runs after the mode was set through setupPetData.
        CheckLeader();
    }

    /// <summary>
    /// Changes only the look and state of the button: every color state becomes white or gray so
    /// hover and press show no change, and sprites listed in onWhenPress become fully transparent
    /// when disabled. A null button is ignored.
    /// </summary>
    public void ButtonEnable(UIButton btn,bool isEnable)
    {
        if(btn != null)
        {
            Color color = isEnable?Color.white:Color.gray;
            btn.defaultColor = btn.disabledColor = btn.hover = btn.pressed = color;

            if(btn.onWhenPress != null)
            {
                foreach (var item in btn.onWhenPress)
                {
                    UISprite dropSp = item.GetComponent<UISprite>();
                    if(dropSp != null)
                    {
                        dropSp.color = isEnable?Color.white: new Color(1,1,1,0);
                    }
                }
            }

            if (isEnable)
            {
                btn.SetState(UIButtonColor.State.Normal, false);
            }
            else
            {
                btn.SetState(UIButtonColor.State.Disabled, false);
            }
        }
    }

    /// <summary>
    /// Adds nothing to the base behavior.
    /// </summary>
    public override IEnumerator willAppear()
    {
        return base.willAppear();
    }

    /// <summary>
    /// Resets per-visit flags and reapplies the panel order, then runs the summoning reveal or the
    /// normal entry animation depending on mode.
    /// </summary>
    public override void didAppear()
    {
        base.didAppear();
        hadUpdate = false;
        _petAttackingAnimation = false;

        GetComponent<UIPanel>().sortingOrder = 7;
        pve.view.panel.sortingOrder = 9;
        pvp.view.panel.sortingOrder = 9;
        fullviewObj.GetComponent<UIPanel>().sortingOrder = 9;

        if (mode == DisplayMode.Summoning)
        {
            StartCoroutine(startSummoningProcedure());
        }
        else
        {
            StartCoroutine(DetailEnter());
        }
    }

    /// <summary>
    /// Restores the star-up button color that willDisappear set to clear, unloads the big artwork
    /// texture and stops any pet voice.
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        btn_starUp.defaultColor = Color.white;
        btn_starUp.UpdateColor(true);
        petLoader.Unload();
        SoundManger.Instance.StopVoice();
    }

    /// <summary>
    /// Hides the title bar's left and sort buttons for this page.
    /// </summary>
    public override void TitleBarBeforeIn()
    {
        base.TitleBarBeforeIn();
        NavTitleBar titleBar = NavBar.Instance.navTitleBar;
        titleBar.leftBtn.button.gameObject.SetActive(false);
        titleBar.sortBtn.button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing outside Summoning mode; in Summoning it shows the pet name and tweens the name
    /// bar in from y = 200 to y = 500.
    /// </summary>
    public IEnumerator NameEnter()
    {
        if (mode == DisplayMode.Summoning)
        {
            nameLabel.text = this.myPet.Name;
            this.transform.Reset();
            // Waits for the end of the frame after resetting the transform before positioning the
            // name bar.
            yield return new WaitForEndOfFrame();
            nameUI.transform.localPosition = new Vector3(0,500,0);
            nameUI.gameObject.SetActive(true);
            TweenPosition.BeginFrom(nameUI.gameObject, 0.3f, new Vector3(0, 200, 0));

            // The rarity text from startSummoningProcedure is hidden once the name is shown.
            if (wordObj != null)
            {
                wordObj.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Entry animation: applies the saved background star once, resets the bottom strip, slides in
    /// the UI, sets render order and button states, restores saved panel positions, then fades out
    /// the cover. isAnimation is set for its whole run.
    /// </summary>
    public IEnumerator DetailEnter()
    {
        isAnimation = true;

        // The PlayerPrefs key is server prefix + "Pet" + id + "_BG"; with prefix "s1" and id "101"
        // it is "s1Pet101_BG". The default "1" selects the "star1" animation.
        if (PetBGSpine != null && !petEntry)
        {
            string starID = "1";
            string petPreference = MainGameController.RunningGame.playerInfo.ServerPrefix + "Pet" + petID + "_BG";
            if (PlayerPrefs.HasKey(petPreference))
            {
                starID = PlayerPrefs.GetString(petPreference);
            }
            ChangeBGSpine(int.Parse(starID));
            petEntry = true;
        }

        // Resets the strip to the Info page; the panels are laid out as info, pvp and pve from
        // left to right.
        bottomUI.SetPage(PetDetailBottomUI.DetailBox.Info);
        bottomUI.wrap.SortBasedOnScrollMovement();
        info.transform.localPosition = Vector3.zero;
        pvp.transform.localPosition = new Vector3(640f, 0f, 0f);
        pve.transform.localPosition = new Vector3(1280f, 0f, 0f);

        // Slides in only once per entry; bShown stays true until the card view or loading clears
        // it.
        if (!bShown)
        {
            bottomUI.SlideIn();
            middleUI.SlideIn();
            bShown = true;
        }

        // The bottom UI gets render order 8 here, and its panel is then raised to 12, above the
        // pet Spine at 11; the middle UI at 10 stays below the pet.
        Utility.ResetRenderOrder(bottomUI.gameObject, 8, true);

        if (PetSpine != null && PetSpine.SkeletonAnim != null)
        {
            PetSpine.SkeletonAnim.gameObject.GetComponent<MeshRenderer>().sortingOrder = 11;
        }

        bottomUI.panel.sortingOrder = 12;
        middleUI.GetComponent<UIPanel>().sortingOrder = 10;

        // Null when the pet is not serialized data, which keeps btnM disabled below.
        PetSerializedData_v2 sdata = myPet as PetSerializedData_v2;
        // The steps are compared by their enum integer values, so any step declared before
        // UpgradeTutorialFinish grays out the four action buttons. Afterwards btn_starUp is left
        // in its current state.
        if ((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < (int)TutorialStepID.UpgradeTutorialFinish)
        {
            ButtonEnable(btnL, false);
            ButtonEnable(btnM, false);
            ButtonEnable(btnR, false);
            ButtonEnable(btn_starUp, false);
        }
        else
        {
            ButtonEnable(btnL, true);
            // The quality button is enabled only while the quality id is below the server's
            // quality limit.
            ButtonEnable(btnM, sdata != null && sdata.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit);
            ButtonEnable(btnR, true);
        }

        if (PetSpine != null)
        {
            PetSpine.gameObject.SetActive(true);
        }

        // The card view button is hidden for OtherPlayersPet and Summoning.
        btn_cardView.gameObject.SetActive(mode == DisplayMode.SummonedPet
            || mode == DisplayMode.Explore
            || mode == DisplayMode.NonSummonPet);

        if (right_btn_group != null)
        {
            right_btn_group.Reposition();
        }

        // In Summoning the nav back button is left as it is.
        if (mode != DisplayMode.Summoning)
        {
            NavBackButton backButton = NavBar.Instance.navBackButton;
            if (!backButton.isShown)
            {
                backButton.Visible(true, true);
            }
        }

        // Positions equal to Vector3.zero count as nothing saved, so the default layout set above
        // stays.
        if (infoPos != Vector3.zero)
        {
            info.transform.localPosition = infoPos;
        }
        if (pvePos != Vector3.zero)
        {
            pve.transform.localPosition = pvePos;
        }
        if (pvpPos != Vector3.zero)
        {
            pvp.transform.localPosition = pvpPos;
        }

        // The 0.2 s wait outlasts the 0.15 s cover fade, so isAnimation is cleared only after the
        // cover is gone.
        TweenAlpha.Begin(cover.gameObject, 0.15f, 0f);
        yield return new WaitForSeconds(0.2f);

        isAnimation = false;
        // Reapplies the same panel order as loading and didAppear once the animation ends.
        GetComponent<UIPanel>().sortingOrder = 7;
        pve.view.panel.sortingOrder = 9;
        pvp.view.panel.sortingOrder = 9;
        fullviewObj.GetComponent<UIPanel>().sortingOrder = 9;
    }

    /// <summary>
    /// Works in two phases. When the pet changed or is null, it clears the pet container, unloads
    /// the old id's background, big icon and Spine, destroys the panel and Spine, and empties
    /// petID. It then rebuilds when petID is empty, isForcedUpdate is true or modeChanged is set.
    /// The trailing button, artwork and prompt updates run on every call.
    /// </summary>
    public void setupPetData(bool isForcedUpdate)
    {
        if (myPet == null || petID != myPet.pet_id)
        {
            Utility.DestroyChildren(info.pet.transform);
            if (!string.IsNullOrEmpty(petID))
            {
                AssetsManager.UnloadPetBG(petID);
                AssetsManager.UnloadBigIcon(petID);
                AssetsManager.UnloadSpine(petID);
            }

            if (petShowing != null)
            {
                Destroy(petShowing.gameObject);
            }
            if(PetSpine != null)
            {
                Destroy(PetSpine.gameObject);
            }
            petShowing = null;
            petID = string.Empty;
        }

        if (myPet != null)
        {
            // After a pet change the first block emptied petID, so the rebuild runs; for the same
            // pet it runs only when forced or after a mode change.
            if (string.IsNullOrEmpty(petID) || isForcedUpdate || modeChanged)
            {
                title = myPet.Name;
                petID = myPet.pet_id;
                JSONNode PetSetting = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
                JSONNode SkillSetting = Config.CurrentSetting[ConfigKey.kSkillSetting]["skill_setting"];
                PetSerializedData_v2 data = myPet.SerialPetData;
                // A star id of -1 is treated as not owned, as OnClick_StarUp also does; these pets
                // are built from config data instead.
                bool isPetFromHunted = data != null && data.starData.ID >= 0;
                int star = 0;

                if (isPetFromHunted)
                {
                    info.Set(myPet.SerialPetData);
                    star = data.starData.ID;

                    //Test 战力UI
                    battlePower.Show(TeamPropertyType.BattlePower, myPet.ability);
                    glyphEffect.Setup(myPet.SerialPetData, false);

                }
                else
                {
                    star = 0;
                    info.Set(myPet);
                }

                // Both lists are cleared first, so repeated rebuilds do not stack skills.
                pve.skills.Clear();
                pvp.skills.Clear();

                // For an owned pet, PvE shows active then passive skills and PvP shows PvP then
                // passive skills, so passive skills appear in both lists.
                if (isPetFromHunted)
                {
                    PetSerializedData_v2 n = myPet.SerialPetData;
                    pve.skills.AddRange(n.ActiveSkills);
                    pve.skills.AddRange(n.PassiveSkills);

                    pvp.skills.AddRange(n.PvpSkills);
                    pvp.skills.AddRange(n.PassiveSkills);
                }
                else
                {
                    // Without serialized data the skills come from config: each of the three pet
                    // skill tables is checked for an entry under petID, and entries that are
                    // missing or equal the literal "null" are skipped.
                    JSONNode skillBaseInfo = SkillSetting["skill_base_info"];
                    if (skillBaseInfo != null)
                    {
                        List<string> PveSkills = new List<string>();
                        List<string> PvpSkills = new List<string>();
                        string[] skillTypes = new string[]
                        {
                            "pet_active_skill",
                            "pet_passive_skill",
                            "pet_passive_skill2"
                        };

                        foreach (string type in skillTypes)
                        {
                            JSONNode skillNode = PetSetting[type];
                            if (skillNode != null
                                && skillNode[petID] != null
                                && !skillNode[petID].Value.Equals("null"))
                            {
                                // skill_id feeds the PvE list and pvp_skill_id the PvP list,
                                // following the order of skillTypes.
                                PveSkills.AddUnqiue(skillNode[petID]["skill_id"].Value);
                                PvpSkills.AddUnqiue(skillNode[petID]["pvp_skill_id"].Value);
                            }
                        }

                        // Ids without an entry in skill_base_info are dropped; star is 0 on this
                        // path, so skills show at base star.
                        foreach (string s in PvpSkills)
                        {
                            if (skillBaseInfo[s] != null)
                            {
                                pvp.skills.Add(new SkillInfo_v2(skillBaseInfo[s], star));
                            }
                        }

                        foreach (string s in PveSkills)
                        {
                            if (skillBaseInfo[s] != null)
                            {
                                pve.skills.Add(new SkillInfo_v2(skillBaseInfo[s], star));
                            }
                        }
                    }
                }

                // Override display to all empty skill on normal pet
                pve.hiddenMode = false;
                pvp.hiddenMode = false;

                // Both panels start on their first skill.
                pve.Show(0);
                pvp.Show(0);

                // Any rarity not listed, such as N, falls to the default "rare_n" sprite.
                switch (myPet.rarity)
                {
                    default: rankingSprite.spriteName = "rare_n"; break;
                    case Rarity.R: rankingSprite.spriteName = "rare_r"; break;
                    case Rarity.SR: rankingSprite.spriteName = "rare_sr"; break;
                    case Rarity.SSR: rankingSprite.spriteName = "rare_ssr"; break;
                    case Rarity.SSR_Plus: rankingSprite.spriteName = "rare_ssr+"; break;
                    case Rarity.Event: rankingSprite.spriteName = "rare_event"; break;
                }

                // Same condition as isPetFromHunted: the pet has serialized data with a real star.
                if (myPet.SerialPetData != null && myPet.SerialPetData.starData.ID >= 0)
                {
                    // A pet owned by another user switches to OtherPlayersPet and its star soul is
                    // zeroed; the player's own pet keeps the current mode.
                    if (myPet.SerialPetData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID))
                    {
                    }
                    else
                    {
                        changeMode(DisplayMode.OtherPlayersPet);
                        myPet.starSoul = 0;
                    }
                    PetSerializedData_v2 sdata = myPet.SerialPetData;
                    // This reads SerialPetData, which is not null in this branch.
                    if (sdata.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit)
                    {
                        // The quality button's label and enabled state follow the quality limit:
                        // "pet_qualityup" below it and "pet_qualitymax" at or above it.
                        btnM.GetComponent<MenuButton>().setEnable(true);
                        UILocalize.Set(btnM.GetComponent<MenuButton>().lb_btnText, "pet_qualityup");
                    }
                    else
                    {

                        btnM.GetComponent<MenuButton>().setEnable(false);
                        UILocalize.Set(btnM.GetComponent<MenuButton>().lb_btnText, "pet_qualitymax");
                    }

                    // Each blocker is reset before the lookup so one from a previously shown pet
                    // does not carry over when the dictionary has no entry.
                    levelupBlocker = null;
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PetLevelUp))
                    {
                        levelupBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PetLevelUp];
                    }
                    UILabel btnCenter_label = btnR.transform.FindHiddenComponent<UILabel>("Label");
                    UILocalize.Set(btnCenter_label, "pet_levelup");

                    qualityupBlocker = null;
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PetQualityUp))
                    {
                        qualityupBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PetQualityUp];
                    }

                    starupBlocker = null;
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PetStarUp))
                    {
                        starupBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PetStarUp];
                    }
                    btnCenter_label = btn_starUp.transform.FindHiddenComponent<UILabel>("Label");
                    UILocalize.Set(btnCenter_label, "pet_starup");

                    kizunaBlocker = null;
                    if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Kizuna))
                    {
                        kizunaBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Kizuna];
                    }

                    // Tutorial hints are considered only for pets with real star data.
                    tutorialCheck();
                }
                else
                {
                    // A pet without star data is shown in NonSummonPet mode with the star-up
                    // button disabled.
                    changeMode(DisplayMode.NonSummonPet);
                    btn_starUp.SetState(UIButtonColor.State.Disabled, true);

                    PetQualityData quality_data = ServerSetingDefaultValue.PetQualityDataMapping[ServerSettingManager.Instance.pet_quality_limit].Clone();
                }
            }
        }


        // Overrides the visibility changeMode set: star up is shown only when the page can edit,
        // the pet has serialized data with a star below the limit, and the pet is in the player's
        // PetList.
        btn_starUp.gameObject.SetActive(canEdit 
		                                && MyPetData.SerialPetData != null
            && MyPetData.SerialPetData.starData.ID < ServerSettingManager.Instance.pet_star_limit 
            && MainGameController.RunningGame.playerInfo.PetList.ContainsKey(MyPetData.SerialPetData.SerialId)
       );

        // For petID "101" this loads "/pets/Pet101/Pet101_Big.png".
        petLoader.LoadTex(string.Format("/pets/Pet{0}/Pet{0}_Big.png", petID));

        fullViewBtnController.SetUp(
            MyPetData.SerialPetData == null ? 0 : myPet.SerialPetData.starId,
            petID);

        // Prompts are rebound to this pet, checked at once, and raised by 40 in render order so
        // they draw over the buttons.
        prompt_starUp.setupProperty(MyPetData.pet_id, PromptInspector.PromptType.Pet_CanStartUp);
        prompt_qualityUp.setupProperty(MyPetData.pet_id, PromptInspector.PromptType.Pet_CanQualityUp);
        prompt_starUp.checkPrompt(true);
        prompt_qualityUp.checkPrompt(true);
        Utility.AddRenderOrder(prompt_starUp.gameObject, 40, true);
        Utility.AddRenderOrder(prompt_qualityUp.gameObject, 40, true);
    }

    /// <summary>
    /// During the three star-up tutorial steps it returns without calling tutorialCheck, so the
    /// star-up flow keeps its own fingers and dialogs; any other step re-runs the hint check.
    /// </summary>
    public void BackFromPagesBackButton()
    {
        switch(TutorialManager.CurrentTutorial.CurrentTutorialStep())
        {
            case TutorialStepID.PetStarUp:
            case TutorialStepID.PetStarUping:
            case TutorialStepID.PetStarUpDone:
            return;

            default:
            tutorialCheck();
            break;
        }
    }

    /// <summary>
    /// 查看是否存在教学需求，若无则关闭
    /// </summary>
    private void tutorialCheck()
    {
        // tutorialCheck shows the guided step that matches the current tutorial step, then
        // optional star-up or quality-up hints. It gives up for pets without serialized data, pets
        // missing from the player's PetList, or pages that cannot edit.
        if (MyPetData.SerialPetData == null
            || !MainGameController.RunningGame.playerInfo.PetList.ContainsKey(MyPetData.SerialPetData.SerialId)
            || !canEdit)
        {//非己方宠物/召唤中/地区团邀请/探险中(探险有独立教学提示)，不显示教學
            return;
        }

        // No hints are shown while summoning.
        if(mode != DisplayMode.Summoning)
        {
            TutorialStepID curTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
            PagesManager pageManager = MainGameController.RunningGame.pageManager;
            // Completion flags are read from the tutorial store; starUpChecked also becomes true
            // once a star up finished on this page.
            bool levelUpChecked = TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.LeavePetLevelUp).AsBool();
            bool starUpChecked = TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetStarUp).AsBool()
                || isStarUpFinish;//升星中若教學完成不會紀錄已升星，視背景是否紀錄已升星任務，由宠物头的战力数值改变確認是否進階成功
            bool qualityUpChecked = TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetQualityUp).AsBool();

            // The level-up finger is placed only while no level-up popup is open; FingerScale with
            // y = -1 flips the finger vertically.
            if (curTutorialStep == TutorialStepID.PetLevelUp)
            {//教學中→輔助升級
                if(popUpObj == null)
                {
                    pageManager.TutorialControl.ShowFingerOnTarget(
                        btnR.GetComponent<UIWidget>(),
                        TutorialManager.TutorialMode.Forcibly,
                        delegate()
                        {
                        });
                    pageManager.TutorialControl.FingerScale = new Vector3(1, -1, 1);
                }
            }
            else if (curTutorialStep == TutorialStepID.LeavePetLevelUp)
            {//強制安徒升級頁，離開後結束本次教學紀錄
                // The back button component is disabled while the forced finger points at its
                // widget; the finger's callback hands over to the bottom bar check.
                NavBar.Instance.navBackButton.enabled = false;
                pageManager.TutorialControl.ShowFingerOnTarget(
                    NavBar.Instance.navBackButton.widget,
                    TutorialManager.TutorialMode.Forcibly,
                    delegate()
                    {
                        MainSceneController.CheckTutorialFingerBottomBar();
                    });
            }
            else if (curTutorialStep == TutorialStepID.PetStarUp)
            {
                // Five guide texts are chained, each shown from the previous one's callback. The
                // finger call placed after each ShowGuideText runs as soon as that text appears,
                // pointing at btnR, btnM, btnL and btn_starUp in turn; the last text ends with a
                // forced finger on btn_starUp.
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.2"), GuideDialogPosition.Center, delegate ()
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.3"), GuideDialogPosition.Center, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.4"), GuideDialogPosition.Center, delegate ()
                        {
                            GuideDialog.DismissGuideText();
                            GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.5"), GuideDialogPosition.Center, delegate ()
                            {
                                GuideDialog.DismissGuideText();
                                GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.6"), GuideDialogPosition.Center, () =>
                                {
                                    GuideDialog.DismissGuideText();
                                    pageManager.TutorialControl.ShowFingerOnTarget(
                                    btn_starUp.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, delegate ()
                                    {

                                    }, false);
                                });
                                GuideDialog.ShowFingerOnTarget(btn_starUp.gameObject);
                            }); 
                            GuideDialog.ShowFingerOnTarget(btnL.gameObject);
                        });
                        GuideDialog.ShowFingerOnTarget(btnM.gameObject);
                    });
                    GuideDialog.ShowFingerOnTarget(btnR.gameObject);
                });
            }
            else if (curTutorialStep == TutorialStepID.PetStarUpDone)
            {
                // Shows a text, then a forced finger on the card view button. Tapping it shows a
                // second text with a finger on full-view button[1], and dismissing that text moves
                // the tutorial to BackMainPage.
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.02.1"), GuideDialogPosition.Center, () =>
                {
                    GuideDialog.DismissGuideText();
                    pageManager.TutorialControl.ShowFingerOnTarget(
                    btn_cardView.GetComponent<UIWidget>(),
                    TutorialManager.TutorialMode.Forcibly,
                    delegate ()
                    {
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.02.2"), GuideDialogPosition.Center, () =>
                        {
                            GuideDialog.DismissGuideText();
                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.BackMainPage);
                        });
                        GuideDialog.ShowFingerOnTarget(fullViewBtnController.button[1].gameObject);
                    });
                });
                GuideDialog.ShowFingerOnTarget(btn_cardView.gameObject);
            }
            else if (curTutorialStep == TutorialStepID.BackMainPage)
            {
                // Forced finger on the back button with no callback.
                pageManager.TutorialControl.ShowFingerOnTarget(
                NavBar.Instance.navBackButton.box.GetComponent<UIWidget>(),
                TutorialManager.TutorialMode.Forcibly,
                null);
            }

            // Optional hints appear only after the leave-level-up step is recorded. For example,
            // star id 2 below a limit of 5, with 30 star soul needed at star 2 and 30 owned, gives
            // canStarUp true in SummonedPet mode.
            if(levelUpChecked)
            {
                bool canStarUp = false;
                if (!starUpChecked
                    && mode == DisplayMode.SummonedPet
                    && MyPetData.SerialPetData != null
                    && myPet.SerialPetData.starData.ID >= 0
                    && myPet.SerialPetData.starData.ID < ServerSettingManager.Instance.pet_star_limit
                    && myPet.SerialPetData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[myPet.rarity][myPet.SerialPetData.starData.ID].PetSpiritNeeded)
                {//可升星→當前宠物狀態允許進階升星、當宠物升級與進階皆達可升星状态、司玲魂數量大於升星一次需求
                    canStarUp = true;
                }
                // Starts true and becomes false only through the material and coin checks below.
                bool canQualityUp = true;
                if (!qualityUpChecked
                    && mode == DisplayMode.SummonedPet)
                {//當宠物升級與升星達可升星状态、當前宠物狀態允許進階升星
                    PlayerData me = MainGameController.RunningGame.playerInfo;
                    if (MyPetData.SerialPetData != null
                        && myPet.SerialPetData.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit)
                    {//該宠物未達最高等級、當宠物達可升星与可进阶状态
                        // Each material is checked against the owned quantity minus the amounts
                        // already needed by earlier entries with the same item id. For [A×3, A×2]
                        // and 4 owned, the first entry passes (4 ≥ 3) and the second fails (4 − 3
                        // = 1 < 2). Items not owned count as 0.
                        for (int i = 0; i < myPet.SerialPetData.QualityData.MaterialList.Count; i++)//進階材料達成檢查
                        {
                            ItemData item = myPet.SerialPetData.QualityData.MaterialList[i];
                            int currentHave = 0;
                            if (me.itemDict.ContainsKey(item.Item_id))
                            {
                                currentHave = me.itemDict[item.Item_id].ItemQTY;
                                for (int j = 0; j < i; j++)
                                {
                                    ItemData itemForDelete = myPet.SerialPetData.QualityData.MaterialList[j];
                                    if (itemForDelete.Item_id.Equals(item.Item_id))
                                    {
                                        currentHave -= itemForDelete.ItemQTY;//扣除同宠物相同物品於先前進階需求的數量
                                    }
                                }
                            }
                            if (currentHave < item.ItemQTY)
                            {//進階材料不滿足需求
                                canQualityUp = false;
                            }
                        }
                        // The first value of QualityRequirement for the current quality id is the
                        // coin cost compared with the player's coins.
                        if (ServerSetingDefaultValue.QualityRequirement[myPet.SerialPetData.QualityData.Id][0] > MainGameController.RunningGame.playerInfo.CoinsAmount)
                        {//進階金錢不滿足需求
                            canQualityUp = false;
                        }
                    }
                }
                // Each closure shows a bottom guide text only when its flag is true; dismissing
                // the text puts a forced finger on the matching button, and tapping it hides the
                // tutorial control.
                System.Action starUpShow = delegate()
                {
                    if (canStarUp)
                    {//可升星
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_901.1"), GuideDialogPosition.Bottom, delegate ()
                        {
                            //強制進階升星頁，離開後結束本次教學
                            GuideDialog.DismissGuideText();
                            pageManager.TutorialControl.ShowFingerOnTarget(
                                btn_starUp.GetComponent<UIWidget>(),
                                TutorialManager.TutorialMode.Forcibly,
                                delegate ()
                                {
                                    pageManager.TutorialControl.Hide();
                                });
                        });
                    }
                };
                System.Action qualityUpShow = delegate ()
                {
                    if (canQualityUp)
                    {//可進階
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_902.1"), GuideDialogPosition.Bottom, delegate ()
                        {
                            //強制進階進階頁，離開後結束本次教學
                            GuideDialog.DismissGuideText();
                            pageManager.TutorialControl.ShowFingerOnTarget(
                                btnM.GetComponent<UIWidget>(),
                                TutorialManager.TutorialMode.Forcibly,
                                delegate ()
                                {
                                    pageManager.TutorialControl.Hide();
                                });
                        });
                    }
                };
                // At most one hint is shown per call. When neither is recorded, star up wins if
                // possible; otherwise the quality hint is tried, and it shows nothing unless
                // canQualityUp is true.
                if(!starUpChecked && !qualityUpChecked)
                {
                    if (canStarUp)//可升星
                    {
                        starUpShow();
                    }
                    else//可進階或皆不可
                    {
                        qualityUpShow();
                    }
                }
                else if (!starUpChecked)
                {//優先提示升星
                    starUpShow();
                }
                else if (!qualityUpChecked)
                {//進階提示
                    qualityUpShow();
                }

            }
        }
    }

    /// <summary>
    /// modeChanged is computed before the assignment so the next setupPetData rebuilds when the
    /// mode really changed. Each call first shows the fragment bar and hides the glyph button, then
    /// the cases set canEdit and the button visibility.
    /// </summary>
    public void changeMode(DisplayMode mode, bool isPVP = false)
    {
        modeChanged = (this.mode != mode);
        this.mode = mode;

        info.fragmentBar.gameObject.SetActive(true);
        btn_glyph.gameObject.SetActive(false);

        switch (mode)
        {
            case DisplayMode.SummonedPet: // in Page
            case DisplayMode.Explore:
            {
                    canEdit = true;
                    // canEdit turns false when the navigation stack holds one of the listed page
                    // types, that is, when this page is opened on top of another page's flow.
                    foreach (PageControllerBase pcbParent in MainGameController.RunningGame.pageManager.navPagesList)
                    {
                        if (pcbParent is TeamArrangementPage 
                            || pcbParent is ExploreTeamArrangementPage
                            || pcbParent is CoopRoomWaitingNavPage
                            || pcbParent is DeathMatchTeamArrangementPage
                            || pcbParent is PetDetailPage_v2 && pcbParent != this && pcbParent is GodDetailPage_v2)
                        {   //顯示在其他頁面上
                            canEdit = false;
                            break;
                        }
                    }
                    

                    // When the page cannot edit, btnR and btnM are hidden and btnL moves from x =
                    // −80 to x = 80.
                    this.btnL.transform.localPosition = canEdit? new Vector3(-80f, 0f, 0f) 
                        : new Vector3(80f, 0f, 0f);
                    this.btnR.gameObject.SetActive(canEdit);
                    this.btnL.gameObject.SetActive(true);

                    this.btnM.gameObject.SetActive(canEdit);
                    this.btn_getWay.gameObject.SetActive(false);

                    this.btn_cardView.gameObject.SetActive(true);
                    this.btn_starUp.gameObject.SetActive(canEdit);

                    battlePower.gameObject.SetActive(true);
                }
                break;

            case DisplayMode.NonSummonPet: // in Way
                {
                    // Pets reached from a "get way" flow show only the get-way and card view
                    // buttons.
                    canEdit = false;

                    this.btnR.gameObject.SetActive(false);
                    this.btnL.gameObject.SetActive(false);

                    this.btnM.gameObject.SetActive(false);
                    this.btn_getWay.gameObject.SetActive(true);

                    this.btn_cardView.gameObject.SetActive(true);
                    this.btn_starUp.gameObject.SetActive(false);

                    battlePower.gameObject.SetActive(false);

                }
                break;

            case DisplayMode.OtherPlayersPet: // in PVP
                {
                    canEdit = false;

                    this.btnR.gameObject.SetActive(false);
                    this.btnL.gameObject.SetActive(false);
                    
                    this.btnM.gameObject.SetActive(false);
                    this.btn_getWay.gameObject.SetActive(false);

                    this.btn_cardView.gameObject.SetActive(false);
                    this.btn_starUp.gameObject.SetActive(false);
                                                               
                    info.fragmentBar.gameObject.SetActive(false);
                    // OtherPlayersPet is set only from setupPetData's serialized branch, so
                    // SerialPetData exists here; the level cap shown is friendMaxLv.
                    info.levelMax.text = MyPetData.SerialPetData.friendMaxLv.ToString();

                    battlePower.gameObject.SetActive(true);
                }
                break;

            case DisplayMode.Summoning: // in summoning
                {
                    canEdit = false;
                    this.btnR.gameObject.SetActive(false);
                    this.btnL.gameObject.SetActive(false);

                    this.btnM.gameObject.SetActive(false);
                    this.btn_getWay.gameObject.SetActive(false);

                    this.btn_cardView.gameObject.SetActive(true);
                    this.btn_starUp.gameObject.SetActive(false);

                    battlePower.gameObject.SetActive(false);
                }
                break;
        }


        battlePower.gameObject.SetActive(false);

        // Full-screen nav bar while summoning; otherwise the bar with hidden chat and the bottom
        // bar.
        startupUIMode = mode == DisplayMode.Summoning ? NavBar.NavBarMode._6FullScreen : NavBar.NavBarMode._4HiddenChatWithButtomBar;
        if(right_btn_group != null)
        {
            right_btn_group.Reposition();
        }
    }


    #region - Pet Panel -

    /// <summary>
    /// Loads the pet's asset bundle and asynchronously its prefab at "pet" + lowercased id +
    /// ".prefab", so "ABC12" gives "petabc12.prefab". When no bundle is returned nothing is created
    /// and petShowing keeps its value.
    /// </summary>
    public virtual IEnumerator CreatePetPanel(string petID)
    {
        string strUpbackPath = petID;
        AssetBundle bundle = AssetsManager.LoadPet(strUpbackPath);

        if (bundle != null)
        {
            string path = "pet" + strUpbackPath.ToLower();
            path += ".prefab";
            Utility.Log("Assets path: " + path);

            AssetBundleRequest request = bundle.LoadAssetAsync(path, typeof(GameObject));
            yield return request;

            // Instantiate Animation Panel.
            GameObject animationPanel = (GameObject)Instantiate(request.asset);

            // Parented under info.pet so setupPetData's DestroyChildren removes it when the pet
            // changes.
            animationPanel.transform.parent = info.pet.transform;
            animationPanel.transform.localPosition = Vector3.zero;
            animationPanel.transform.localScale = new Vector3(1, 1, 1);
            animationPanel.SetActive(true);

            // petShowing is set here; its body is the "PetBody" child, on which the Pet wrapper is
            // added.
            PetPanel petScript = petShowing = animationPanel.AddComponent<PetPanel>();
            petScript._petObject = animationPanel.transform.Find("PetBody").gameObject;

            // Add Pet component.
            Pet petAnimation = petScript._petObject.AddComponent<Pet>();
            // The body starts active only when _isAnimationEnded is already true.
            petAnimation.gameObject.SetActive(_isAnimationEnded);

            // Without a "SkeletonAnimation" child, PetSpine is not set and the tap and Spine event
            // handling stay inactive.
            Transform animationPanelTF = petScript._petObject.transform.Find("SkeletonAnimation");
            if (animationPanelTF != null)
            {
                // Get Skeleton Animation.
                SkeletonAnimation anim = animationPanelTF.GetComponent<SkeletonAnimation>();
                petAnimation.SkeletonAnim = anim;

                // Add animation.
                anim.state.AddAnimation(0, "Idle", true, 0f);

                // Starts at order 8; loading and DetailEnter raise it to 11 above the background.
                petAnimation.SkeletonAnim.gameObject.GetComponent<MeshRenderer>().sortingOrder = 8;
                
                PetSpine = petAnimation;
                PetSpine.IsPreviewMode = true;
                // Spine events feed Event for sounds and the end of an attack.
                PetSpine.SkeletonAnim.state.Event += Event;
            }

            petScript.setIsPlayer(true);
        }
    }


    public void CreatePetBigBG(string petID)
    {
        // The background panel comes back through the out parameter; PetBGSpine and its Finish
        // callback are set only when one was created.
        AssetsManager.CreatePetAnimationSpine(petID, petBGContainer.gameObject, out petBG);

        if (petBG != null)
        {
            PetBGSpine = petBG._petObject.GetComponent<Pet>();
            PetBGSpine.Finish = onPetAnimationFinish;
        }
    }

    /// <summary>
    /// Plays Attack once on track 0; the flag blocks further taps until the AttackEnd event returns
    /// the pet to Idle.
    /// </summary>
    public void OnPetAnimationTapped()
    {
        if (PetSpine != null && !_petAttackingAnimation)
        {
            _petAttackingAnimation = true;
            PetSpine.SkeletonAnim.state.SetAnimation(0, "Attack", false);
        }
    }

    /// <summary>
    /// Events whose names contain "Walk" or "Idle" are ignored. "PlaySound" plays "/sfx/" + the
    /// event string when that string is non-empty; "AttackEnd" clears the attack flag and loops
    /// Idle again.
    /// </summary>
    protected void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
		string evName = e.Data.Name;

		if (!evName.Contains ("Walk") && !evName.Contains ("Idle")) {


			if (evName == "PlaySound") {
				if (!string.IsNullOrEmpty (e.String)) {
					PetSpine.soundManager.SFX ("/sfx/" + e.String);
				}
			} else if (evName == "AttackEnd") {
				_petAttackingAnimation = false;
				PetSpine.SkeletonAnim.state.SetAnimation (0, "Idle", true);
			}

		}
    }

    /// <summary>
    /// Sets the flag CreatePetPanel reads when activating a new pet body.
    /// </summary>
    protected void onAnimationEnd()
    {
        _isAnimationEnded = true;
    }

    /// <summary>
    /// Used as the background Spine's Finish callback, so its finish events have no effect.
    /// </summary>
    protected void onPetAnimationFinish(Pet sender, Spine.Event spineEvent)
    {
    }

    #endregion

    /// <summary>
    /// Instantiates the pet detail prefab from Resources and returns its controller component.
    /// </summary>
    public static PetDetailPage_v2 createPetDetail()
    {
        GameObject pageDetailObject = Instantiate(Resources.Load("Prefabs/Pages UI/PetDetail/PetDetailControlPanel") as GameObject) as GameObject;

        // Retrieve the controller
        PetDetailPage_v2 pageController = pageDetailObject.GetComponent<PetDetailPage_v2>();

        return pageController;
    }

    /// <summary>
    /// 透过直接接收宠物资料导入页面关键数据
    /// </summary>
    /// <param name="petData"></param>
    public void importData(CharacterBaseInfo_v2 petData, bool isCancelWhiteCover = true, bool withAnimation = false, float delayTime = 0f)
    {
        // Assigning MyPetData runs setupPetData(false); the cover then turns black with its
        // current alpha kept.
        MyPetData = petData;
        cover.color = new Color(0, 0, 0, cover.alpha);
    }

    /// <summary>
    /// For example, petFragments 10 with starSoul 0 records 0 added fragments, and any multi draw
    /// does the same.
    /// </summary>
    public void ImportSummonPetData(CharacterBaseInfo_v2 petData, int petFragments = 0, bool isMultiDraw = false)
    {
        _addedFragments = petFragments;
        this.isMultiDraw = isMultiDraw;

        //星魂为0时不显示
        if (petData.starSoul == 0 || isMultiDraw)
        {
            _addedFragments = 0;
        }

        importData(petData, false, true, 0);
    }

    /// <summary>
    /// Callback for the level-up and quality popups. hadUpdate only ever turns on here, the pet
    /// data is reloaded from the node, the quality button is re-enabled against the limit, and the
    /// hint check runs again.
    /// </summary>
    public void petGrowingFinished(JSONNode petNode, bool hadUpdate)
    {
        if (hadUpdate)
            this.hadUpdate = hadUpdate;

		MyPetData.setupData (petNode);
		ButtonEnable (btnM, MyPetData.SerialPetData != null ? MyPetData.SerialPetData.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit : false);

        tutorialCheck();
    }

    /// <summary>
    /// On returning to this page, the artwork is reloaded and myPet is replaced by the settings
    /// entry for the same id without going through the setter, then a forced rebuild follows. A
    /// missing pet panel is recreated, and an open quality popup gets the fresh data.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        petLoader.LoadTex(string.Format("/pets/Pet{0}/Pet{0}_Big.png", petID));
        myPet = ServerSettingManager.Instance.dict_AllPetBaseInfo[myPet.pet_id];
        setupPetData(true);

        if (petShowing == null)
        {
            StartCoroutine(CreatePetPanel(myPet.pet_id));
        }

        if (popupQuality != null && myPet.SerialPetData != null)
        {
            popupQuality.setupPetData(myPet.SerialPetData);
        }
    }

    /// <summary>
    /// Clears the saved panel positions so the next entry uses the default layout, reports the pet
    /// and hadUpdate to the listener, and resets the star-up button to a clear, active state that
    /// didDisappear turns white again.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        // The arguments are passed on in the order of this method's own parameters.
        base.willDisappear(isPageIn, nextPage);
        SoundManger.Instance.StopVoice();

        infoPos = Vector3.zero;
        pvePos = Vector3.zero;
        pvpPos = Vector3.zero;
        glyphPos = Vector3.zero;

        if (onPetDetailClose != null)
        {
            onPetDetailClose(myPet, hadUpdate);
        }

        btn_starUp.defaultColor = Color.clear;
        btn_starUp.UpdateColor(true);
        btn_starUp.gameObject.SetActive(true);
    }

    private IEnumerator startSummoningProcedure()
    {
        // Summoning starts straight in the card view, with no layout animation.
        showCardView(true);

        string wordPath = string.Empty;
        // defaultStar 1, 2 or 3 picks a rarity text prefab; any other value shows no text.
        switch (MyPetData.defaultStar)
        {
            case 1: wordPath = "Prefabs/Other/Text_Rare"; break;
            case 2: wordPath = "Prefabs/Other/Text_UltraRare"; break;
            case 3: wordPath = "Prefabs/Other/Text_SuperRare"; break;
        }

        if (!string.IsNullOrEmpty(wordPath))
        {
            wordObj = (GameObject)Instantiate(Resources.Load(wordPath));
            yield return wordObj;

            // The text is attached to the artwork loader, drawn at order 1000 above the rest of
            // the page, and plays its "Entry" animation once when it has a Spine.
            wordObj.transform.parent = petLoader.transform;
            wordObj.transform.localScale = Vector3.one;
            wordObj.transform.localPosition = new Vector3(0, 0, 0);
            Utility.ResetRenderOrder(wordObj, 1000, true);

            SkeletonAnimation wordAnim = wordObj.GetComponentInChildren<SkeletonAnimation>();
            if (wordAnim != null)
            {
                wordAnim.state.SetAnimation(0, "Entry", false);
            }
        }
    }

    /// <summary>
    /// Leaves the card view as a system call, so onSkipToNext is not fired, then detaches and
    /// destroys the rarity text.
    /// </summary>
    private void endSummoning()
    {
        closeCardView(true);
        wordObj.transform.parent = null;
        Destroy(wordObj);
    }

    #region - OnClick events and handlers -

    /// <summary>
    /// Returns false, with a blocked sound and the blocker's tip, only before the upgrade tutorial
    /// ends and only when a blocker is given; with block null the click is never refused. On
    /// success it records the system's tutorial if not yet finished, hides the tutorial control and
    /// recycles the finger.
    /// </summary>
    public bool ClickCheck(GameSystemBlocker.BlockedSystemType which, BlockSysGuide block = null)
    {
        if ((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < (int)TutorialStepID.UpgradeTutorialFinish
           && block != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            PopupAlert.ShowAlertMessage(block.Tips, 2f, "eb3b1e");
            return false;
        }

        if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(which))
        {
            MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(which);

            PagesManager MyParent = MainGameController.RunningGame.pageManager;
            MyParent.TutorialControl.Hide();
        }
        PagesManager.RecycleFinger();
        return true;
    }

    /// <summary>
    /// Buddy button. When the buddy system is closed it shows the rank needed from
    /// Config.kizunaOpenRank. If this pet has a buddy entry, the popup is created once, drawn at
    /// order 210, bound to the pet and opened; otherwise a "no buddy" tip is shown.
    /// </summary>
    public void OnClick_Left()
    {
		if (ClickCheck (GameSystemBlocker.BlockedSystemType.None)) {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			if (!KizunaManager.Opened)
			{
				string tip = string.Format(Localization.Get("tipsStringFormat_rank"), Config.kizunaOpenRank);
				PopupAlert.ShowAlertMessage(tip, 2f, "eb3b1e");				
			}

            else if (KizunaManager.Has(petID))
            {
                if (!ClickCheck(GameSystemBlocker.BlockedSystemType.PetLevelUp, kizunaBlocker))
                {
                    return;
                }

                if (kizuna == null)
                {
                    // Instantiate the popup prefab
                    GameObject pagePopupContainer = CommonMethod.ShowPopUpPage(prefabKizunaPopup);
                    kizuna = pagePopupContainer.GetComponent<KizunaPopup>();
                }
				kizuna.gameObject.SetActive(true);
                Utility.ResetRenderOrder(kizuna.gameObject, 210, true);
				kizuna.SetMe(petID);
				kizuna.OpenPopup();

                // Closing the popup drops the page's back handler, and the back button meanwhile
                // closes the popup instead of the page.
                kizuna.onCloseDelegate = delegate ()
                {
                    this.backButtonHandler = null;
                };

                this.backButtonHandler = delegate()
                {
                    kizuna.OnClose();
                };
            }
            else 
            {
                string tip = Localization.Get("pet_buddyzero");
                PopupAlert.ShowAlertMessage(tip, 2f, "eb3b1e");
            }
		}
    }


    /// <summary>
    /// Quality button; does nothing without serialized data. Below the quality limit it opens the
    /// popup named by btnM's MenuButton and wires its result back to petGrowingFinished; at the
    /// limit it shows the max-quality alert.
    /// </summary>
    public void OnClick_Middle()
    {
        if (myPet.SerialPetData == null)
        {
            return;
        }
        if (this.ClickCheck(GameSystemBlocker.BlockedSystemType.PetQualityUp, qualityupBlocker))
        {
            if (myPet.SerialPetData.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit)
            {
                MenuButton button = this.btnM.GetComponent<MenuButton>();
                if (button.connectPagePrefab != null)
                {
                    GameObject pagePopupContainer = CommonMethod.ShowPopUpPage(button.connectPagePrefab);
                    PetQualityPage controller = this.popupQuality = pagePopupContainer.GetComponent<PetQualityPage>();
                    controller.setupPetData(myPet.SerialPetData);
                    controller.tutorialCheck();
                    controller.onQualityUp = this.petGrowingFinished;
                    controller.parent = this;
                }
            }
            else
            {
                //是否足夠
                string tip = Localization.Get("pet_qualitymax_alert");
                PopupAlert.ShowAlertMessage(tip, 2f, "eb3b1e");
            }

        }

    }

    /// <summary>
    /// Level-up button; needs serialized data and a passing ClickCheck. The popup is kept in
    /// popUpObj so tutorialCheck stops pointing at btnR while it is open.
    /// </summary>
    public void OnClick_Right()
    {
        if (myPet.SerialPetData != null
            && this.ClickCheck(GameSystemBlocker.BlockedSystemType.PetLevelUp, levelupBlocker))
        {
            MenuButton button = this.btnR.GetComponent<MenuButton>();
            
            if (button.connectPagePrefab != null)
            {
                popUpObj = CommonMethod.ShowPopUpPage(button.connectPagePrefab);
                LevelUpPageController_v2 controller = popUpObj.GetComponent<LevelUpPageController_v2>();
                controller.setUpTargetPetInfo(myPet.SerialPetData);
                controller.tutorialCheck();
                controller.onLevelUpFinished = this.petGrowingFinished;
                controller.parent = this;
            }
        }

    }

    /// <summary>
    /// Opens the redirect dialog listing where to get this pet.
    /// </summary>
    public void OnClick_GetWay()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        showRedirectDialog();
    }

    /// <summary>
    /// Star-up button. It needs a mode other than Summoning and a pet whose runtime type is exactly
    /// PetSerializedData_v2, since GetType equality excludes subclasses. A star below the limit and
    /// not −1 with enough star soul leads to the gold confirm dialog; too little soul opens the
    /// redirect dialog and sets PetStarUpDone. A star at the limit shows the max alert, and −1
    /// opens the redirect dialog.
    /// </summary>
    public void OnClick_StarUp()
    {
        if(ClickCheck(GameSystemBlocker.BlockedSystemType.PetStarUp,starupBlocker))
        {
            if (this.mode != DisplayMode.Summoning && myPet.GetType() == typeof(PetSerializedData_v2))
            {
                if (myPet.SerialPetData.starData.ID < ServerSettingManager.Instance.pet_star_limit
	                && myPet.SerialPetData.starData.ID != -1)
                {
                    Utility.Trace("Pet creent star:" + myPet.SerialPetData.starData.ID + " < " + ServerSettingManager.Instance.pet_star_limit);
                    PlayerData pl = MainGameController.RunningGame.playerInfo;
                    {
                        // Soul needed comes from the rarity's settings at the current star id, the
                        // same entry that gives the gold price in the dialog.
                        if (myPet.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[myPet.rarity][myPet.SerialPetData.starData.ID].PetSpiritNeeded)
                        {
                            UIAlert alert = Utility.ShowConfirmPurchaseDialog(Localization.Get("star_up"),
                                                                              Localization.Get("star_up_confirm"),
                                                                              RewardType.Gold,
                                                                              ServerSettingManager.Instance.dict_AllPetRaritySettings[myPet.rarity][myPet.SerialPetData.starData.ID].PetGoldNeeded,
                                                                              string.Empty, () =>
                                                                              {
                                                                                  // The blocker is hidden again when the request fails,
                                                                                  // when the reply is for another pet, or at the end
                                                                                  // of starUp.
                                                                                  bocker.SetActive(true);
                                                                                  // The request carries the pet's serial id and, when
                                                                                  // star data exists, its current star id.
                                                                                  Hashtable data = new Hashtable();
                                                                                  data.Add("pet_serial_id", myPet.SerialPetData.SerialId);
                                                                                  if (myPet.SerialPetData.starData != null)
                                                                                  {
                                                                                      data.Add("star", myPet.SerialPetData.starData.ID);
                                                                                  }

                                                                                  APIRequest request = new APIRequest(APIPath.PetStarUp, NetworkHandler.HTTP_METHOD_POST, data);
												  Utility.showLoadingIndicator (false, 0.5f);
                                                                                  // Both the success reply and the update callback
                                                                                  // lead to handlePetStarUp; the success node nests
                                                                                  // the pet under "pet", while the update node holds
                                                                                  // "pet_serial" directly.
                                                                                  APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                                                      (JSONNode responseJSONNode) =>
                                                                                      {
                                                                                          handlePetStarUp(responseJSONNode["pet"]["pet_serial"]);
                                                                                      }, delegate (WWW www, APIError apiError)
                                                                                      {
                                                                                          Utility.Trace("[Star Up fail]!!!!!");
                                                                                          bocker.SetActive(false);
												Utility.hideHalfLoadingIndicator ();
                                                                                      },delegate (JSONNode UpdatedObj)
                                                                                      {
                                                                                          handlePetStarUp(UpdatedObj["pet_serial"]);
                                                                                      },10f,false);
                                                                              }, null, true);

                            // In the star-up tutorial a forced finger points at the dialog's
                            // confirm button, and tapping it moves the tutorial to PetStarUping.
                            TutorialStepID currTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
                            if (currTutorialStep == TutorialStepID.PetStarUp)
                            {
                                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                                                        alert.buttonConfirm.GetComponent<UIWidget>(),
                                                                        TutorialManager.TutorialMode.Forcibly,
                                                                        delegate()
                                                                        {
                                                                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PetStarUping);
                                                                        });
                            }

                        }
                        else
                        {
                            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                            showRedirectDialog();
                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PetStarUpDone);
                        }
                    }
                }
                else
                {
                    if (myPet.SerialPetData.starData.ID != -1)
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("pet_starmax_alert"), string.Empty, null);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        showRedirectDialog();
                    }
                }
            }
            else
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                showRedirectDialog();
            }

        }
    }

    /// <summary>
    /// Hides the loading indicator, plays the sound and drops the blocker on every reply. The
    /// star-up animation and data refresh start only when the reply's pet_id matches the pet shown;
    /// the buddy defense upload runs in either case.
    /// </summary>
    void handlePetStarUp(JSONNode updateObj)
    {
	Utility.hideHalfLoadingIndicator ();
	SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_starUp);
        bocker.SetActive(false);
        if (updateObj != null)
        {
            JSONNode targetPetData = updateObj;
            if (targetPetData["pet_id"] != null
                && targetPetData["pet_id"].Value.Equals(myPet.pet_id))
            {
                hadUpdate = true;
                Utility.AddRenderOrder(prompt_starUp.gameObject, 40, true);
                Utility.AddRenderOrder(prompt_qualityUp.gameObject, 40, true);
                StartCoroutine(starUp(targetPetData));
            }
        }
        PlayerData.UploadPvpDefKizuna();
    }

    public void OnClick_ShowFull()
    {
        // Saves the strip positions so DetailEnter can restore them on return from the card view.
        this.infoPos = info.transform.localPosition;        
        this.pvePos = pve.transform.localPosition;
        this.pvpPos = pvp.transform.localPosition;

        showCardView();

        // While the card view is open, the back button leaves it.
        this.backButtonHandler = delegate ()
        {
            OnClick_HideFull();
        };
    }

    /// <summary>
    /// Leaving the card view re-runs the hint check, since the tutorial may point at this page
    /// again.
    /// </summary>
    public void OnClick_HideFull()
    {
        closeCardView();
        tutorialCheck();
    }

    /// <summary>
    /// 彈出重新導向彈窗
    /// </summary>
    protected void showRedirectDialog()
    {
        // Opens the redirect popup. When redirect data exists for this pet's fragments, it passes
        // restore parameters with pet_id and, in NonSummonPet or SummonedPet mode only, the page
        // id to come back to. Otherwise it fills in the pet's icon and name and optionally adds a
        // summon entry.
        GameObject popupOb = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject);

        RedirectPopup redirectPopup = popupOb.GetComponent<RedirectPopup>();

        if (redirectPopup != null)
        {
            RedirectData redData = RedirectSetting.Instance.getRedirectDataBy(RewardType.PetFragment, myPet.pet_id);
                                                                                        
            if(redData != null)
            {
                Hashtable reInitPagePara = new Hashtable();
                reInitPagePara.Add("pet_id", MyPetData.pet_id);
                if(mode == DisplayMode.NonSummonPet)
                {
                    reInitPagePara.Add("page_id", RestorePageId.PetDetail_nonSummoned);
                }
                else if(mode == DisplayMode.SummonedPet)
                {
                    reInitPagePara.Add("page_id", RestorePageId.PetDetail_Summoned);
                }

                redirectPopup.setupPopup(redData, reInitPagePara);
            }
            else
            {

                redirectPopup.rewardIcon.SetPetIcon(myPet, false, 1);
                redirectPopup.rewardName.text = myPet.Name;

                if (Config.redirectShowSummonIfNoWay)
                {
                    redirectPopup.AddCell(GameSystem.Summon);
                }
            }
        }
    }

    /// <summary>
    /// Back目前頁面後所要執行的動作
    /// </summary>
    public override void restorePageActionImplementation()
    {
        // A restore that targets this page ends the restore action at once. A restore that targets
        // quality up reopens the quality popup, but only in SummonedPet mode.
        base.restorePageActionImplementation();

        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_nonSummoned
            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_Summoned)
        {
            MainGameController.RunningGame.RestorePageActionEnd();
            return;
        }
        else if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp 
            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
        {
            if(mode == DisplayMode.SummonedPet)
            {
                changeMode(DisplayMode.SummonedPet);
                OnClick_Middle();
            }
        }
    }

    /// <summary>
    /// Locks the back button and nav bar, plays the level-up effect, shows the result popups and
    /// then applies the new pet data. The popups close independently of this coroutine, so the data
    /// below is updated while the first popup is still shown.
    /// </summary>
    protected IEnumerator starUp(JSONNode newPetNode)
    {
        MainSceneController.Instance.blockBackButton = true;
        NavBar.Instance.EnableBlocker();
        bocker.SetActive(true);

        yield return new WaitForSeconds(0.15f);

        // The effect is scaled 5 times, drawn at order 400 and destroyed after 4 s only when it
        // has a Spine animation.
        GameObject lvUpObj = Instantiate(Resources.Load("Prefabs/Other/LvUp"))  as GameObject;
        lvUpObj.transform.parent = transform;
        lvUpObj.transform.localScale = new Vector3(5, 5, 1);
        lvUpObj.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(lvUpObj, 400, true);

        SkeletonAnimation skeleton = lvUpObj.GetComponentInChildren<SkeletonAnimation>();
        if (skeleton != null)
        {
            skeleton.state.SetAnimation(0, "play", false);
            Destroy(lvUpObj, 4);
        }
        yield return new WaitForSeconds(1f);
        // Stats before the star up, truncated to int, are passed to the result popup for the
        // before/after display.
        int beforeAttack = (int)myPet.SerialPetData.Attack;
        int beforeHP = (int)myPet.SerialPetData.CurrentHP;
        int beforeRec = (int)myPet.SerialPetData.RecoveryHP;

        PetSerializedData_v2 newPetData = new PetSerializedData_v2(newPetNode);


        //弹出界面 显示宠物增幅
        isStarUpFinish = true;
        GameObject quality = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/PetQuality/PopupPetQualityResultPanel") as GameObject);

		PetQualityUpSuccessPage qualityResultPopup = quality.GetComponent<PetQualityUpSuccessPage>();
        qualityResultPopup.setupPetData(newPetData, beforeAttack, beforeHP, beforeRec, true);
        // Closing the quality result opens the limit-break result; closing that moves the tutorial
        // from PetStarUping to PetStarUpDone and re-runs the hint check.
        qualityResultPopup.onCloseDelegate = delegate ()
        {
            GameObject repage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/PetLimitBreak/PetLimitBreakResultPopup") as GameObject);
            PetLimitBreakResultPopup rePopUp = repage.GetComponent<PetLimitBreakResultPopup>();
            rePopUp.setUpTargetPetInfo((PetSerializedData_v2)myPet, newPetData);
            rePopUp.onCloseDelegate = delegate ()
            {
                if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetStarUping)
                {
                    TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PetStarUpDone);
                    tutorialCheck();
                }
            };
        };

        // Reset limit.
        if (ServerSettingManager.Instance.dict_AllPetBaseInfo[myPet.pet_id] != null)
        {
            ServerSettingManager.Instance.dict_AllPetBaseInfo[myPet.pet_id].setupData(newPetNode);
        }

        // The settings entry, the current pet and, below, the PetList entry are each updated from
        // the same node.
        myPet.setupData(newPetNode);

        // update bg booster.
        string petPreference = MainGameController.RunningGame.playerInfo.ServerPrefix + "Pet" + petID + "_BG";
        // The background moves to the new star: starId 2 stores "3" and plays "star3".
        PlayerPrefs.SetString(petPreference, (myPet.SerialPetData.starId + 1).ToString());
        ChangeBGSpine(myPet.SerialPetData.starId + 1);

        // Forced rebuild so the skills, buttons and prompts reflect the new star before the
        // blocker is lowered.
        setupPetData(true);
        bocker.SetActive(false);

        if (MainGameController.RunningGame.playerInfo.PetList.ContainsKey(newPetData.SerialId))
        {
            MainGameController.RunningGame.playerInfo.PetList[newPetData.SerialId].setupData(newPetNode);
        }

        MainGameController.RunningGame.petInspector.checkSpecifyPrompt(myPet.pet_id);
        prompt_starUp.checkPrompt(true);
        
        NavBar.Instance.DisableBlocker();
        MainSceneController.Instance.blockBackButton = false;
    }

    /// <summary>
    /// The sender's name is the star number, so a sender named "2" stores "2" and plays "star2".
    /// </summary>
    public void OnClickChangeCardViewStar(GameObject sender)
    {
        string petPreference = MainGameController.RunningGame.playerInfo.ServerPrefix + "Pet" + petID + "_BG";
        PlayerPrefs.SetString(petPreference, sender.name);
        ChangeBGSpine(int.Parse(sender.name));
    }

    /// <summary>
    /// Restarts the background Spine on a looping "star" + starID animation at order 8, below the
    /// pet at 11; nothing happens without a background Spine.
    /// </summary>
    public void ChangeBGSpine(int starID)
    {
        if (PetBGSpine != null)
        {
            SkeletonAnimation anim = PetBGSpine.SkeletonAnim;

            if (anim != null)
            {
                anim.enabled = true;
                anim.state.ClearTracks();
                anim.state.SetAnimation(0, "star" + starID.ToString(), true);

                MeshRenderer mesh = anim.gameObject.GetComponent<MeshRenderer>();
                mesh.sortingOrder = 8;
            }
        }
    }

    /// <summary>
    /// Ignored while another transition runs. An open story is closed first, then the nav bar goes
    /// full screen, animated unless skipAnimation is set.
    /// </summary>
    public void showCardView(bool skipAnimation = false)
    {
        if (!isAnimation)
        {
            if (story.isShow)
            {
                story.OnClick_CloseStory();
            }

            isFullView = true;
            NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen, !skipAnimation);

            StartCoroutine(cardViewLayoutAnimations(skipAnimation));
        }
    }

    /// <summary>
    /// Ignored while a transition runs, except that backButtonHandler is cleared in every case.
    /// From the full view it restores the nav bar and replays NameEnter, DetailEnter and the
    /// reversed tweens; outside the full view in Summoning, a user call fires onSkipToNext once.
    /// </summary>
    public void closeCardView(bool systemCall = false)
    {
        if (!isAnimation)
        {
            if (isFullView)
            {
                isFullView = false;
                // Summoning keeps the full-screen nav bar; other modes use the mode with the
                // bottom bar hidden.
                NavBar.Instance.UIMode = mode != DisplayMode.Summoning ? NavBar.NavBarMode._1HiddenBottomBar : NavBar.NavBarMode._6FullScreen;

                StartCoroutine(NameEnter());
                StartCoroutine(DetailEnter());

                fullviewObj.PlayReverse();
                closeFullviewButton.PlayReverse();
            }
            else if (mode == DisplayMode.Summoning && !systemCall)
            {
                Utility.Trace("Skip to Next if any");
                if (onSkipToNext != null)
                {
                    onSkipToNext.Invoke();
                    onSkipToNext = null;
                }
            }
        }
        backButtonHandler = null;
    }

    /// <summary>
    /// Hides the top bar, title bar and back button. Unless skipping, it slides out the bottom UI
    /// (left alone while the story is open) and the middle UI, plays the tweens, and waits 0.3 s.
    /// </summary>
    protected IEnumerator cardViewLayoutAnimations(bool skipAnimation = false)
    {
        isAnimation = true;

        NavBar nb = NavBar.Instance;
        nb.navTopBar.Visible(false, !skipAnimation);
        nb.navTitleBar.Visible(false, !skipAnimation);
        nb.navBackButton.Visible(false, !skipAnimation);

        if (!skipAnimation)
        {
            if (!story.isShow)
            {
                bottomUI.SlideOut();
            }
            middleUI.SlideOut();
            bShown = false;
            fullviewObj.PlayForward();
            closeFullviewButton.PlayForward();

            yield return new WaitForSeconds(.3f);
        }

        if (mode == DisplayMode.Summoning)
        {//在手機上游戲窗口會縮小時避免異常中斷過橋動畫
            closeCardView(true);
        }

        isAnimation = false;
    }

    // use for animation event.
    public void closeClicked()
    {
        Utility.Trace(name + " try to close");
        Destroy(gameObject);
    }
    #endregion

    #region - others -
    
    /// <summary>
    /// Ignored during a transition or when the story is already open. The bottom UI slides out
    /// unless the full view already hid it, the pet returns to looping Idle with its sounds
    /// stopped, and the back button then closes the story.
    /// </summary>
    public void OnClick_PetStory()
    {
        if (!isAnimation && !story.isShow)
        {
            if (!isFullView)
            {
                bottomUI.SlideOut();
            }

            if (PetSpine != null)
            {
                _petAttackingAnimation = false;
                PetSpine.SkeletonAnim.state.SetAnimation(0, "Idle", true);
                PetSpine.soundManager.StopAll();
            }

            story.OnClick_PetStory();

            this.backButtonHandler = delegate ()
            {
                OnClick_CloseStory();
            };
        }
    }

    /// <summary>
    /// Slides the bottom UI back in only when the story was open; the back handler is cleared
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
    /// Closes the story first. The glyph popup's update callback refreshes the battle power and
    /// glyph effect of the shown pet.
    /// </summary>
    public void OnClick_Glyph()
    {
        if (story.isShow)
        {
            OnClick_CloseStory();
        }

        GameObject pagePopupContainer = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Glyph/GlyphMainPagePopup") as GameObject);
        GlyphMainPagePopup glyphPopup = pagePopupContainer.GetComponent<GlyphMainPagePopup>();
        if (glyphPopup != null)
        {
            glyphPopup.SetUpPetData(MyPetData.SerialPetData);
            glyphPopup.updatePetDetail = delegate()
            {
                battlePower.Show(TeamPropertyType.BattlePower, myPet.ability);
                glyphEffect.Setup(myPet.SerialPetData, false);
            };

        }
    }

    // handle the bottom voice scroll and front page swipe
    public override bool HandleHwBack()
    {
        // An open story consumes the hardware back press; otherwise the base page handles it.
        if (story.isShow)
        {
            story.OnClick_CloseStory();
            return true;
        }
        return base.HandleHwBack();
    }

    /// <summary>
    /// Index arithmetic assumes three DetailBox values: (x + 2) % 3 steps back with wrap, so 0
    /// becomes 2.
    /// </summary>
    public void BottonScrollToLeft()
    {
        bottomScrollView.ScrollToNext(false);
        bottomUI.showing = (PetDetailBottomUI.DetailBox)(((int)bottomUI.showing + 2) % 3);
    }

    /// <summary>
    /// (x + 1) % 3 steps forward with wrap, so 2 becomes 0.
    /// </summary>
    public void BottonScrollToRight()
    {
        bottomScrollView.ScrollToNext(true);
        bottomUI.showing = (PetDetailBottomUI.DetailBox)(((int)bottomUI.showing + 1) % 3);

    }

    #endregion

    /// <summary>
    /// The leader button is shown only in SummonedPet and Explore mode, and is disabled when this
    /// pet is already the leader. Without a leader or serialized data, its enabled state is left as
    /// it was.
    /// </summary>
    private void CheckLeader()
    {
        if (mode == DisplayMode.SummonedPet || mode == DisplayMode.Explore)
        {
            LeaderBtn.gameObject.SetActive(true);
        }
        else
        {
            LeaderBtn.gameObject.SetActive(false);
        }

        if (MainGameController.RunningGame.playerInfo.LeaderPetData == null
            || MyPetData.SerialPetData == null)
        {
            return;
        }

        if (LeaderBtn != null)
        {
            if (MainGameController.RunningGame.playerInfo.LeaderPetData.SerialId == MyPetData.SerialPetData.SerialId)
            {
                LeaderBtn.isEnabled = false;
            }
            else
            {
                LeaderBtn.isEnabled = true;
            }
        }
    }

    /// <summary>
    /// Disables the button during the request; the callback re-runs CheckLeader to set its final
    /// state.
    /// </summary>
    public void ChangeLeader()
    {
        if (MainGameController.RunningGame.playerInfo.LeaderPetData == null
            || MyPetData.SerialPetData == null)
        {
            return;
        }

        LeaderBtn.isEnabled = false;

        this.StartCoroutine(this.APIChangeLeader(MyPetData.SerialPetData.SerialId, delegate ()
        {
            CheckLeader();
        }));

    }

    /// <summary>
    /// Stops with the loading indicator hidden when the serial id is not in PetList. Otherwise it
    /// posts the new leader and waits frame by frame until either callback clears wait, then hides
    /// the indicator and shows the error message when one was recorded.
    /// </summary>
    private IEnumerator APIChangeLeader(string serialId, System.Action callback)
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;
        if (!me.PetList.ContainsKey(serialId))
        {
            Utility.hideHalfLoadingIndicator();
            yield break;
        }

        bool wait = true;
        string error = string.Empty;
        Hashtable data = new Hashtable();
        data.Add("pet_serial_id", serialId);
        APIRequest request = new APIRequest(APIPath.SetLeader, NetworkHandler.HTTP_METHOD_POST, data);

        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode node)
        {
            // On success the player's leader fields, the top bar, the callback and, when the
            // player is in a guild, the guild member copy and the lobby member list are all
            // updated.
            wait = false;
            me.leaderPetSerial = serialId;
            me.LeaderPetData = me.PetList[serialId];
            NavBar.Instance.navTopBar.RefreshLeader();

            if (callback != null)
            {
                callback();
            }

            TeamateData gm = GuildDataManager.Manager.GetGuildMember(me.GuildId, me.UserID);
            if (gm != null)
            {
                gm.leaderPetSerial = serialId;
                gm.LeaderPetData = me.LeaderPetData; 
                if (MainSceneController.Instance.pageGuild != null)
                {
                    GuildPageCotorller gpc = MainSceneController.Instance.pageGuild.GetComponent<GuildPageCotorller>();
                    if (gpc != null)
                    {
                        GuildLobbyNavPage page = gpc.GuildLobbyPage;
                        if (page != null)
                        {
                            page.MembersPanel.RefreshDisplayList();
                        }
                    }
                }
            }

        }, delegate(WWW www, APIError apiError)
        {
            // On failure CheckLeader restores the button state from the unchanged leader data.
            CheckLeader();

            // Handle the errors
            wait = false;
            error = apiError.message;
        }, null, 10f,true);

        while (wait)
        {
            yield return null;
        }

        Utility.hideHalfLoadingIndicator();
        if (!string.IsNullOrEmpty(error))
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), error, string.Empty, null);
        }
    }
}
