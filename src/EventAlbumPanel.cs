/*
 * Shows one event album entry for a pet: either a Spine animation created under this panel, or a
 * static CG image with a typed conversation run by EventAlbumStoryPlayer. importData must run
 * before the page loads, because it stores the pet id, CG id and item type and sets cgVersion,
 * which loading and CreateAlbumPanel then use to build the content. didAppear either fades the
 * cover and slides the UI in, or shows the UI at once. The isAnimation and isFullView flags gate
 * showCardView and closeCardView, so neither can run during a transition. Version 2 Spine CGs
 * switch between looping normal, fast and finishing animations by queueing each change on the
 * current track's Complete event.
 */
using System;
using System.Collections;
using Spine;
using GameEngine_Pet;
using UnityEngine;
using UniRx;

public class EventAlbumPanel : PageControllerBase
{
	/// <summary>
	/// Playback phase of a version 2 Spine CG. OnClickSwitchSpeedBtn moves Normal or Finished to
	/// Fast, and Fast back to Normal. OnClickFinishBtn moves through Finishing to Finished.
	/// </summary>
	public enum AnimationState
	{
		Normal,
		Fast,
		Finishing,
		Finished
	}
	public AnimationState animationState;

	private EventAlbumBox.AlbumItemType albumType;
	
	public GodDetailBottomUI bottomUI;

	public GodDetailMiddleUI middleUI;

	public UIWidget cover;

	public UIButton btn_cardView;

	public UIGrid right_btn_group;

	public GameObject cardViewBack;

    public UIPanel bgPanel;

	public ImageFromFile imageFromFile;

	public GameObject soundObject;

	public PlaySFX soundManager;

	[SerializeField]
	protected UIWidget _animationContainer;

    public PetPanel petShowing;

	public bool godEntry;

    /// <summary>
    /// Set by importData. loading compares it with petShowing to decide whether the existing view
    /// can be kept, and OnDestroy uses it as the key for unloading the Spine asset.
    /// </summary>
    private string petId = string.Empty;

    /// <summary>
    /// Matched against cg_id entries to find cgVersion, and parsed as an integer to build the CG
    /// image path.
    /// </summary>
    private string cgId = string.Empty;
  
    /// <summary>
    /// Selects the content mode: 1 plays the Spine "Play" animation once and then offers a replay
    /// button, 2 uses the looping speed and finish controls, and 3 stops didAppear from starting
    /// the conversation player. It keeps its previous value when importData finds no matching
    /// entry.
    /// </summary>
    public int cgVersion = 1;

	protected bool _isAnimationEnded;

	private GameObject spineGo;
    
	public bool isFullView;
    public bool isAnimation;
    public bool hadUpdate;
    private bool canEdit;

    public string playingSoundName = string.Empty;

    public TweenPosition replayBtnTP;
    public SkeletonAnimation petCG;
    public TrackEntry petTrack;

    private AudioSource currentAudioSource;

    public GameObject version2UI;
    public UIButton switchSpeedBtn;
    public UIButton finishBtn;

    public UIButton zoomBtn;

    private CompanionAnimationProxy bossAnimation;

	private IDisposable slowDown;
	private bool isFinishPlaying;

    /// <summary>
    /// willDisappear resets this to true, and WillBeBack animates the nav back button only while it
    /// is true.
    /// </summary>
    private bool moveBackButton = true;

	private CompositeDisposable disposables = new CompositeDisposable();
	private ReactiveProperty<int> chargeClick = new ReactiveProperty<int>(0);
	private ReactiveProperty<int> chargeLevel = new ReactiveProperty<int>(0);
	private Color defaultMaxColor = new Color(168f / 255f, 168f / 255f, 168f / 255f);

	public override void pageSignature()
	{
		signature = PageSignature.EventAlbumPanel;
	}

	public override void Start()
	{
		base.Start();
		// Creates a separate object under the sound manager's SFX node, so this panel's effects
		// play through their own PlaySFX component.
		this.soundObject = new GameObject(this.name);
		this.soundObject.transform.parent = SoundManger.Instance.transform.Find("SFX");
		this.soundObject.transform.Reset();
		this.soundManager = this.soundObject.AddComponent<PlaySFX>();
	}

