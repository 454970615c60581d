/*
 * Claim handler for a quest element. After ManagerQuest confirms the claim, it hides the claim
 * button and sets the local data status to 1. When a box popup prefab is set, it then shows the
 * rewards popup and the finish icon and runs claimFinsh, which SevenDayMissionPage uses to redraw
 * its progress bar and day strip.
 */
using System;
using UnityEngine;

public class SevenDayQuestCell_v2 : QuestElement
{
    public GameObject boxPopup;
    public Action claimFinsh;
    public UISprite finishIcon;

    public override void OnClaimRewardClick()
    {
        ManagerQuest.Instance.ClaimEventQuest(m_EventQuestSetting, () =>
        {
            m_ClaimBtnModule.gameObject.SetActive(false);
            m_EventQuestSetting.Data.status = 1;
            if (boxPopup != null)
            {
                GameObject popup = CommonMethod.ShowPopUpPage(boxPopup, false);

                finishIcon.gameObject.SetActive(true);

                if (popup != null)
                {
                    GachaBoxPopup gbpop = popup.GetComponent<GachaBoxPopup>();
                    gbpop.InitPage();
                    gbpop.SetRewards(m_EventQuestSetting.rewardList, false);
                }
                if (claimFinsh != null)
                {
                    claimFinsh();
                }
            }
        });
    }
    
}
