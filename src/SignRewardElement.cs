/*
 * Draws one sign-in reward row from a SignRewardData. UpdateCell rebuilds the reward icons and
 * sets the claim button, progress bar, claimed icon and mask from the days signed and the days
 * required. Unlike the other reward rows, whether the row can be claimed comes from the isNext
 * flag and not from the counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class SignRewardElement : MonoBehaviour
{
    public SignRewardData data;
    public UILabel m_Description;
    public UIButtonModule m_BtnModule;
    public UIProgressBar m_ProgressBar;
    public UILabel m_ProgressLabel;
    public UISprite m_NewRewardIcon;
    public UISprite m_ClaimedIcon;
    public UISprite m_Mask;
    public UIGrid rewardGrid;
    public UIDragScrollView dragScrollViewArea;

    public void UpdateCell()
    {
        // Icons left from the cell's previous data are cleared before the new ones are added.
        rewardGrid.RemoveAllChild();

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
            var iconInGame = Instantiate(icon).GetComponent<RewardIconController>();
            iconInGame.SetupRewardData(reward);
            iconInGame.transform.parent = rewardGrid.transform;
            iconInGame.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            iconInGame.name = "RewardIcon_" + index;
        }

        // The drag collider is turned on only when there are more than four reward icons.
        dragScrollViewArea.GetComponent<BoxCollider>().enabled = data.rewardList.Count > 4;
        rewardGrid.Reposition();

        // For example, 3 days signed out of 7 gives a bar of about 0.43 and the label "3/7". A day
        // count of 0 makes the division non-finite.
        m_ProgressBar.value = Mathf.Clamp01((float) data.daySign/data.day);
        m_ProgressLabel.text = string.Format("{0}/{1}", data.daySign, data.day);
        m_ClaimedIcon.gameObject.SetActive(data.isClaimed);
        m_Mask.gameObject.SetActive(data.isClaimed);
        m_ProgressBar.gameObject.SetActive(!isNextReward && !data.isClaimed);
    }

    public class SignRewardData
    {
        public SecretInt day = 0;
        public SecretInt daySign = 0;
        public bool isNext;
        public bool isClaimed;
        public List<RewardData> rewardList = new List<RewardData>();
        public string title;

        public bool CouldClaim()
        {
            // Reaching the day count alone does not make a row claimable. Only a row flagged
            // isNext and not yet claimed can be claimed.
            return isNext && !isClaimed;
        }
    }
}
