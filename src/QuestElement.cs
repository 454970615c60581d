/*
 * Fills one quest row in a list UI from either an active QuestData or an EventQuestSetting, and
 * handles its claim and go-to buttons. SetupQuestCell stores one of the two sources and calls
 * UpdateCellData, which rebuilds labels, progress, icons and reward icons for whichever is set, or
 * blanks the row when neither is. AdjustProgress, IsNewQuest and IsComplete push values into the
 * widgets. Claim and redirect actions send requests through ManagerQuest, APIRequest or
 * MainSceneController, and call UpdateCellData again when a claim or special completion succeeds.
 */
using UnityEngine;
using System.Collections;

public class QuestElement : MonoBehaviour 
{
	[SerializeField]protected UILabel m_Description;
	[SerializeField]protected UILabel m_ExpiryTime;
	[SerializeField]protected UILabel m_RewardTitle;
	[SerializeField]protected UILabel m_RewardLabel;
	[SerializeField]protected UIButtonModule m_ClaimBtnModule;
	[SerializeField]protected UIButtonModule m_ReDirectBtnModule;
	[SerializeField]protected UIProgressBar m_ProgressBar;
	[SerializeField]protected UILabel m_ProgressLabel;
	[SerializeField]protected UISprite m_NewQuestIcon;
	[SerializeField]protected UISprite m_ClaimedIcon;
	public UIGrid rewardGrid;
	public UILabel activityLabel;
	public UIDragScrollView dragScrollViewArea;

	private bool m_IsNewQuest;
	private bool m_Completed;

	private QuestData m_QuestData; //激活的数据类型
	protected EventQuestSetting m_EventQuestSetting; //未激活的数据类型
	public UILabel redirect_text;

