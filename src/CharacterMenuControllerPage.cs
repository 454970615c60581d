/*
 * Acts as the character hub page, pushing the team editor, the god list, the summoned and
 * non-summoned pet lists and the spirit shop as new layers on the page manager's navigation stack.
 * willAppear resets per-visit state, refreshes the god and pet prompts and calls
 * CheckShopExchange, whose flags decide whether the shop prompt shows; the pet flag is later
 * passed to the spirit shop page. didAppear and BackFromPagesBackButton both place the tutorial
 * finger for the current tutorial step. restorePageActionImplementation reopens a sub-page from
 * the game's pending restore action, and ends that action itself when there is nothing to reopen.
 */
using System;
using UnityEngine;
using GameEngine_Pet;
using System.Collections;
using System.Collections.Generic;

public class CharacterMenuControllerPage : PageControllerBase {

	/// <summary>
	/// Values for current; within this class only OnClick_Team assigns it, setting Team.
	/// </summary>
	public enum WhichShowing
	{
		Main,
		Team,
		God,
		Summon,
		NonSummon
	}

	public WhichShowing current;
	/// <summary>
	/// Its texture is loaded on every willAppear and unloaded in didDisappear.
	/// </summary>
	public ImageFromFile banner;
	
	[SerializeField]
	private CharacterMenuButton _teamBtn;
	[SerializeField]
	private CharacterMenuButton _godButton;
	[SerializeField]
	private CharacterMenuButton _summonedPet;
	[SerializeField]
	private CharacterMenuButton _nonSummonedPet;
    [SerializeField]
    private CharacterMenuButton _spiritShop;
    [SerializeField]
    private GameObject _tapFinger;

    public UI2DSprite characterPageBackground;
    public UI2DSprite characterFriendBackground;

    [Header("Prompts")]
    [SerializeField]
    protected PromptRoot godPromptRoot;
    [SerializeField]
    protected PromptRoot petPromptRoot;
    [SerializeField]
    protected Prompt shopPrompt;

    /// <summary>
    /// Cleared on each willAppear; while it is non-null, btn_clicked rejects the team button with a
    /// blocked sound and the blocker's tips.
    /// </summary>
    protected BlockSysGuide teamEditBlocker = null;

    /// <summary>
    /// Set by CheckShopExchange; hasExchangeGod is evaluated only when no pet qualified, so the two
    /// are never true together.
    /// </summary>
    private bool hasExchangePet = false;
    private bool hasExchangeGod = false;

	public override void pageSignature()
	{
		this.signature = PageSignature.PetMenuControllerPage;
	}

	void OnDestory()
	{
		Resources.UnloadUnusedAssets();
	}

    /// <summary>
    /// The left and sort buttons are hidden after the base setup has run, so this page shows
    /// neither.
    /// </summary>
    public override void TitleBarBeforeIn()
    {
        Title = Localization.Get("character");
        base.TitleBarBeforeIn();

        var navBar = NavBar.Instance.navTitleBar;
        navBar.leftBtn.button.gameObject.SetActive(false);
        navBar.sortBtn.button.gameObject.SetActive(false);
    }

    public override void WillBeBack()
    {
        godPromptRoot.checkPrompt(true);
        petPromptRoot.checkPrompt(true);
    }

    PagesManager tempNavPageController = null;
	/// <summary>
	/// Has no yield, so all setup below runs as soon as it is called, and only the base enumerator
	/// is handed back to the caller.
	/// </summary>
	public override IEnumerator willAppear()
    {
        // Resets the team button's tint and clears the edit blocker so nothing carries over from
        // an earlier visit.
        _teamBtn.GetComponent<UIButton>().defaultColor = Color.white;
        teamEditBlocker = null;

        godPromptRoot.checkPrompt(false);
        petPromptRoot.checkPrompt(false);

        CheckShopExchange();

		banner.LoadTex();

        // Looks up the sprite at the title/CHI path under each button; a missing one stays null
        // and is skipped below.
        UISprite[] labelList = new UISprite[5];
        labelList[0] = _teamBtn.transform.FindHiddenComponent<UISprite>(new string[] { "title", "CHI" });
        labelList[1] = _godButton.transform.FindHiddenComponent<UISprite>(new string[] { "title", "CHI" });
        labelList[2] = _summonedPet.transform.FindHiddenComponent<UISprite>(new string[] { "title", "CHI" });
        labelList[3] = _nonSummonedPet.transform.FindHiddenComponent<UISprite>(new string[] { "title", "CHI" });
        labelList[4] = _spiritShop.transform.FindHiddenComponent<UISprite>(new string[] { "title", "CHI" });

        bool need30pt = false;
        for (int i = 0; i < 4; i++)
        {
            if (labelList[i] != null)
            {
                labelList[i].UpgradeBundleAtlas();
                UISpriteData SpData = labelList[i].GetAtlasSprite();
                if (SpData != null)
                {
                    // Scales the sprite to a height of 36 and flags widths of 300 or more; a
                    // sprite 600 wide and 72 high gives round(0.5 x 600) = 300, which sets the
                    // flag.
                    need30pt |= Mathf.RoundToInt((36f / SpData.height) * SpData.width) >= 300;
                }
            }
        }

        return base.willAppear();
	}

