/*
 * Fills the gift popup for one owned companion. It builds a CompanionGiftItem row per companion
 * item setting and binds labels to the companion's level, experience and skill points for the
 * popup's lifetime. Setup returns false without building rows when the player has no record for
 * the companion. CheckTutorial points the guide at the second row's give button during the train
 * step, and at the close button once a gift is sent. It runs on setup and on each skill point
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using LitJson;

public class CompanionGiveItemPopup : PopupPageContainer
{
    public CompanionGiftItem giftItemPrefab;

    public UILabel levelLabel;
    public UILabel expLabel;
    public UISprite expProgression;
    public UILabel skillPointLabel;

    public UIGrid itemGrid;

    private CompanionGiftItem firstItem, secondItem;

    public UIButton closeBtn;

    public bool Setup(CompanionSetting companionSetting)
    {
        TitleLabel.text = Localization.Get("SentGiftTo") + companionSetting.name;

        UserCompanionRecord userRecord;
        if (!CompanionManager.Instance.UserCompanions.TryGetValue(companionSetting.id, out userRecord))
            return false;

        Dictionary<string, ItemData> dictPlayerItem = MainGameController.RunningGame.playerInfo.itemDict;
        Dictionary<string, CompanionItemSetting>.ValueCollection cItemSettings = InfoManagerOf<CompanionItemSetting>.instance.InfoMap.Values;

        foreach (var itemsetting in cItemSettings)
        {
            CompanionGiftItem giftItem = Instantiate<CompanionGiftItem>(giftItemPrefab, itemGrid.transform);

            // The second check runs before the first, so the row that just became firstItem is not
            // also taken as secondItem on the same pass.
            if (firstItem != null && secondItem == null)
            {
                //neu co first first co roi thi item hien tai se la second
                secondItem = giftItem;
            }

            if (firstItem == null)
            {
                firstItem = giftItem;
            }

            giftItem.Setup(itemsetting, companionSetting.id);
        }

        itemGrid.Reposition();

        // AddTo(this) ends these subscriptions when the popup is destroyed. The label reads, for
        // example, LV3.
        userRecord.level.Subscribe(lv => levelLabel.text = "LV" + lv).AddTo(this);

        CompanionSettingHelper.GetCurrentExp(userRecord).Subscribe(exp =>
        {
            if (CompanionSettingHelper.ReachMaxLevel(userRecord))
            {
                expLabel.text = "MAX";
            }
            else
            {
                // For 40 experience of 100 needed, the label reads 40/100 and the bar fills to
                // 0.4.
                expLabel.text = exp + "/" + CompanionSettingHelper.NextLevelExpRequired(userRecord);
                expProgression.fillAmount = Mathf.Clamp01((float)(exp) / (float)CompanionSettingHelper.NextLevelExpRequired(userRecord));
            }
        }).AddTo(this);

        userRecord.skillPoint.Subscribe(v =>
        {
            skillPointLabel.text = v.ToString();
            // A skill point change, such as one from a gift, re-runs the tutorial check for
            // whatever step the tutorial is now at.
            CheckTutorial();
        }).AddTo(this);

        CheckTutorial();

        return true;
    }

    public void CheckTutorial()
    {
        BlockPageController tutorialControl = MainGameController.RunningGame.pageManager.TutorialControl;

        switch (TutorialManager.CurrentTutorial.CurrentTutorialStep())
        {
            case TutorialStepID.CompanionTrainItemUsed:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.15"), GuideDialogPosition.Bottom, () =>
                    {
                             tutorialControl.ShowFingerOnTarget(
                                secondItem.giveBtn.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly, 
                                delegate
                                {
                                    GuideDialog.DismissGuideText();
                                });
                    });
                }
                break;
            case TutorialStepID.CompanionGiftSent:
                {
                    // Closing here leads back to the list page, whose CheckTutorial the banner
                    // attached to this popup's close.
                    tutorialControl.ShowFingerOnTarget(
                            closeBtn.GetComponent<UIWidget>(),
                            TutorialManager.TutorialMode.Forcibly, () =>
                            {

                            });
                }
                break;
        }
    }
}
