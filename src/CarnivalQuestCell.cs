/*
 * Shows one pooled quest row. Setup rebuilds the icon and text only when it is given a different
 * quest, but it always refreshes the buttons, mask and progress from the quest's status. Claim
 * asks ManagerQuest to claim, updates the row locally and then calls the callback passed to Setup.
 */
using UnityEngine;

public class CarnivalQuestCell : MonoBehaviour {

    public RewardIconController rewardIcon;
    public UIProgressBar progressBar;
    public UILabel processLabel;
    public UILabel inProcessLabel;
    public UILabel description;
    public UIButtonModule rediectButton;
    public UIButtonModule claimButton;
    
    public GameObject mask;
    public GameObject rewardiconPrefab;
    public EventQuestSetting questSetting;

    public System.Action claimSuccess;

    public void Setup(EventQuestSetting setting, System.Action claimSuccess)
    {

        // Replaced on every Setup because pooled cells are reused for other quests.
        this.claimSuccess = claimSuccess;

        if(questSetting != setting)
        {
            questSetting = setting;
            if (rewardIcon == null)
            {
                // The icon is created once per cell and kept across reuse; only the first reward
                // is shown.
                rewardIcon = GameObject.Instantiate(rewardiconPrefab, transform).GetComponent<RewardIconController>();
                rewardIcon.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                rewardIcon.transform.localPosition = new Vector3(-230f, 0, 0);
            }

            description.text = questSetting.description;

            rewardIcon.SetupRewardData(setting.rewardList[0]);

        }
        
        mask.SetActive(questSetting.Status == QuestStatus.Collected);
        
        // Incomplete quests get a redirect button, except SYSTEM quests, which get the in-process
        // label instead.
        rediectButton.gameObject.SetActive(questSetting.Status == QuestStatus.Incomplete && questSetting.gameSystem != GameSystem.SYSTEM);
        claimButton.gameObject.SetActive(questSetting.Status == QuestStatus.Completed);
        inProcessLabel.gameObject.SetActive(questSetting.Status == QuestStatus.Incomplete && questSetting.gameSystem == GameSystem.SYSTEM);

        int count = 0;
        if (questSetting.Data != null)
            count = questSetting.Data.count;

        // The label caps the count at the total; count 3 of 5 shows 3/5 with the bar at 0.6, count
        // 7 of 5 shows 5/5, and a quest without data counts as 0.
        processLabel.text = string.Format("{0}/{1}", Mathf.Min(count, questSetting.totalCount), questSetting.totalCount);
        progressBar.value = (float)count / (float)questSetting.totalCount;

    }

    public void Claim()
    {

        ManagerQuest.Instance.ClaimEventQuest(questSetting, delegate ()
        {

            claimButton.gameObject.SetActive(false);
            mask.gameObject.SetActive(true);

            // Set locally so the refresh run by the callback sorts and draws the quest in its new
            // state.
            questSetting.Data.status = 1;

            if(claimSuccess != null)
            {
                claimSuccess();
            }
        });

    }
    


    public void Redirect()
    {

        MainSceneController.Instance.QuestRediect(questSetting.gameSystem, questSetting.subSystem, questSetting.questParam1, questSetting.questParam2);
    }
}
