/*
 * Popup for one donation reward tier. SetupPageDetail stores the tier id, creates a reward icon
 * per entry in the grid, sizes the board to the number of rows, and sets the claim button from the
 * received and available flags. Claiming posts the id to the claim API. On success the button is
 * disabled, a level-up effect plays, and the id is passed to OnGuildDonateRewardClaimed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildDonateRewardPopup : PopupPageContainer
{
    enum RecordTab
    {
        Offence,
        Defence
    }
    public GuildDonateRewardClaim OnGuildDonateRewardClaimed;

    public UIGrid rewardGird;
    public UISprite board;

    [SerializeField]
    protected UILabel _LabelClose;
    [SerializeField]
    protected UILabel _LabelClaim;

    [SerializeField]
    protected UIButton m_BtnClaim;

    //Data
    int _rewardID;

    #region Delegate

    public delegate void GuildDonateRewardClaim(int rewardID);

    #endregion

    protected override void Start()
    {
        base.Start();
        TitleLabel.text = Localization.Get("claim_reward");
    }

    #region Setup

    public void SetupPageDetail(SimpleJSON.JSONNode node)
    {
        // An id of 0 stands for no tier, and OnBtnClaimClicked returns early on it.
        _rewardID = (node == null) ? 0 : node["id"].AsInt;

        if (node != null)
        {
            List<RewardData> rewardList = new List<RewardData>();
            foreach (SimpleJSON.JSONNode valueItem in node["rewards"].AsArray)
            {
                rewardList.Add(new RewardData(valueItem));
            }

            GameObject rewardIconPrefab = Resources.Load("Prefabs/Common/RewardIconPrefab") as GameObject;
            for (int i = 0; i < rewardList.Count; ++i)
            {
                RewardIconController rewardIcon = Instantiate(rewardIconPrefab).GetComponent<RewardIconController>();
                rewardIcon.SetupRewardData(rewardList[i]);
                rewardIcon.transform.parent = this.rewardGird.transform;
                rewardIcon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                rewardIcon.name = "RewardIcon_" + i;
            }

            // The board grows by 100 per row of up to three rewards; 0 rewards gives 160.
            board.SetDimensions(984, 160 + 100*(rewardList.Count / 3 + (rewardList.Count % 3 == 0? 0 : 1)) );
            

            // Received is checked first, so a claimed tier stays disabled even when available is
            // set. Available alone enables the claim; neither flag leaves it disabled with the
            // claim text.
            bool claimed = (node["received"].AsInt > 0);
            bool donated = (node["available"].AsInt > 0);

            if (claimed)
            {
                m_BtnClaim.isEnabled = false;
                _LabelClaim.text = Localization.Get("claimedAlready");
            }
            else if (donated)
            {
                m_BtnClaim.isEnabled = true;
                _LabelClaim.text = Localization.Get("claim");
            }
            else if (!claimed && !donated) //還沒達成條件
            {
                m_BtnClaim.isEnabled = false;
                _LabelClaim.text = Localization.Get("claim");
            }
        }
    }

    #endregion

    public void OnBtnClaimClicked()
    {
        if (_rewardID == 0) return;

        Utility.showLoadingIndicator(false, 0.5f);

        Hashtable form = new Hashtable();
        form.Add("id", _rewardID);

        // On failure only the loading indicator is hidden, and the button keeps its state.
        APIRequest.APICall(
            APIPath.GuildDonateRewardClaim,
            NetworkHandler.HTTP_METHOD_POST,
            form,
            OnSuccessClaim,
            Utility.hideHalfLoadingIndicator
        );
    }

    public void OnSuccessClaim(SimpleJSON.JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        m_BtnClaim.isEnabled = false;
        _LabelClaim.text = Localization.Get("claimedAlready");

        //升級
        GameObject levelUpEffect_go = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        string effect = "play";
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingEXP);
        levelUpEffect_go.transform.parent = this.transform;
        levelUpEffect_go.transform.localScale = new Vector3(3f, 3f, 1f);
        levelUpEffect_go.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(levelUpEffect_go, 1000, true);
        SkeletonAnimation levelUpEffect_ME = levelUpEffect_go.GetComponentInChildren<SkeletonAnimation>();
        if (levelUpEffect_ME != null)
        {
            levelUpEffect_ME.state.SetAnimation(0, effect, false);
            // The effect is played and destroyed after 4 seconds only when a SkeletonAnimation is
            // found in it.
            Destroy(levelUpEffect_go, 4);
        }


        if (OnGuildDonateRewardClaimed != null)
        {
            // The owner receives the claimed id to update its own reward list.
            OnGuildDonateRewardClaimed(_rewardID);
        }
    }

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }
}
