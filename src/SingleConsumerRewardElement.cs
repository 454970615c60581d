/*
 * Draws one single-purchase reward row. UpdateCell rebuilds the reward icons, shows the claims
 * made against the claim limit, and chooses between a claim button and a shop redirect button.
 * Claim clicks go to the owning page with the row id, and redirect clicks open the shop page.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleConsumerRewardElement : MonoBehaviour
{
    public SingleConsumerRewardData data;

    [HideInInspector] internal Welfare_SingleConsumer page;

    public UILabel m_Description;
    public UILabel m_claimCountLabel;
    public UIButtonModule m_BtnModule;
    public UIButtonModule m_RedirectBtnModule;
    public UISprite m_NewRewardIcon;
    public UISprite m_ClaimedIcon;
    public UIDragScrollView dragScrollViewArea;
    public UIGrid rewardGrid;

    public void UpdateCell()
    {
        rewardGrid.RemoveAllChild();

        // With no data, both buttons are hidden and the description is cleared. The claim-count
        // label and claimed icon are left unchanged.
        if (data == null)
        {
            m_Description.text = string.Empty;
            m_BtnModule.gameObject.SetActive(false);
            m_RedirectBtnModule.gameObject.SetActive(false);
            return;
        }

        var isNextReward = data.CouldClaim();
        m_Description.text = data.title;
        m_BtnModule.gameObject.SetActive(isNextReward);

        for (var index = 0; index < data.rewardList.Count; index++)
        {
            var reward = data.rewardList[index];
            var icon = Resources.Load("Prefabs/Common/RewardIconPrefab") as GameObject;
            var iconInGame = (Instantiate(icon) as GameObject).GetComponent<RewardIconController>();
            iconInGame.SetupRewardData(reward);
            iconInGame.transform.parent = rewardGrid.transform;
            iconInGame.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            iconInGame.name = "RewardIcon_" + index;
        }

        dragScrollViewArea.GetComponent<BoxCollider>().enabled = data.rewardList.Count > 4;

        rewardGrid.Reposition();

        // For example, 1 claim out of a limit of 3 shows the localized "numberOfTries" text
        // followed by ": 1/3".
        m_claimCountLabel.text = Localization.Get("numberOfTries") + ": " + data.claimCount + "/" + data.claimLimit;
        // The shop redirect appears only when nothing can be claimed yet and the limit has not
        // been reached, which happens when purchases do not exceed claims.
        m_RedirectBtnModule.gameObject.SetActive(!data.CouldClaim() && !data.isClaimLimit);
        m_ClaimedIcon.gameObject.SetActive(data.isClaimLimit);
    }

    public class SingleConsumerRewardData
    {
        public int id;
        public List<RewardData> rewardList = new List<RewardData>();
        public SecretInt buyCount = 0;
        public SecretInt claimCount = 0;
        public SecretInt claimLimit = 0;
        public SecretFloat howMuch = 0f;
        public string title;

        public bool CouldClaim()
        {
            // Every claim needs a purchase that has not been claimed yet, and the limit must not
            // be reached. For example, 3 bought, 2 claimed and a limit of 5 can be claimed, while
            // 2 bought and 2 claimed cannot.
            return buyCount.Value > claimCount.Value && claimCount.Value < claimLimit.Value;
        }

        public bool isClaimLimit
        {
            // True once claims reach or pass the limit. With a limit of 0 it is always true.
            get { return claimCount.Value >= claimLimit.Value; }
        }
    }

    public void OnClick_Claim()
    {
        page.OnClick_Claim(data.id.ToString());
    }

    public void OnClick_Redirect()
    {
        MainSceneController.Instance.OnClick_PageShop();
    }
}
