/*
 * Top-level death-match page that picks the phase container (trial, classic or finals) to show,
 * loads the background and point label, and runs a countdown to the next phase boundary. Awake
 * caches the manager singleton that Update and Init both read. When Update sees server time pass
 * the current boundary, it disables itself and starts Init again through MainThreadExecutor. Init
 * sets enabled back to true only on its unlocked branch, so for a locked player the countdown
 * stops after one boundary. The buttons open the reward and record popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameEngine_Battle;
using GameEngine_Pet;

public class DeathMatchBattlePage : MonoBehaviour
{
	[SerializeField]
	protected UIButtonModule	m_BtnReward;
	[SerializeField]
	protected UIButtonModule	m_BtnBattleRecord;
	[SerializeField]
	protected UILabel	m_PointLabel;
	[SerializeField]
	protected GameObject 		m_RecordPopUpPref;
	[SerializeField]
	protected GameObject 		m_RewardPopUpPref;
	[SerializeField]
	protected UILabel 	m_SeasonCDTitle;

	public ImageFromFile bgLoader;

	public UILabel m_LabeRemainTime;
	
	[Header("Trial")]
	public DeathMatchTrialMatchPage trialContainer;
	
	[Header("Classic")]
	public DeathMatchClassicMatchPage classicContainer;
	
	[Header("Final")]
	public DeathMatchFinalMatchPage finalsContainer;
	
	DeathMatchPhase phase;
	
	DeathMatchManager manager;
	
	/// <summary>
	/// Returns 0 while the manager allows a free opponent refresh, otherwise the manager's refresh
	/// cost.
	/// </summary>
	int refreshCost
	{
		get{
			if(manager.CanFreeRefreshOpponent)
			{
				return 0;
			}
			else
			{
				return manager.refreshCost;
			}
		}
	}
	
	bool pvpLimitRefilling;
	bool pvpCDRefilling;
	int coolDownReduceCost = 20;

	void Awake()
	{
		manager = DeathMatchManager.instance;
		m_BtnReward.LabelString = Localization.Get("pvpRewardPreview");
		m_BtnBattleRecord.LabelString = Localization.Get("pvpRecord");
	}
	
	/// <summary>
	/// With a start value of 2.0, the first countdown tick waits until Time.time exceeds 3.0. After
	/// that, each tick stores Time.time, so the label refreshes about once per second.
	/// </summary>
	float _time = 2.0f;
	public void Update()
	{
		if(manager != null && Time.time - _time > 1.0f)
		{
			DateTime stime = GameTime.Instance.ServerTime;
			// A status that no case below matches leaves etime at MinValue, so stime > etime holds
			// and the page runs Init again at once.
			DateTime etime = DateTime.MinValue;
			switch (manager.PhaseStatus) {
					case DeathMatchType.NONE:
					case DeathMatchType.SEASON_END:
					case DeathMatchType.REWARD:
							etime = manager.trialStartTime;
							// Before the season starts, a trial start that has already passed is
							// pushed one week ahead, for example from Monday 10:00 to the next
							// Monday 10:00. Only one week is added.
							if(stime > etime)
							{
								etime = etime.AddDays(7);
							}
							m_SeasonCDTitle.text = Localization.Get("DeathMatchBeforeStartCountdownTitle");

							break;
					case DeathMatchType.QUALIFIER:
							etime = manager.classicPrepareTime;
							m_SeasonCDTitle.text = Localization.Get("DeathMatchTrialEndCountdownTitle");
							break;
					case DeathMatchType.FIXURE_PREP :
							etime = manager.classicStartTime;
							m_SeasonCDTitle.text = Localization.Get("DeathMatchEndClassicStartCountdownTitle");
							break;
					case DeathMatchType.FIXURE_START :
							etime = manager.classicEndTime;
							m_SeasonCDTitle.text = Localization.Get("DeathMatchClassicEndCountdownTitle");
							break;
					case DeathMatchType.FIXURE_END :
					case DeathMatchType.GEN_FINAL_32 :
							etime = manager.final32PrepareTime;
							m_SeasonCDTitle.text = Localization.Get("DeathMatchEndFinalStartCountdownTitle");
							break;
					case DeathMatchType.FINAL_32_PREP:
					case DeathMatchType.FINAL_32_LOCK:
					case DeathMatchType.FINAL_32_START:
					case DeathMatchType.FINAL_32_RESULT:
					case DeathMatchType.FINAL_16_PREP:
					case DeathMatchType.FINAL_16_LOCK:
					case DeathMatchType.FINAL_16_START:
					case DeathMatchType.FINAL_16_RESULT:
					case DeathMatchType.FINAL_8_PREP:
					case DeathMatchType.FINAL_8_LOCK:
					case DeathMatchType.FINAL_8_START:
					case DeathMatchType.FINAL_8_RESULT:
					case DeathMatchType.FINAL_4_PREP:
					case DeathMatchType.FINAL_4_LOCK:
					case DeathMatchType.FINAL_4_START:
					case DeathMatchType.FINAL_4_RESULT:
					case DeathMatchType.FINAL_PREP:
					case DeathMatchType.FINAL_LOCK:
					case DeathMatchType.FINAL_START:
					case DeathMatchType.FINAL_RESULT:
							// Every final sub-status counts down to the same final32EndTime.
							etime = manager.final32EndTime;
							m_SeasonCDTitle.text = Localization.Get("DeathMatchFinalEndCountdownTitle");
							break;
			}
			if(stime > etime)
			{
				_time = Time.time;
				MainThreadExecutor.instance.StartCoroutine(Init());
				// Stops the countdown until Init sets enabled back to true.
				enabled = false;
			}
			else
			{
				// The remaining time is truncated to whole seconds before formatting.
				m_LabeRemainTime.text = Utility.TimeLeftString((long)(etime - stime).TotalSeconds);
				_time = Time.time;
			}
		}
	}
	
	public IEnumerator Init()
	{
		phase = manager.Phase;
		trialContainer.gameObject.SetActive(phase == DeathMatchPhase.Trial);
		classicContainer.gameObject.SetActive(phase == DeathMatchPhase.Classic);
		finalsContainer.gameObject.SetActive(phase == DeathMatchPhase.Finals);
		// The finals container gets its back-reference whatever the phase.
		finalsContainer.battlePage = this;

		// The check compares the enum's integer value. Locked players in statuses below 6 get a
		// zero point label and a gray background.
		if ((!manager.IsUnLock) && ((int)manager.PhaseStatus < 6)) {
				
				m_PointLabel.text = "0";

				bgLoader.LoadTex ("/menu/PVP_BG.png");
				bgLoader.ui1.color = Color.gray;

				switch (phase) {
				case DeathMatchPhase.Trial:
						trialContainer.Setup ();
						break;
				case DeathMatchPhase.Classic:
						classicContainer.Setup ();
						break;
				case DeathMatchPhase.Finals:
						finalsContainer.Setup ();
						break;
				}
		}else{
				
			//trial & final 都可以看到前一次結果, 不能record
			if(3 < (int)manager.PhaseStatus && (int)manager.PhaseStatus < 26){
					// Statuses 4 through 25 hide the record button, and nothing in this method
					// shows it again.
					m_BtnBattleRecord.gameObject.SetActive(false);
			}
			switch (phase) {
			case DeathMatchPhase.Trial:

					// Only the trial and classic phases refresh the point label; finals keep
					// whatever text it already had.
					AdjustPointBar ();
					
					bgLoader.LoadTex ("/menu/PVP_BG.png");
					bgLoader.ui1.color = Color.gray;
					
					trialContainer.Setup ();
					
					break;
			case DeathMatchPhase.Classic:
					
					AdjustPointBar ();
					
					bgLoader.LoadTex ("/menu/DeathMatch_BG.png");
					bgLoader.ui1.color = Color.white;
					
					classicContainer.Setup ();
					break;
			case DeathMatchPhase.Finals:
					
					bgLoader.LoadTex ("/menu/DeathMatch_BG.png");
					bgLoader.ui1.color = Color.white;
					
					finalsContainer.Setup ();
					break;
			}
			enabled = true;
			// The coroutine ends only after outstanding API requests have finished.
			yield return StartCoroutine(APIRequester.WaitAPIFinish());
		}

	}

	
	public void AdjustPointBar()
	{
		m_PointLabel.text = manager.ownPlayer.point.ToString();
	}
	
	
	public void OnBtnRewardClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		CommonMethod.ShowPopUpPage(m_RewardPopUpPref,false);
	}
	
	public void OnBtnBattleRecordClick()
	{
		// The popup is created only once the record list arrives in this callback.
		DeathMatchManager.instance.GetBattleRecordList((Dictionary<int, DeathMatchRecord> recordList)=>{
			GameObject go = CommonMethod.ShowPopUpPage(m_RecordPopUpPref,false);
			// A prefab without DeathMatchRecordPopup is still shown, but it is never initialised
			// or filled.
			if(go.GetComponent<DeathMatchRecordPopup>() != null)
			{
				DeathMatchRecordPopup popup = go.GetComponent<DeathMatchRecordPopup>();
				popup.initPage();
				popup.SetupRecordList(recordList);
			};
		});
	}

	public void OnClaimBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		// The reward popup is parented under the object named "Camera"; if there is none, nothing
		// is created.
		GameObject parent = GameObject.Find ("Camera");
		if(parent != null)
		{
			GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/PVP/PVPRewardPopupPage") as GameObject);
			obj.transform.parent = parent.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
		}
	}
}
