/*
 * Runs a tap-to-earn event screen. Each tap on the pet spends energy and adds experience on the
 * client right away. The clicks are batched and sent to the server every five seconds, and also
 * when the page disappears or certain popups open. The energy and experience shown are derived
 * from the server's reactive values, plus clicks not yet sent, plus time-based regeneration; they
 * are recomputed on every value change and on a forced notify each second. The pet's animation
 * moves between idle, touch, pose-finish and end states through GetAnimationName and AnimationEnd,
 * and nextPoseEffecting blocks input while a pose transition plays. SetData has to run first,
 * because it fills eventId, the refill settings, the subscriptions and the pet object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine;
using UniRx;
using Event = Spine.Event;
using UnityEngine;

public class EventMainPage : PageControllerBase
{
    /// <summary>
    /// Filled by SetData from the current event. ShowEventEndAlertIfEnd compares it with the live
    /// event id to find out that the event has ended or changed.
    /// </summary>
    public int eventId;

    /// <summary>
    /// Cached intimacy level. While it differs from the current setting's level, GetAnimationName
    /// picks the previous pose. The character icon popup's close handler updates it and then plays
    /// the level-up effect.
    /// </summary>
    public int intimacyLevel;

    /// <summary>
    /// Looked up lazily in AddEventExp. It stays null if the lookup fails, and then no floating
    /// "+exp" label is spawned.
    /// </summary>
    private Camera cam;

    public ImageFromFile backgroundLoader;
    public ImageFromFile levelEffectLoader;

    public GameObject uiPanel;

    public UILabel energyText;
    public UILabel energyAmountLabel;
    public UISprite energyBar;

    public UILabel tapPowerText;
    public UILabel tapPowerLabel;

    public UILabel storyText;

    public AssetIconModule shopButtonIcon;
    public UILabel shopButtonText;

    public UILabel pleasureLevelLabel;
    public UILabel pleasureLevelText;
    public UILabel pleasureExpLabel;
    public UISprite pleasureExpBar;

    public ImageFromFile characterIconLoader;
    public GameObject intimacyNotificationIcon;
    public UISprite[] heartIcons;

    public UIButton rewardButton;
    public UISprite rewardButtonLight;
    public UILabel rewardButtonText;
    public GameObject rewardNotificationIcon;

    public TweenPosition nextPoseButtonTween;

    /// <summary>
    /// Once set, CountDisplayEnergy writes the full-recovery countdown into this dialog on every
    /// energy notify, which happens at least once a second.
    /// </summary>
    private UIAlert purchaseEnergyAlert;

    /// <summary>
    /// Energy as displayed: server energy minus the cost of unsent clicks plus regenerated energy.
    /// A tap checks it against energyCost.
    /// </summary>
    private int currentEnergy;
    private int energyLimit;
    private int regenTick;
    /// <summary>
    /// Energy regenerated since enLastRefillTime, clamped so that server energy plus this value
    /// never goes past energyLimit.
    /// </summary>
    private int regenedEnergy;
    /// <summary>
    /// Energy cost of clicks counted locally but not yet confirmed by the server.
    /// </summary>
    private int displayNeedSubtractEnergy;
    /// <summary>
    /// Seconds per regeneration tick; enRefillAmount is the energy added per tick. Both come from
    /// the event settings in SetData.
    /// </summary>
    private int enRefillPeriod;
    private int enRefillAmount;

    public GameObject addExpLabel;
    /// <summary>
    /// Lifetime in seconds of each floating "+exp" label, passed to Destroy.
    /// </summary>
    private float addExpLabelDuration = 1f;

    /// <summary>
    /// True while an add-exp request is in flight. CallAddExpApi returns early while it is set, so
    /// at most one request is outstanding at a time.
    /// </summary>
    private bool addingExp;

    /// <summary>
    /// Cooldown in seconds after each counted tap before canAddExp is true again.
    /// </summary>
    private float addExpCountDown = 0.5f;
    private bool canAddExp = true;

    /// <summary>
    /// Seconds between periodic flushes of pending clicks to the server.
    /// </summary>
    private int addExpClickTime = 5;
    /// <summary>
    /// addExpClickCount counts every tap on this page, and addExpClickSendedCount is how many the
    /// server has acknowledged. Their difference is the pending clicks; for example, 12 taps with 9
    /// sent leaves 3 pending.
    /// </summary>
    private int addExpClickCount;
    private int addExpClickSendedCount;

    private IDisposable addExpClickCountDown;

    /// <summary>
    /// Seconds that story text stays on screen after it has been fully typed out.
    /// </summary>
    private int hideStorySecond = 5;
    /// <summary>
    /// Set when a touch animation starts and cleared when the pet returns to idle. The action-story
    /// timer shows its line only if this is still true.
    /// </summary>
    private bool showActionStory;

    /// <summary>
    /// It starts at -1 while actionStoryIndex starts at 0, so the first action story is index 0
    /// with no reroll. After that, the reroll loop avoids showing the same line twice in a row.
    /// </summary>
    private int LastActionStoryIndex = -1;
    private int actionStoryIndex;
    private double actionStoryNeedSecond;
    private IDisposable showActionStoryCountDown;

    /// <summary>
    /// True once the end animation has played, or straight away in SetData if the event is already
    /// at max level. While the level is max and this is false, taps are ignored.
    /// </summary>
    private bool endAnimationFinished;

    public override void pageSignature()
    {
        signature = PageSignature.EventMainPage;
    }

    /// <summary>
    /// Forces the back button position and hides every nav bar. WillBeBack repeats the same setup
    /// for when navigation returns to this page.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        NavBar.Instance.backButtonForcePosition = true;
        startupUIMode = NavBar.NavBarMode._3HiddenAllBar;
    }

    public override void Start()
    {
        base.Start();
        // Draws the pose-transition panel one sorting step above its configured order.
        nextPoseEffectPanel.sortingOrder += 1;
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        NavBar.Instance.backButtonForcePosition = true;
        startupUIMode = NavBar.NavBarMode._3HiddenAllBar;
        if (petEventAnimationProxy != null)
        {
            // Resets the pet to the idle animation of the current pose after returning from
            // another page.
            petEventAnimationProxy.SetAnimation(GetAnimationName("idle"), true);
        }
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        // Stops any pet voice that is playing so it does not continue over the next page.
        SoundManger.Instance._sfxAudioSource.Stop();
    }

    public override void didDisappear()
    {
        base.didDisappear();
        // Flushes pending clicks when the page goes away and clears any half-typed story line.
        CallAddExpApi();
        storyText.text = string.Empty;
        SoundManger.Instance._sfxAudioSource.Stop();
    }

    /// <summary>
    /// Returns false when no settings exist for the current event or the pet spine cannot be
    /// loaded. Otherwise the result comes from ShowPetSpine.
    /// </summary>
    public bool SetData()
    {
        eventId = EventManager.CurrentEventId();

        if (!EventManager.Instance.EventSettings.ContainsKey(eventId))
        {
            return false;
        }

        PlayerPrefs.SetInt("PetEvent", eventId);
        PlayerPrefs.Save();

        backgroundLoader.LoadTex(@"/pet_event/BG/BlackRim.png");


        energyText.text = Localization.Get("EventEnergy");
        tapPowerText.text = Localization.Get("TapPower");
        shopButtonText.text = Localization.Get("shop");
        pleasureLevelText.text = Localization.Get("PleasureLevel");
        rewardButtonText.text = Localization.Get("reward").ToUpper();

        shopButtonIcon.SetAsset((RewardType)EventManager.CurrentEventSetting().eventExpItemType,
            EventManager.CurrentEventSetting().eventExpItemId.ToString());


        // If the event is already at max level on load, the end animation counts as finished, so
        // later taps show the max-level alert instead of being ignored.
        endAnimationFinished = EventManager.IsEventLevelMax();

        intimacyLevel = EventManager.CurrentIntimacyLevel();

        enRefillPeriod = EventManager.CurrentEventSetting().enRefillTickPeriod;
        enRefillAmount = EventManager.CurrentEventSetting().enRefillTickAmount;

        // Recomputes the displayed energy on every change or forced notify. For example, server
        // energy 20, 3 pending clicks costing 2 each, and 4 regenerated gives 20 - 6 + 4 = 18
        // shown.
        EventManager.Instance.UserEventData.energy.Subscribe(energy =>
            {
                CountDisplayEnergy();
                currentEnergy = energy - displayNeedSubtractEnergy + regenedEnergy;
                energyAmountLabel.text = currentEnergy + " / " + energyLimit;
                energyBar.fillAmount = (float)currentEnergy / energyLimit;
            }
        ).AddTo(this);

        // OnChangeExp folds pending clicks into the experience and may raise the level locally.
        EventManager.Instance.UserEventData.exp.Subscribe(OnChangeExp).AddTo(this);

        // Fires immediately and then every addExpClickTime seconds. Each tick that finds nothing
        // pending returns without sending.
        addExpClickCountDown = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(addExpClickTime))
            .Subscribe(x =>
                {
                    CallAddExpApi();
                }
            ).AddTo(this);

        // Forces an energy notify every second, so regeneration and the purchase countdown advance
        // even when the server value does not change.
        IDisposable reTick1000 =
            Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(x =>
                    {
                        EventManager.Instance.UserEventData.energy.SetValueAndForceNotify(
                        EventManager.Instance.UserEventData.energy.Value);
                    }
                ).AddTo(this);

        PleasureLevelUpdate();
        CheckNotification();

        return ShowPetSpine();
    }

    /// <summary>
    /// Recomputes energyLimit, regenedEnergy and displayNeedSubtractEnergy from server data,
    /// elapsed server time and pending clicks. The energy subscription then combines them into
    /// currentEnergy.
    /// </summary>
    public void CountDisplayEnergy()
    {
        int baseEnergy = EventManager.Instance.UserEventData.energy.Value;
        energyLimit = EventManager.CurrentEventLevelSetting().maxEnergy;

        long lastTime = EventManager.Instance.UserEventData.enLastRefillTime;
        long currentTime = GameTime.Instance.ServerUnixForCountDown;
        // Whole ticks elapsed times the amount per tick, using integer division. For example, 250
        // s elapsed with 1 energy per 60 s gives 250 * 1 / 60 = 4.
        int count = (int)((currentTime - lastTime) * enRefillAmount / enRefillPeriod);
        // Clamped between 0 and the room left below the limit. With base 48 and limit 50, min(4,
        // 2) = 2; if elapsed time is negative, the result is 0.
        regenedEnergy = Math.Max(Math.Min(count, energyLimit - baseEnergy), 0);

        displayNeedSubtractEnergy = (addExpClickCount - addExpClickSendedCount) *
                                    EventManager.CurrentIntimacySetting().energyCost;
        if (purchaseEnergyAlert != null)
        {
            // Seconds until the next tick. With 250 s elapsed and a 60 s period, that is 60 - 250
            // % 60 = 50.
            long waitToNextEnergyTime = enRefillPeriod - (currentTime - lastTime) % enRefillPeriod;
            // Whole periods for the energy still missing after the next tick, plus the wait for
            // that tick. With limit 50 and 45 shown, that is (50 - 46) * 60 + 50 = 290 s.
            var fullRecTime = (energyLimit - (baseEnergy - displayNeedSubtractEnergy + regenedEnergy + 1)) * enRefillPeriod + waitToNextEnergyTime;
            if (baseEnergy - displayNeedSubtractEnergy + regenedEnergy < energyLimit)
            {
                purchaseEnergyAlert.countDownLabel.text = Localization.Get("FullRecover") + " : " + Utility.GetLansaviaTimerFormat(fullRecTime);
            }
            else
            {
                // Displayed energy is at or above the limit, so the countdown shows zero.
                purchaseEnergyAlert.countDownLabel.text = Localization.Get("FullRecover") + " : " + Utility.GetLansaviaTimerFormat(0);
            }
        }
    }

    /// <summary>
    /// Sends the clicks pending at the moment of the call. Taps made while the request is in flight
    /// stay pending and go out with a later flush.
    /// </summary>
    public void CallAddExpApi()
    {
        if (addingExp || addExpClickCount - addExpClickSendedCount == 0)
        {
            return;
        }

        // The count is snapshotted so that a success marks only the clicks actually sent as
        // acknowledged.
        var nowAddExpClickCount = addExpClickCount;

        var parameters = new Hashtable();
        parameters.Add("eventId", eventId);
        parameters.Add("click", nowAddExpClickCount - addExpClickSendedCount);

        var request = new APIRequest(APIPath.AddEventExp, NetworkHandler.HTTP_METHOD_POST, parameters);
        Utility.showLoadingIndicator(false);

        addingExp = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode =>
        {
            addingExp = false;
            addExpClickSendedCount = nowAddExpClickCount;
            // Replacing the server data fires the energy and exp subscriptions, which recompute
            // the display against the new sent count.
            EventManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]);
            Utility.hideHalfLoadingIndicator();
        }, (www, apiError) =>
        {
            // On failure the sent count is left unchanged, so the same clicks are sent again on
            // the next flush.
            addingExp = false;
            Utility.Trace("Add Exp fail!!!!!");
            Utility.hideHalfLoadingIndicator();
        }, null, 10, false);
    }

    /// <summary>
    /// Appends the story one character every 0.025 s to whatever text is already in storyText,
    /// waits hideStorySecond, then clears the label.
    /// </summary>
    public IEnumerator ShowStoryText(string story)
    {
        var showText = story;

        for (int i = 0; i < showText.Length; i++)
        {
            var text = showText[i];
            storyText.text += text;
            yield return new WaitForSeconds(0.025f);
        }
        yield return new WaitForSeconds(hideStorySecond);
        storyText.text = string.Empty;
    }

    /// <summary>
    /// Refreshes tap power, level, character icon and heart sprites from the current intimacy and
    /// level settings.
    /// </summary>
    public void PleasureLevelUpdate()
    {
        tapPowerLabel.text = "+" + EventManager.CurrentIntimacySetting().clickExp;
        pleasureLevelLabel.text = EventManager.CurrentEventLevel().ToString();

        characterIconLoader.LoadTex(EventManager.GetPetIconPath(EventManager.CurrentIntimacySetting().poseLevel));

        // Lights one heart per booster level. The length check stops the index from running past
        // the heartIcons array.
        for (int index = 0; index < EventManager.Instance.UserEventData.boosterLevel; index++)
        {
            if (heartIcons.Length > index)
            {
                heartIcons[index].spriteName = "UI_icon_Heart1";
            }
        }
    }

    /// <summary>
    /// The reward button sprites and the badge follow HaveRewardNotification; the intimacy badge
    /// follows HaveIntimacyNotification.
    /// </summary>
    public void CheckNotification()
    {
        intimacyNotificationIcon.SetActive(EventManager.HaveIntimacyNotification());

        rewardButton.normalSprite = EventManager.HaveRewardNotification() ? "Common Button_4" : "Common Button_3";
        rewardButtonLight.spriteName = EventManager.HaveRewardNotification() ? "Common Button_4" : "Common Button_3";

        rewardNotificationIcon.SetActive(EventManager.HaveRewardNotification());
    }

    /// <summary>
    /// Instantiates the event's pet spine under this page, starts the idle loop, types the first
    /// idle line and hooks up Spine events. Returns false if no asset is found.
    /// </summary>
    public bool ShowPetSpine()
    {
        var petObject = AssetsManager.LoadEventPetSpine(eventId.ToString());
        if (petObject != null)
        {
            GameObject petGameObject = Instantiate(petObject, transform);
            petAnimation = petGameObject.GetComponentInChildren<SkeletonAnimation>();
            petEventAnimationProxy = petGameObject.GetComponent<PetEventAnimationProxy>();
            petGameObject.transform.parent = transform;
            petGameObject.transform.localPosition = Vector3.zero;
            petGameObject.transform.localScale = Vector3.one;

            var animationName = GetAnimationName("idle").ToString();
            // A default mix of zero makes every animation switch cut at once instead of blending.
            petAnimation.state.Data.DefaultMix = 0f;
            petEventAnimationProxy.SetAnimation(GetAnimationName("idle"), true);

            MeshRenderer petMeshRenderer = petAnimation.gameObject.GetComponent<MeshRenderer>();
            petMeshRenderer.sortingOrder = 1;
            petMeshRenderer.enabled = true;

            var conversationSettings = EventManager.CurrentIntimacySetting();
            if (conversationSettings.idleConversation.Count > 0)
            {
                var idleConversation = Extensions.First(EventManager.CurrentIntimacySetting().idleConversation);
                StartCoroutine(ShowStoryText(idleConversation));
            }

            // Routes Spine events such as PlaySound and ShowOverlay to Event.
            petAnimation.state.Event += Event;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The guards run in order: pose transition playing, event ended, max level with the end
    /// animation still pending (ignored silently), then max level reached after the end animation
    /// (alert).
    /// </summary>
    public void OnClickPetSpine()
    {
        if (nextPoseEffecting)
        {
            return;
        }
        if (ShowEventEndAlertIfEnd())
        {
            return;
        }
        if (EventManager.IsEventLevelMax() && !endAnimationFinished)
        {
            return;
        }
        // Here max level implies the end animation has already finished, because the case before
        // it returned otherwise. So this shows the max-level alert and stops the tap.
        if (ShowEventLevelMaxAlertIfMax() && endAnimationFinished)
        {
            return;
        }

        // During the cooldown no experience is added, but the animation and story logic below
        // still run.
        if (canAddExp)
        {
            if (currentEnergy < EventManager.CurrentIntimacySetting().energyCost)
            {
                // Not enough displayed energy; the alert's callback opens the energy purchase
                // dialog.
                Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventEnergyNotEngMsg"), String.Empty, OnClickAddEnergyButton);
                return;
            }

            AddEventExp();
        }

        if (petAnimation != null && petEventAnimationProxy != null)
        {
            // Schedules an action story only when no text is showing and no earlier timer is
            // pending.
            if (storyText.text == string.Empty && showActionStoryCountDown == null)
            {
                var conversationSettings = EventManager.CurrentIntimacySetting();
                if (conversationSettings.actionConversation.Count > 0)
                {
                    // Next(30, 50) returns 30 to 49, so the delay is between 3.0 and 4.9 seconds.
                    actionStoryNeedSecond = new System.Random().Next(30, 50) / 10d;
                    // Rerolls until the index differs from the last line shown, but only when
                    // there is more than one line to choose from.
                    while (LastActionStoryIndex == actionStoryIndex &&
                           EventManager.CurrentIntimacySetting().actionConversation.Count > 1)
                    {
                        actionStoryIndex =
                            new System.Random().Next(0, EventManager.CurrentIntimacySetting().actionConversation.Count);
                    }

                    showActionStoryCountDown = Observable.Timer(TimeSpan.FromSeconds(actionStoryNeedSecond)).Subscribe(
                        x =>
                        {
                            // If the pet has gone back to idle in the meantime, the line is
                            // dropped and LastActionStoryIndex is kept as it was.
                            if (showActionStory)
                            {
                                LastActionStoryIndex = actionStoryIndex;
                                var idleConversation = EventManager.CurrentIntimacySetting().actionConversation[actionStoryIndex];
                                StartCoroutine(ShowStoryText(idleConversation));
                            }

                            // Clears the handle so the next tap can schedule a new story.
                            showActionStoryCountDown.Dispose();
                            showActionStoryCountDown = null;
                        })
                        .AddTo(this);
                }
            }


            // A tap during touch marks that one more touch cycle should follow when the current
            // one completes.
            if (petAnimation.AnimationName == GetAnimationName("touch").ToString())
            {
                nextAnimaion = "touch";
            }
            else if (petAnimation.AnimationName == GetAnimationName("idle").ToString())
            {
                showActionStory = true;
                nextAnimaion = "idle";
                // Completion of the touch animation calls AnimationEnd, which uses nextAnimaion to
                // pick what follows.
                petEventAnimationProxy.SetAnimation(GetAnimationName("touch"), true).Complete += delegate
                {
                    AnimationEnd();
                };
            }
            else if (GetAnimationName("idle") == PetEventAnimationName.end)
            {
                StartCoroutine(ShowEndSpineEffect());
            }
        }
    }

    public void AddEventExp()
    {

        canAddExp = false;

        // Recomputed before this click is counted, so the cap check below uses the energy as it
        // stood just before the tap.
        displayNeedSubtractEnergy = (addExpClickCount - addExpClickSendedCount) * EventManager.CurrentIntimacySetting().energyCost;
        // If displayed energy is at the cap, the regen clock restarts now while keeping the energy
        // already regenerated, so time spent full does not bank extra regeneration.
        if (EventManager.Instance.UserEventData.energy.Value - displayNeedSubtractEnergy + regenedEnergy >= energyLimit)
        {
            // The subtracted time is the ceiling of regenedEnergy * period / amount. With 3
            // regenerated, a 60 s period and 2 per tick, it sets the refill time back (180 + 1) /
            // 2 = 90 s, and CountDisplayEnergy then gives 90 * 2 / 60 = 3 again.
            EventManager.Instance.UserEventData.enLastRefillTime = GameTime.Instance.ServerUnixForCountDown
                - (regenedEnergy > 0 ? ((long)regenedEnergy * enRefillPeriod + enRefillAmount - 1) / enRefillAmount : 0);
        }

        // This single increment is what makes the displayed energy drop and the displayed
        // experience rise, once the forced notifies below run.
        addExpClickCount++;

        if (cam == null)
        {
            try
            {
                // Takes the first Camera on the grandparent object. Any exception here, for
                // example a missing parent, leaves cam null.
                cam = transform.parent.parent.gameObject.GetComponents<Camera>()[0];
            }
            catch
            {
                //cam can not find
            }
        }

        if (cam != null)
        {
            var addExpObject = Instantiate(addExpLabel, gameObject.transform);
            // Converts the screen position of the pointer to a world position, so the label
            // appears where the tap happened.
            var mousePos = cam.ViewportToWorldPoint(cam.ScreenToViewportPoint(Input.mousePosition));
            addExpObject.transform.position = mousePos;
            // The label starts 50 local units above the tap and tweens a further 50 units upward.
            addExpObject.transform.localPosition = addExpObject.transform.localPosition + new Vector3(0f, 50f, 0f);
            addExpObject.GetComponent<TweenPosition>().from = addExpObject.transform.localPosition;
            addExpObject.GetComponent<TweenPosition>().to = addExpObject.transform.localPosition + new Vector3(0f, 50f, 0f);
            addExpObject.GetComponent<UILabel>().text = "+" + EventManager.CurrentIntimacySetting().clickExp;
            addExpObject.SetActive(true);
            Destroy(addExpObject, addExpLabelDuration);
        }
        // Forced notifies make OnChangeExp and the energy subscription include the new pending
        // click at once.
        EventManager.Instance.UserEventData.exp.SetValueAndForceNotify(
            EventManager.Instance.UserEventData.exp.Value);

        EventManager.Instance.UserEventData.energy.SetValueAndForceNotify(
            EventManager.Instance.UserEventData.energy.Value);

        StartCoroutine(CountDownExp());
    }

    public IEnumerator CountDownExp()
    {
        yield return new WaitForSeconds(addExpCountDown);
        canAddExp = true;
    }

    private void OnChangeEnergy(int energy)
    {
        CountDisplayEnergy();
        currentEnergy = energy - displayNeedSubtractEnergy + regenedEnergy;
        energyAmountLabel.text = currentEnergy + " / " + energyLimit;
        energyBar.fillAmount = (float)currentEnergy / energyLimit;
    }

    /// <summary>
    /// Displayed experience is server experience plus the experience of pending clicks. When that
    /// reaches the threshold, the level is raised locally by one per notify.
    /// </summary>
    private void OnChangeExp(int exp)
    {
        //計算暫時增加中的exp
        var waitSendCount = addExpClickCount - addExpClickSendedCount;

        // For example, server exp 100 with 3 pending clicks at 5 exp each gives 115.
        int fakeAddExp = waitSendCount * EventManager.CurrentIntimacySetting().clickExp;
        var reallyExp = exp + fakeAddExp;

        if (!EventManager.IsEventLevelMax())
        {
            if (reallyExp >= EventManager.CurrentEventLevelSetting().requiredExp)
            {
                EventManager.Instance.UserEventData.level += 1;
                if (!EventManager.IsEventLevelMax())
                {
                    // No level-up popup when the new level is the max level.
                    PopupAlert.ShowAlertMessage(Localization.Format("EventLevelUp", EventManager.Instance.UserEventData.level));
                }

                pleasureLevelLabel.text = EventManager.Instance.UserEventData.level.ToString();

                CheckNotification();
            }
        }

        if (EventManager.IsEventLevelMax())
        {
            pleasureExpLabel.text = Localization.Get("max");
            pleasureExpBar.fillAmount = 1;
        }
        else
        {
            int requireExp = EventManager.CurrentEventLevelSetting().requiredExp;
            // Shows progress within the current level. For example, previous threshold 100,
            // current threshold 250 and 130 exp give 30/150.
            if (EventManager.CurrentEventLevel() > 0)
            {
                reallyExp -= EventManager.PrevEventLevelSetting().requiredExp;
                requireExp -= EventManager.PrevEventLevelSetting().requiredExp;
            }

            pleasureExpLabel.text = reallyExp + "/" + requireExp;
            pleasureExpBar.fillAmount = (float)reallyExp / requireExp;
        }
    }

    private static void OnEnergyTimerCallback(long x)
    {
        EventManager.Instance.UserEventData.energy.SetValueAndForceNotify(
            EventManager.Instance.UserEventData.energy.Value);
    }

    private void OnExpTimerCallback(long x)
    {
        CallAddExpApi();
    }


    /// <summary>
    /// What AnimationEnd does next: "touch" plays one more touch cycle, "idle" returns to idle, and
    /// "end" starts the end sequence. GetAnimationName also sets it to "end" whenever the event is
    /// at max level.
    /// </summary>
    private string nextAnimaion;

    /// <summary>
    /// Called when a touch animation completes and chooses the follow-up from nextAnimaion.
    /// </summary>
    public void AnimationEnd()
    {
        if (nextAnimaion == "idle")
        {
            // Returning to idle cancels any pending action story, because that story belongs to
            // the touch animation.
            showActionStory = false;
            if (showActionStoryCountDown != null)
            {
                showActionStoryCountDown.Dispose();
                showActionStoryCountDown = null;
            }

            petEventAnimationProxy.SetAnimation(GetAnimationName(nextAnimaion), true);
        }
        else if (nextAnimaion == "touch")
        {
            // Replays touch with another completion callback, then falls back to idle, so each
            // extra tap during touch adds one more cycle.
            petEventAnimationProxy.SetAnimation(GetAnimationName(nextAnimaion), true)
                .Complete += delegate
                {
                    AnimationEnd();
                }
                ;
            nextAnimaion = "idle";
        }
        else if (nextAnimaion == "end")
        {
            StartCoroutine(ShowEndSpineEffect());
        }
    }

    /// <summary>
    /// Handles Spine animation events raised by the pet.
    /// </summary>
    public void Event(Spine.AnimationState state, int trackIndex, Event e)
    {
        // Pet voices play only while no popup page is open. The previous sound is stopped so
        // voices do not overlap, and CR/LF is trimmed from the event's string.
        if (e.Data.name == "PlaySound" && PagesManager.Instance.popUpPageList.Count <= 0)
        {
            SoundManger.Instance._sfxAudioSource.Stop();
            SoundManger.PlaySound(e.String.Trim(new char[] { '\r', '\n' }));
        }
        // The overlay texture is loaded the first time only; once tex is set, later ShowOverlay
        // events do nothing.
        if (levelEffectLoader.tex == null &&
            e.Data.name == "ShowOverlay")
        {
            levelEffectLoader.LoadTex(string.Format(@"/pet_event/BG/{0}.png", "OverlayEffect"));

        }
    }

    /// <summary>
    /// Builds an enum name of the form "lv{poseLevel}_{status}"; for example, pose level 2 and
    /// "idle" give lv2_idle. Enum.Parse throws if that name is not a member. At max level it
    /// returns end and sets nextAnimaion to "end" as a side effect.
    /// </summary>
    public PetEventAnimationName GetAnimationName(string status, bool isFinish = false)
    {
        if (EventManager.IsEventLevelMax())
        {
            nextAnimaion = "end";
            return PetEventAnimationName.end;
        }
        if (isFinish)
        {
            return (PetEventAnimationName)Enum.Parse(typeof(PetEventAnimationName),
                "lv" + (EventManager.CurrentIntimacySetting().poseLevel - 1) + "_" +
                status);
        }

        // During a pose transition, or while the cached intimacy level lags behind the setting,
        // the previous pose is used. Pose level 3 then yields names such as lv2_idle.
        if (nextPoseEffecting || intimacyLevel != EventManager.CurrentIntimacySetting().level)
        {
            return (PetEventAnimationName)Enum.Parse(typeof(PetEventAnimationName),
                "lv" + (EventManager.CurrentIntimacySetting().poseLevel - 1) + "_" +
                status);
        }
        return (PetEventAnimationName)Enum.Parse(typeof(PetEventAnimationName),
            "lv" + EventManager.CurrentIntimacySetting().poseLevel + "_" +
            status);
    }

    /// <summary>
    /// Plays the pose-finish sequence when the pose level changed and the skeleton has a finish
    /// animation for the previous pose. Otherwise it spawns the generic level-up effect and returns
    /// the pet to idle.
    /// </summary>
    public void ShowIntimacyLevelUpEffect()
    {
        if (EventManager.CurrentIntimacyLevel() > 1 &&
            EventManager.PrevIntimacyLevelSetting().poseLevel != EventManager.CurrentIntimacySetting().poseLevel)
        {
            var data = petAnimation.state.Data.SkeletonData;
            var animationName = GetAnimationName("finish", true);
            if (data.FindAnimation(animationName.ToString()) != null)
            {
                this.StartCoroutine(ShowNewIntimacyLevelUpEffect());
                return;
            }
        }

        // The generic effect is scaled 3x, rendered at order 300, and destroyed after 4 s, but the
        // destroy only happens if the effect has a SkeletonAnimation.
        var effectPetObject = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        effectPetObject.transform.parent = petAnimation.gameObject.transform.parent;
        effectPetObject.transform.localScale = new Vector3(3, 3, 1);
        effectPetObject.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(effectPetObject, 300);
        var petAnimationObject = effectPetObject.GetComponentInChildren<SkeletonAnimation>();
        if (petAnimationObject != null)
        {
            petAnimationObject.state.SetAnimation(0, "play", false);
            Destroy(effectPetObject, 4f);
        }

        petEventAnimationProxy.SetAnimation(GetAnimationName("idle"), true);
    }

    /// <summary>
    /// Sets nextPoseEffecting, hides the back button, story and UI, flashes white, plays the
    /// previous pose's finish loop and types its finish line. After 3 s it reveals the next-pose
    /// button. The flag stays set until ShowNextPoseEffect finishes.
    /// </summary>
    public IEnumerator ShowNewIntimacyLevelUpEffect()
    {
        nextPoseEffecting = true;
        NavBar.Instance.navBackButton.Visible(false);
        storyText.gameObject.SetActive(false);
        nextPoseWhiteFlash.SetActive(true);
        yield return new WaitForSeconds(nextPoseWhiteDuration);

        uiPanel.SetActive(false);
        Debug.Log("finish animation");
        petEventAnimationProxy.SetAnimation(GetAnimationName("finish", true), true);
        yield return new WaitForSeconds(nextPoseWhiteDuration);

        nextPoseWhiteFlash.SetActive(false);

        if (showActionStoryCountDown != null)
        {
            showActionStoryCountDown.Dispose();
            showActionStoryCountDown = null;
        }

        // The finish line comes from the previous intimacy level, matching the previous pose whose
        // finish animation is playing.
        var conversationSettings = EventManager.PrevIntimacyLevelSetting();
        if (conversationSettings.finishConversation.Count > 0)
        {
            storyText.gameObject.SetActive(true);
            var idleConversation = Extensions.First(EventManager.PrevIntimacyLevelSetting().finishConversation);
            StartCoroutine(ShowStoryText(idleConversation));
        }
        yield return new WaitForSeconds(3);
        nextPoseButtonTween.ResetToBeginning();
        nextPoseButtonTween.PlayForward();
        nextPoseButtonTween.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs only while the event is at max level: it shows the end flash, switches to the end loop,
    /// and then marks the end animation as finished, which re-enables the tap guards.
    /// </summary>
    public IEnumerator ShowEndSpineEffect()
    {
        if (GetAnimationName("idle") == PetEventAnimationName.end)
        {
            endFlash.SetActive(true);
            yield return new WaitForSeconds(endFlashDuration);

            petEventAnimationProxy.SetAnimation(PetEventAnimationName.end, true);
            yield return new WaitForSeconds(endFlashDuration);
            endAnimationFinished = true;
            endFlash.SetActive(false);
        }
    }

    /// <summary>
    /// Detects that the event has ended by comparing the live event id with the one loaded in
    /// SetData. The alert's callback navigates back out of the page.
    /// </summary>
    public bool ShowEventEndAlertIfEnd()
    {
        if (EventManager.CurrentEventId() != eventId)
        {
            string title = Localization.Get("Notice");
            string msg = Localization.Format("EventIsEnd");

            Action callback = pageManager.OnBackButtonTapped;
            Utility.ShowAlertMessageBox(title, msg, String.Empty, callback);
        }

        return EventManager.CurrentEventId() != eventId;
    }

    public bool ShowEventLevelMaxAlertIfMax()
    {
        if (EventManager.IsEventLevelMax())
        {
            string title = Localization.Get("Notice");
            string msg = Localization.Format("EventLevelIsMax");

            Utility.ShowAlertMessageBox(title, msg, String.Empty, null);
        }

        return EventManager.IsEventLevelMax();
    }

    /// <summary>
    /// Shows a gem purchase dialog priced by refill count and keeps it in purchaseEnergyAlert, so
    /// its countdown stays updated. On confirm, it posts the purchase and applies the returned
    /// event data.
    /// </summary>
    public void OnClickAddEnergyButton()
    {
        if (nextPoseEffecting)
        {
            return;
        }
        if (ShowEventEndAlertIfEnd())
        {
            return;
        }
        if (ShowEventLevelMaxAlertIfMax())
        {
            return;
        }

        UserEventData userEventData = EventManager.Instance.UserEventData;
        EventSetting setting = EventManager.CurrentEventSetting();

        // The index is clamped to the last price, so further refills keep that price. With costs
        // [10, 20, 40] and 5 refills, the cost is 40.
        int refillCount = Mathf.Min(userEventData.enRefillCount, setting.energyRefillCost.Count - 1);
        int cost = setting.energyRefillCost[refillCount];

        int energyAmount = setting.energyRefillAmount;
        SimpleJSON.JSONArray costJsonArray = new SimpleJSON.JSONArray();

        JSONObject purchaseCost = new JSONObject();
        purchaseCost.AddField("asset_id", 0);
        purchaseCost.AddField("asset_type", 1);
        purchaseCost.AddField("value", cost);
        // The cost entry is built with JSONObject and then re-parsed into a SimpleJSON node for
        // the request body.
        costJsonArray.Add(SimpleJSON.JSONNode.Parse(purchaseCost.ToString()));

        purchaseEnergyAlert = Utility.ShowConfirmPurchaseDialog(
            Localization.Get("PurchaseEnergy"),
            Localization.Format("purchaseEnergyConfimMsg", energyAmount),
            RewardType.Gem,
            cost,
            string.Empty,
            () =>
            {
                var parameters = new Hashtable();
                parameters.Add("eventId", eventId);
                parameters.Add("cost", costJsonArray);

                var request = new APIRequest(APIPath.PurchaseEventEnergy, NetworkHandler.HTTP_METHOD_POST, parameters);
                Utility.showLoadingIndicator(false);

                APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode =>
                {
                    EventManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]);
                    Utility.hideHalfLoadingIndicator();
                }, (www, apiError) =>
                {
                    Utility.Trace("Event Energy Purchase fail!!!!!");
                    Utility.hideHalfLoadingIndicator();
                }, null, 10, false);
            },
            null,
            true,
            "(" + Localization.Format("eventEnergyPurchaseTimes", userEventData.enRefillCount) + ")"
        );

        // Fills the countdown label at once instead of waiting for the next one-second tick.
        CountDisplayEnergy();
        purchaseEnergyAlert.countDownLabel.gameObject.SetActive(true);
    }

    public void OnClickInfoButton()
    {
        if (nextPoseEffecting)
        {
            return;
        }
        if (ShowEventEndAlertIfEnd())
        {
            return;
        }
        SoundManger.Instance._sfxAudioSource.Stop();
        // Opens the guide popup for this event; the popup receives the event id as a string.
        GameObject popPageObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/EventGuidePopup") as GameObject);
        popPageObject.GetComponent<EventGuidePopup>().eventId = eventId.ToString();
    }

    public void OnClickShopButton()
    {
        if (nextPoseEffecting)
        {
            return;
        }
        if (ShowEventEndAlertIfEnd())
        {
            return;
        }
        if (ShowEventLevelMaxAlertIfMax())
        {
            return;
        }
        SoundManger.Instance._sfxAudioSource.Stop();
        GameObject popPageObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/EventShopPopup") as GameObject);
        EventShopPopup eventShopPopup = popPageObject.GetComponent<EventShopPopup>();
        // Closing the shop refreshes the notification badges.
        eventShopPopup.onCloseDelegate = new PopupPageContainer.OnCloseDelegate(CheckNotification);
    }

    public void OnClickCharacterIcon()
    {
        if (nextPoseEffecting)
        {
            return;
        }
        if (ShowEventEndAlertIfEnd())
        {
            return;
        }
        if (ShowEventLevelMaxAlertIfMax())
        {
            return;
        }
        // Flushes pending clicks before the popup opens, so it works from up-to-date server data.
        CallAddExpApi();
        SoundManger.Instance._sfxAudioSource.Stop();
        GameObject popPageObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/IntimacyLevelPopup") as GameObject);
        IntimacyLevelPopup intimacyLevelPopup = popPageObject.GetComponent<IntimacyLevelPopup>();
        intimacyLevelPopup.onCloseDelegate = new PopupPageContainer.OnCloseDelegate(() =>
        {
            if (intimacyLevelPopup.showShopPage)
            {
                OnClickShopButton();
            }
            var intimacySetting = EventManager.CurrentIntimacySetting();
            PleasureLevelUpdate();
            CheckNotification();
            // Intimacy rose while the popup was open: the cached level is updated, then the
            // level-up or pose-finish effect plays.
            if (intimacyLevel != intimacySetting.level)
            {
                intimacyLevel = intimacySetting.level;
                ShowIntimacyLevelUpEffect();
            }
        });
    }

    public void OnClickRewardButton()
    {
        if (nextPoseEffecting)
        {
            return;
        }

        if (ShowEventEndAlertIfEnd())
        {
            return;
        }
        // Flushes pending clicks so the reward popup reflects every tap made so far.
        CallAddExpApi();
        SoundManger.Instance._sfxAudioSource.Stop();
        GameObject popPageObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/EventRewardPopup") as GameObject);
        var eventRewardPopup = popPageObject.GetComponent<EventRewardPopup>();
        eventRewardPopup.petId = EventManager.CurrentEventSetting().petId;
        eventRewardPopup.rewardLevel = EventManager.Instance.UserEventData.rewardLevel;
        eventRewardPopup.curlevel = EventManager.CurrentEventLevel();
        eventRewardPopup.eventLevelSettings = EventManager.CurrentEventSetting().levelSetting;
        eventRewardPopup.eventType = PetEventType.Click_Event;
        eventRewardPopup.eventId = eventId;
        eventRewardPopup.onCloseDelegate = new PopupPageContainer.OnCloseDelegate(CheckNotification);
    }

    public SkeletonAnimation petAnimation;
    public PetEventAnimationProxy petEventAnimationProxy;

    /// <summary>
    /// True from the start of the pose-finish sequence until the next-pose black flash ends. Every
    /// click handler returns early while it is set, and GetAnimationName picks the previous pose.
    /// </summary>
    public bool nextPoseEffecting;

    public UIPanel nextPoseEffectPanel;
    /// <summary>
    /// Seconds per stage of the white flash, the black flash and the end flash.
    /// </summary>
    private float nextPoseWhiteDuration = 3;
    private float nextPoseBlackDuration = 3;
    private float endFlashDuration = 3;
    public GameObject nextPoseWhiteFlash;
    public GameObject nextPoseBlackFlash;
    public GameObject endFlash;

    /// <summary>
    /// Hides the next-pose button and starts the black-flash transition into the new pose.
    /// </summary>
    public void OnClickNextPoseButton()
    {
        nextPoseButtonTween.gameObject.SetActive(false);
        this.StartCoroutine(ShowNextPoseEffect());
    }
    public IEnumerator ShowNextPoseEffect()
    {
        this.nextPoseBlackFlash.SetActive(true);

        yield return new WaitForSeconds(this.nextPoseBlackDuration);

        this.uiPanel.SetActive(true);
        storyText.gameObject.SetActive(true);
        // The flag is cleared briefly so GetAnimationName resolves the new pose's idle. It is then
        // set again to keep input blocked for the second half of the flash.
        this.nextPoseEffecting = false;
        this.petEventAnimationProxy.SetAnimation(GetAnimationName("idle"), true);

        this.nextPoseEffecting = true;
        yield return new WaitForSeconds(this.nextPoseBlackDuration);

        this.nextPoseBlackFlash.SetActive(false);
        NavBar.Instance.navBackButton.Visible(true);
        this.nextPoseEffecting = false;

    }
}