	//数据类型是QuestData对应的都是 ACTIVED的类型
	void UpdateCellData()
	{
		// Clears the reward icons first so each refresh rebuilds them instead of adding to those
		// from an earlier call.
		rewardGrid.RemoveAllChild ();
		redirect_text.text = Localization.Get ("goto");

		if (m_QuestData != null) {
			m_Description.text = m_QuestData.Description;
			IsComplete = m_QuestData.Status == QuestStatus.Completed;
			// The go-to button shows only for an active quest whose settings exist and whose
			// system is neither SYSTEM nor Achievement; the SettingID switch below may override
			// this.
			m_ReDirectBtnModule.gameObject.SetActive(m_QuestData.Status == QuestStatus.Active && m_QuestData.SettingData != null && m_QuestData.SettingData.SystemId != GameSystem.SYSTEM
				&& m_QuestData.SettingData.SystemId != GameSystem.Achievement
				);
			m_ProgressBar.gameObject.SetActive(m_QuestData.Status == QuestStatus.Active);
			// The new-quest marker is read once and then cleared on the data itself, so a later
			// refresh of the same QuestData hides the icon unless something sets the flag again.
			IsNewQuest = m_QuestData.IsNewQuest;
			m_QuestData.IsNewQuest = false;
			m_ExpiryTime.gameObject.SetActive (false); //不显示了
			// With no SettingData the total falls back to 100.
			AdjustProgress(
				m_QuestData.CurrentCount, m_QuestData.SettingData == null ? 100 : m_QuestData.SettingData.TotalCount	
				);
			m_ClaimedIcon.gameObject.SetActive(m_QuestData.Status == QuestStatus.Collected);

			// Activity points appear as "+N" only when settings exist and N is positive; with no
			// settings the label text is empty.
			activityLabel.gameObject.SetActive(m_QuestData.SettingData != null && m_QuestData.SettingData.Activity>0);
			activityLabel.text = m_QuestData.SettingData == null ? string.Empty : "+" + m_QuestData.SettingData.Activity;

			if (m_QuestData.RewardList != null) {
				// The break comes after index 3 is set up, so at most four icons are created; for
				// example, six rewards give icons 0 to 3.
				for (int i = 0; i < m_QuestData.RewardList.Count; i++) {
					RewardIconController rewardIcon = ((GameObject)Object.Instantiate (Resources.Load ("Prefabs/Common/RewardIconPrefab"), rewardGrid.transform)).GetComponent<RewardIconController>();
					rewardIcon.SetupRewardData (m_QuestData.RewardList [i]);
					rewardIcon.transform.localScale =new Vector3 (0.7F, 0.7F, 0.7f);
					rewardIcon.name = "RewardIcon_" + i;
					if (i >= 3) {
						break;
					}
				}
				// The drag collider is enabled only with more than three rewards, counted from the
				// full list rather than from the icons created.
				dragScrollViewArea.GetComponent<BoxCollider> ().enabled = m_QuestData.RewardList.Count > 3;
			}
			
			// Laying out the grid after all icons are added places the new children.
			rewardGrid.Reposition ();
			//quest 167引导处理
			if(m_QuestData.SettingID==167)
			{
				// While the tutorial is on the AchievementReard step, a forced finger prompt
				// points at the claim button and hides when its callback runs.
				if(TutorialManager.CurrentTutorial.CurrentTutorialStep()==TutorialStepID.AchievementReard)
				{
					PagesManager parantPage = MainGameController.RunningGame.pageManager;
					parantPage.TutorialControl.ShowFingerOnTarget(m_ClaimBtnModule.Btn.GetComponent<UIWidget>(),TutorialManager.TutorialMode.Forcibly,
					                                              delegate(){
						parantPage.TutorialControl.Hide();
					});
				}
			}
			switch(m_QuestData.SettingID)
			{
			case 90001://臉書粉絲團按鈕特殊處理
				// For SettingID 90001 the go-to button depends only on Active status, replacing
				// the system check above.
				m_ReDirectBtnModule.gameObject.SetActive(m_QuestData.Status == QuestStatus.Active);
				break;
			}
		}else if(m_EventQuestSetting!=null)
		{
			// Event quests read progress from Data, which may be null; the count then shows as 0.
			EventQuestData data = m_EventQuestSetting.Data;
			QuestStatus status = m_EventQuestSetting.Status;
			m_Description.text = m_EventQuestSetting.description;
			IsComplete = status == QuestStatus.Completed;
			// Event quests hide the go-to button for the SYSTEM, User and Quest systems, a
			// different set from the active-quest branch.
			m_ReDirectBtnModule.gameObject.SetActive( status == QuestStatus.Active && m_EventQuestSetting.gameSystem != GameSystem.SYSTEM
				&& m_EventQuestSetting.gameSystem != GameSystem.User 
				&& m_EventQuestSetting.gameSystem != GameSystem.Quest
				);
			IsNewQuest = false;
			activityLabel.gameObject.SetActive(false);
			AdjustProgress(
				data == null ? 0 : data.count, m_EventQuestSetting.totalCount);
			m_ClaimedIcon.gameObject.SetActive(status == QuestStatus.Collected);
			if (m_ExpiryTime != null) {
				m_ExpiryTime.gameObject.SetActive (true);
			}
			// A timeslotType of 0 means no time limit, so the expiry label is hidden. Any other
			// value shows a countdown, and once the remaining time is zero or less the row shows
			// Timeup and hides both the progress bar and the go-to button.
			if (m_EventQuestSetting.timeslotType == 0) {
				if (m_ExpiryTime != null) {
					m_ExpiryTime.gameObject.SetActive (false);
				}	
				m_ProgressBar.gameObject.SetActive (status == QuestStatus.Active);
			} else {
				System.TimeSpan tspan = m_EventQuestSetting.GetRemainTime ();

				if (tspan.CompareTo (System.TimeSpan.Zero) > 0) {
					if (m_ExpiryTime != null) {
						m_ExpiryTime.text = string.Format (Localization.Get ("questTimeLeft"), "[A5EB00]" + Utility.TimeLeftString ((long)tspan.TotalSeconds) + "[-]");
					}
					m_ProgressBar.gameObject.SetActive (status == QuestStatus.Active);
				} else {
					m_ReDirectBtnModule.gameObject.SetActive (false);
					if (m_ExpiryTime != null) {
						m_ExpiryTime.text = Localization.Get ("Timeup");
					}
					m_ProgressBar.gameObject.SetActive (false);
				}
			}
			// Unlike the active-quest branch, every event reward gets an icon, parented after
			// creation.
			for (int i = 0; i < m_EventQuestSetting.rewardList.Count; i++) {
				RewardIconController rewardIcon = (Object.Instantiate (Resources.Load ("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController> ();
				rewardIcon.SetupRewardData (m_EventQuestSetting.rewardList [i]);
				rewardIcon.transform.parent = rewardGrid.transform;
				rewardIcon.transform.localScale = new Vector3 (0.7F, 0.7F, 0.7f);
				rewardIcon.name = "RewardIcon_" + i;
			}
			dragScrollViewArea.GetComponent<BoxCollider>().enabled = m_EventQuestSetting.rewardList.Count > 3;
			if (this.redirect_text != null) {
				// For the Quest, User and GameItem systems the button text reads inProgress
				// instead of the goto text set at the top.
				if ((m_EventQuestSetting.gameSystem == GameSystem.Quest) || (m_EventQuestSetting.gameSystem == GameSystem.User) ||( m_EventQuestSetting.gameSystem == GameSystem.GameItem)) {
				
					if ((m_EventQuestSetting.gameSystem == GameSystem.Quest) || (m_EventQuestSetting.gameSystem == GameSystem.User) || (m_EventQuestSetting.gameSystem == GameSystem.GameItem)) {
						redirect_text.text = Localization.Get ("inProgress");
					} else {
						redirect_text.text = Localization.Get ("goto");
					}
				}
			}

			rewardGrid.Reposition ();
		}else
		{
			// With no data bound, the row is blanked; AdjustProgress(0,333) shows "0/333" with an
			// empty bar.
			m_Description.text = string.Empty;
			IsComplete = false;
			IsNewQuest = false;
			AdjustProgress(0,333);
			SetExpiryString(string.Empty);
			SetRewardString(null);
			activityLabel.gameObject.SetActive(false);
			dragScrollViewArea.GetComponent<BoxCollider>().enabled = false;
		}

	}

	void Awake () 
	{

	}
	
	// Use this for initialization
	void Start () 
	{
		// Fills the fixed localized captions, which UpdateCellData never changes.
		m_RewardTitle.text = Localization.Get ("reward") + ": ";
		m_ClaimBtnModule.LabelString = Localization.Get ("claimReward");
	}
	
	public void AdjustProgress(int current,int total)
	{
		// Mall quests with subsystem 9 show both numbers divided by 100. For example, a current
		// count of 250 and a total of 1000 display as "2.5/10", while the bar still uses the raw
		// ratio 250/1000 = 0.25.
		string progressString = string.Format ("{0}/{1}", current, total);
		if (m_QuestData != null) {
			if (m_QuestData.SettingData != null) {
				if(m_QuestData.SettingData.SystemId == GameSystem.Mall && m_QuestData.SettingData.SubSystemId == 9)
				{
					progressString = string.Format ("{0}/{1}", (float)current / 100, (float)total / 100);
				}
			}
		}

		if (m_EventQuestSetting != null) {
			if (m_EventQuestSetting.gameSystem == GameSystem.Mall && m_EventQuestSetting.subSystem == 9) {
				progressString = string.Format ("{0}/{1}", (float)current / 100, (float)total / 100);
			}
		}

		// The 1f factor forces floating-point division; integer division would round every partial
		// ratio to 0.
		m_ProgressBar.value = 1f * current / total;
		m_ProgressLabel.text = progressString;
	}

	public bool IsNewQuest
	{
		get { return m_IsNewQuest; }
		// Setting the flag also shows or hides the new-quest icon.
		set { m_IsNewQuest = value;
			m_NewQuestIcon.gameObject.SetActive(m_IsNewQuest);}
	}

	public bool IsComplete
	{
		get { return m_Completed; }	
		// The claim button is visible exactly when the quest is marked complete.
		set { m_Completed = value;
			m_ClaimBtnModule.gameObject.SetActive(m_Completed);}	
	}

	public void SetExpiryString(string timeString)
	{
		const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
		string expireTimeString = string.Empty;
		// Null, an empty string or the all-zero timestamp means no expiry and clears the label.
		// Any other value must match TIME_FORMAT or ParseExact throws, and it is treated as local
		// time.
		if(timeString != null && timeString != string.Empty && timeString != "0000-00-00 00:00:00")
		{
			System.DateTime expireTime = System.DateTime.SpecifyKind(System.DateTime.ParseExact(timeString,TIME_FORMAT,System.Globalization.CultureInfo.InvariantCulture),System.DateTimeKind.Local);
			expireTimeString = Localization.Get("remain") + ":" + Utility.TimeLeftStringByDateTime(expireTime);
		}
		m_ExpiryTime.text = expireTimeString;
	}

	public void SetRewardString(System.Collections.Generic.List<RewardData> rewardList)
	{
		string rewardString = string.Empty;
		if(rewardList != null)
		{
			foreach(var str in rewardList)
			{
				// Asset names are joined with a space after each one.
				rewardString = rewardString + Converter.GetAssetName(str.RewardType,str.AssetId) + " ";
			}
		}
		m_RewardLabel.text = rewardString;
	}

	public void SetupQuestCell(object questObj)
	{
		// Only one source is kept: passing a QuestData clears the event setting and vice versa,
		// and any other object or null clears both, which UpdateCellData shows as a blank row.
		m_QuestData =  questObj is QuestData ? questObj as QuestData : null;
		m_EventQuestSetting = questObj is EventQuestSetting ? questObj as EventQuestSetting : null;
		UpdateCellData ();
	}

	public virtual void OnClaimRewardClick()
	{
		// The static isClaimProcess flag blocks further claims from any row while one is pending;
		// it is set after the request is sent, and this class does not clear it.
		if(MissionMainPage.isClaimProcess){
			return;
		}
		if(m_QuestData != null)
		{
			ManagerQuest.Instance.ClaimQuest(m_QuestData,()=>{
				// On success the local status becomes Collected (status 1 for event quests) before
				// redrawing, so the claim button disappears.
				m_QuestData.Status = QuestStatus.Collected;
				UpdateCellData();
			});
			MissionMainPage.isClaimProcess = true;
		}
		if(m_EventQuestSetting!=null)
		{
			ManagerQuest.Instance.ClaimEventQuest(m_EventQuestSetting,()=>{
				m_EventQuestSetting.Data.status = 1;
				UpdateCellData();
			});
			MissionMainPage.isClaimProcess = true;
		}

	}

	public void Redirect()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		GameSystem system = GameSystem.SYSTEM;
		int subsystem = 0;
		int param = 0;

		if (m_QuestData != null) {
			system = m_QuestData.SettingData.SystemId;
			subsystem = m_QuestData.SettingData.SubSystemId;
			param = m_QuestData.SettingData.questParam1;
		} else if (m_EventQuestSetting != null) {
			system = m_EventQuestSetting.gameSystem;
			subsystem = m_EventQuestSetting.subSystem;
			param = m_EventQuestSetting.questParam1;
			// Event quests for BATTLE subsystem 2 are sent to the Coop system instead.
			if (system == GameSystem.BATTLE && subsystem == 2)
			{
				system = GameSystem.Coop;
			}
		}
		if(m_QuestData != null)
		{
			switch(m_QuestData.SettingID)
			{
			case 90001:
				
			{
				// SettingID 90001 opens the configured content link and reports completion to the
				// server instead of redirecting. On success the count is set to the total (1
				// without settings), the status to Completed and the row is redrawn; the loading
				// indicator is hidden either way.
				Utility.showLoadingIndicator (false, 0.5f);
				Hashtable parm = new Hashtable ();
				parm.Add ("reward_id", m_QuestData.SettingID);
				Application.OpenURL (ServerSettingManager.Instance.csContentLink);
				APIRequest.APICall (APIPath.CompleteSpecialAchievement, NetworkHandler.HTTP_METHOD_POST, parm, (response) => {
					m_QuestData.CurrentCount = m_QuestData.SettingData ==null? 1:m_QuestData.SettingData.TotalCount;
					m_QuestData.Status = QuestStatus.Completed;
					UpdateCellData ();
					Utility.hideHalfLoadingIndicator ();
				}, () => {
					Utility.hideHalfLoadingIndicator ();
				}, 10f, false, false, false);

			}
				return;
			}
		}
		// All other quests go through the scene controller with the system, subsystem and first
		// parameter collected above.
		MainSceneController.Instance.QuestRediect (system, subsystem, param, 0);
	}
}