	/// <summary>
	/// Sets the given height and derives the width from the atlas sprite's aspect ratio, freeing
	/// the aspect lock first so both sizes can be set; a 120x40 sprite at height 30 gets width
	/// round(30/40 x 120) = 90.
	/// </summary>
	public void LabelFixSize(UISprite ui, int height)
	{
		if (ui != null)
		{
			ui.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			UISpriteData SpData = ui.GetAtlasSprite();
			ui.height = height;
			ui.width = Mathf.RoundToInt(((float)ui.height / (float)SpData.height) * SpData.width);
			ui.SetDirty();
		}
	}
    public override void didAppear()
    {
        base.didAppear();

        CheckTutorialFinger();

		NavBar.Instance.navBackButton.Visible(false);
        NavBar.Instance.navChatButton.Visible(true);
    }

    /// <summary>
    /// Frees the banner texture before the base teardown; willAppear loads it again on the next
    /// visit.
    /// </summary>
    public override void didDisappear()
    {
        this.banner.Unload();
        base.didDisappear();
    }

    /// <summary>
    /// Re-runs the finger placement and the shop prompt check after a return through the pages back
    /// button.
    /// </summary>
    public void BackFromPagesBackButton()
    {
        CheckTutorialFinger();
        CheckShopExchange();
    }

    /// <summary>
    /// Points a forcing tutorial finger at the button that the current step needs; any step not
    /// listed gets no finger.
    /// </summary>
    private void CheckTutorialFinger()
    {
        var pmc = MainGameController.RunningGame.pageManager;
        
        TutorialStepID tutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        switch (tutorialStep)
        {
            case TutorialStepID.TeamUp:
            case TutorialStepID.TeamEdit:
                pmc.TutorialControl.ShowFingerOnTarget(_teamBtn.GetComponent<UIWidget>(),
                                                TutorialManager.TutorialMode.Forcibly,
                                                () =>
                                                {
                                                    TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.TeamEdit);
                                                });
                break;
            case TutorialStepID.GodPetSummon:
                pmc.TutorialControl.ShowFingerOnTarget(_godButton.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                break;
            case TutorialStepID.GodPetAddTeam:
                pmc.TutorialControl.ShowFingerOnTarget(_teamBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                break;
            case TutorialStepID.PetLevelUp:
                pmc.TutorialControl.ShowFingerOnTarget(_summonedPet.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                break;
            case TutorialStepID.PetStarUp:
                // Takes the summoned-pet button from the page held by
                // MainSceneController.Instance.pageTeam rather than from this instance.
                var summondBtn = MainSceneController.Instance.pageTeam.GetComponent<CharacterMenuControllerPage>()._summonedPet;
                pmc.TutorialControl.ShowFingerOnTarget(summondBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, ()=>{ });
                break;
        }
    }

    protected override void resizeContentPanel
		(RectOffset offsetZone, PageControllerBase.contentFitType fitType)
	{
		base.resizeContentPanel(offsetZone, fitType);
	}

	/// <summary>
	/// The two PetDetail ids open the summoned or non-summoned list, a god_id in Info opens the god
	/// list, and a pet_id opens the list that owns that pet. With null Info or an empty pet_id the
	/// restore is ended here; if Info has neither key, nothing happens.
	/// </summary>
	public override void restorePageActionImplementation()
	{
		var restorePageAction = MainGameController.RunningGame.RestorePageAction;
		var shouldEndProcess = false;
		if (restorePageAction.PageId == RestorePageId.PetDetail_Summoned)
		{
			OnClick_Summon();
		}
		else if (restorePageAction.PageId == RestorePageId.PetDetail_nonSummoned)
		{
			OnClick_NonSummon();
		}
		else
		{
			if (restorePageAction.Info != null)
			{
				if (restorePageAction.Info.ContainsKey("god_id"))
				{
					OnClick_God();
				}
				else if (restorePageAction.Info.ContainsKey("pet_id"))
				{
					// The as cast yields null for a non-string value, which is then handled like
					// an empty id.
					var pet_id = restorePageAction.Info["pet_id"] as string;
					if (String.IsNullOrEmpty(pet_id))
					{
						shouldEndProcess = true;
					}
					else
					{
						var playerData = MainGameController.RunningGame.playerInfo;
						var found = false;
						// A pet counts as summoned when any PetList entry carries this pet_id;
						// otherwise the non-summoned list opens.
						foreach (var pet in playerData.PetList)
						{
							if (pet.Value.pet_id == pet_id)
							{
								found = true;
								break;
							}
						}
						if (found) OnClick_Summon();
						else OnClick_NonSummon();
					}
				}
			}
			else
			{
				shouldEndProcess = true;
			}
		}
		if (shouldEndProcess) MainGameController.RunningGame.RestorePageActionEnd();
	}

	/// <summary>
	/// Returns the new instance so the caller can still configure it after it has been pushed.
	/// </summary>
	GameObject pushToNextPage(GameObject pagePerfab)
	{
		var nextPage = Instantiate(pagePerfab) as GameObject;

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage.GetComponent<PageControllerBase>(), this.gameObject.transform);

		return nextPage;
	}

	/// <summary>
	/// Runs in order: finger recycle, tutorial completion, blocker check, navigation. The team
	/// button opens the team editor; other buttons push their connectPagePrefab, after which the
	/// two pet buttons set the backpack's list-out mode (true for summoned, false for
	/// non-summoned).
	/// </summary>
	public void btn_clicked(CharacterMenuButton sender)
	{
        PagesManager.RecycleFinger();
        // A team-button tap while the TeamPetEdit tutorial is unfinished records that tutorial and
        // hides its overlay before the blocker check can return.
        if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType.TeamPetEdit)
            && sender == this._teamBtn)
        {
            MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(GameSystemBlocker.BlockedSystemType.TeamPetEdit);
            var pmc = MainGameController.RunningGame.pageManager;
            pmc.TutorialControl.Hide();
        }

