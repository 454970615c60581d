/*
 * Shows progress toward total-win rewards as a bar, a win count and a row of reward boxes.
 * SetRewardBoxData maps the manager's reward list onto the boxes in order, then sets
 * CurrentWinCount, whose setter redraws the bar and the label. Clicking a box opens a popup for
 * that reward. The popup's claim callback comes back to OnRewardClaimed, which marks the box
 * opened.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeathMatchWinExchangeBar:MonoBehaviour {
	
	private const int MAX_DONATE_REWARD_STAGE = 4;
	
	[SerializeField]
	protected UIProgressBar m_ProgressBar;
	
	[SerializeField]
	protected UILabel m_WinCount;
	
	[SerializeField]
	protected List<RewardBoxModule> m_BoxList;
	
	[SerializeField]
	protected GameObject m_PopupPref;
	

	
	private int _winCount;

	/// <summary>
	/// Denominator of the progress bar. SetRewardBoxData overwrites it with the win count of the
	/// last reward that gets a box; when the reward list is empty it keeps its current value.
	/// </summary>
	int maxTotalWin = 160;

	/// <summary>
	/// Received wins over available: (true, true) gives Opened, (true, false) gives Reached, and
	/// any reward not received and not available stays Closed.
	/// </summary>
	RewardBoxModule.RewardBoxState getState(bool available, bool received){
		RewardBoxModule.RewardBoxState result = RewardBoxModule.RewardBoxState.Closed;
		if (received) {
			result = RewardBoxModule.RewardBoxState.Opened;
		} else {
			if (available) {
				result = RewardBoxModule.RewardBoxState.Reached;
			}
		}
		return result;
	}
	
	void Awake() {
	}
	
	public void DidAppear() {
        //因为裂开的宝箱图片排在前面，会挡住粒子，所以放大所有宝箱对应panel一层
        m_BoxList[0].transform.parent.GetComponent<UIPanel>().sortingOrder += 2;

        //调整粒子的sorting order，让它能出现在panel上
        for (int i = 0; i < m_BoxList.Count; i++) {
            ParticleSystemRenderer renderer = m_BoxList[i].m_Particle.GetComponent<ParticleSystemRenderer>();
            renderer.sortingOrder = renderer.sortingOrder + 1;
        }
    }

		
	public int CurrentWinCount {
		get {
			return _winCount;
		}
		set {
			_winCount = value;
			SetProgressBar (_winCount);
			m_WinCount.text = _winCount.ToString ();
		}
	}

	public void SetProgressBar(int value){
		// The 1f factor forces float division; with maxTotalWin 40 and 10 wins, the bar sits at
		// 0.25.
		m_ProgressBar.value = 1f * value / maxTotalWin;
		
	}

	public void SetRewardBoxData(){
		m_BoxList [0].transform.parent.parent.GetComponent<UIPanel> ().sortingOrder += 2;
		List<DeathMatchTotalWinReward> bossRewards = DeathMatchManager.instance.totalWinRewardList;
		if (bossRewards != null && bossRewards.Count > 0) {

			for(int i=0;i<bossRewards.Count;i++){
				DeathMatchTotalWinReward totalWinReward = bossRewards [i];
				// Rewards beyond the number of boxes are skipped, so they get no box and do not
				// change maxTotalWin.
				if (m_BoxList.Count > i) {
					m_BoxList [i].m_Particle.GetComponent<ParticleSystemRenderer> ().sortingOrder = 5;
					m_BoxList [i].ID = totalWinReward.id;
					m_BoxList [i].LabelString = totalWinReward.winCount.ToString ();
					m_BoxList [i].onRewardBoxDelegateClicked = OnRewardBoxClicked;
					m_BoxList [i].isLast = (i + 1) == m_BoxList.Count;
					m_BoxList [i].BoxState = getState (totalWinReward.isAvailable, totalWinReward.isClaimed);
					maxTotalWin =  totalWinReward.winCount;
				} else {
					continue;
				}
			}
		} else {
			for (int i = 0; i < m_BoxList.Count; i++) {
				m_BoxList [i].ID = 0;
				m_BoxList [i].LabelString = string.Empty;
				m_BoxList [i].BoxState = getState (false, false);

			}
		}

		// Set after the loop so the progress bar divides by the updated maxTotalWin.
		CurrentWinCount = DeathMatchManager.instance.ownPlayer.totalWin; 
	}

	
	private void OnRewardBoxClicked(int boxID){
		List<DeathMatchTotalWinReward> bossRewards = DeathMatchManager.instance.totalWinRewardList;
		if (bossRewards != null && bossRewards.Count > 0) {
			// boxID is used as a 1-based position in the reward list, so box id 1 reads element 0;
			// reward ids are expected to match their order in the list.
			DeathMatchTotalWinReward totalWinReward = bossRewards [boxID - 1];
			GameObject popUpPage = CommonMethod.ShowPopUpPage (m_PopupPref);
			DeathMatchWinRewardPopup rewardPopup = popUpPage.GetComponent<DeathMatchWinRewardPopup> ();
			rewardPopup.OnDeathMatchWinRewardClaimed = OnRewardClaimed;
			rewardPopup.SetupPageDetail (totalWinReward);
		}

	}

	private void OnRewardClaimed(int rewardID){

		SoundManger.PlaySound (SoundManger.SoundEffectType.reward_getOnce);
		// Uses the same 1-based mapping as OnRewardBoxClicked, here from reward id to box.
		int index = rewardID - 1;
		m_BoxList [index].BoxState = getState (true,true);

	}

}