	private void OnDestroy()
	{
		// The instantiated Spine object is destroyed before its asset is unloaded for petId.
		if (this.spineGo)
		{
			DestroyImmediate(this.spineGo);
			this.spineGo = null;
		}

		AssetsManager.UnloadPetCGSpine(petId);
	}

	protected override IEnumerator loading()
	{
		// Order 7 keeps this panel above bgPanel, which gets order 6 or 0.
		GetComponent<UIPanel>().sortingOrder = 7;
		hadUpdate = false;

		middleUI.HideUI();
		bottomUI.HideUI();
        version2UI.SetActive(false);

		// A view left over from a different pet is unloaded and destroyed so it gets rebuilt. When
		// no view remains, godEntry is cleared so that didAppear runs the animated entry.
		if (petShowing != null && petShowing.petId != petId)
		{
			AssetsManager.UnloadPetCGSpine(petShowing.petId);
			Destroy(petShowing.gameObject);
			petShowing = null;
		}

		if (petShowing == null)
		{
			bottomUI.godId = string.Empty;

			godEntry= false;
			CreateAlbumPanel(petId);
		}

		// A fully opaque cover gives DetailEnter something to fade out.
		if (!godEntry)
		{
			cover.alpha = 1f;
		}

		GetComponent<UIPanel>().alpha = 1f;

		yield return null;
	}

    public override void didAppear()
    {
		base.didAppear();

		MainSceneController.Instance.blockBackButton = true;

        NutakuHelper.Instance.TurnKeepScreenOn(true);

        GetComponent<UIPanel>().sortingOrder = 7;

        // godEntry true means the entry has already run, so the UI is shown at once. Otherwise
        // DetailEnter fades the cover, slides the UI in and sets godEntry, so later appearances
        // skip the entry.
        if (godEntry)
        {
            bgPanel.sortingOrder = 6;

            SkipUI();
        }
        else
        {
            StartCoroutine(DetailEnter());
        }
		// CG items start the typed conversation. For version 3, or when no player exists, the
		// bottom UI and zoom button are hidden instead.
		if (albumType == EventAlbumBox.AlbumItemType.CG)
		{
            EventAlbumStoryPlayer player = GetComponent<EventAlbumStoryPlayer>();
            if (player != null && cgVersion!= 3)
            {
                player.Play();
            }
            else
            {
                bottomUI.gameObject.SetActive(false);
                zoomBtn.gameObject.SetActive(false);
            }
        }

    }

    public IEnumerator DetailEnter()
    {
        // isAnimation stays true through the 0.15 s cover fade and the 0.3 s slide in PlayUI,
        // which blocks showCardView and closeCardView during that time.
        isAnimation = true;

        godEntry = true;

        TweenAlpha.Begin(cover.gameObject, 0.15f, (float)(0.0));

        yield return StartCoroutine(PlayUI());
    }

