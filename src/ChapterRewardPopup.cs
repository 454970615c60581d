/*
 * Shows the rewards for one chapter crown tier and lets the player claim them. SetupPageDetail
 * must run first: it stores the setting id, builds one reward icon per reward, sizes the board to
 * fit them and enables the claim button only when the tier is unclaimed and the player's points
 * reach the chapter's requirement. A click posts the stored id to the claim API. On success the
 * popup locks the button, refreshes the player's chapter reward status, plays an effect and raises
 * OnGuildDonateRewardClaimed with the same id.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJSON;

public class ChapterRewardPopup : PopupPageContainer
{
    public delegate void GuildDonateRewardClaim( int settingId );
    /// <summary>
    /// Raised after a successful claim, with the claimed setting id; it is checked for null first,
    /// so no listener is needed.
    /// </summary>
    public GuildDonateRewardClaim OnGuildDonateRewardClaimed;
    [SerializeField]
    protected UILabel _LabelClose;
    [SerializeField]
    protected UILabel _LabelClaim;
    [SerializeField]
    protected UIButton m_BtnClaim;

    public UISprite board;
    public UIGrid rewardGird;

    /// <summary>
    /// Stays 0 until SetupPageDetail runs, and OnBtnClaimClicked sends nothing while it is 0.
    /// </summary>
    private int _settingId;
    private enum RecordTab {
        Offence,
        Defence
    };
    // Member Field.
    private DailyQuestActivitySetting _setting;

    protected override void Start()
    {
        base.Start();
        TitleLabel.text = Localization.Get("claim_reward");
    }

    public void SetupPageDetail(ChapterRewardDataSetting setting, int currentPoint, bool isclaim)
    {
        _settingId = setting.settingId;

        for (int i = 0; i < setting.rewards.Count; i++)
        {
            RewardIconController rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
            rewardIcon.SetupRewardData(setting.rewards[i]);
            rewardIcon.transform.parent = rewardGird.transform;
            rewardIcon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            rewardIcon.name = "RewardIcon_" + i;
        }

        // The board grows by 100 for each row of three icons, rounded up, on top of a base of 160;
        // for example, 4 rewards give 4 / 3 = 1 plus 1 for the remainder, so 2 rows and a height
        // of 160 + 200 = 360.
        board.SetDimensions(984, 160 + ((setting.rewards.Count / 3 + (setting.rewards.Count % 3 == 0 ? 0 : 1)) * 100));

        ChapterData chapter = MainGameController.RunningGame.FindChapter(setting.chapterId);
        bool enough = false;
        if (chapter != null)
        {
            // crownReward counts from 1, so tier 1 reads rewardRequests[0]; if the chapter isn't
            // found, enough stays false and the button is disabled.
            enough = currentPoint >= chapter.rewardRequests[setting.crownReward - 1];
        }

        // A tier that is already claimed is locked whatever the points, so the claimed check comes
        // before the points check.
        if (isclaim)
        {
            m_BtnClaim.isEnabled = false;
            _LabelClaim.text = Localization.Get("claimedAlready");
        }
        else
        {
            if (enough)
            {
                m_BtnClaim.isEnabled = true;
                _LabelClaim.text = Localization.Get("claim");
            }
            else if (!isclaim && !enough)
            {
                m_BtnClaim.isEnabled = false;
                _LabelClaim.text = Localization.Get("claim");
            }
        }
    }

    public void OnBtnClaimClicked()
    {
        // Without a setting id from SetupPageDetail, the click is ignored and no request is made.
        if (_settingId != 0)
        {
            Utility.showLoadingIndicator(false, 0.5f);

            Hashtable ht = new Hashtable();
            ht.Add("setting_id", _settingId);
            // On failure only the loading indicator is hidden, so the button stays enabled and the
            // player can try again.
            APIRequest.APICall(APIPath.ClaimChapterReward, NetworkHandler.HTTP_METHOD_POST, ht,
                OnSuccessClaim,
                () => {Utility.hideHalfLoadingIndicator();});
        }
    }

    public void OnSuccessClaim(SimpleJSON.JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();
        // Disabling the button here stops a second claim for the same tier while the popup stays
        // open.
        m_BtnClaim.isEnabled = false;
        _LabelClaim.text = Localization.Get("claimedAlready");
        MainGameController.UpdatePlayerChapterRewardStatus();
        GameObject effect = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        string action = "play";
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingEXP);

        effect.transform.parent = this.transform;
        effect.transform.localScale = new Vector3(3, 3, 1);
        effect.transform.localPosition = Vector3.zero;
        // The effect is drawn at a render order of 1000, so it shows above the popup's widgets.
        Utility.ResetRenderOrder(effect, 1000, true);

        SkeletonAnimation ani = effect.GetComponentInChildren<SkeletonAnimation>();
        // The effect is destroyed after 4 seconds only when it has a SkeletonAnimation; otherwise
        // it stays under the popup.
        if (ani != null)
        {
            ani.state.SetAnimation(0, action, false);
            UnityEngine.Object.Destroy(effect, 4.0f);
        }
        if (OnGuildDonateRewardClaimed != null)
        {
            OnGuildDonateRewardClaimed( _settingId );
        }
    }

    public override void OnClose()
    {
        // The cancel sound plays before the base class closes the popup.
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }
}
