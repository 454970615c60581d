/*
 * Runs the companion training room: it loads the companion's Spine model, binds loyalty level,
 * experience, skill points and training energy from reactive player data to labels, and builds one
 * training item per configured entry. Setup must run first because it fills companionConfig,
 * userRecord and itemIcons, which the touch effects, sound names and tutorial guides read later.
 * Each successful training from an item queues a reward text, drained one per frame, and plays the
 * companion's touch reaction. Every subscription goes into the shared disposables, while the
 * energy countdown timer is held apart so it can be replaced on each energy change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UniRx;
using UnityEngine;

public class CompanionTrainingPage : PageControllerBase
{
    public ImageFromFile BGImage;
    public UILabel loyaltyLevel;
    public UILabel loyaltyExp;
    public UISprite expProgress;
    public UILabel skillPoint;

    public CompanionTrainItem[] itemIcons;
    public UILabel trainingPoint;
    public UILabel refillCountDown;

    public UIGrid itemIconGrid;
    public CompanionTrainItem itemPrefab;

    SkeletonAnimation skeleton;
    public UILabel ItemEffectTextPrefab;
    public UIButton topupBtn;
    
    /// <summary>
    /// Waits a frame before loading so the page's panel exists. It then puts the model's renderer
    /// one above the content panel and raises the panel's order by one as well, before starting the
    /// idle loop.
    /// </summary>
    public IEnumerator createSpine()
    {
        yield return new WaitForEndOfFrame();
        
        var skeletonObj = AssetsManager.LoadCompanionSpine(companionConfig.id);

        if (skeletonObj != null)
        {
            var skeletonPrefab = Instantiate(skeletonObj, transform) as GameObject;

            skeleton = skeletonPrefab.GetComponentInChildren<SkeletonAnimation>();
            yield return new WaitForEndOfFrame();
            
            if (skeleton)
            {
                skeleton.gameObject.GetComponent<MeshRenderer>().sortingOrder = ContentPanel.sortingOrder + 1;
                ContentPanel.sortingOrder += 1;
            }

            bossAnimation = skeletonPrefab.GetComponent<CompanionAnimationProxy>();

            if (bossAnimation != null)
            {
                bossAnimation.PlaybackSpeed =
                    bossAnimation.GetSpeedSetting(CompanionAnimationName.Train_Idle, CompanionAnimationSpeed.Normal);
                bossAnimation.SetAnimation(CompanionAnimationName.Train_Idle);
            }
        }
    }

    /// <summary>
    /// Owns every long-lived subscription on the page and is cleared in OnDestroy.
    /// </summary>
    CompositeDisposable disposables = new CompositeDisposable();
    public CompanionSetting companionConfig;
    public UserCompanionRecord userRecord;

    /// <summary>
    /// Lets the level subscription skip the level-up popup on the first value it receives, so only
    /// later changes are announced.
    /// </summary>
    bool firstTime = true;
    public GameObject ChatBox;
    public UILabel ChatMsg;

    /// <summary>
    /// Returns false when the player does not own this companion. In that case only the background,
    /// title and Spine model are set up, and no bindings are made.
    /// </summary>
    public bool Setup(CompanionSetting companionSetting)
    {
        // Keeps the chat bubble hidden until a touch pops it open.
        ChatBox.transform.localScale = Vector3.zero;
        
        title = Localization.Get("TrainRoom");
        
        BGImage.filePath = "/companion/bg/trainRoom.png";
        BGImage.LoadTex();
        companionConfig = companionSetting;

        StartCoroutine(createSpine());

        if (!CompanionManager.Instance.UserCompanions.ContainsKey(companionSetting.id))
        {
            return false;
        }

        userRecord = CompanionManager.Instance.UserCompanions[companionSetting.id];

        userRecord.level.Subscribe(
            level =>
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    PopupAlert.ShowAlertMessage(Localization.Format("LoyaltyLevelUp", level, CompanionSettingHelper.MaxSkillLevel(userRecord)));
                }

                loyaltyLevel.text = "LV" + level;
            }).AddTo(disposables);

        CompanionSettingHelper.GetCurrentExp(userRecord).Subscribe(
            exp =>
            {
                // The float cast below avoids integer division, so 30 of 120 gives a fill of 0.25.
                var maxExp = CompanionSettingHelper.NextLevelExpRequired(userRecord);

                if (CompanionSettingHelper.ReachMaxLevel(userRecord))
                {
                    loyaltyExp.text = "MAX";
                    expProgress.fillAmount = 1f;
                }
                else
                {
                    loyaltyExp.text = (exp) + "/" + (maxExp);
                    expProgress.fillAmount = Mathf.Clamp01((float) exp / maxExp);
                }
            }).AddTo(disposables);

            userRecord.skillPoint.Subscribe(
                skillPoint => { this.skillPoint.text = skillPoint.ToString(); }).AddTo(disposables);

            // Each entry becomes one item icon in the order it is enumerated, and its slot number
            // is that position. The guides later use slot 3, so four entries are expected.
            var configItems = CompanionManager.Instance.CompanionTrainSetting[companionSetting.id];

        itemIcons = new CompanionTrainItem[4];
        
            if (configItems != null)
            {
                var slot = 0;
                foreach (var trainConfig in configItems)
                {
                    var icon = Instantiate(itemPrefab, itemIconGrid.transform);
                    itemIcons[slot] = icon;

                    icon.SetupItem(trainConfig.Value, companionSetting.id, this);
                    icon.OnTrainSuccess
                        .Subscribe(eff =>
                        {
                            ShowRewardLabel(eff);
                            ShowTouchEffect(eff.slot);
                            
                        }).AddTo(disposables);
                    slot++;
                }
            }
        
       

        // Laid out only after all icons are parented, so the grid sees the full set.
        itemIconGrid.Reposition();


        // Every energy change rebuilds the countdown, and the earlier timer is disposed first so
        // only one runs at a time.
        MainGameController.RunningGame.playerInfo.companionTrainEnergy.Subscribe(energy =>
        {
            if (remainTimeUpdateTask != null)
            {
                remainTimeUpdateTask.Dispose();
            }

            var progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();

            // Server time is shifted back by the timezone offset to match the base of the last-use
            // timestamp.
            double elapsedSec =
                (GameTime.Instance.ServerTime.AddHours(-(GameTime.Instance.serverTimezone)) -
                 MainGameController.RunningGame.playerInfo.companionEnergyLastUseTime.Value).TotalSeconds;

            // Whole refill rounds since last use. For example, a 600 s restore time with 1500 s
            // elapsed gives 2 rounds, and a unit of 5 restores 10.
            int restoreRound = (int) (elapsedSec / ServerSettingManager.Instance.companionEnergyRestoreTime);

            int restoreEnergy = restoreRound * ServerSettingManager.Instance.companionEnergyRestoreUnit;

            // Capped at the limit, but never below the stored value. With energy 3, 10 restored
            // and a limit of 20, the result is 13, while stored energy already over the limit
            // stays as it is.
            int currentEn = Mathf.Max(energy,
                Mathf.Min(energy + restoreEnergy, progressionSetting.companionTrainEnLimit));
            // Top-up is only offered once energy has run out.
            topupBtn.isEnabled = currentEn <= 0;
            if (currentEn >= progressionSetting.companionTrainEnLimit)
            {
                trainingPoint.color = new Color(0.33333f, 0.4549f, 0.662745f);
                trainingPoint.text = (currentEn) + "/" + progressionSetting.companionTrainEnLimit;

                refillCountDown.text = string.Empty;
            }
            else
            {
                // The end of the round in progress. With 2 rounds done and 600 s per round, it is
                // the last use plus 1800 s.
                var nextUpdateTime = MainGameController.RunningGame.playerInfo.companionEnergyLastUseTime.Value
                    .AddSeconds((restoreRound + 1) * ServerSettingManager.Instance.companionEnergyRestoreTime);
                remainTimeUpdateTask = Observable.Timer(TimeSpan.FromSeconds(0),
                        TimeSpan.FromSeconds(1))
                    .Subscribe(x =>
                    {
                        var currentTime = GameTime.Instance.ServerTime;

                        // Once the refill moment passes, re-sending the same energy value re-runs
                        // this handler, which recomputes energy and replaces this timer.
                        if (currentTime.AddHours(-(GameTime.Instance.serverTimezone)) > nextUpdateTime)
                        {
                            // Time to update MainGameController.RunningGame.playerInfo.companionTrainEnergy value;
                            MainGameController.RunningGame.playerInfo.companionTrainEnergy
                                .SetValueAndForceNotify(MainGameController.RunningGame.playerInfo.companionTrainEnergy
                                    .Value);
                        }
                        else
                        {
                            refillCountDown.text =
                                Utility.HourLeftString((long) (nextUpdateTime -
                                                               GameTime.Instance.ServerTime.AddHours(
                                                                   -(GameTime.Instance.serverTimezone))).TotalSeconds);
                            trainingPoint.text = currentEn.ToString() + "/" +
                                                 progressionSetting.companionTrainEnLimit;
                            if (currentEn <= 0)
                            {
                                trainingPoint.color = Color.red;
                            }
                            else
                            {
                                trainingPoint.color = new Color(0.33333f, 0.4549f, 0.662745f);
                            }
                        }
                    });
            }
        }).AddTo(disposables);

        // Shows at most one queued reward text per frame, so bursts of rewards come out spaced
        // apart. Each label floats 50 units up over half a second and is then destroyed.
        Observable.EveryUpdate().Subscribe(x =>
        {
            if (trainTextQueue.Count > 0)
            {
                var label = Instantiate(ItemEffectTextPrefab, ContentPanel.transform);
                TweenPosition.Begin(label.gameObject, 0.5f, label.transform.position + Vector3.up * 50f);
                label.text = trainTextQueue.Dequeue();
                Destroy(label.gameObject, 0.5f);
            }
        }).AddTo(disposables);

        CheckTutorial();

        return true;
    }

    /// <summary>
    /// Does nothing while another alert is already open. Otherwise it offers a gem purchase while
    /// purchases remain, a notice at the top progression level, or a link to the VIP page.
    /// </summary>
    public void OnTopupTrainPoint()
    {
        if (Utility.lastAlert != null)
        {
            return;
        }

        var progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
        var companionEnergyPurchasedCount = MainGameController.RunningGame.playerInfo.companionEnergyPurchaseCount.Value;

        if (progressionSetting.companionTrainingEnergyPurchaseLimit > companionEnergyPurchasedCount)
        {
            // Later purchases reuse the last cost entry. For example, with 3 costs and 5 purchases
            // made, index 2 is charged.
            var index = Mathf.Min(ServerSettingManager.Instance.companionEnergyResetCost.Length - 1,
                companionEnergyPurchasedCount);

            var cost = ServerSettingManager.Instance.companionEnergyResetCost[index];
            
            Utility.ShowConfirmPurchaseDialog(Localization.Get("PurchaseTrainPoint"),
                Localization.Get("PurchaseTrainPointMsg"), RewardType.Gem, cost, string.Empty,
                () =>
                {
                    CompanionManager.Instance.PurchaseTrainPoint().CatchIgnore()
                        .Subscribe()
                        .AddTo(disposables);
                }, null, true,
                "(" + Localization.Get("purchaseChances") + " " +
                (progressionSetting.companionTrainingEnergyPurchaseLimit - companionEnergyPurchasedCount) + "/" +
                progressionSetting.companionTrainingEnergyPurchaseLimit + ")");

            Debug.Log("on tap ");
        }
        else if (MainGameController.RunningGame.playerInfo.progressionLevel >=
                   ServerSettingManager.Instance.dict_ProgressionSetting.Count)
        {
            Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances_VIPMax"),
                null);
        }
        else
        {
            Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances"), () =>
            {
                NavBar.Instance.navTopBar.OnVIPButtonClick();
            }, null,
            true);
        }
    }
    
    /// <summary>
    /// Set only by createSpine, so touch reactions skip the animation if the model has no proxy.
    /// </summary>
    CompanionAnimationProxy bossAnimation;
    /// <summary>
    /// Kept out of disposables because it is replaced on every energy change; OnDestroy disposes it
    /// separately.
    /// </summary>
    IDisposable remainTimeUpdateTask;

    /// <summary>
    /// Plays the touch animation once and then returns to the idle loop. It also pops the chat
    /// bubble with a random line and spawns a heart.
    /// </summary>
    public void ShowTouchEffect(int slot)
    {
        if (bossAnimation != null)
        {
            bossAnimation.PlaybackSpeed =
                bossAnimation.GetSpeedSetting(CompanionAnimationName.Train_Touch, CompanionAnimationSpeed.Normal);
            bossAnimation.SetAnimation(CompanionAnimationName.Train_Touch, false);

            bossAnimation.PlaybackSpeed =
                bossAnimation.GetSpeedSetting(CompanionAnimationName.Train_Idle, CompanionAnimationSpeed.Normal);
            bossAnimation.PlayAnimation(CompanionAnimationName.Train_Idle, 0.5f);
        }

        var list = CompanionSettingHelper.GetChatList(userRecord);
        if (list != null && list.Length > 0)
        {
            // The integer Range excludes its upper bound, so the index is always a valid position
            // in the list.
            var index = UnityEngine.Random.Range(0, list.Length);
            
            if (index < list.Length)
            {
                ChatMsg.text = list[index];
                // Reset to zero before tweening, so every touch replays the pop-in even while the
                // bubble is open.
                ChatBox.transform.localScale = Vector3.zero;
                TweenScale.Begin(ChatBox, 0.2f, Vector3.one);
            }
        }
        
        
        if (heartEffect != null)
        {
            var heart = Instantiate(heartEffect, transform);
            // Random spot within 150 units of the page centre.
            heart.transform.localPosition = (UnityEngine.Random.insideUnitCircle * 150f);
            
            // Sorted two above the panel's current order, so the heart draws over the model.
            heart.gameObject.GetComponentInChildren<MeshRenderer>().sortingOrder = ContentPanel.sortingOrder+2;
            
            // The spawned heart object is destroyed after two seconds.
            Destroy(heart, 2f);
        }
        
        
        SoundManger soundManger = SoundManger.Instance;
        // With random set, the slot is not used, and one of five clips for this companion is
        // chosen instead.
        var sfx = soundNameOf(slot, true);
        
        if (!soundManger._sfxAudioSource.isPlaying || soundPlaying != sfx)
        {
            soundPlaying = sfx;
        }
    }

    /// <summary>
    /// Disposes the countdown timer and clears all bindings, so no callback touches destroyed
    /// labels.
    /// </summary>
    void OnDestroy()
    {
        if (remainTimeUpdateTask != null)
        {
            remainTimeUpdateTask.Dispose();
        }

        if (disposables != null)
        {
            disposables.Clear();
        }
    }

    public GameObject heartEffect;

    public override void didAppear()
    {
        // While the page is shown, the title bar shows only the back button, and the chat button
        // is restored on disappear.
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton);
        NavBar.Instance.navBackButton.Visible();
        NavBar.Instance.navChatButton.Visible(false);

        PreloadSFX();
        
        base.didAppear();
    }

    string soundPlaying = string.Empty;

    public override void didDisappear()
    {
        UnloadSFX();
        NavBar.Instance.navChatButton.Visible();
        base.didDisappear();
    }

    /// <summary>
    /// Filled by ShowRewardLabel and drained by the per-frame subscription in Setup.
    /// </summary>
    Queue<string> trainTextQueue = new Queue<string>();

    /// <summary>
    /// Builds one text per training. Loyalty is shown including the progression bonus, or as a
    /// max-level notice once the companion is capped. Skill points are appended when the training
    /// grants them.
    /// </summary>
    public void ShowRewardLabel(CompanionTrainingSetting info)
    {
        var descText = string.Empty;

        var progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
        // For example, a bonus of 2 and a reward of 5 display as loyalty + 7.
        var totalLoyalty = progressionSetting.companionTrainingExtraLoyalty + info.loyaltyReward;

        if (info.loyaltyReward > 0)
        {
            if (CompanionSettingHelper.ReachMaxLevel(userRecord))
            {
                descText += Localization.Get("companionLevelMax");
            }
            else
            {
                descText += Localization.Get("loyaltyGain") + " + " + totalLoyalty + "\n";
            }
        }

        if (info.skillPointReward > 0)
        {
            descText += Localization.Get("skillPointGain") + " + " + info.skillPointReward;
        }

        trainTextQueue.Enqueue(descText);
    }

    public UIWidget skillPointRegion;
    public UIWidget levelRegion;
    public UIWidget itemRegion;
    public UIWidget energyRegion;
    
    void PreloadSFX()
    {
    }


    /// <summary>
    /// Builds the clip path from the companion id. For example, id 7 with track 2 gives
    /// companion/7_2.mp3, and random mode picks a suffix from 0 to 4.
    /// </summary>
    string soundNameOf(int track, bool random = false)
    {
        if (random)
        {
            return string.Format("companion/{0}_{1}.mp3", companionConfig.id, UnityEngine.Random.Range(0, 5));
        }
        
        return string.Format("companion/{0}_{1}.mp3", companionConfig.id, track);
    }

    void UnloadSFX()
    {
        SoundManger.Instance.UnloadSFX();
    }
    
    public override void pageSignature()
    {
        signature = PageSignature.Companion;
    }

    /// <summary>
    /// Runs the guides only at the CompanionAnimationCriteriaView step. Each SelectMany calls the
    /// next guide only after the previous one emits, so the five guides appear strictly one after
    /// another.
    /// </summary>
    public void CheckTutorial()
    {
        var step = TutorialManager.CurrentTutorial.CurrentTutorialStep();

        if (step != TutorialStepID.CompanionAnimationCriteriaView)
        {
            return;
        }

        var tutorialFlow = ShowItemGuide()
            .SelectMany(r1 => ShowEnergyGuide(), (r1, r2) => { return new {r1, r2}; })
            .SelectMany(a => ShowUseItemGuide(), (a, r3) => { return new {a, r3}; })
            .SelectMany(a => ShowLevelUpGuide(), (a, r4) => { return new {a, r4}; })
            .SelectMany(a => ShowBackBtnGuide(), (a, r5) => { return new {a.a.a.r1, a.a.a.r2}; });
        tutorialFlow.Subscribe().AddTo(disposables);
    }

    /// <summary>
    /// Each guide returns a subject that emits once and completes when its text is dismissed. This
    /// one points at the fourth item icon.
    /// </summary>
    IObservable<bool> ShowItemGuide()
    {
        Subject<bool> promise = new Subject<bool>();

        GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.07"), GuideDialogPosition.Center, () =>
        {
            GuideDialog.DismissGuideText();
            promise.OnNext(true);
            promise.OnCompleted();
        });
        GuideDialog.ShowFingerOnTarget(itemIcons[3].gameObject);

        return promise.AsObservable();
    }

    IObservable<bool> ShowEnergyGuide()
    {
        Subject<bool> promise = new Subject<bool>();

        // The highlight region is shown only while its guide text is up.
        energyRegion.gameObject.SetActive(true);
        GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.08"), GuideDialogPosition.Center, () =>
        {
            energyRegion.gameObject.SetActive(false);
            GuideDialog.DismissGuideText();
            promise.OnNext(true);
            promise.OnCompleted();
        });
        GuideDialog.ShowFingerOnTarget(energyRegion.gameObject);

        return promise.AsObservable();
    }

    /// <summary>
    /// After its text is dismissed, this guide waits until the companion reaches level 2. That is
    /// detected by the level subscription or by a one-second poll that also re-shows the forced
    /// finger on the fourth item whenever it has been hidden.
    /// </summary>
    IObservable<bool> ShowUseItemGuide()
    {
        Subject<bool> promise = new Subject<bool>();

        GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.09"), GuideDialogPosition.Center,
            () =>
            {
                var targetItem = itemIcons[3];

                var checkEverySecond = new CompositeDisposable();
                
                // TakeWhile ends this subscription once the level passes 2.
                userRecord.level.TakeWhile(lv => lv <= 2)
                .Subscribe(level =>
                    {
                        if (level >= 2)
                        {
                            GuideDialog.DismissGuideText();
                            MainGameController.RunningGame.pageManager.TutorialControl.Hide();
                            // Stops the one-second poll, since the goal is met.
                            checkEverySecond.Clear();
                            
                            promise.OnNext(true);
                            promise.OnCompleted();

                            // The next tutorial step is recorded one second after the guide
                            // completes.
                            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe((t) =>
                            {
                                TutorialManager.CurrentTutorial
                                    .UpdateTutorialStep(TutorialStepID.CompanionTrainItemUsed);
                            });
                        }
                    }).AddTo(disposables);

                // Also covers a level that is already at 2 or more and fires on the first tick,
                // because the timer starts at zero delay.
                Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1))
                    .Subscribe((ticks) =>
                    {
                        if (userRecord.level.Value < 2 &&
                            !MainGameController.RunningGame.pageManager.TutorialControl.IsShowing())
                        {
                            MainGameController.RunningGame.pageManager.TutorialControl
                                .ShowFingerOnTarget(targetItem.itemIcon.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () => { }, false);
                        }

                        if (userRecord.level.Value >= 2)
                        {
                            GuideDialog.DismissGuideText();
                            MainGameController.RunningGame.pageManager.TutorialControl.Hide();
                            checkEverySecond.Clear();

                            promise.OnNext(true);
                            promise.OnCompleted();

                            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe((t) =>
                            {
                                TutorialManager.CurrentTutorial
                                    .UpdateTutorialStep(TutorialStepID.CompanionTrainItemUsed);
                            });
                        }
                    }).AddTo(checkEverySecond);

                
            });

        return promise.AsObservable();
    }
    
    IObservable<bool> ShowLevelUpGuide()
    {
        Subject<bool> promise = new Subject<bool>();

        // The level region is activated only while this guide's text is showing.
        levelRegion.gameObject.SetActive(true);
        GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.10"), GuideDialogPosition.Center, () =>
        {
            levelRegion.gameObject.SetActive(false);
            GuideDialog.DismissGuideText();
            promise.OnNext(true);
            promise.OnCompleted();
        });
        GuideDialog.ShowFingerOnTarget(levelRegion.gameObject);

        return promise.AsObservable();
    }
    
    /// <summary>
    /// Completes only when the player taps the back button under the forced finger, so the tutorial
    /// chain finishes on leaving the page.
    /// </summary>
    IObservable<bool> ShowBackBtnGuide()
    {
        Subject<bool> promise = new Subject<bool>();

        GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.11"), GuideDialogPosition.Center, () =>
        {
            GuideDialog.DismissGuideText();
            MainGameController.RunningGame.pageManager.TutorialControl
                .ShowFingerOnTarget(NavBar.Instance.navBackButton.box.GetComponent<UIWidget>(),
                    TutorialManager.TutorialMode.Forcibly, () => { promise.OnNext(true); promise.OnCompleted(); },
                    false);
        });

        return promise.AsObservable();
    }
}
