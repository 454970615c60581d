/*
 * Drives a popup for levelling up one pet: the player picks a target level, sees the coin cost and
 * the projected ATK, HP and recovery stats, then confirms, which sends the level-up request to the
 * server. setUpTargetPetInfo must run first, because it stores the pet data that every other
 * method reads. After that, the add and reduce buttons move targetLevel by tap or by repeated
 * steps while held, and each step runs updataInfo to recompute cost, stats and whether confirming
 * is allowed. A successful response goes through handlePetLevelUp, which refreshes the page, plays
 * an effect and, during the tutorial, leads the player to the close button.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class LevelUpPageController_v2 : PopupPageContainer
{
    //
    //				UI Setting
    //
	#region ui_settings

	[SerializeField]
	protected PetIconController_v2 targetPet;
	/// <summary>
	/// Set by setUpTargetPetInfo and read by every calculation below, so it is null until that
	/// method has run.
	/// </summary>
	protected GameEngine_Pet.PetSerializedData_v2 petData;
	[SerializeField]	protected LevelUpAbilityBar ATKBar;
	[SerializeField]	protected LevelUpAbilityBar HPBar;
	[SerializeField]	protected LevelUpAbilityBar RHPBar;
	[SerializeField]	protected UILabel lb_cost;
	[SerializeField]	protected UILabel lb_level;
	[SerializeField]	protected UILabel lb_AddLevel;
	[SerializeField]	private UISprite btn_add;
	[SerializeField]	private UISprite btn_reduce;
	[SerializeField]	private UISprite btn_close;
	[SerializeField]	private UISprite btn_confirm;
	[SerializeField]	private UIWidget levelupBlocker;
	[SerializeField]	private GameObject levelControl;
	[SerializeField]	private UILabel lb_levelupBlobkMsg;
	public UILabel cointLabel;
	public UILabel accRankMax;
	public UIWidget petAbilityContainer;

	/// <summary>
	/// Receives the pet's JSON from the server response and true once a level-up has been applied.
	/// </summary>
	public delegate void ClosePetLevelUpPageDelegate(JSONNode petNode, bool hadUpdate);
	public ClosePetLevelUpPageDelegate onLevelUpFinished;

	public PetDetailPage_v2 parent;
	public TweenAlpha popAlpha;
	public TweenScale popScale;
	
	#endregion

    //
    //			Internal Function
    //
	#region internal_data_stuffs
    // ======== Init Data ========
    private string petDataFormat_level = "[{0}]{1}[-]/{2}";
    private string petDataFormat_add = "+{0}";
    private int timesOfLvUp = -1;

    // ======== Runtime Usage ========
    private int lvUpCost = 0;
    private long finalTotalExp = 0;
    private int totalFeedExp = 0;
    private int resultATK = 0;
    private int resultHP = 0;
    private int resultRHP = 0;
	private bool targetPetAnimateFlag;
	private GameObject _lvUpObj;
	private TweenScale _tweenScale;
    #endregion

    //
    //			External Function
    //
	#region extern_data_setting

	public void OnClick_Show()
    {
        this.gameObject.SetActive(true);
		// Raises this popup's render order to 100 so it draws above the page behind it.
		Utility.ResetRenderOrder(this.gameObject, 100, true);

        StartCoroutine(PopupOpen());
    }

	public IEnumerator PopupOpen()
    {
        popScale.PlayForward();
        popAlpha.PlayForward();
        yield return new WaitForSeconds(0.15f);
    }

	public void OnClick_Hide()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);

        StartCoroutine(PopupClose());
    }

	/// <summary>
	/// Plays the open tweens backwards, then waits the same 0.15 seconds as PopupOpen before
	/// deactivating the object, so the fade-out can finish first.
	/// </summary>
	public IEnumerator PopupClose()
    {
        popScale.PlayReverse();
        popAlpha.PlayReverse();
        yield return new WaitForSeconds(0.15f);
        gameObject.SetActive(false);
    }

	protected GameObject _fingerObj;

	/// <summary>
	/// Level the player is choosing; the step methods keep it between petData.currentLv and
	/// petData.maxLv.
	/// </summary>
	protected int targetLevel;
	/// <summary>
	/// Coins needed to reach targetLevel, recomputed by updataInfo and posted by btnConfirmClicked.
	/// </summary>
	protected long cost;

	/// <summary>
	/// Direction of a held button: 1 while add is held, -1 while reduce is held, 0 when neither is.
	/// </summary>
	protected int onPressFlag = 0;
	protected float onPressTimer = 0;
	/// <summary>
	/// Starting interval in seconds between repeated steps; Update shortens it as a hold goes on,
	/// and resetOnPress restores it.
	/// </summary>
	protected float onPressTimerLimit = 0.3333f;

	/// <summary>
	/// Signed count of steps taken during the current hold, which sets how fast the steps repeat.
	/// </summary>
	protected int onPressLevelCount = 0;

	/// <summary>
	/// Cleared by updataInfo when the target is not above the current level or the player lacks the
	/// coins; btnConfirmClicked refuses while it is false.
	/// </summary>
	bool canLevelUp = true;

	/// <summary>
	/// Steps targetLevel once per interval while a level button is held, so the level keeps
	/// changing without repeated taps.
	/// </summary>
	protected override void Update()
	{
		if(onPressFlag != 0)
		{
			onPressTimer += Time.deltaTime;
			if(onPressTimer >= onPressTimerLimit)
			{
				bool playSound = true;

				onPressTimer = 0;
				// The interval shrinks before the count is incremented, so the new pace starts on
				// the following step. Traced: steps 1 to 4 come 0.3333 s apart, the 4th sees a
				// count of 3 and sets 0.2 s, and later counts above 8, 20 and 40 bring it down to
				// 0.1, 0.05 and 0.025 s.
				if(Math.Abs(onPressLevelCount) > 2)
				{
					onPressTimerLimit = 0.2f;
				}
				if(Math.Abs(onPressLevelCount) > 8)
				{
					onPressTimerLimit = 0.1f;
				}
				if(Math.Abs(onPressLevelCount) > 20)
				{
					onPressTimerLimit = 0.05f;
				}
				if(Math.Abs(onPressLevelCount) > 40)
				{
					onPressTimerLimit = 0.025f;
				}

				onPressLevelCount += onPressFlag;
				targetLevel += onPressFlag;
				// When a step would leave the allowed range, the level is clamped, the hold ends
				// and the blocked sound plays instead of the value-change sound.
				if(targetLevel > petData.maxLv)
				{
					targetLevel = petData.maxLv;
					resetOnPress();
					playSound = false;
				}
				if(targetLevel < petData.currentLv)
				{
					targetLevel = petData.currentLv;
					resetOnPress();
					playSound = false;
				}

				SoundManger.PlaySound(
					playSound ? 
					SoundManger.SoundEffectType.btn_valueChange : 
					SoundManger.SoundEffectType.btn_blocked
					);

				updataInfo();
				tutorialCheck();
			}
		}
	}

	/// <summary>
	/// During the pet level-up tutorial step, points the forced finger at confirm once targetLevel
	/// reaches the tutorial threshold, and otherwise at the add button, leaving the level controls
	/// usable.
	/// </summary>
	public void tutorialCheck()
	{
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetLevelUp)
		{
			List<GameObject> ignoreList = new List<GameObject>();
			ignoreList.Add(levelControl);

			if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetLevelUp && 
			   targetLevel >= ETutorial.TUTORIAL_LEVEL_UP_THREASHOLD)
			{
				// Stops any hold so that it cannot push the level further while the finger moves
				// to confirm.
				resetOnPress();
				PagesManager pageMgr = MainGameController.RunningGame.pageManager;
				pageMgr.TutorialControl.ShowFingerOnTarget(btn_confirm.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, new EventDelegate.Callback(()=>
				{
					pageMgr.TutorialControl.Hide();
				}), false, ignoreList);
			}
			else
			{
				PagesManager pageMgr = MainGameController.RunningGame.pageManager;
				pageMgr.TutorialControl.ShowFingerOnTarget(btn_add.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null, false, ignoreList);
			}
		}
	}

	private void resetTargetPetInfo()
	{
		lb_level.text = "-";
		lb_AddLevel.text = string.Empty;
		lb_cost.text = "0";
		ATKBar.resetAbilityBar();
		HPBar.resetAbilityBar();
		RHPBar.resetAbilityBar();
	}

	/// <summary>
	/// Shows the player's coins, clears the labels, stores the pet, sets the bars' current values
	/// against their global limits, and then resets targetLevel to the pet's current level before
	/// recomputing the display.
	/// </summary>
	public void setUpTargetPetInfo(GameEngine_Pet.PetSerializedData_v2 petdata)
	{
		cointLabel.text = MainGameController.RunningGame.playerInfo.CoinsAmount.ToString();
		resetTargetPetInfo();
		petData = petdata;
		
		// The icon is created only once, under the ability container, and reused on later calls.
		if(targetPet == null)
		{
			targetPet = ((GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"))).GetComponent<PetIconController_v2>();
			targetPet.transform.parent = petAbilityContainer.transform;
			targetPet.transform.localPosition = new Vector3(0, 35, 0);
			targetPet.transform.localScale = Vector3.one;
		}
		targetPet.setupIcon(petdata, PetIconController_v2.Mode.PetDetailIcon, false);
		// Uses the same depth as the recovery bar's widget so the icon draws in that layer.
		targetPet.setDepth(RHPBar.GetComponent<UIWidget>().depth);

		lb_level.text = string.Format(petDataFormat_level, EColor.LEVEL_GREEN, petdata.LvDisplayString, petdata.maxLv);

		this.ATKBar.AbilityLimit = ServerSettingManager.Instance.Pet_Global_ATK__limit;
		this.ATKBar.CurrentAbility = (int)petData.Attack;

		this.HPBar.AbilityLimit = ServerSettingManager.Instance.Pet_Global_HP__limit;
		this.HPBar.CurrentAbility = (int)petData.CurrentHP;

		this.RHPBar.AbilityLimit = ServerSettingManager.Instance.Pet_Global_RHP__limit;
		this.RHPBar.CurrentAbility = (int)petData.RecoveryHP;

		this.targetLevel = petdata.currentLv;
		this.updataInfo();
		this.updateBlock();
	}
	/// <summary>
	/// Interpolates from baseValue at level 1 to maxValue at levelLimit along a power curve, which
	/// needs levelLimit above 1. Example: base 100, max 1100, limit 11, level 6 and growth 2 give
	/// (5/10)^2 = 0.25, so the result is 100 + 1000 * 0.25 = 350.
	/// </summary>
	private int calFinalPetValueByLevel(int targetLevel, int levelLimit, float baseValue, float maxValue, float growth_parameter)
	{
		return (int)Math.Round( baseValue + (maxValue - baseValue) * Math.Pow( 1.0f * (targetLevel - 1) / (levelLimit - 1), growth_parameter));
	}

	public void btnConfirmClicked()
	{
		PlayerData playerData = MainGameController.RunningGame.playerInfo;

		// Confirming also requires that the pet is still in the player's pet list; otherwise only
		// the blocked sound plays.
		if(canLevelUp && playerData.PetList.ContainsKey(petData.SerialId))
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		}
		else
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			return;
		}

		// The back button stays disabled until the request fails, or until handlePetLevelUp
		// finishes its normal path or its tutorial path.
		MainGameController.RunningGame.pageManager.disableBackButton = true;

		// The list entry is fetched before the request so that both success callbacks update the
		// entry the player data holds.
		GameEngine_Pet.PetSerializedData_v2 pet = playerData.PetList[petData.SerialId];
		long finalTotalExp = petData.calTotalExpToLevel(this.targetLevel);
		// Experience to add is the total needed for the target level minus what the pet already
		// has.
		long feedExp = finalTotalExp - petData.EXP;

		Hashtable postVars = new Hashtable();
		postVars.Add("coins_used", cost);
		postVars.Add("pet_serial_id", petData.SerialId);
		postVars.Add("total_exp", finalTotalExp);
		postVars.Add("exp_add", feedExp);
		postVars.Add("target_level", targetLevel);
		postVars.Add("current_level", petData.currentLv);

		APIRequest req = new APIRequest(APIPath.PetLevelUp, NetworkHandler.HTTP_METHOD_POST, postVars);
		Utility.showLoadingIndicator(false);
		// The first callback reads the pet from "target_pet" and the third from "pet_serial"; both
		// lead to handlePetLevelUp. The failure callback only restores the back button and hides
		// the loading indicator.
		APIRequester.Instance.SendAPIRequestWithResponse(
			req, 
			(JSONNode responseJSONNode) => 
			{
				handlePetLevelUp(pet, responseJSONNode["target_pet"]);
			},
			(WWW www, APIError apiError) =>
			{
				MainGameController.RunningGame.pageManager.disableBackButton = false;
				Utility.Trace("[Level up fail]!!!!!");
				Utility.hideHalfLoadingIndicator();
			},
			(JSONNode updateObj) =>
			{
				handlePetLevelUp(pet, updateObj["pet_serial"]);
			});
	}

	public void handlePetLevelUp(GameEngine_Pet.PetSerializedData_v2 pet, JSONNode updateObj)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_levelUp);

		// The server data is applied only when present; the page is refreshed from the pet either
		// way.
		if(updateObj != null) 
			pet.setupData(updateObj);
		setUpTargetPetInfo(pet);


		if (onLevelUpFinished != null)
			onLevelUpFinished(updateObj, true);

		// The level-up effect is parented to the pet icon and drawn at render order 211, above the
		// popup's 100.
		var lvUpObj = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
		lvUpObj.transform.parent = targetPet.gameObject.transform;
		lvUpObj.transform.localScale = new Vector3(1.7f, 1.7f, 1.1f);
		lvUpObj.transform.localPosition = Vector3.zero; 
		
		Utility.ResetRenderOrder(lvUpObj, 211, true);
		
		var anim = lvUpObj.GetComponentInChildren<SkeletonAnimation>();
		// The effect object is given a 4-second destroy timer only when it contains a
		// SkeletonAnimation.
		if(anim != null)
		{
			anim.state.SetAnimation(0, "play", false);
			GameObject.Destroy(lvUpObj, 4.0f); 
		}


		// In the tutorial, the step is recorded as done; then two guide texts show in turn, and
		// finally a finger forces a tap on close, which restores the back button and refreshes the
		// parent page.
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetLevelUp)
		{
			Utility.showLoadingIndicator(false);
			PagesManager pageMgr = MainGameController.RunningGame.pageManager;
			TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PetLevelUp, true.ToString(), (bool success) => 
			{
				Utility.hideHalfLoadingIndicator();
                pageMgr.TutorialControl.Hide();
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_5.05.0"), GuideDialogPosition.Bottom, () =>
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_5.05.1"), GuideDialogPosition.Bottom, () =>
                    {
                        GuideDialog.DismissGuideText();
                        pageMgr.TutorialControl.ShowFingerOnTarget(btn_close.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, new EventDelegate.Callback(()=>
				        {
					        pageMgr.TutorialControl.Hide();
                            MainGameController.RunningGame.pageManager.disableBackButton = false;

					        parent.setupPetData(true);
				        }), false, null);
                    });
                });
			});
		}
		else
		{
			MainGameController.RunningGame.pageManager.disableBackButton = false;
			parent.setupPetData(true);
			Utility.hideHalfLoadingIndicator();
		}

        // Runs after both branches, whatever the tutorial state.
        PlayerData.UploadPvpDefKizuna();
	}

    /// <summary>
    /// A single tap moves one level within the allowed range; updataInfo runs even when the move is
    /// refused, so the display always matches.
    /// </summary>
    public void targetLevelBtnClicked(UISprite sender)
    {
        if (sender == btn_add)
        {
            if (this.targetLevel + 1 <= petData.maxLv)
            {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
				++this.targetLevel;
				tutorialCheck();
            }
        }
        else if (sender == btn_reduce)
        {
            if (this.targetLevel - 1 >= petData.currentLv)
            {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);

				--this.targetLevel;
            }
        }
        updataInfo();
    }

	/// <summary>
	/// Covers the level controls with a message when the pet is already at the global level limit,
	/// or failing that, at its own maximum level.
	/// </summary>
	protected void updateBlock()
	{
		bool showRequire = false;
		string showString = string.Empty;

		if(petData.currentLv >= ServerSettingManager.Instance.pet_level_limit)
		{
			showRequire = true;
			showString = Localization.Get("pet_levelmax");
		}
		else if(petData.currentLv >= petData.maxLv)
		{
			showRequire = true;
			showString = Localization.Get("pet_levelmax_alert");
		}

		if(showRequire)
		{
			levelupBlocker.gameObject.SetActive(true);
			lb_levelupBlobkMsg.text = showString;
		}
		else
		{
			levelupBlocker.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Recomputes the cost, the colour-tagged level label, the projected stats and the confirm
    /// button state for targetLevel.
    /// </summary>
    protected void updataInfo()
    {
		canLevelUp = true;
		if(petData.currentLv > petData.maxLv)
		{
			canLevelUp = false;
		}
		if(targetLevel <= petData.currentLv)
		{
			canLevelUp = false;
		}
        int levelToAdd = targetLevel - petData.currentLv;
        int levelToMax = petData.maxLv - targetLevel;

        string levelTextColor = targetLevel > petData.currentLv ? EColor.GOLD : EColor.WHITE;

		this.lb_AddLevel.text = targetLevel > petData.currentLv ? "+" + (targetLevel - petData.currentLv).ToString() : "";


        this.lb_level.text = string.Format(this.petDataFormat_level, levelTextColor, targetLevel, petData.maxLv);

		long cost = 0;
		if(targetLevel > petData.currentLv)
		{
			// Coins equal the experience still needed. Example: with EXP 500 and 1200 needed for
			// the target, the cost is 700; if the player has 600 coins, the cost shows red and
			// confirm is greyed out.
			cost = petData.calTotalExpToLevel(targetLevel) - petData.EXP;
		}
		this.cost = cost;

		string costText = EColor.WHITE;

		if(MainGameController.RunningGame.playerInfo.CoinsAmount < this.cost)
		{
			costText = EColor.RED;
			canLevelUp = false;

			this.lb_cost.color = Color.white;
		}
		else
		{
			this.lb_cost.color = Converter.hexToColor(EColor.REGULAR_TEXT_BLACK);
		}

		this.lb_cost.text = "[" + costText + "]" + this.cost + "[-]";
		
		int pet_atk = this.calFinalPetValueByLevel(targetLevel, ServerSettingManager.Instance.pet_level_limit, petData.base_atk, petData.max_atk, petData.ATK_growth);
		int pet_hp = this.calFinalPetValueByLevel(targetLevel, ServerSettingManager.Instance.pet_level_limit, petData.base_hp, petData.max_hp, petData.HP_growth);
		int pet_rhp = this.calFinalPetValueByLevel(targetLevel, ServerSettingManager.Instance.pet_level_limit, petData.base_rhp, petData.max_rhp, petData.RHP_growth);

		// Multiplier of 1 plus the quality bonus and the star bonus, applied last to each stat.
		float qualityPercentage = (1.0f + petData.QualityData.AbilityAddition + ServerSettingManager.Instance.PetStarDataDict[petData.starData.ID].AbilityAddition);

		int AbilityAddValue = 0;
		int[] AbilityAdds = ServerSetingDefaultValue.PetQualityExtraValueMapping[petData.rarity];

		// Adds the rarity table entries for indices 0 through the quality Id inclusive. Example:
		// Id 2 with entries 10, 20, 30, 40 sums to 60.
		for(int i = 0; i < AbilityAdds.Length; ++i)
		{
			if(petData.QualityData.Id >= i)
				AbilityAddValue += AbilityAdds[i];
		}

		// The first clan's ID chooses how the bonus is split; a pet with no clan gets equal
		// thirds.
		Vector3 abilityProportion = (petData.ClanList.Count > 0 ? ServerSetingDefaultValue.PetQualityExtraValueProportionMapping[petData.ClanList[0].ID] : Vector3.one);
		float total = abilityProportion.x + abilityProportion.y + abilityProportion.z;

		// The y share goes to ATK, x to HP and z to recovery. Example: ATK 350 plus 60 * 1/3 =
		// 370, and with a multiplier of 1.1 the floor gives 407.
		resultATK = (int) Math.Floor((pet_atk + AbilityAddValue * abilityProportion.y / total) * qualityPercentage);
		resultHP  = (int) Math.Floor((pet_hp  + AbilityAddValue * abilityProportion.x / total) * qualityPercentage);
		resultRHP = (int) Math.Floor((pet_rhp + AbilityAddValue * abilityProportion.z / total) * qualityPercentage);

        this.ATKBar.NewAbility = resultATK;
        this.HPBar.NewAbility = resultHP;
        this.RHPBar.NewAbility = resultRHP;

		if(canLevelUp)
			btn_confirm.color = Color.white;
		else
			btn_confirm.color = Color.grey;
    }

    /// <summary>
    /// Starts a hold only if one more step is possible. Switching direction resets the counters
    /// first, so acceleration from the earlier hold does not carry over.
    /// </summary>
    public void onPressedTargetLvButton(UISprite sender)
    {
		if(sender == btn_add)
		{
			if(this.targetLevel + 1 <= petData.maxLv)
			{
				if(onPressFlag == -1)
				{
					this.resetOnPress();
				}
				onPressFlag = 1;
			}
		}
		else if(sender == btn_reduce)
		{
			if(this.targetLevel - 1 >= petData.currentLv)
			{
				if(onPressFlag == 1)
				{
					this.resetOnPress();
				}
				onPressFlag = -1;
			}
		}
    }
	public void onReleaseTargetLvButton(UISprite sender)
	{
		this.resetOnPress();
	}
	/// <summary>
	/// Ends any hold and restores the starting pace; it is called on release, on clamping and by
	/// the tutorial.
	/// </summary>
	protected void resetOnPress()
	{
		this.onPressFlag = 0;
		this.onPressTimer = 0;
		this.onPressLevelCount = 0;
		this.onPressTimerLimit = 0.3333f;
	}

	#endregion
}
