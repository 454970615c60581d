/*
 * Draws one pay-rush tier row. UpdateCell rebuilds the reward icons from data and sets the claim
 * button, progress bar, claimed marker and mask from the paid and target amounts. A claim click is
 * passed on to the owning page with the tier id, so both page and data must be set beforehand.
 */
using System.Collections.Generic;
using UnityEngine;

public class PayRushRewardElement : MonoBehaviour
{
    public PayRushRewardData data;

    [HideInInspector] internal Welfare_PayRush page;

    public UILabel m_Description;
    public UIButtonModule m_BtnModule;
    public UIProgressBar m_ProgressBar;
    public UILabel m_ProgressLabel;
    public UISprite m_NewRewardIcon;
    public UISprite m_ClaimedIcon;
    public UISprite m_Mask;
    public UIDragScrollView dragScrollViewArea;
    public UIGrid rewardGrid;

    public void UpdateCell()
    {
        // Old icons are removed first, because cells are rebound and would otherwise pile up icons
        // from earlier data.
        rewardGrid.RemoveAllChild();

        // A null data hides the button, claimed icon and mask. The progress bar and its label keep
        // whatever they last showed.
        if (data == null)
        {
            m_Description.text = string.Empty;
            m_BtnModule.gameObject.SetActive(false);
            m_ClaimedIcon.gameObject.SetActive(false);
            m_Mask.gameObject.SetActive(false);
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
            iconInGame.setDepth(10);
        }

        // Dragging through this area is enabled only when there are more than four icons. For
        // example, 5 rewards turn it on and 4 leave it off.
        dragScrollViewArea.GetComponent<BoxCollider>().enabled = data.rewardList.Count > 4;

        rewardGrid.Reposition();

        // The ratio is clamped to 0..1. For example, 150 paid against a target of 100 gives 1.5,
        // which shows as a full bar.
        m_ProgressBar.value = Mathf.Clamp01((float) data.paid/data.howMuch);
        m_ProgressLabel.text = string.Format("{0}/{1}", data.paid, data.howMuch);
        m_ClaimedIcon.gameObject.SetActive(data.isClaimed);
        m_Mask.gameObject.SetActive(data.isClaimed);
        // The bar is shown only while the tier is neither claimable nor claimed.
        m_ProgressBar.gameObject.SetActive(!isNextReward && !data.isClaimed);
    }

    public class PayRushRewardData
    {
        public int id;
        public List<RewardData> rewardList = new List<RewardData>();
        public SecretFloat paid = 0f;
        public SecretFloat howMuch = 0f;
        public string title;
        public bool isClaimed;

        /// <summary>
        /// A tier can be claimed once the amount paid reaches the target and it has not been
        /// claimed yet. For example, 100 paid against 100 can be claimed.
        /// </summary>
        public bool CouldClaim()
        {
            return !isClaimed && paid.Value >= howMuch.Value;
        }
    }

    public void OnClick_Claim()
    {
        page.OnClick_Claim(data.id.ToString());
    }
}
