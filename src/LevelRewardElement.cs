/*
 * A list cell for one level mission, showing its description, a progress bar with a label and its
 * reward icons. The mission status decides which of the claim button, progress bar, claimed icon
 * and mask are shown. Clicking claim sends the request, then marks the mission Collected and
 * rebuilds the cell at once, without waiting for the reply. A successful reply records the reward
 * with UserActivityStream and passes the response to ClaimLevelRewardCallback.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;
using GameEngine_Pet;

public class LevelRewardElement : MonoBehaviour
{
	public UILabel m_Description;
	public UIButtonModule m_BtnModule;
	public UIProgressBar m_ProgressBar;
	public UILabel m_ProgressLabel;
	public UISprite m_NewRewardIcon;
	public UISprite m_ClaimedIcon;
	public UISprite m_Mask;
	public UIGrid rewardGrid;
	public UIDragScrollView dragScrollViewArea;

	bool m_IsNewReward = false;
	bool m_Completed = false;
	LevelMissionData m_LevelRewardData;

	public System.Action<JSONNode> ClaimLevelRewardCallback;

	private void UpdateCellData()
	{
		// Old icons are removed so that each rebuild, including the one after a claim, starts from
		// an empty grid.
		rewardGrid.RemoveAllChild();

		if (m_LevelRewardData != null)
		{
			m_Description.text = m_LevelRewardData.Description;
			int _maxCount = m_LevelRewardData.TotalCount;

			// The button is enabled only in the Completed state, the only one in which a claim is
			// possible.
			IsComplete = m_LevelRewardData.Status == LevelMissionData.MissionStatus.Completed;

			AdjustProgress(m_LevelRewardData.CurrentCount, _maxCount);

			// The mission's reward setting must exist, since RewardList is null without it.
			for (int i = 0; i < m_LevelRewardData.RewardList.Count; i++)
			{
				GameObject tmpItemObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"));
				var tmpItem = tmpItemObj.GetComponent<RewardIconController>();
				tmpItem.SetupRewardData(m_LevelRewardData.RewardList[i]);
				tmpItem.transform.parent = rewardGrid.transform;
				tmpItem.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tmpItem.name = "RewardIcon_" + i;
			}
			// Dragging through the reward area is enabled only when there are more than four
			// rewards, for example five.
			dragScrollViewArea.GetComponent<BoxCollider>().enabled = (m_LevelRewardData.RewardList.Count > 4);
			rewardGrid.Reposition();

			// Collected shows the claimed icon and the mask, Completed shows the button, and
			// Active shows the progress bar.
			m_ClaimedIcon.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Collected);
			m_BtnModule.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Completed);
			m_ProgressBar.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Active);
			m_Mask.gameObject.SetActive(m_LevelRewardData.Status == LevelMissionData.MissionStatus.Collected);
		}
		else
		{
			m_Description.text = string.Empty;
			IsComplete = false;
			IsNewReward = false;
			dragScrollViewArea.GetComponent<BoxCollider>().enabled =false;
			AdjustProgress(0, 333);
		}
	}

	void Awake()
	{
	}

	void Start()
	{
		m_BtnModule.LabelString = Localization.Get("claimReward");
	}

	public void AdjustProgress(int current, int total)
	{
		// Multiplying by 1.0f forces float division, so 15 of 20 gives 0.75; a total of 0 gives an
		// infinite or NaN value, not an exception.
		m_ProgressBar.value = 1.0f * current / total;
		m_ProgressLabel.text = current + "/" + total;
	}

	public bool IsNewReward
	{
		get
		{
			return m_IsNewReward;
		}
		set
		{
			m_IsNewReward = value;
			m_NewRewardIcon.gameObject.SetActive(m_IsNewReward);
		}
	}

	public bool IsComplete
	{
		get
		{
			return m_Completed;
		}
		set
		{
			m_Completed = value;
			m_BtnModule.Btn.isEnabled = m_Completed;
			m_BtnModule.Btn.SetState(m_Completed ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
		}
	}

	public void SetupQuestCell(LevelMissionData lvRewardData)
	{
		m_LevelRewardData = lvRewardData;
		UpdateCellData();
	}

	public void OnClaimRewardClick()
	{
		if (m_LevelRewardData != null)
		{
			ClaimReward();
			// The status changes as soon as the request is sent, so the cell already shows the
			// claim as collected while the reply is still pending.
			m_LevelRewardData.Status = LevelMissionData.MissionStatus.Collected;
			UpdateCellData();
		}
	}

	public void ClaimReward()
	{
		Utility.showLoadingIndicator(false);

		Hashtable _param = new Hashtable();
		_param.Add("id", m_LevelRewardData.ID);

		string apiPath = APIPath.ClaimLevelReward;		
		APIRequest.APICall(apiPath,
			NetworkHandler.HTTP_METHOD_POST,
			_param,
			response =>
			{
				// The claim is recorded as activity only from the reply handler.
				UserActivityStream.Instance.GetMissionReward(m_LevelRewardData);

				if (ClaimLevelRewardCallback != null)
					ClaimLevelRewardCallback.Invoke(response);

			}, Utility.hideHalfLoadingIndicator);
	}
}
