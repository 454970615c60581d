/*
 * Runs an event page where the player picks one of the signs in moraList, a server request settles
 * a single duel or a ten-round batch, and the page animates the result, makes the pet Spine
 * skeleton react and redraws the willpower, exp and wine widgets. SetData must return true before
 * Setup, which reads eventMoraSetting without a null check. Setup subscribes UniRx reactive
 * properties whose callbacks redraw labels, and starts a one-second timer that recomputes
 * regenerating willpower. EventMoraManager.Instance.userData holds the server state and each
 * response overwrites it. Popups and duel flows call Refresh to redraw from it, and isMora pauses
 * the willpower bubble logic while a duel is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Spine.Unity;
using Spine;
using Animation = Spine.Animation;

public class EventMoraMainPage : PageControllerBase
{
	/// <summary>
	/// Each value picks an animation suffix in GetAnimationName. PlayAnimationOnce also uses the
	/// integer value as the Spine track, so Idle runs on track 0, Happy on 1 and Sad on 2.
	/// </summary>
	public enum MoraAnimationState
	{
		Idle,
		Happy,
		Sad
	}

	private List<EventMoraWineCell> wineCellList = new List<EventMoraWineCell>();

	public EventMoraSetting eventMoraSetting;

	public List<GameObject> moraList;
	public TweenAlpha dualResult;
	public UISprite dualResultSprite_p;
	public UISprite dualResultSprite_c;
	public UISprite dualResultSprite;
	public TweenPosition moraBtnTweenPos;
	public GameObject resultBG;
	public UILabel storyLabel;
	public UILabel drunkLevelLabel;
	public UILabel drunkExpLabel;
	public UIProgressBar drunkExpBar;
	public UILabel willPowerLabel;
	public UISprite willPowerIcon;
	public UIProgressBar willPowerBar;
	public SkeletonAnimation petAnimation;
	public SkeletonAnimation textSkeleton;
	public UILabel willPowerTimer;

	public ImageFromFile wineIconTexture;
	public UILabel wineCountLabel;
	public UILabel winePowerValueLabel;

	public GameObject clickBlock;
	public GameObject HideBlock;

	public TweenPosition topUITP;
	public TweenPosition bottomUITP;

	public UILabel playerAddWillPower;
	public UILabel NpcAddWillPower;

	public TweenAlpha effectBlackFlash;

	public TweenPosition wastedBubble;
	public TweenScale wastedBubbleEffect;

	public GameObject autoBtn;
	public GameObject itemBtn;
	public ImageFromFile BG;

	public UIButton rewardsBtn;
	public UISprite rewardsBtnLight;
	public TweenRotation rewardNotificationIcon;

	public GameObject useItemBtnLight;

	public TweenPosition shakeEffect_p;
	public TweenPosition shakeEffect_c;

	public GameObject wineNotification;

	/// <summary>
	/// Assigning Value runs the callbacks wired in Setup. A UniRx ReactiveProperty pushes its
	/// current value as soon as it is subscribed, and only notifies when the assigned value differs
	/// from the stored one.
	/// </summary>
	public ReactiveProperty<int> displayChooseWine = new ReactiveProperty<int>();
	public ReactiveProperty<int> displayUserExp = new ReactiveProperty<int>();
	public ReactiveProperty<int> displayWillPower = new ReactiveProperty<int>();

	/// <summary>
	/// The level currently shown. SprcialEffectCheck compares it with the server level to detect a
	/// level-up.
	/// </summary>
	private int displayLevel;
	/// <summary>
	/// The server energy plus regenerated points, as computed each second by CountDisplayWillPower.
	/// </summary>
	private int willpower;
	/// <summary>
	/// Server willpower captured at Setup or Refresh; regeneration is added on top of it.
	/// </summary>
	private int energy;
	/// <summary>
	/// True while the low-willpower bubble counts as shown. Each bubble coroutine runs only from
	/// the opposite state and flips the flag, so repeated calls do not replay an animation.
	/// </summary>
	private bool wastedEffectPlayed;

	/// <summary>
	/// Blocks repeat taps on the use-item button until the popup path or ResetIsClicked clears it.
	/// </summary>
	private bool isClicked;
	/// <summary>
	/// True while a duel request or animation is running. The willpower subscription skips icon and
	/// bubble switching while it is set.
	/// </summary>
	private bool isMora = false;

	/// <summary>
	/// Result type and line index of the last conversation, used so that the same line is not
	/// picked twice in a row for one result type.
	/// </summary>
	private int lastConversationType = -1;
	private int lastConversationIndex = -1;

	/// <summary>
	/// Index of the clicked button in moraList, sent to the server and used to draw the player's
	/// sign.
	/// </summary>
	private MoraSign curMoraSign;

	/// <summary>
	/// curPostId is the "lvN" prefix of animation names; curTier indexes
	/// eventMoraIntimaciesSettings when conversation lines are chosen.
	/// </summary>
	private int curPostId = 1;
	private int curTier = 1;

	/// <summary>
	/// Text of the most recent ShowStoryText call. An older typing coroutine compares against it
	/// and stops typing.
	/// </summary>
	public string m_story;

	/// <summary>
	/// Maps each animation name to the skeleton that contains it. If two skeletons share a name,
	/// the one handled later wins.
	/// </summary>
	public Dictionary<string, SkeletonAnimation> SkMap = new Dictionary<string, SkeletonAnimation>();

	/// <summary>
	/// Re-enables the back button that Awake and the duel flows block.
	/// </summary>
	public override void didDisappear()
	{
		base.didDisappear();

		NavBar.Instance.navBackButton.box.enabled = true;
		MainSceneController.Instance.blockBackButton = false;
	}

	public override void pageSignature()
	{
		signature = PageSignature.EventMoraMainPage;
	}

	public override void Awake()
	{
		base.Awake();

		// Keeps the back button blocked while the page is open; didDisappear clears it.
		MainSceneController.Instance.blockBackButton = true;

		NavBar.Instance.backButtonForcePosition = true;
		startupUIMode = NavBar.NavBarMode._3HiddenAllBar;
	}

	public override void WillBeBack()
	{
		base.WillBeBack();

		NavBar.Instance.backButtonForcePosition = true;
		startupUIMode = NavBar.NavBarMode._3HiddenAllBar;
	}

	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Returns false when EventMoraManager has no current event, and Setup must not run in that
	/// case.
	/// </summary>
	public bool SetData()
	{
		eventMoraSetting = EventMoraManager.CurrentEventSetting();

		if (eventMoraSetting == null)
		{
			return false;
		}

		return true;
	}

	public void Setup()
	{
		CheckNotification();

		var eventTextSpine = AssetsManager.LoadEventMoraTextSpine(eventMoraSetting.eventId.ToString());

		// The text skeleton is created as a child of the page and hidden at once.
		textSkeleton = Instantiate(eventTextSpine, transform).GetComponent<SkeletonAnimation>();

		textSkeleton.gameObject.SetActive(false);

		BG.gameObject.SetActive(false);

		energy = EventMoraManager.Instance.userData.CurrentWillPower;

		PlayerPrefs.SetInt("PetEvent", eventMoraSetting.eventId);
		PlayerPrefs.Save();

		willpower = EventMoraManager.Instance.userData.CurrentWillPower;

		// Starting true means that, when willpower is first below 100, WastedBubbleEffect skips
		// its animation while the subscription still shows the bubble. When it is 100 or more, the
		// close effect hides the bubble and shows the mora button.
		wastedEffectPlayed = true;
		// Without the pet prefab, Setup returns before wiring any subscription or the timer, so
		// the labels are never filled.
		if (!ShowPetSpine())
			return;

		displayLevel = EventMoraManager.Instance.userData.level;

		// Assigned before Subscribe, so the immediate push below draws the highest owned wine.
		displayChooseWine.Value = PlayHasWineByHighLevel();

		displayChooseWine.Subscribe((valueChange) =>
		{

			wineIconTexture.LoadTex("/pet_event/Event_" + eventMoraSetting.eventId + ServerSettingManager.Instance.dict_AllItemBaseInfo[eventMoraSetting.wineDataList[valueChange].itemId].ItemIconPath);

			var wineCount = "0";

			// Wine index 0 is shown with the infinity label. Other wines show the owned quantity
			// capped as text, e.g. 12000 becomes "9999+", or "0" when the item is not in itemDict.
			if (valueChange == 0)
			{
				wineCount = Localization.Get("EventMora_Wine_Infinity");
			}
			else
			{
				if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(eventMoraSetting.wineDataList[valueChange].itemId))
				{
					wineCount = MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[valueChange].itemId].ItemQTY <= 9999 ? MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[valueChange].itemId].ItemQTY.ToString() : "9999+";
				}
			}

			// Lights the notification when PlayHasWineByHighLevel finds an owned wine with a
			// higher index than the selected one.
			if (valueChange < PlayHasWineByHighLevel())
			{
				wineNotification.SetActive(true);
			}
			else
			{
				wineNotification.SetActive(false);
			}

			wineCountLabel.text = wineCount;

			winePowerValueLabel.text = "+" + eventMoraSetting.wineDataList[valueChange].expGain;
		}).AddTo(this);

		// The last index of levelSetting is the final level; e.g. with 10 entries, level 9. At
		// that level the page shows the completed state and never wires the exp, willpower or
		// timer logic.
		if (EventMoraManager.Instance.userData.level == eventMoraSetting.levelSetting.Count - 1)
		{
			ShowConversation(MoraResult.Draw);
			MissionCompletedUISetting();
		}
		else
		{
			displayUserExp.Subscribe((valueChange) =>
			{
				displayLevel = EventMoraManager.Instance.userData.level;

				drunkExpLabel.text = string.Format("{0}/{1}", valueChange,
				eventMoraSetting.levelSetting[EventMoraManager.Instance.userData.level].requiredExp);

				// Fraction of the current level's requirement, e.g. 30 exp of 120 gives 0.25.
				drunkExpBar.value = (float)valueChange / eventMoraSetting.levelSetting[EventMoraManager.Instance.userData.level].requiredExp;

				drunkLevelLabel.text = displayLevel.ToString();

				// Greys the ten-draw button below unlockTenDrawLevel, or when progressionLevel
				// minus one is below unlockTenDrawVip; e.g. progressionLevel 3 with
				// unlockTenDrawVip 3 gives 2 < 3, so it is grey.
				if (EventMoraManager.Instance.userData.level < eventMoraSetting.unlockTenDrawLevel ||
					MainGameController.RunningGame.playerInfo.progressionLevel - 1 < eventMoraSetting.unlockTenDrawVip)
				{
					autoBtn.GetComponent<UISprite>().color = Color.gray;
				}
				else
				{
					autoBtn.GetComponent<UISprite>().color = Color.white;
				}
			}).AddTo(this);


			displayWillPower.Subscribe((valueChange) =>
			{
				willPowerLabel.text = string.Format("{0}/{1}", valueChange,
				eventMoraSetting.levelSetting[EventMoraManager.Instance.userData.level].maxEnergy);

				willPowerBar.value = (float)valueChange / eventMoraSetting.levelSetting[EventMoraManager.Instance.userData.level].maxEnergy;

				// Skipped during a duel and at the final level. From 100 up the bubble closes and
				// the mora button comes back; below 100 the mora button hides and the bubble
				// opens.
				if (!isMora && EventMoraManager.Instance.userData.level < eventMoraSetting.levelSetting.Count - 1)
				{
					if (valueChange >= 100)
					{
						willPowerIcon.spriteName = "event_will1";
						StartCoroutine(WastedBubbleCloseEffect());
						useItemBtnLight.SetActive(false);
					}

					if (valueChange < 100)
					{
						willPowerIcon.spriteName = "event_will2";

						moraBtnTweenPos.gameObject.SetActive(false);
						wastedBubble.gameObject.SetActive(true);
						StartCoroutine(WastedBubbleEffect());
						useItemBtnLight.SetActive(true);
					}
				}

			}).AddTo(this);

			// Fires at once and then every second, and stops when the component is destroyed
			// because of AddTo(this).
			Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1))
				.Subscribe(tick =>
				{
					if (EventMoraManager.Instance.userData.level < eventMoraSetting.levelSetting.Count - 1)
					{
						CountDisplayWillPower();
					}
				})
				.AddTo(this);

			// Pushes the real exp after the subscription's initial push of 0, so the labels show
			// server values.
			displayUserExp.Value = EventMoraManager.Instance.userData.CurrentUserExp;
		}
	}

	/// <summary>
	/// Plays the scale pop first, keeping the position tween disabled, then starts the slide 0.05 s
	/// after the pop's duration.
	/// </summary>
	private IEnumerator WastedBubbleEffect()
	{
		if (!wastedEffectPlayed)
		{
			wastedEffectPlayed = true;

			wastedBubbleEffect.ResetToBeginning();
			wastedBubble.ResetToBeginning();

			wastedBubble.enabled = false;
			wastedBubbleEffect.PlayForward();

			yield return new WaitForSeconds(wastedBubbleEffect.duration + 0.05f);

			wastedBubble.PlayForward();
		}
	}

	/// <summary>
	/// Reverses the pop, hides the bubble, then brings the mora button back after a further 0.1 s.
	/// </summary>
	private IEnumerator WastedBubbleCloseEffect()
	{
		if (wastedEffectPlayed)
		{
			wastedEffectPlayed = false;

			wastedBubbleEffect.PlayReverse();
			yield return new WaitForSeconds(wastedBubbleEffect.duration + 0.05f);

			wastedBubble.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.1f);

			moraBtnTweenPos.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Re-reads server state and redraws every widget without changing the selected wine. The wine
	/// label is rebuilt here because the wine subscription only runs when its value changes.
	/// </summary>
	public void Refresh()
	{
		CheckNotification();

		if (EventMoraManager.Instance.userData.level < eventMoraSetting.unlockTenDrawLevel ||
			MainGameController.RunningGame.playerInfo.progressionLevel - 1 < eventMoraSetting.unlockTenDrawVip)
		{
			autoBtn.GetComponent<UISprite>().color = Color.gray;
		}
		else
		{
			autoBtn.GetComponent<UISprite>().color = Color.white;
		}

		NavBar.Instance.backButtonForcePosition = true;
		startupUIMode = NavBar.NavBarMode._3HiddenAllBar;

		var userEventData = EventMoraManager.Instance.userData;

		// Only energy is reset here; willpower keeps its last computed value until the next timer
		// tick recalculates it.
		energy = EventMoraManager.Instance.userData.CurrentWillPower;

		var wineCount = "0";

		if (displayChooseWine.Value == 0)
		{
			wineCount = Localization.Get("EventMora_Wine_Infinity");
		}
		else
		{
			if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(eventMoraSetting.wineDataList[displayChooseWine.Value].itemId))
			{
				wineCount = MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[displayChooseWine.Value].itemId].ItemQTY <= 9999 ? MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[displayChooseWine.Value].itemId].ItemQTY.ToString() : "9999+";
			}
		}

		if (displayChooseWine.Value < PlayHasWineByHighLevel())
		{
			wineNotification.SetActive(true);
		}
		else
		{
			wineNotification.SetActive(false);
		}

		wineCountLabel.text = wineCount;

		displayUserExp.Value = userEventData.CurrentUserExp;

		// Cleared before pushing willpower, so the subscription can switch the icon and bubble
		// again.
		isMora = false;

		displayWillPower.Value = willpower;

		if (EventMoraManager.Instance.userData.level == eventMoraSetting.levelSetting.Count - 1)
		{
			MissionCompletedUISetting();
		}
	}

	/// <summary>
	/// Shows a full exp bar with the completed label and hides every duel, willpower and wine
	/// control.
	/// </summary>
	public void MissionCompletedUISetting()
	{
		displayLevel = EventMoraManager.Instance.userData.level;
		drunkLevelLabel.text = displayLevel.ToString();
		drunkExpLabel.text = Localization.Get("EventMora_MissionCompleted");
		drunkExpBar.value = 1;

		moraBtnTweenPos.gameObject.SetActive(false);
		willPowerIcon.gameObject.SetActive(false);
		willPowerBar.gameObject.SetActive(false);
		willPowerLabel.gameObject.SetActive(false);
		willPowerTimer.gameObject.SetActive(false);

		autoBtn.SetActive(false);
		itemBtn.SetActive(false);

		wastedBubble.gameObject.SetActive(false);
	}

	/// <summary>
	/// For each wine owned with quantity at least 1, keeps its index when its wineSort exceeds the
	/// index kept so far; returns 0 when none qualifies. With sorts 0, 1, 2 and wines 1 and 2
	/// owned, the scan keeps 1 and then 2, and returns 2.
	/// </summary>
	public int PlayHasWineByHighLevel()
	{
		int hasWineCount = 0;

		for (var i = 0; i < eventMoraSetting.wineDataList.Count; i++)
		{
			if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(eventMoraSetting.wineDataList[i].itemId))
			{
				if (MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[i].itemId].ItemQTY >= 1)
				{
					if (eventMoraSetting.wineDataList[i].wineSort > hasWineCount)
					{
						hasWineCount = i;
					}
				}
			}
		}

		return hasWineCount;
	}

	/// <summary>
	/// intimacyTier counts from 1 and the settings list from 0, so tier 1 gives index 0.
	/// </summary>
	public int IntimaciesLevel()
	{
		return EventMoraManager.Instance.userData.intimacyTier - 1;
	}

	/// <summary>
	/// Returns false when no pet prefab exists for the event. Otherwise it indexes every animation
	/// by name, hides all skeletons and shows the idle one for the current intimacy tier.
	/// </summary>
	public bool ShowPetSpine()
	{
		var spinePath = AssetsManager.LoadEventPetSpine(eventMoraSetting.eventId.ToString());

		if (spinePath != null)
		{
			SkMap = new Dictionary<string, SkeletonAnimation>();

			var spine = Instantiate(spinePath, transform);

			SkeletonAnimation[] animlist = spine.GetComponentsInChildren<SkeletonAnimation>();

			foreach (SkeletonAnimation ani in animlist)
			{
				ani.state.Data.skeletonData.animations.ForEach(a => { SkMap[a.name] = ani; });
				// A mix of zero makes animation switches snap without crossfading.
				ani.state.Data.DefaultMix = 0.0f;
				ani.gameObject.SetActive(false);
				// Lets a finished one-shot animation hand control back to idle.
				ani.state.End += OnAnimationEnd;

				MeshRenderer renderer = ani.gameObject.GetComponent<MeshRenderer>();
				renderer.sortingOrder = 1;
				renderer.enabled = true;
			}


			spine.transform.parent = transform;
			spine.transform.localPosition = Vector3.zero;
			spine.transform.localScale = Vector3.one;

			curPostId = eventMoraSetting.eventMoraIntimaciesSettings[IntimaciesLevel()].postId;
			curTier = IntimaciesLevel();

			PlayIdleAnimation();

			return true;
		}

		return false;
	}

	/// <summary>
	/// Spine raises End when a track entry ends or is replaced. Only non-idle entries on tracks
	/// other than 0 trigger idle, so the looping idle on track 0 does not re-trigger itself.
	/// </summary>
	public void OnAnimationEnd(Spine.AnimationState state, int trackIndex)
	{
		var startName = state.GetCurrent(trackIndex).Animation.Name;

		if (!startName.Contains("idle") && trackIndex != 0)
		{
			PlayIdleAnimation();
		}
	}

	/// <summary>
	/// Builds a name such as "lv2_idle". If another skeleton owns that name, it hides the active
	/// one and shows that one, then loops idle on track 0 of the active skeleton.
	/// </summary>
	public void PlayIdleAnimation()
	{
		var state = GetAnimationName(MoraAnimationState.Idle);

		if (SkMap.ContainsKey(state.ToString()))
		{
			if (petAnimation == null || petAnimation != SkMap[state.ToString()])
			{
				if (petAnimation)
				{
					petAnimation.gameObject.SetActive(false);
				}

				petAnimation = SkMap[state.ToString()];
				petAnimation.gameObject.SetActive(true);
			}
		}

		petAnimation.state.SetAnimation(0, state, true);
	}

	/// <summary>
	/// Uses the SkMap indexer directly, so the name must exist, or KeyNotFoundException is thrown.
	/// Plays once on the track equal to the state's value, where OnAnimationEnd picks it up.
	/// </summary>
	public void PlayAnimationOnce(MoraAnimationState state)
	{
		var animationName = GetAnimationName(state);

		if (petAnimation == null || petAnimation != SkMap[animationName.ToString()])
		{
			if (petAnimation != SkMap[animationName.ToString()])
			{
				if (petAnimation)
				{
					petAnimation.gameObject.SetActive(false);
				}

				petAnimation = SkMap[animationName.ToString()];
				petAnimation.gameObject.SetActive(true);
			}
		}

		petAnimation.state.SetAnimation((int)state, animationName, false);
	}

	/// <summary>
	/// The result is "lv" + curPostId + "_" + suffix, e.g. postId 3 with Happy gives "lv3_happy".
	/// </summary>
	public string GetAnimationName(MoraAnimationState state)
	{
		var animation = "idle";
		switch (state)
		{
			case MoraAnimationState.Idle:
				animation = "idle";
				break;

			case MoraAnimationState.Happy:
				animation = "happy";
				break;

			case MoraAnimationState.Sad:
				animation = "sad";
				break;
		}

		if (EventMoraManager.Instance.userData.level == eventMoraSetting.levelSetting.Count - 1)
		{
			return "lv" + curPostId + "_" + animation;
		}
		else
		{
			return "lv" + curPostId + "_" + animation;
		}
	}

	public void OnClickMora(GameObject sender)
	{
		moraBtnTweenPos.gameObject.SetActive(false);

		clickBlock.SetActive(true);
		isMora = true;
		// The button's position in moraList is cast to the sign, so the list order must match the
		// MoraSign values.
		curMoraSign = (MoraSign)moraList.IndexOf(sender);

		// Wine 0 can always be used; other wines need a nonzero quantity before the request is
		// sent.
		if (displayChooseWine.Value == 0)
		{
			GetOneDrawMoraReacoed();
		}
		else
		{
			if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(eventMoraSetting.wineDataList[displayChooseWine.Value].itemId)
				&& MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[displayChooseWine.Value].itemId].ItemQTY != 0)
			{
				GetOneDrawMoraReacoed();
			}
			else
			{
				NavBar.Instance.navBackButton.box.enabled = false;
				PopupAlert.ShowAlertMessage(Localization.Get("MoraEvent_AutoDual_NoEnoughWine"), 2.0f, "ff0000", 10002);
				moraBtnTweenPos.gameObject.SetActive(true);
				// After the alert, waits one second, then opens the wine chooser and unblocks
				// input.
				Observable.Timer(TimeSpan.FromSeconds(1))
					.Subscribe(x =>
					{
						OnClickWineButton();
						clickBlock.SetActive(false);
						NavBar.Instance.navBackButton.box.enabled = true;
					})
					.AddTo(this);
			}
		}
	}

	/// <summary>
	/// After 0.3 s it stops both tweens and snaps the sprites to x = 180 and -180, so a repeated
	/// shake always ends at the same rest positions.
	/// </summary>
	private IEnumerator ShakeEffect()
	{
		shakeEffect_c.ResetToBeginning();
		shakeEffect_p.ResetToBeginning();

		shakeEffect_c.PlayForward();
		shakeEffect_p.PlayForward();

		yield return new WaitForSeconds(0.3f);

		shakeEffect_c.enabled = false;
		shakeEffect_p.enabled = false;

		shakeEffect_c.transform.localPosition = new Vector3(180, 0);
		shakeEffect_p.transform.localPosition = new Vector3(-180, 0);
	}

	/// <summary>
	/// Blocks input for the whole sequence: spinning signs, shake, big result text, pet reaction
	/// and conversation, then a pause before hiding, a level check and a Refresh.
	/// </summary>
	private IEnumerator ResultFlow(MoraResult result)
	{
		var wait = new WaitForSeconds(1);
		var waitSmall = new WaitForSeconds(0.1f);

		this.clickBlock.SetActive(true);

		this.dualResultSprite.gameObject.SetActive(false);

		this.dualResultSprite_p.gameObject.SetActive(true);
		this.dualResultSprite_c.gameObject.SetActive(true);

		this.StartCoroutine(DuelMoraEffect(this.dualResultSprite_p, "eventmora_sign_" + (int)curMoraSign, 0));
		// The opponent's sign is derived from the player's sign plus the result value modulo 3;
		// e.g. player 2 with result 2 gives 4 % 3 = 1. The player's sprite is started but not
		// awaited, since both spins last the same 21 frames.
		yield return this.StartCoroutine(DuelMoraEffect(this.dualResultSprite_c, "eventmora_sign_" + (((int)curMoraSign + (int)result) % 3), 1));

		this.StartCoroutine(ShakeEffect());

		this.dualResultSprite.spriteName = "EventResult_BigText_" + (int)result;
		this.dualResultSprite.MakePixelPerfect();
		this.dualResultSprite.gameObject.SetActive(true);

		var tweenResult = this.dualResultSprite.gameObject.GetComponent<TweenScale>();

		this.resultBG.SetActive(true);
		tweenResult.ResetToBeginning();
		tweenResult.PlayForward();

		this.ShowConversation(result);

		// On Lose the pet plays happy and the player's label shows the loss of loseLessWP; on Win
		// the pet plays sad and the NPC label shows the selected wine's expGain. Any other result
		// also plays sad.
		if (result == MoraResult.Lose)
		{
			PlayAnimationOnce(MoraAnimationState.Happy);
			StartCoroutine(LableTextEffect(playerAddWillPower, "-" + eventMoraSetting.eventMoraIntimaciesSettings[IntimaciesLevel()].loseLessWP.ToString()));
		}
		else if (result == MoraResult.Win)
		{
			PlayAnimationOnce(MoraAnimationState.Sad);
			StartCoroutine(LableTextEffect(NpcAddWillPower, "+" + eventMoraSetting.wineDataList[displayChooseWine.Value].expGain.ToString()));
		}
		else
		{
			PlayAnimationOnce(MoraAnimationState.Sad);
		}

		yield return new WaitForSeconds(tweenResult.duration);

		yield return wait;

		this.dualResultSprite_p.gameObject.SetActive(false);
		this.dualResultSprite_c.gameObject.SetActive(false);

		this.resultBG.SetActive(false);

		// Finishes at once; it only updates displayLevel through SprcialEffectCheck.
		yield return this.StartCoroutine(SprcialTextEffect());

		this.clickBlock.SetActive(true);

		yield return waitSmall;

		this.clickBlock.SetActive(false);

		// Uses the server willpower: the button returns only at 100 or more.
		if (EventMoraManager.Instance.userData.CurrentWillPower >= 100)
		{
			moraBtnTweenPos.gameObject.SetActive(true);
		}

		Refresh();

		NavBar.Instance.navBackButton.box.enabled = true;
	}

	/// <summary>
	/// Needs a TweenPosition and a TweenAlpha on the label. Hides the label after the position
	/// tween's duration.
	/// </summary>
	private IEnumerator LableTextEffect(UILabel target, string index)
	{
		var tweenPosition = target.GetComponent<TweenPosition>();
		var tweenAlpha = target.GetComponent<TweenAlpha>();

		target.text = index;

		tweenPosition.ResetToBeginning();
		tweenAlpha.ResetToBeginning();

		tweenPosition.PlayForward();
		tweenAlpha.PlayForward();

		target.gameObject.SetActive(true);

		yield return new WaitForSeconds(tweenPosition.duration);

		target.gameObject.SetActive(false);
	}

	public void CheckNotification()
	{
		// HaveRewardNotification is queried once for each of the three widgets.
		rewardsBtn.normalSprite = !EventMoraManager.HaveRewardNotification() ? "Common Button_3" : "Common Button_4";
		rewardsBtnLight.spriteName = !EventMoraManager.HaveRewardNotification() ? "Common Button_3" : "Common Button_4";
		rewardNotificationIcon.gameObject.SetActive(EventMoraManager.HaveRewardNotification());
	}

	/// <summary>
	/// Runs 21 frames (i = 0..20) of 0.05 s each, cycling sprites by (i + index) % 3. index offsets
	/// the two sides so they show different signs. Each frame stops the sfx source and replays the
	/// sound.
	/// </summary>
	private IEnumerator DuelMoraEffect(UISprite target, string finalSprite, int index)
	{
		var tp = target.GetComponent<TweenPosition>();

		tp.enabled = true;

		tp.ResetToBeginning();
		tp.PlayForward();

		int count = 20;

		for (var i = 0; i <= count; i += 1)
		{
			target.spriteName = "eventmora_sign_" + ((i + index) % 3);

			SoundManger.Instance._sfxAudioSource.Stop();
			SoundManger.PlaySound("eventMora_sfx.mp3");
			yield return new WaitForSeconds(0.05f);
		}

		target.spriteName = finalSprite;
	}

	private IEnumerator SprcialTextEffect()
	{
		SprcialEffectCheck();

		yield break;
	}

	private IEnumerator ChageSpineEffect()
	{
		effectBlackFlash.gameObject.SetActive(true);

		effectBlackFlash.ResetToBeginning();
		effectBlackFlash.PlayForward();

		yield return new WaitForSeconds(effectBlackFlash.duration);

		curPostId = eventMoraSetting.eventMoraIntimaciesSettings[IntimaciesLevel()].postId;
		curTier = IntimaciesLevel();

		PlayIdleAnimation();

		yield return new WaitForSeconds(effectBlackFlash.duration);

		effectBlackFlash.PlayReverse();

		yield return new WaitForSeconds(effectBlackFlash.duration);

		effectBlackFlash.ResetToBeginning();
		effectBlackFlash.gameObject.SetActive(false);

		yield return new WaitForSeconds(1);
	}

	public bool CheckMissionCompleted()
	{
		if (EventMoraManager.Instance.userData.level == eventMoraSetting.levelSetting.Count - 1)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Adds "levelup" when the server level passes displayLevel below the final level, and advances
	/// displayLevel. Adds "missioncomplete" at the final level. E.g. displayLevel 3 with level 4 of
	/// 10 entries gives ["levelup"]; level 9 gives ["missioncomplete"].
	/// </summary>
	public List<string> SprcialEffectCheck()
	{
		var returnList = new List<string>();

		if (EventMoraManager.Instance.userData.level > displayLevel && EventMoraManager.Instance.userData.level != eventMoraSetting.levelSetting.Count - 1)
		{
			displayLevel = EventMoraManager.Instance.userData.level;

			returnList.Add("levelup");
		}

		if (CheckMissionCompleted())
		{
			returnList.Add("missioncomplete");
		}

		return returnList;
	}

	/// <summary>
	/// Slides the top and bottom UI away; HideBlock catches the next tap so OnClickHideBlock can
	/// reverse the slide.
	/// </summary>
	public void OnClickHideBtn()
	{
		NavBar.Instance.navBackButton.gameObject.SetActive(false);
		topUITP.PlayForward();
		bottomUITP.PlayForward();
		HideBlock.SetActive(true);
	}

	public void OnClickHideBlock()
	{
		NavBar.Instance.navBackButton.gameObject.SetActive(true);
		topUITP.PlayReverse();
		bottomUITP.PlayReverse();
		HideBlock.SetActive(false);
	}

	/// <summary>
	/// Picks a line from the current tier's list for this result and starts typing it; an empty
	/// list shows nothing.
	/// </summary>
	public void ShowConversation(MoraResult result)
	{
		var story = string.Empty;

		var conversationList = eventMoraSetting.eventMoraIntimaciesSettings[curTier].conversation[(int)result];

		if (conversationList.Count > 0)
		{
			// A new result type clears the last index, so any line may be picked.
			if (lastConversationType != (int)result)
			{
				lastConversationIndex = -1;
			}

			lastConversationType = (int)result;

			var rd = 0;
			if (conversationList.Count > 1)
			{
				// Random.Range excludes its upper bound and the list has at least two entries, so
				// the loop ends; e.g. with 3 lines and last index 1 it draws until it gets 0 or 2.
				while (true)
				{
					rd = UnityEngine.Random.Range(0, conversationList.Count);
					if (lastConversationIndex != rd)
					{
						break;
					}
				}
			}
			else
			{
				rd = 0;
			}

			lastConversationIndex = rd;

			story = conversationList[rd];

			StartCoroutine(ShowStoryText(story));
		}
	}

	/// <summary>
	/// Types one character every 0.025 s, then fades in through the label's TweenAlpha.
	/// </summary>
	public IEnumerator ShowStoryText(string story)
	{
		var storyTween = storyLabel.GetComponent<TweenAlpha>();
		storyTween.ResetToBeginning();
		storyTween.enabled = false;
		m_story = story;
		storyLabel.text = string.Empty;

		foreach (var c in m_story)
		{
			// When a newer call replaces m_story, this older loop stops typing and runs to its end
			// without waiting.
			if (m_story == story)
			{
				storyLabel.text += c;
				yield return new WaitForSeconds(0.025f);
			}
		}

		storyTween.enabled = true;
		storyTween.PlayForward();
	}

	private void GetOneDrawMoraReacoed()
	{
		NavBar.Instance.navBackButton.box.enabled = false;

		// drawType 0 is a single duel with the chosen sign. Server errors are not shown
		// automatically, so the error callback shows the alert and restores the button, the back
		// button and input.
		var request = new APIRequest(APIPath.DualMora, NetworkHandler.HTTP_METHOD_POST, GetRecordParam(0, curMoraSign));
		request.dontShowError = true;

		APIRequester.Instance.SendAPIRequestWithResponse(request,
			(responseJSONNode) =>
			{
				OnSuccessGetOneMoraRecord(responseJSONNode);
			},
			(www, apiError) =>
			{
				NavBar.Instance.navBackButton.box.enabled = true;
				isMora = false;
				moraBtnTweenPos.gameObject.SetActive(true);
				Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null, NGUIText.Alignment.Center);
				clickBlock.SetActive(false);
				Utility.hideHalfLoadingIndicator();
			});
	}

	/// <summary>
	/// Records each wine's quantity before the request, so the success handler can work out which
	/// wine each round used.
	/// </summary>
	private void GetTenDrawMoraReacoed()
	{
		var request = new APIRequest(APIPath.DualMora, NetworkHandler.HTTP_METHOD_POST, GetRecordParam(1));
		request.dontShowError = true;

		var wineCount = new List<int>();

		foreach (var item in eventMoraSetting.wineDataList)
		{
			var itemCount = 0;
			if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(item.itemId))
			{
				itemCount = MainGameController.RunningGame.playerInfo.itemDict[item.itemId].ItemQTY;
			}

			wineCount.Add(itemCount);
		}

		APIRequester.Instance.SendAPIRequestWithResponse(request,
		   (responseJSONNode) =>
		   {
			   OnSuccessGetTenMoraRecord(responseJSONNode, wineCount);
		   },
		   (www, apiError) =>
		   {
			   Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null, NGUIText.Alignment.Center);
			   clickBlock.SetActive(false);
			   isMora = false;
			   Utility.hideHalfLoadingIndicator();
		   });
	}

	/// <summary>
	/// Uses the last element of the "result" array as the outcome, or Draw when the array is empty.
	/// User data is updated before ResultFlow, so its closing Refresh reads the new state.
	/// </summary>
	private void OnSuccessGetOneMoraRecord(SimpleJSON.JSONNode result = null)
	{
		var resultSend = MoraResult.Draw;
		foreach (SimpleJSON.JSONNode data in result["result"].Childs)
		{
			resultSend = (MoraResult)data.AsInt;
		}

		EventMoraManager.Instance.UpdateUserEventData(result["pet_event_user"]);

		StartCoroutine(ResultFlow(resultSend));
	}

	/// <summary>
	/// The popup opens before user data is updated. Closing it runs AutoDualFlow, whose Refresh
	/// reads the updated data.
	/// </summary>
	private void OnSuccessGetTenMoraRecord(SimpleJSON.JSONNode result, List<int> oldWineCount)
	{
		var showWineSprite = new List<string>();
		var wine = new List<int>();
		var record = new List<int>();
		var expData = new List<int>();

		var popUpPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/Event_Mora/EventMoraResultPopup") as GameObject);
		var eventMoraResult = popUpPage.GetComponent<EventMoraResultPopup>();

		foreach (SimpleJSON.JSONNode data in result["result"].Childs)
		{
			record.Add(data.AsInt);
		}

		foreach (var item in eventMoraSetting.wineDataList)
		{
			var itemCount = 0;
			if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(item.itemId))
			{
				itemCount = MainGameController.RunningGame.playerInfo.itemDict[item.itemId].ItemQTY;
			}

			wine.Add(itemCount);
		}

		var wineLevel = displayChooseWine.Value;
		// Number of the selected wine used by the batch: quantity before minus quantity after.
		var remainWine = oldWineCount[wineLevel] - wine[wineLevel];

		for (var i = 0; i < record.Count; i++)
		{
			if (record[i] == 2)
			{
				remainWine -= 1;
				showWineSprite.Add(ServerSettingManager.Instance.dict_AllItemBaseInfo[eventMoraSetting.wineDataList[wineLevel].itemId].ItemIconPath);
				expData.Add(eventMoraSetting.wineDataList[wineLevel].expGain);

				// Once the selected wine is used up and none is left, steps down to the next lower
				// wine owned before the request, or to wine 0. E.g. before [0,0,2], after [0,0,0],
				// start 2: two rounds with value 2 bring remainWine to 0, then indexes 1 and 0 are
				// checked, so later rounds show wine 0.
				if (remainWine <= 0 && wineLevel != 0 && wine[wineLevel] <= 0)
				{
					while (true)
					{
						wineLevel -= 1;
						remainWine = oldWineCount[wineLevel] - wine[wineLevel];

						if (oldWineCount[wineLevel] > 0 || wineLevel == 0)
						{
							break;
						}
					}
				}
			}
			else
			{
				showWineSprite.Add(ServerSettingManager.Instance.dict_AllItemBaseInfo[eventMoraSetting.wineDataList[wineLevel].itemId].ItemIconPath);
				expData.Add(eventMoraSetting.wineDataList[wineLevel].expGain);
			}
		}

		eventMoraResult.Setup(record, showWineSprite, expData);

		eventMoraResult.mainPage = this;

		eventMoraResult.onCloseDelegate = AutoDualPopupClose;

		EventMoraManager.Instance.UpdateUserEventData(result["pet_event_user"]);
	}

	/// <summary>
	/// drawType 0 is a single duel and 1 is the ten-round batch, which sends the default Null sign.
	/// itemId is always the selected wine.
	/// </summary>
	private Hashtable GetRecordParam(int drawType, MoraSign mora = MoraSign.Null)
	{
		Hashtable hashTable = new Hashtable();

		hashTable.Add("eventId", eventMoraSetting.eventId);
		hashTable.Add("choise", (int)mora);
		hashTable.Add("drawType", drawType);
		hashTable.Add("itemId", eventMoraSetting.wineDataList[displayChooseWine.Value].itemId);

		return hashTable;
	}

	public void CountDisplayWillPower()
	{
		var maximumEnergyThreshold = 0;

		var setting = eventMoraSetting.levelSetting[EventMoraManager.Instance.userData.level];

		maximumEnergyThreshold = setting.maxEnergy;

		var TickAmount = eventMoraSetting.enRefillTickAmount;
		var TickPeriod = eventMoraSetting.enRefillTickPeriod;

		var lastTime = EventMoraManager.Instance.userData.lastEnergeyUpdateTime;
		var nowTime = GameTime.Instance.ServerUnixForCountDown;

		// Regeneration = floor(elapsed × amount / period); e.g. amount 1, period 300, elapsed 650
		// gives 2.
		var enAddMins = (int)(((nowTime - lastTime) * TickAmount) / TickPeriod);

		// Capped at the room left below the level maximum and never negative; e.g. energy 98 with
		// maximum 120 allows 2, giving 100.
		var ShowValue = Math.Max(Math.Min(enAddMins, maximumEnergyThreshold - energy), 0);

		willpower = energy + ShowValue;

		displayWillPower.Value = willpower;

		// Time left until the next tick, in the units of the timestamps; e.g. period 300, elapsed
		// 650 gives 300 − 50 = 250.
		var timeAfterTicks = TickPeriod - ((nowTime - lastTime) % TickPeriod);

		// The countdown is shown only while below the maximum.
		if (energy + ShowValue < maximumEnergyThreshold)
		{
			willPowerTimer.text = Utility.GetLansaviaTimerFormat(timeAfterTicks);
			willPowerTimer.gameObject.SetActive(true);
		}
		else
		{
			willPowerTimer.text = Utility.GetLansaviaTimerFormat(0L);
			willPowerTimer.gameObject.SetActive(false);
		}
	}

	public void AutoDualPopupClose()
	{
		StartCoroutine(AutoDualFlow());
	}

	private IEnumerator AutoDualFlow()
	{
		yield return StartCoroutine(SprcialTextEffect());

		isMora = false;

		Refresh();

		clickBlock.SetActive(false);
	}

	#region Button
	public void OnFirstInEvent()
	{
		// Plays the event story, then opens the info popup when it closes.
		MainSceneController.Instance.storyPlayer.Show(this.eventMoraSetting.story, false, OnClickInfoButton);
	}

	public void OnClickAutoDual()
	{
		clickBlock.SetActive(true);

		// Uses the same unlock rule that greys the button in Setup and Refresh.
		if (EventMoraManager.Instance.userData.level < eventMoraSetting.unlockTenDrawLevel ||
			MainGameController.RunningGame.playerInfo.progressionLevel - 1 < eventMoraSetting.unlockTenDrawVip)
		{
			PopupAlert.ShowAlertMessage(Localization.Format("MoraEvent_AutoDual_NoEnoughLevel", eventMoraSetting.unlockTenDrawLevel, eventMoraSetting.unlockTenDrawVip), 2.0f, "ff0000", 10002);

			clickBlock.SetActive(false);
		}
		else if (displayChooseWine.Value == 0 || (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(eventMoraSetting.wineDataList[displayChooseWine.Value].itemId) && MainGameController.RunningGame.playerInfo.itemDict[eventMoraSetting.wineDataList[displayChooseWine.Value].itemId].ItemQTY != 0))
		{
			GetTenDrawMoraReacoed();
			isMora = true;
		}
		else
		{
			PopupAlert.ShowAlertMessage(Localization.Get("MoraEvent_AutoDual_NoEnoughWine"), 2.0f, "ff0000", 10002);
			clickBlock.SetActive(false);
		}
	}

	public void OnClickInfoButton()
	{
		SoundManger.Instance._sfxAudioSource.Stop();

		var popUpPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/EventGuidePopup") as GameObject);

		var eventGuidePopup = popUpPage.GetComponent<EventGuidePopup>();

		eventGuidePopup.eventId = eventMoraSetting.eventId.ToString();
	}

	public void OnClickUseItemButton()
	{
		if (!isClicked)
		{
			isClicked = true;

			SoundManger.Instance._sfxAudioSource.Stop();

			var noGem = true;

			// noGem becomes false when a gem package with purchases left (limit minus bought count
			// greater than 0) rewards the event item. Packages with a limit of 0 are skipped.
			foreach (MallPackageSetting package in EventMoraManager.GetGemPackage())
			{
				if (package.purchaseLimit != 0)
				{
					var record = package.FindPurchaseRecord();
					var count = 0;

					if (record != null)
					{
						count = record.purchaseCount;
					}

					if ((package.purchaseLimit - count) > 0)
					{
						foreach (var reward in package.rewards)
						{
							if (reward.AssetId == eventMoraSetting.eventItem.AssetId)
							{
								noGem = false;
							}
						}
					}
				}
			}

			// have event item 
			if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(eventMoraSetting.eventItem))
			{
				ShowUseItemPopup(RewardType.Item);
				isClicked = false;
			}
			//can buy
			else if (!noGem)
			{
				PopupAlert.ShowAlertMessage(Localization.Get("MoraEvent_AutoDual_NoEnoughEventItem"), 2.0f, "ff0000", 10002);
				// Both run one second later; isClicked stays set until then, so taps in between
				// are ignored.
				Invoke("OnClickShopButton", 1.0f);
				Invoke("ResetIsClicked", 1.0f);
			}
			else
			{
				// With no event item and no purchasable package, the popup opens in gem mode.
				ShowUseItemPopup(RewardType.Gem);
				isClicked = false;
			}
		}
	}

	public void ResetIsClicked()
	{
		isClicked = false;
	}

	public void ShowUseItemPopup(RewardType rewardType)
	{
		var popUpPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/Event_Mora/EventMoraUseItemPopup") as GameObject);

		var eventMoraUseItemPopup = popUpPage.GetComponent<EventMoraUseItemPopup>();

		eventMoraUseItemPopup.rewardType = rewardType;

		eventMoraUseItemPopup.onCloseDelegate = Refresh;
	}

	public void OnClickShopButton()
	{
		SoundManger.Instance._sfxAudioSource.Stop();

		// At the final level only the event-end alert is shown.
		if (EventMoraManager.Instance.userData.level == eventMoraSetting.levelSetting.Count - 1)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("MoraEvent_EventEnd"), 2.0f, "ff0000", 10002);
			return;
		}

		var popUpPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/Event_Mora/EventMoraShopPopup") as GameObject);

		var eventMoraShopPopup = popUpPage.GetComponent<EventMoraShopPopup>();

		eventMoraShopPopup.eventId = eventMoraSetting.eventId;

		eventMoraShopPopup.eventItemType = eventMoraSetting.eventItem.RewardType;
		eventMoraShopPopup.eventItemId = eventMoraSetting.eventItem.AssetId;
		eventMoraShopPopup.playerGiftQty = EventMoraManager.Instance.PlayerGiftQty().ToString();

		eventMoraShopPopup.gemPackages = EventMoraManager.GetGemPackage();
		eventMoraShopPopup.goldPackages = EventMoraManager.GetNutakuGoldPackage();

		eventMoraShopPopup.onCloseDelegate = Refresh;
	}

	public void OnClickWineButton()
	{
		SoundManger.Instance._sfxAudioSource.Stop();

		if (EventMoraManager.Instance.userData.level == eventMoraSetting.levelSetting.Count - 1)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("MoraEvent_EventEnd"), 2.0f, "ff0000", 10002);
			return;
		}

		var popUpPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/Event_Mora/EventMoraChooseWinePopup") as GameObject);

		var eventMoraChooseWinePopup = popUpPage.GetComponent<EventMoraChooseWinePopup>();

		// The popup gets the page so it can change the selected wine; Refresh redraws when it
		// closes.
		eventMoraChooseWinePopup.eventMoraMainPage = this;

		eventMoraChooseWinePopup.onCloseDelegate = Refresh;
	}

	public void OnClickRewardButton()
	{
		SoundManger.Instance._sfxAudioSource.Stop();

		var popUpPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/EventRewardPopup") as GameObject);
		var eventRewardPopup = popUpPage.GetComponent<EventRewardPopup>();

		eventRewardPopup.petId = eventMoraSetting.petId;
		eventRewardPopup.rewardLevel = EventMoraManager.Instance.userData.rewardLevel;
		eventRewardPopup.curlevel = EventMoraManager.Instance.userData.level;
		eventRewardPopup.eventType = PetEventType.Mora_Event;
		eventRewardPopup.eventId = eventMoraSetting.eventId;

		// Copies levelSetting into a new list for the popup.
		var easySetting = new List<EventLevelSetting>();

		foreach (var a in eventMoraSetting.levelSetting)
		{
			easySetting.Add(a);
		}

		eventRewardPopup.eventLevelSettings = easySetting;
		eventRewardPopup.onCloseDelegate = Refresh;
	}
	#endregion
}