    private void CreateAlbumPanel(string petID)
    {
		// Spine items hide the background, the bottom UI and the middle UI's Left child, then
		// instantiate the pet's CG Spine prefab under this panel.
		if (albumType == EventAlbumBox.AlbumItemType.Spine)
		{
            bgPanel.gameObject.SetActive(false);
            bottomUI.gameObject.SetActive(false);

            Transform left = middleUI.transform.Find("Left");
            left.gameObject.SetActive(false);

            var petCGSkeltonData = AssetsManager.LoadPetCGSpine(petID, cgId);

            if(petCGSkeltonData !=null)
            {
                this.spineGo = Instantiate(petCGSkeltonData, transform) as GameObject;

                SkeletonAnimation skeletonAnimationController = spineGo.GetComponentInChildren<SkeletonAnimation>();
                petCG = skeletonAnimationController;
                if (skeletonAnimationController)
                {
                    // A Spine event named PlaySound carries a sound name in its string. Leading
                    // and trailing CR and LF are trimmed and the name is played from /sfx/; for
                    // example "voice01\r\n" plays "/sfx/voice01". The returned source is kept so
                    // didDisappear can stop it.
                    skeletonAnimationController.state.Event += (Spine.AnimationState s, int t, Spine.Event e) =>
                    {
                        if (e.Data.Name == "PlaySound" && !string.IsNullOrEmpty(e.String))
                        {
                            string sfxName = e.String.Trim(new char[] { '\r', '\n' });
                            string sfxPath = "/sfx/" + sfxName;

                            currentAudioSource = soundManager.SFX(sfxPath);
                        }
                    };

					// Version 1 plays "Play" once on track 0, and the End handler shows the replay
					// button. Version 2 hides the middle UI, shows the speed controls and loops
					// "CG_normal".
					if (cgVersion == 1)
                    {
                        version2UI.SetActive(false);
                        petTrack = skeletonAnimationController.state.SetAnimation(0, "Play", false);

                        skeletonAnimationController.state.End += AnimationEndOpenRePlayBtn;
                    }
                    else if (cgVersion == 2)
                    {
                        middleUI.gameObject.SetActive(false);
                        version2UI.SetActive(true);
                        petTrack = skeletonAnimationController.state.SetAnimation(0, "CG_normal", true);
                    }
                }
            }

            // Order 6 places the Spine content's background just under this panel.
            bgPanel.sortingOrder = 6;
        }
		else if (albumType == EventAlbumBox.AlbumItemType.CG)
		{
            bgPanel.gameObject.SetActive(true);

            bgPanel.sortingOrder = 0;

            // If cgId does not parse, TryParse sets index to 0, not 1. For pet "12" and cgId "3",
            // the path is /pet_event/CG/Pet12/12_Event_CG3.png.
            int index = 1;
            int.TryParse(cgId, out index);

            string cgPath = string.Format("/pet_event/CG/Pet{0}/{1}_Event_CG{2}.{3}", petId, petId, index, "png");

            imageFromFile.LoadTex(cgPath);

            // The player only loads the conversation here; didAppear starts it later.
            EventAlbumStoryPlayer player = GetComponent<EventAlbumStoryPlayer>(); 
            if (player != null)
            {
                player.LoadPetCgConversation(petID, cgId);
            }
        }
    }

    /// <summary>
    /// Slides in only the UI halves that are active. showCardView is called while isAnimation is
    /// true, so its guard makes it return without entering full view. isAnimation clears after 0.3
    /// s.
    /// </summary>
    public IEnumerator PlayUI()
    {
        isAnimation = true;

        if (bottomUI.isActiveAndEnabled)
        {
            bottomUI.SlideIn();
        }

        if (middleUI.isActiveAndEnabled)
        {
            middleUI.SlideIn();
        }
        showCardView(true);

        yield return new WaitForSeconds(0.3f);

		
        isAnimation = false;
	}

    /// <summary>
    /// Instant counterpart of DetailEnter and PlayUI, with no tween and no wait.
    /// </summary>
    public void SkipUI()
    {
        cover.alpha = 0f;
        if(bottomUI.isActiveAndEnabled)
        bottomUI.ShowUI();
        if (middleUI.isActiveAndEnabled)
            middleUI.ShowUI();
		
        isAnimation = false;
    }

    protected void onAnimationEnd()
    {
        closeCardView(true);
    }

    /// <summary>
    /// The cover keeps its current alpha but turns black. Only the first cgSettingList entry is
    /// searched for cgVersion, whereas EventAlbumStoryPlayer searches all entries.
    /// </summary>
    public void importData(string petId, string cgId,EventAlbumBox.AlbumItemType albumItemType)
    { 
        this.petId = petId;
        this.cgId = cgId;
        this.albumType = albumItemType;
        cover.color = new Color(0f, 0f, 0f, cover.alpha);

        PetConfigData petConfigData = PetConfigManager.instance.GetPetConfigData(petId);
        if (petConfigData != null && petConfigData.cgSettingList.Count > 0)
        {
            foreach (PetCgInfo item in petConfigData.cgSettingList.First().cgInfoList)
            {
                if (item.cg_id == cgId)
                {
                    cgVersion = item.version;
                    break;
                }

            }
        }
    }

