/*
 * Shows a chapter's crown progress bar and the reward boxes placed along it. SetRewardBoxData must
 * run first: it sets the totals the CurrentCrown setter reads, then sets up each box's ID, label,
 * position and state from the server reward settings and the player's claimed list. Clicking a box
 * opens a reward popup for the setting whose ID matches the box. The popup's claim callback marks
 * that box Opened. DidAppear raises the panel and the box particles to sorting order 3.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class ChapterCrownProgress : MonoBehaviour
{

	[SerializeField]
	protected UIProgressBar m_ProgressBar;
	[SerializeField]
	protected UISprite m_ProgressBarFill;
	[SerializeField]
	protected UILabel m_Title;
	[SerializeField]
	protected UILabel m_CurrentCrownPoint;
	public List<RewardBoxModule> m_BoxList;
	[SerializeField]
	protected GameObject m_PopupPref;
	[SerializeField]
	protected HUDText m_FloatingText;

	private int _currentCrown = 0;

	public UIPanel reardPanel;
	
	private SimpleJSON.JSONNode _rewardData = null;
	public SimpleJSON.JSONNode rewardData
	{
		get{ return _rewardData; }
	}

	private int totalCrownAmount = 0;
	private int pointBarTotatlValue = 0;
	private string chapterID = "";


	/// <summary>
	/// Received takes priority over available: (true, true) gives Opened, (true, false) gives
	/// Reached, and (false, false) gives Closed.
	/// </summary>
	private RewardBoxModule.RewardBoxState getState(bool available, bool received)
	{
		RewardBoxModule.RewardBoxState state = RewardBoxModule.RewardBoxState.Closed;
		if (received) state = RewardBoxModule.RewardBoxState.Opened;
		else if (available) state = RewardBoxModule.RewardBoxState.Reached;
		return state;
	}
	
	void Awake ()
	{
	}

	public void DidAppear()
	{
		reardPanel.sortingOrder = 3;

		for (int i = 0; i < m_BoxList.Count; i++)
		{
			// Null entries in the box list are skipped.
			if(m_BoxList[i] != null)
			{
				m_BoxList[i].m_Particle.GetComponent<ParticleSystemRenderer>().sortingOrder = 3;
			}
		}
	}

	public int CurrentCrown
	{
		get
		{
			return _currentCrown;
		}
		// The label uses NGUI colour markup: with 5 of 12 crowns it reads "[B0FB05]5[-]/12". It
		// depends on totalCrownAmount and, through SetProgressBar, on pointBarTotatlValue, so both
		// must be set before this setter runs.
		set
		{
			_currentCrown = value;

			SetProgressBar(_currentCrown);
			m_CurrentCrownPoint.text = "[B0FB05]" + _currentCrown + "[-]/" + this.totalCrownAmount;
		}
	}

	public void SetProgressBar(int value)
	{
		// The 1f factor forces float division. For example, 6 crowns against a bar total of 12
		// gives 0.5.
		m_ProgressBar.value = ((1f * value)/pointBarTotatlValue);
	}

	public void SetRewardBoxData(ChapterData chapter, string chapterID, int crownCount, int totalCrownAmount)
	{
		// The stage count is reloaded on every call, because the step below may lower it by one
		// for this chapter.
		MAX_Chapter_REWARD_STAGE = ChapterManager.MAX_Chapter_REWARD_STAGE;

		this.chapterID = chapterID;
		this.totalCrownAmount = totalCrownAmount;
		// The bar's full value is the last reward threshold, not the chapter total. For thresholds
		// [3,6,9] and a total of 15, the bar is full at 9 crowns. With no thresholds, the total is
		// used.
		this.pointBarTotatlValue = chapter.rewardRequests.Count > 0 ? chapter.rewardRequests[chapter.rewardRequests.Count-1] : totalCrownAmount;
		// Assigned after the totals above, so the setter draws the bar and label with this
		// chapter's values.
		CurrentCrown = crownCount;

		if(MAX_Chapter_REWARD_STAGE > 0 && ServerSettingManager.Instance.dict_AllChapterRewardSetting.ContainsKey(chapterID))
		{
			this.gameObject.SetActive(true);

			ChapterRewardDataSetting topStageSetting;
			// Setting keys start at 1. If the chapter has no setting for the top stage, the stage
			// count drops by one and that box is destroyed and removed from the list. Only one
			// such step is taken.
			if(!ServerSettingManager.Instance.dict_AllChapterRewardSetting[chapterID].TryGetValue(MAX_Chapter_REWARD_STAGE, out topStageSetting))
			{
				MAX_Chapter_REWARD_STAGE--;

				if(MAX_Chapter_REWARD_STAGE < m_BoxList.Count)
				{
					GameObject.Destroy( m_BoxList[MAX_Chapter_REWARD_STAGE].gameObject);
					
					m_BoxList.RemoveAt(MAX_Chapter_REWARD_STAGE);
				}
			}


			// Stage i uses setting key i+1 and threshold rewardRequests[i]. Both m_BoxList and
			// rewardRequests need at least MAX_Chapter_REWARD_STAGE entries.
			for(int i = 0; i < MAX_Chapter_REWARD_STAGE;i++)
			{
				ChapterRewardDataSetting tmpSetting = ServerSettingManager.Instance.dict_AllChapterRewardSetting[chapterID][i+1];
				m_BoxList[i].ID = tmpSetting.settingId;
				m_BoxList[i].LabelString = chapter.rewardRequests[i].ToString();
				m_BoxList[i].onRewardBoxDelegateClicked = OnRewardBoxClicked;
				
				m_BoxList[i].isLast = (i+1 == MAX_Chapter_REWARD_STAGE);
				
				// The x position is the threshold's share of the bar times the fill width, shifted
				// left by 136, with y fixed at 36. For threshold 6 of 12 and width 400, that gives
				// 0.5*400-136 = 64.
				m_BoxList[i].transform.localPosition = new Vector3(((float)chapter.rewardRequests[i]/(float)pointBarTotatlValue) *  m_ProgressBarFill.width-136f, 36f, 0);
				// A box is Reached once the current crowns meet its threshold, and Opened if its
				// setting ID is in the claimed list.
				m_BoxList[i].BoxState = getState((CurrentCrown >= chapter.rewardRequests[i]), MainGameController.RunningGame.claimChapterRewardStatus.Contains(m_BoxList[i].ID) );
			}


		}else
		{
			this.gameObject.SetActive(false);
		}
		
		isFirstSetup = false;
	}


	private int MAX_Chapter_REWARD_STAGE = 4;
	private bool isFirstSetup = true;
	
	/// <summary>
	/// Finds the box with the clicked ID, then the chapter setting with the same settingId. The
	/// popup is given that setting, the current crowns and whether the box is already opened, and
	/// its claim callback routes to OnRewardClaimed.
	/// </summary>
	private void OnRewardBoxClicked (int boxID)
	{
		RewardBoxModule selectedObj = null;
		
		foreach(RewardBoxModule box in m_BoxList)
		{
			if(box.ID == boxID)
			{
				selectedObj = box;
				break;
			}
		}
		
		
		
		foreach(ChapterRewardDataSetting tmpSetting in ServerSettingManager.Instance.dict_AllChapterRewardSetting[chapterID].Values.ToList())
		{
			if(tmpSetting.settingId == boxID)
			{
				GameObject popup = CommonMethod.ShowPopUpPage(m_PopupPref);
				popup.GetComponent<ChapterRewardPopup>().OnGuildDonateRewardClaimed = OnRewardClaimed;
				popup.GetComponent<ChapterRewardPopup>().SetupPageDetail(tmpSetting, this.CurrentCrown, selectedObj.BoxState ==  RewardBoxModule.RewardBoxState.Opened);
				break;
			}
		}
	}

	/// <summary>
	/// Plays the reward sound and switches the first box whose ID matches to Opened.
	/// </summary>
	private void OnRewardClaimed(int settingID)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);

		foreach(RewardBoxModule box in m_BoxList)
		{
			if(box.ID == settingID)
			{
				box.BoxState = getState(false, true);
				break;
			}
		}
	}

}
