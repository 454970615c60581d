/*
 * Builds and drives the companion list page with two tabs. The collected tab shows every companion
 * the player owns or could unlock now, highest rarity first; the locked tab shows the rest, lowest
 * rarity first. Each tab switch rebuilds a list of CompanionBannerData objects and hands it to the
 * scroll module, which fills pooled CompanionBanner cells through OnCellUpdate. After every
 * rebuild, appearance or return, CheckTutorial reads the current tutorial step and points the
 * guide finger at a button on the first pooled banner.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using System;

public class CompanionBossListPage : PageControllerBase
{
    public UIScrollModule scrollModule;

    public TabBar buttonBar;

    public UIButton btnCollected;
    public UIButton btnLocked;

    /// <summary>
    /// Per-cell payload that the scroll module hands back to OnCellUpdate. unlocked records which
    /// tab built the entry, not whether the player owns the companion.
    /// </summary>
    public class CompanionBannerData
    {
        public CompanionSetting companionSetting;
        public bool unlocked;
        public CompanionBossListPage companionBossListPage;

        public CompanionBannerData(CompanionSetting companionSetting, bool unlocked, CompanionBossListPage companionBossListPage)
        {
            this.companionSetting = companionSetting;
            this.unlocked = unlocked;
            this.companionBossListPage = companionBossListPage;
        }
    }

    public override void pageSignature()
    {
        signature = PageSignature.Companion;
    }

    public void SetupPage()
    {
        title = Localization.Get("PlayRoom_Title");

        // Shows the collected tab first, which also builds the list data and runs the first
        // tutorial check.
        OnCollectedBtnClicked();

        buttonBar.OnTabBarSelected = onTabBarSelected;
        // Registers OnCellUpdate as the callback that fills a pooled cell from one
        // CompanionBannerData entry.
        base.StartCoroutine(scrollModule.initPool(4, OnCellUpdate, 1, 2));

        UserActivityStream.Instance.PlayRoomView(CompanionManager.Instance.UserCompanions.Count, CompanionManager.Instance.UserCompanions);
    }

    private void OnCellUpdate(GameObject go, System.Object data)
    {
        CompanionBanner boss = go.GetComponent<CompanionBanner>();
        // The cast expects data objects built by ShowContent and throws for any other type.
        CompanionBannerData bannerData = (CompanionBannerData)data;

        boss.importCompanionData(bannerData.companionSetting, bannerData.unlocked, bannerData.companionBossListPage);
    }

    protected void onTabBarSelected(int selectedIndex)
    {
        // Tab 0 is collected and tab 1 is locked; any other index changes nothing.
        switch (selectedIndex)
        {
            case 0:
                OnCollectedBtnClicked();
                break;

            case 1:
                OnLockBtnClicked();
                break;
        }
    }

    public void OnCollectedBtnClicked()
    {
        // The active tab's button is disabled and the other is enabled, so only the other tab's
        // button responds.
        btnCollected.isEnabled = false;
        btnLocked.isEnabled = true;

        ShowContent(true);
        CompanionManager.CheckAnyAnimationUnlockAndShowPopup();
    }

    public void OnLockBtnClicked()
    {
        btnCollected.isEnabled = true;
        btnLocked.isEnabled = false;

        ShowContent(false);
    }

    public void ShowContent(bool unlocked)
    {
        var dataList = new List<System.Object>();
        IOrderedEnumerable<KeyValuePair<string, CompanionSetting>> orderedCompanionEnumerator;
        // The two filters are exact complements. Collected keeps settings that are owned or have
        // every criterion completed, and locked keeps those neither owned nor fully completed, so
        // each companion appears in exactly one tab. TrueForAll returns true on an empty list, so
        // a companion with no criteria always lands in the collected tab.
        if (unlocked)
        {
            // Descending rarity: rarities 1, 3 and 2 list as 3, 2, 1, and ties keep the settings'
            // enumeration order.
            orderedCompanionEnumerator = CompanionManager.Instance.CompanionSettings
                .Where(x => CompanionManager.Instance.UserCompanions.ContainsKey(x.Key) == unlocked ||
                       CompanionSettingHelper.GetCriterias(x.Value).TrueForAll(c => c.IsCompleted()))
                .OrderByDescending(x => x.Value.rarity);
        }
        else
        {
            // Ascending rarity in the locked tab, so rarities 1, 3 and 2 list as 1, 2, 3.
            orderedCompanionEnumerator = CompanionManager.Instance.CompanionSettings
                .Where(x => CompanionManager.Instance.UserCompanions.ContainsKey(x.Key) == unlocked &&
                      !CompanionSettingHelper.GetCriterias(x.Value).TrueForAll(c => c.IsCompleted()))
                .OrderBy(x => x.Value.rarity);
        }

        foreach (var companion in orderedCompanionEnumerator)
        {
            // Every entry carries this page so its banner can call back for list rebuilds and
            // tutorial checks.
            var data = new CompanionBannerData(companion.Value, unlocked, this);
            dataList.Add(data);
        }

        scrollModule.SetDataList(dataList);

        // Checked after the new list is set, so the tutorial targets banners of the list now
        // shown.
        CheckTutorial();
    }

    public override void didAppear()
    {
        base.didAppear();

        // Each time the page appears, the tutorial is given the CompanionStart step before the
        // animation unlock check.
        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.CompanionStart);
        CompanionManager.CheckAnyAnimationUnlockAndShowPopup();
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        // Returning to this page re-runs the tutorial check, so the guide follows whatever step
        // the tutorial is at now.
        CheckTutorial();
    }

    public void CheckTutorial()
    {
        MainGameController.RunningGame.pageManager.TutorialControl.ResetPage();
        // Each case guides to one button on the first element of the scroll pool: the unlock
        // button, then vedioBtn, trainBtn, giftBtn and skillUpBtn as the steps advance. Steps not
        // listed show nothing. The first two case groups dismiss the guide text before showing the
        // finger. The train, gift and skill steps dismiss it in the finger's callback instead.
        switch (TutorialManager.CurrentTutorial.CurrentTutorialStep())
        {
            case TutorialStepID.ProStageBattle1:
            case TutorialStepID.CompanionStart:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.02"), GuideDialogPosition.Bottom, () =>
                    {
                        GuideDialog.DismissGuideText();
                        if (scrollModule.elementPool != null)
                        {
                            CompanionBanner firstBanner = scrollModule.elementPool.First().GetComponent<CompanionBanner>();
                            if (firstBanner != null)
                            {
                                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                    firstBanner.unlockBtn.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () =>
                                    {
                                        // The touch blocker raised here stays up while the unlock
                                        // request runs. OnUnlockClicked lowers it on failure. On
                                        // success, its list rebuild comes back to this method at
                                        // the CompanionUnlocked step, which lowers it at the start
                                        // of that case.
                                        MainGameController.RunningGame.pageManager.setupTouchBlocker(true);
                                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.CompanionUnlocked);
                                    });
                            }
                        }
                    });
                }
                break;
            case TutorialStepID.CompanionUnlocked:
                {
                    MainGameController.RunningGame.pageManager.setupTouchBlocker(false);
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.03"), GuideDialogPosition.Bottom, () =>
                    {
                        GuideDialog.DismissGuideText();
                        if (scrollModule.elementPool != null)
                        {
                            CompanionBanner firstBanner = scrollModule.elementPool.First().GetComponent<CompanionBanner>();
                            if (firstBanner != null)
                            {
                                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                    firstBanner.vedioBtn.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () =>
                                    {
                                    });
                            }
                        }
                    });
                }
                break;
            case TutorialStepID.CompanionAnimationCriteriaView:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.06"), GuideDialogPosition.Bottom, () =>
                    {
                        if (scrollModule.elementPool != null)
                        {
                            CompanionBanner firstBanner = scrollModule.elementPool.First().GetComponent<CompanionBanner>();
                            if (firstBanner != null)
                            {
                                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                    firstBanner.trainBtn.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () =>
                                    {
                                        GuideDialog.DismissGuideText();
                                    });
                            }
                        }
                    });
                }
                break;
            case TutorialStepID.CompanionTrainItemUsed:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.13"), GuideDialogPosition.Bottom, () =>
                    {
                        if (scrollModule.elementPool != null)
                        {
                            CompanionBanner firstBanner = scrollModule.elementPool.First().GetComponent<CompanionBanner>();
                            if (firstBanner != null)
                            {
                                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                    firstBanner.giftBtn.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () =>
                                    {
                                        GuideDialog.DismissGuideText();
                                    });
                            }
                        }
                    });
                }
                break;
            case TutorialStepID.CompanionGiftSent:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.12"), GuideDialogPosition.Bottom, () =>
                    {
                        if (scrollModule.elementPool != null)
                        {
                            CompanionBanner firstBanner = scrollModule.elementPool.First().GetComponent<CompanionBanner>();
                            if (firstBanner != null)
                            {
                                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                    firstBanner.skillUpBtn.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () =>
                                    {
                                        GuideDialog.DismissGuideText();
                                    });
                            }
                        }
                    });
                }
                break;
            case TutorialStepID.CompanionSkillUp:
                {
                    if (scrollModule.elementPool != null)
                    {
                        CompanionBanner firstBanner = scrollModule.elementPool.First().GetComponent<CompanionBanner>();
                        if (firstBanner != null)
                        {
                            // No guide text at this step: the play dialog opens directly with the
                            // first animation setting under entry 1 of the first banner's
                            // companion.
                            CompanionAnimationSetting animationSetting = CompanionManager.Instance.CompanionAnimationSetting[firstBanner.companionSetting.id][1].First();
                            EpisodeMainPage.PopPlayAnimationDialog(firstBanner.companionSetting.id, animationSetting);
                        }
                    }
                }
                break;
            case TutorialStepID.CompanionAnimationUnlocked:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.18"), GuideDialogPosition.Bottom, () =>
                    {
                        GuideDialog.DismissGuideText();
                        // The finger points at a copy built by CloneForClone from the main button
                        // and the bottom bar's main icon, rather than at a banner.
                        GameObject maskObject = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
                        MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                                    maskObject.GetComponent<UIWidget>(),
                                    TutorialManager.TutorialMode.Forcibly, () =>
                                    {
                                    });
                    });
                }
                break;
        }
    }
}
