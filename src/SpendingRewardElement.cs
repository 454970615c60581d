/*
 * Draws one spending-event tier row. UpdateCell rebuilds the reward icons and sets the claim
 * button, progress bar, claimed icon and mask from the amount spent and the target. OnClick_Claim
 * first checks the player's progression level against the tier's requirement. If the level is too
 * low, it shows an alert instead of passing the tier id to the owning page. Cells are rebound, so
 * UpdateCell clears the old icons first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpendingRewardElement : MonoBehaviour
{
    public SpendingRewardData data;

    [HideInInspector] internal Welfare_SpendingEvent page;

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
        rewardGrid.RemoveAllChild();

        // A null data hides the button, claimed icon and mask, and leaves the progress bar as it
        // was.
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
        }

        rewardGrid.Reposition();

        // The drag collider is turned on only when the grid holds more than four icons.
        dragScrollViewArea.GetComponent<BoxCollider>().enabled = data.rewardList.Count > 4;

        // Both values are whole numbers, so the cast keeps the division fractional. For example,
        // 250 spent against 1000 gives 0.25, and amounts above the target clamp to 1.
        m_ProgressBar.value = Mathf.Clamp01((float) data.paid / data.howMuch);
        m_ProgressLabel.text = string.Format("{0}/{1}", data.paid, data.howMuch);
        m_ClaimedIcon.gameObject.SetActive(data.isClaimed);
        m_Mask.gameObject.SetActive(data.isClaimed);
        m_ProgressBar.gameObject.SetActive(!isNextReward && !data.isClaimed);
    }

    public class SpendingRewardData
    {
        public int id;
        public SecretInt howMuch = 0;
        public string title;
        public List<RewardData> rewardList = new List<RewardData>();
        public bool isClaimed;
        public SecretInt paid = 0;
        public int needProgressionLevel;

        public SpendingRewardData()
        {
        }

        public SpendingRewardData(int id, SecretInt howMuch, string title, List<RewardData> rewardList,
            bool isClaimed, SecretInt paid, int needProgressionLevel)
        {
            this.id = id;
            this.howMuch = howMuch;
            this.title = title;
            this.rewardList = rewardList;
            this.isClaimed = isClaimed;
            this.paid = paid;
            this.needProgressionLevel = needProgressionLevel;
        }

        public bool CouldClaim()
        {
            // Can be claimed when not yet claimed and the amount paid is at least the target.
            return !isClaimed && !(paid.Value < howMuch.Value);
        }
    }

    public void OnClick_Claim()
    {
        // A player whose progression level is below the tier's requirement gets a red alert for 3
        // seconds, and no claim is sent. This check runs even when the row is not claimable.
        if (data.needProgressionLevel > MainGameController.RunningGame.playerInfo.progressionLevel)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("vipNotMeet"), 3f, "ff0000");
            return;
        }

        // The claim is forwarded only if an owning page has been set.
        if (page != null)
            page.OnClick_Claim(data.id.ToString());
    }
}
