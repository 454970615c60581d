/*
 * Builds a popup that lists a companion's skills, one bar per skill setting. It binds the level,
 * experience and skill point labels to the user's companion record, so they refresh whenever those
 * values change. Setup returns false when the companion has no skill settings or no user record;
 * in the second case the skill bars have already been created. At the end, CheckTutorial checks
 * the tutorial step. On the gift-sent step it points at the first bar's level-up button. After
 * that button is tapped, it moves to the skill-up step and runs again to play an animation dialog.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class CompanionUpgradeSkillPopup : PopupPageContainer
{
    public List<CompanionSkillSetting> companionSkillSettingList;
    /// <summary>
    /// Value settings for each skill id, each an int-keyed dictionary, taken in Setup from the
    /// entry whose key is this companion's id and indexed by each skill's skillId when the bars are
    /// built.
    /// </summary>
    public Dictionary<string, Dictionary<int, CompanionSkillValueSetting>> companionSkillValueSettingDictionaryDictionary;
    public CompanionSkillBar companionSkillPrefab;
    public UILabel levelLabel;
    public UILabel expLabel;
    public UISprite expProgression;
    public UILabel maxSkillDesc;
    public UILabel skillPointLabel;
    public UIGrid itemGrid;
    public UIButton closeBtn;

    private CompanionSkillBar firstItem;
    private CompanionSetting companionSetting;

    public int skillNum = 0;

    public bool Setup(CompanionSetting companionSetting)
    {
        this.companionSetting = companionSetting;

        TitleLabel.text = Localization.Get("UpgradeSkillOf") + companionSetting.name;


        if (!CompanionManager.Instance.CompanionSkillSettings.TryGetValue(companionSetting.id, out companionSkillSettingList))
        {
            return false;
        }

        // If no key matches the companion id, the field keeps whatever value it held before.
        foreach (var collection in CompanionManager.Instance.CompanionSkillValueSetting)
        {
            if (collection.Key == companionSetting.id)
            {
                companionSkillValueSettingDictionaryDictionary = collection.Value;
            }
        }

        // One-based position passed to each bar, so the first skill gets 1, the second 2, and so
        // on.
        int num = 1;
        foreach (var skillSetting in companionSkillSettingList)
        {
            var skillBar = Instantiate(companionSkillPrefab, itemGrid.transform);

            skillBar.Setup(companionSetting.id, skillSetting, companionSkillValueSettingDictionaryDictionary[skillSetting.skillId], num);
            // Only the first bar created is kept; the tutorial points its finger at this bar's
            // level-up button.
            if (firstItem == null)
                firstItem = skillBar;

            num = num + 1;

        }
        // Lays out the grid once, after every bar has been parented to it.
        itemGrid.Reposition();


        UserCompanionRecord userRecord;
        if (!CompanionManager.Instance.UserCompanions.TryGetValue(companionSetting.id, out userRecord))
        {
            return false;
        }

        // Each subscription is tied to this popup with AddTo, so it stops when the popup is
        // destroyed.
        userRecord.level.Subscribe(lv =>
        {
            levelLabel.text = "LV" + lv;
            maxSkillDesc.text = Localization.Get("MaxSkillLevel") + CompanionSettingHelper.MaxSkillLevel(userRecord);
        }).AddTo(this);

        CompanionSettingHelper.GetCurrentExp(userRecord).Subscribe(exp =>
        {
            // At max level the label reads MAX and the progress bar keeps its previous fill.
            if (CompanionSettingHelper.ReachMaxLevel(userRecord))
            {
                expLabel.text = "MAX";
            }
            else
            {
                expLabel.text = exp + "/" + CompanionSettingHelper.NextLevelExpRequired(userRecord);
                // Fill is the fraction of the next level done, e.g. 30 of 120 gives 0.25, clamped
                // to the 0 to 1 range.
                expProgression.fillAmount = Mathf.Clamp01((float)exp / CompanionSettingHelper.NextLevelExpRequired(userRecord));
            }
        }).AddTo(this);


        userRecord.skillPoint.Subscribe(v => skillPointLabel.text = v.ToString()).AddTo(this);


        CheckTutorial();
        return true;
    }

    private void CheckTutorial()
    {
        BlockPageController tutorialControl = MainGameController.RunningGame.pageManager.TutorialControl;
        TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        switch (step)
        {
            case TutorialStepID.CompanionGiftSent:
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.17"), GuideDialogPosition.Center, () =>
                {
                    tutorialControl.ShowFingerOnTarget(firstItem.levelUpBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, new EventDelegate.Callback(() =>
                    {
                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.CompanionSkillUp);
                        GuideDialog.DismissGuideText();

                        // After 0.2 seconds CheckTutorial runs again, now seeing CompanionSkillUp,
                        // which plays the animation branch.
                        Observable.Timer(System.TimeSpan.FromSeconds(0.2f)).Subscribe(_ =>
                        {
                            CheckTutorial();
                        });
                    }));
                });
                break;

            case TutorialStepID.CompanionSkillUp:

                // 撥放半身動畫
                CompanionAnimationSetting tutorialAnimationSetting = CompanionManager.Instance.CompanionAnimationSetting[companionSetting.id][1].First(default(CompanionAnimationSetting));
                EpisodeMainPage.PopPlayAnimationDialog(companionSetting.id, tutorialAnimationSetting);


                break;
        }
    }

    public void OnInstructionButtonClick()
    {
        Utility.ShowAlertMessageBox(Localization.Get("CompanionSkillInstructionTitle"), Localization.Get("CompanionSkillInstructionContent"));
    }

}