    /// <summary>
    /// Runs only when no transition is active and full view is not already on. It switches the nav
    /// bar to full-screen mode and routes the back button to closeCardView.
    /// </summary>
    public void showCardView(bool skipAnimation = false, bool systemCall = false)
    {
        if (!isAnimation && !isFullView)
        {
            isFullView = true;
            cardViewBack.SetActive(true);

            //change nav top bar
            NavBar nav = NavBar.Instance;
            nav.SetUIMode(NavBar.NavBarMode._6FullScreen, !skipAnimation);

            // Always passes false for skipAnimation, so the skipAnimation parameter only controls
            // the nav bar mode animation.
            StartCoroutine(cardViewLayoutAnimations(false, systemCall));

            backButtonHandler = () => closeCardView();
        }
    }

    /// <summary>
    /// Leaves full view, resets the nav bar mode, replays the entry through DetailEnter and removes
    /// the back button override. It does nothing while isAnimation is true.
    /// </summary>
    public void closeCardView(bool systemCall = false)
    {
        if (!isAnimation && isFullView)
        {
            isFullView = false;
            cardViewBack.SetActive(false);
            //change top bar
            NavBar.Instance.UIMode = NavBar.NavBarMode._6FullScreen;
            StartCoroutine(DetailEnter());

            backButtonHandler = null;
        }
    }

    /// <summary>
    /// A background tap makes the story player show the current line in full, or end its hold
    /// early.
    /// </summary>
    public void OnBackgroundClick()
    {
        EventAlbumStoryPlayer player = GetComponent<EventAlbumStoryPlayer>();
        if (player != null)
        {
            player.OnPress();
        }
    }

    /// <summary>
    /// Hides the nav bars, slides out the middle UI (and the bottom UI unless this is a system
    /// call), then waits 0.3 s. Its closeCardView calls run while isAnimation is still true, so the
    /// guard skips them and full view stays on until closeCardView is called again, for example
    /// from the back button.
    /// </summary>
    protected IEnumerator cardViewLayoutAnimations(bool skipAnimation = false, bool systemCall = false)
    {
        isAnimation = true;
        NavBar nav = NavBar.Instance;

        nav.navTopBar.Visible(false, !skipAnimation);
        nav.navTitleBar.Visible(false, !skipAnimation);
        nav.navBackButton.Visible(false, !skipAnimation);

        if (skipAnimation)
        {
            closeCardView(true);
            isAnimation = false;
            yield break;
        }
        if (!systemCall)
        {
            bottomUI.SlideOut();
        }

        middleUI.SlideOut();


        yield return new WaitForSeconds(.3f);
        closeCardView(true);
        isAnimation = false;

        yield break;
    }

    protected void onPetAnimationFinish(Pet sender, Spine.Event spineEvent)
    {
        // Marks the entry as done once the pet's Spine fires EntryEnd.
        if (spineEvent.Data.Name == "EntryEnd")
        {
            godEntry = true;
        }
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        // Stops both the conversation and the dialog player, and resets the full-view and
        // back-button flags, so the next appearance starts clean.
        base.willDisappear(isPageIn, nextPage);
        EventAlbumStoryPlayer player = GetComponent<EventAlbumStoryPlayer>();
        if (player != null)
        {
            player.Stop();
        }

        moveBackButton = true;

        isFullView = false;

        if (bossAnimation != null)
        {
            bossAnimation.skeleton.Reset();
        }

        EpisodeDialogPlayer conversation = GetComponent<EpisodeDialogPlayer>();

        if (conversation != null)
        {
            conversation.Stop();
		}
	}

    public override void didDisappear()
    {
        base.didDisappear();
        // Releases the back button block and the keep-screen-on request taken in didAppear,
        // freezes the companion animation, and stops the last PlaySound effect.
        MainSceneController.Instance.blockBackButton = false;
        NutakuHelper.Instance.TurnKeepScreenOn(false);

        if (bossAnimation != null)
        {

            bossAnimation.PlaybackSpeed = 0f;
        }

        if (currentAudioSource != null)
        {
            soundManager.StopSFX(currentAudioSource);
            currentAudioSource = null;
        }
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        if (moveBackButton)
        {
            StartCoroutine(NavBar.Instance.navBackButton.MoveVertical());
        }
    }