        if (teamEditBlocker != null && sender == this._teamBtn)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            var tips = teamEditBlocker.Tips;
            PopupAlert.ShowAlertMessage(tips, 2, "eb3b1e", 10002);
            return;
        }

        if (sender == this._teamBtn)
        {
             SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
             TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.TeamEditor);
        }
        else if (sender.connectPagePrefab != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

            var go = pushToNextPage(sender.connectPagePrefab);

			if (sender == this._summonedPet)
			{

				CharacterBackpackPage cpp = go.GetComponent<CharacterBackpackPage>();

				cpp.setupPetListOutMode(true);
			}
			else if (sender == this._nonSummonedPet)
			{
				CharacterBackpackPage cpp = go.GetComponent<CharacterBackpackPage>();
				
				cpp.setupPetListOutMode(false);
			}
		}
	}

    /// <summary>
    /// Resets both flags, then stops at the first pet at or above the server's pet star limit that
    /// still has star souls; gods are checked against the god limit only when no pet matched. With
    /// a limit of 5, a pet at star 5 holding 3 star souls sets hasExchangePet and skips the god
    /// scan.
    /// </summary>
    private void CheckShopExchange()
    {
        hasExchangePet = false;
        hasExchangeGod = false;
        foreach (var pet in MainGameController.RunningGame.playerInfo.PetList)
        {
            if (pet.Value.starData.ID >= ServerSettingManager.Instance.pet_star_limit)
            {
                if (pet.Value.starSoul > 0)
                {
                    hasExchangePet = true;
                    shopPrompt.setupPromptType(PromptInspector.PromptType.Pet_CanQualityUp);
                    break;
                }
            }
        }

        if (!hasExchangePet)
        {
            foreach (var pet in MainGameController.RunningGame.playerInfo.GodPetList)
            {
                if (pet.Value.starData.Id >= ServerSettingManager.Instance.god_star_limit)
                {
                    if (pet.Value.starSoul > 0)
                    {
                        hasExchangeGod = true;
                        shopPrompt.setupPromptType(PromptInspector.PromptType.Pet_CanQualityUp);
                        break;
                    }
                }
            }

        }
        shopPrompt.gameObject.SetActive(hasExchangePet || hasExchangeGod);
    }


	//==============================================onClick================
	public void OnClick_Team()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.TeamEditor);
		current = WhichShowing.Team;
	}

	/// <summary>
	/// Reuses the god list object held by MainSceneController and switches it to the all-gods mode
	/// before pushing it.
	/// </summary>
	public void OnClick_God()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		var goList = MainSceneController.Instance.GetGodList();

		GodsPackPage cbp = goList.GetComponent<GodsPackPage>();
		cbp.Mode = CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack;

		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(cbp, this.transform);
	}

	/// <summary>
	/// Reuses the summoned list from MainSceneController and logs the view with the player's
	/// current pet count.
	/// </summary>
	public void OnClick_Summon()
    {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        var goList = MainSceneController.Instance.GetSummonList();

        CharacterBackpackPage cbp = goList.GetComponent<CharacterBackpackPage>();
        cbp.setupOnePetMode(false);

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(cbp, this.transform);
        UserActivityStream.Instance.ViewSummonedPetPage(MainGameController.RunningGame.playerInfo.PetList.Count);
    }

	public void OnClick_NonSummon()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        var goList = MainSceneController.Instance.GetNonSummonList();

        CharacterBackpackPage cbp = goList.GetComponent<CharacterBackpackPage>();
        cbp.setupPetListOutMode(false);

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(cbp, this.transform);
	}

    /// <summary>
    /// Loads and instantiates a fresh shop page on each call and passes hasExchangePet, which holds
    /// the result of the latest CheckShopExchange.
    /// </summary>
    public void OnClick_SpiritShop()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		var shopPagePrefab = Resources.Load("Prefabs/Pages UI/SpiritRecycle/SpiritRecyclePage") as GameObject;
		GameObject go = Instantiate(shopPagePrefab) as GameObject;
		var recyclePage = go.GetComponent<SpiritRecyclePage>();
		recyclePage.ShowPetListPrompt(hasExchangePet);
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(recyclePage, transform);
    }


}
