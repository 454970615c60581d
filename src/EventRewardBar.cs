/*
 * Shows one event level reward row and claims it through the server. SetData picks the claimed,
 * claimable or in-progress state from the claimed-level list and the player's level.
 * OnClickClaimButton posts the claim and pushes the returned user data into the manager for this
 * event type. It then opens a reward popup whose close runs AfterClaimReward.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EventRewardBar : MonoBehaviour {
    public Action AfterClaimReward;
    [HideInInspector]
    public int eventId;
    [HideInInspector]
    public int level;
    [HideInInspector]
    public PetEventType petEventType;
    [HideInInspector]
    public List<int> rewardLevel;
    [HideInInspector]
    public EventLevelSetting setting;
    public UIScrollView rewardScrollView;
    public UIGrid rewardGrid;
    public UILabel levelLabel;
    public UISprite levelBar;
    public UILabel progressLabel;
    public GameObject levelProgress;
    public GameObject claimButton;
    public GameObject claimedBlock;
    public UIPanel claimedBlockPanel;

    public EventRewardPopup rewardPopup;

    /// <summary>
    /// startLevel caps the player's level at this tier's level, so progress never exceeds full.
    /// Level 7 on a tier of 5 gives 5 and a claimable row; level 2 gives 2/5 and a bar at 0.4.
    /// </summary>
    public void SetData(List<int> m_rewardLevel, int m_level, PetEventType eventType, int m_eventId, EventLevelSetting setting, System.Action action, EventRewardPopup popup) {
        this.AfterClaimReward = action;
        this.rewardLevel = m_rewardLevel;
        this.eventId = m_eventId;
        this.petEventType = eventType;
        this.level = m_level;
        this.rewardPopup = popup;
        this.setting = setting;
        int startLevel = Math.Min(this.level, setting.level);
        //Scroll View
        UIPanel scrollViewPanel = rewardScrollView.GetComponent<UIPanel>();
        // Rewards draw one sorting step above the parent list panel and the claimed overlay two
        // steps above, covering them.
        UIPanel parentPanel = transform.parent.parent.GetComponent<UIPanel>();
        scrollViewPanel.sortingOrder = parentPanel.sortingOrder + 1;
        scrollViewPanel.depth = parentPanel.depth + 1;
        claimedBlockPanel.sortingOrder = parentPanel.sortingOrder + 2;

        //取得獎勵
        rewardGrid.RemoveAllChild();
        for (int i = 0; i < setting.rewardList.Count; i++)
        {
            GameObject eff = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
            RewardIconController bc = eff.GetComponent<RewardIconController>();
            bc.SetupRewardData(setting.rewardList[i]);
            bc.transform.parent = rewardGrid.transform;
            bc.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        }

        rewardGrid.Reposition();

        //是否領取
        if (rewardLevel.Contains(setting.level))
        {
            levelProgress.SetActive(false);
            claimButton.SetActive(false);
            claimedBlock.SetActive(true);
        }
        else if (startLevel == setting.level)
        {
            levelProgress.SetActive(false);
            claimButton.SetActive(true);
            claimedBlock.SetActive(false);
        }
        else
        {
            levelLabel.text = setting.level.ToString();
            levelBar.fillAmount = (float)(startLevel) / ((float)setting.level);
            progressLabel.text = startLevel + "/" + setting.level;
            levelProgress.SetActive(true);
            claimButton.SetActive(false);
            claimedBlock.SetActive(false);
        }
    }

    public void OnClickClaimButton() {

        Hashtable param = new Hashtable();
        param.Add("eventId", eventId);
        param.Add("rewardLevel", setting.level + 1);
        APIRequest request = new APIRequest(APIPath.EventClaimLevelReward, NetworkHandler.HTTP_METHOD_POST, param);

        //顯示讀取效果
        Utility.showLoadingIndicator();

        // On success, the manager matching petEventType receives pet_event_user, and the owning
        // popup's rewardLevel is replaced with the updated list so rows built later read the new
        // claims. Other event types update nothing.
        APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
            {
                switch (petEventType) {
                    case PetEventType.Click_Event:
                        EventManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]);
                        rewardPopup.rewardLevel = EventManager.Instance.UserEventData.rewardLevel;
                        break;
                    case PetEventType.Mora_Event:
                        EventMoraManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]);
                        rewardPopup.rewardLevel = EventMoraManager.Instance.userData.rewardLevel;
                        break;
                }

                Utility.hideHalfLoadingIndicator();

                // The row switches to claimed at once, without waiting for the list to rebuild.
                levelProgress.SetActive(false);
                claimButton.SetActive(false);
                claimedBlock.SetActive(true);

                //開啟獎勵面板
                GameObject popPrefab = Resources.Load("Prefabs/PageControllers/PetTablePage/GachaBoxPopup") as GameObject;
                GameObject popupObj = CommonMethod.ShowPopUpPage(popPrefab);

                if (popupObj != null) {
                    // The popup's render order is raised from the claimed overlay's sorting order
                    // so it appears above this row.
                    Utility.AddRenderOrder(popupObj, claimedBlockPanel.sortingOrder, true);
                    GachaBoxPopup popup = popupObj.GetComponent<GachaBoxPopup>();
                    popup.InitPage();
                    popup.SetRewards(setting.rewardList, false);
                    // When EventRewardPopup builds the row, AfterClaimReward is its
                    // SetRewardBarData, which rebuilds the list after the reward popup closes.
                    popup.onCloseDelegate = () => {
                        {
                            if (AfterClaimReward != null) {
                                AfterClaimReward();
                            }
                        }
                    };
                }
                
                },
            
                (www, apiError) => {
                    // On error only the loading indicator is hidden, so the row stays claimable
                    // for another try.
                    Utility.hideHalfLoadingIndicator();
                },
                null,
                10f,
                false);
    }
}