    /// <summary>
    /// When locked, disables the button and shows its epLock child; when unlocked, does the
    /// reverse. Either part is skipped if its component or child is missing.
    /// </summary>
    private void SetButtonLock(CompanionEpisodeButton btn, bool isLocked)
    {
        UIButton button = btn.GetComponent<UIButton>();
        if (button != null)
        {
            button.isEnabled = !isLocked;
        }

        Transform lockIcon = btn.gameObject.transform.Find("epLock");
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(isLocked);
        }
    }

    public void OnClick_Close()
    {
        // Stops the shared SFX source and clears the subscriptions before asking the page manager
        // to go back.
        if (SoundManger.Instance != null && SoundManger.Instance._sfxAudioSource != null)
        {
            SoundManger.Instance._sfxAudioSource.Stop();
        }

        disposables.Clear();

        PagesManager pageManager = MainGameController.RunningGame.pageManager;
        pageManager.OnBackButtonTapped();
    }

    public void OnClick_Zoom()
    {
        OnClick_CardView();
    }

    public void OnClick_CardView()
    {
        // The zoom and card view buttons both end here. skipAnimation true only turns off the nav
        // bar mode animation.
        showCardView(true, false);
    }

    /// <summary>
    /// Subscribed to every End event of the Spine state in version 1. It is skipped if the replay
    /// button's object is marked static; otherwise the button is shown and its tween replayed from
    /// the start.
    /// </summary>
    public void AnimationEndOpenRePlayBtn(Spine.AnimationState state, int trackIndex)
    {
        if (!replayBtnTP.gameObject.isStatic)
        {
            replayBtnTP.gameObject.SetActive(true);
            replayBtnTP.ResetToBeginning();
            replayBtnTP.PlayForward();
        }
    }

    /// <summary>
    /// Restarts "Play" on track 0 and hides the replay button. playingSoundName is a public field
    /// that stays empty unless it is set from outside.
    /// </summary>
    public void OnClickReplay()
    {
        petTrack = petCG.state.SetAnimation(0, "Play", false);
        replayBtnTP.gameObject.SetActive(false);
        soundManager.SFX(playingSoundName);
    }

    /// <summary>
    /// The handler is added to the current track's Complete event, so the new looping animation
    /// starts at the next loop boundary rather than cutting the current one short. Finished also
    /// goes to Fast.
    /// </summary>
    public void OnClickSwitchSpeedBtn()
    {
        if (cgVersion == 2 && petTrack != null)
        {
            if (animationState == AnimationState.Normal || animationState == AnimationState.Finished)
            {
                switchSpeedBtn.normalSprite = "Common Button_play";
                animationState = AnimationState.Fast;
                petTrack.Complete += (Spine.AnimationState state, int trackIndex, int loopCount) =>
                {
                    petTrack = petCG.state.SetAnimation(0, "CG_fast", true);
                };
            }
            else if (animationState == AnimationState.Fast)
            {
                switchSpeedBtn.normalSprite = "Common Button_speedplay";
                animationState = AnimationState.Normal;
                petTrack.Complete += (Spine.AnimationState state, int trackIndex, int loopCount) =>
                {
                    petTrack = petCG.state.SetAnimation(0, "CG_normal", true);
                };
            }
        }
    }

    /// <summary>
    /// Disables both buttons and lets the current loop finish. It then plays "CG_finishing" once,
    /// and on its completion loops "CG_finished", sets Finished and re-enables the buttons. Presses
    /// during Finishing are ignored.
    /// </summary>
    public void OnClickFinishBtn()
    {
        if (cgVersion == 2 && petTrack != null && animationState != AnimationState.Finishing)
        {
            switchSpeedBtn.normalSprite = "Common Button_speedplay";
            switchSpeedBtn.isEnabled = false;
            finishBtn.isEnabled = false;
            animationState = AnimationState.Finishing;
            petTrack.Complete += (Spine.AnimationState state, int trackIndex, int loopCount) =>
            {
                petTrack = petCG.state.SetAnimation(0, "CG_finishing", false);
                petTrack.Complete += (Spine.AnimationState state2, int trackIndex2, int loopCount2) =>
                {
                    animationState = AnimationState.Finished;
                    petTrack = petCG.state.SetAnimation(0, "CG_finished", true);
                    switchSpeedBtn.isEnabled = true;
                    finishBtn.isEnabled = true;
                };
            };
        }
    }
}
