/*
 * Shows one companion as a reusable list cell and routes its buttons. importCompanionData runs
 * again each time the cell is given a companion. It rebinds the level, skill point and experience
 * displays to the player's record, loads the banner image, and switches among the unlocked, locked
 * and completed panels. In the locked case it also builds one condition bar per unlock criterion.
 * Unlocking goes through CompanionManager, and on success the owning list page rebuilds itself.
 */
using UnityEngine;
using UniRx;

public class CompanionBanner : MonoBehaviour
{
    public CompanionSetting companionSetting;

    public UILabel nameLB;
    public UILabel levellLB;
    public UISprite bossExpBar;
    public UILabel skillPointLB;
    public UIGrid ConditionGrid;

    public GameObject unlockedContent;
    public GameObject lockedContent;
    public GameObject completedContent;

    public ImageFromFile bannerLoader;

    public CompanionBossListPage companionBossListPage;

    public CompanionUnlockConditionBar unlockConditionBarPrefab;

    public UIButton unlockBtn, vedioBtn, skillUpBtn, giftBtn, trainBtn;

    private readonly CompositeDisposable recordBindings = new CompositeDisposable();

    /// <summary>
    /// displayUnlock is the tab flag that CompanionBossListPage.OnCellUpdate passes in: true for
    /// the collected tab, false for the locked tab.
    /// </summary>
    public void importCompanionData(CompanionSetting companionSetting, bool displayUnlock, CompanionBossListPage companionBossListPage)
    {
        this.companionSetting = companionSetting;
        string companionId = companionSetting.id;

        this.companionBossListPage = companionBossListPage;

        UserCompanionRecord userCompanionRecord;
        recordBindings.Clear();
        if (CompanionManager.Instance.UserCompanions.TryGetValue(companionId, out userCompanionRecord))
        {
            // Subscriptions are collected per bind and cleared on each rebind, so a reused cell
            // only follows the companion it currently shows.
            userCompanionRecord.skillPoint.Subscribe(change =>
            {
                skillPointLB.text = change.ToString();
            }).AddTo(recordBindings);

            userCompanionRecord.level.Subscribe(change =>
            {
                levellLB.text = change.ToString();
            }).AddTo(recordBindings);

            // Fills the bar with current experience over the amount the next level needs, clamped
            // to 0..1. For example, 30 of 120 gives 0.25, and 150 of 120 clamps to 1.
            CompanionSettingHelper.GetCurrentExp(userCompanionRecord).Subscribe(change =>
            {
                // At max level the bar is forced full instead of dividing by a next-level
                // requirement.
                if (CompanionSettingHelper.ReachMaxLevel(userCompanionRecord))
                {
                    bossExpBar.fillAmount = 1.0f;
                }
                else
                {
                    bossExpBar.fillAmount = Mathf.Clamp01((float)(change) / (float)CompanionSettingHelper.NextLevelExpRequired(userCompanionRecord));
                }

            }).AddTo(recordBindings);
        }

        nameLB.text = companionSetting.name;

        // The image path is built from the id, so id 7 loads /companion/C7/List_Icon.png.
        bannerLoader.LoadTex(string.Format("/companion/C{0}/List_Icon.png", companionId));

        if (displayUnlock)
        {
            // The collected tab also lists companions the player does not own yet but whose
            // criteria are all completed. With no record they get the completed panel, and owned
            // ones get the unlocked panel.
            if (userCompanionRecord == null)
            {
                unlockedContent.SetActive(false);
                lockedContent.SetActive(false);
                completedContent.SetActive(true);
            }
            else
            {
                unlockedContent.SetActive(true);
                lockedContent.SetActive(false);
                completedContent.SetActive(false);
            }
        }
        else
        {
            // DestroyImmediate removes the old bars now rather than at the end of the frame, so
            // Reposition below lays out only the new bars and not those left from a previous
            // companion.
            foreach (Transform child in ConditionGrid.GetChildList())
            {
                DestroyImmediate(child.gameObject);
            }

            var criterias = CompanionSettingHelper.GetCriterias(companionSetting);
            foreach (var criteria in criterias)
            {
                CompanionUnlockConditionBar bar = Instantiate<CompanionUnlockConditionBar>(unlockConditionBarPrefab, ConditionGrid.transform);
                bar.Setup(criteria);
            }

            ConditionGrid.Reposition();

            unlockedContent.SetActive(false);
            lockedContent.SetActive(true);
            completedContent.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // Disposing the bindings stops the record streams from writing to this banner's labels
        // after it is destroyed.
        recordBindings.Dispose();
    }

    public void OnUnlockClicked()
    {
        // A failure lifts the tutorial's touch blocker; the list is only rebuilt on success, which
        // re-sorts the unlocked companion into place.
        CompanionManager.Instance.UnlockCompanion(companionSetting.id)
        .CatchIgnore((System.Exception ex) => MainGameController.RunningGame.pageManager.setupTouchBlocker(false))
        .Subscribe(r =>
        {
            companionBossListPage.OnCollectedBtnClicked();
        }).AddTo(this);
    }

    public void OnTrainButtonClick()
    {
        MainPageController.instance.OpenCompanionTrain(companionSetting);
    }

    public void OnGivingButtonClick()
    {
        CompanionGiveItemPopup popup = MainPageController.instance.OpenGiveGiftPage(companionSetting);
        // On close the list page re-checks the tutorial, so guidance continues from whatever step
        // the gift popup reached.
        popup.onCloseDelegate += companionBossListPage.CheckTutorial;
    }

    public void OnSkillButtonClick()
    {
        CompanionUpgradeSkillPopup skillPopup = MainPageController.instance.OpenCompanionSkillPage(companionSetting);
        skillPopup.onCloseDelegate += companionBossListPage.CheckTutorial;
    }

    public void OnVideoButtonClick()
    {
        MainPageController.instance.SwitchEpisodeGalleryViewPage(companionSetting);
    }
}
