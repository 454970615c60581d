/*
 * Drives the death match opponent page. When the mode is both unlocked and open, Setup fills a
 * pooled scroll list with opponents fetched through DeathMatchManager; otherwise it hides the
 * match controls and shows a lock message. SetOpponentList handles the result of both the first
 * fetch and later refreshes, redrawing the refresh controls, the challenge counter and the list.
 * Buying extra challenges goes through a confirm dialog, then RefillChallengeCount, then
 * OnSuccessRefill, which redraws the counter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class DeathMatchTrialMatchPage : MonoBehaviour {

	public DeathMatchManager manager;

	public UILabel m_LabelChallenge;
	public UILabel m_LabelChallengeRemain;
	public UIButton m_BtnRefresh;
	public UIButton m_BtnRefillChallengeLimit;
	public UIScrollModule scrollModule;
	public UILabel refreshOpponentCostLabel;
	public UILabel freeRefreshOpponentLabel;

	public DeathMatchWinExchangeBar exchangeBar;

	public UILabel hadNotUnlockMessageLabel;

	public GameObject hadNotUnlockBorad;
		
	/// <summary>
	/// Assigns manager first because AdjustChallengeRemain, called a few lines below, reads it. The
	/// reward bar is filled in both branches, so it is populated even while the mode is locked.
	/// </summary>
	public void Setup(){
		manager = DeathMatchManager.instance;
		// UpdateOpponentCell is handed to the pool as the callback that binds each pooled cell to
		// one opponent object.
		StartCoroutine(scrollModule.initPool (5, UpdateOpponentCell, 1, 2));
		m_LabelChallenge.text = Localization.Get ("challengeRemain") + ":";
		AdjustChallengeRemain ();

		hadNotUnlockBorad.SetActive (!manager.IsUnLock && !manager.IsOpen);

		if (manager.IsUnLock && manager.IsOpen) {
			manager.GetOpponent (false, SetOpponentList);
		} else {
			m_LabelChallenge.gameObject.SetActive (false);
			m_BtnRefresh.gameObject.SetActive(false);
			m_BtnRefillChallengeLimit.gameObject.SetActive(false);
			exchangeBar.gameObject.SetActive (false);
			hadNotUnlockBorad.SetActive (true);
			// The unlock requirement message takes priority; the not-started message appears only
			// when the mode is unlocked but not open.
			if (!manager.IsUnLock) {
				hadNotUnlockMessageLabel.text = Localization.Format ("unlock_require_18", manager.unlockRank);
			} else if (!manager.IsOpen) {
				hadNotUnlockMessageLabel.text = Localization.Format ("DeathMatchIsNoStart", manager.unlockRank);
			}
		}

		exchangeBar.SetRewardBoxData ();
	}

		


	/// <summary>
	/// data is one of the DeathMatchPlayer objects that SetOpponentList placed in the scroll data
	/// list.
	/// </summary>
	public void UpdateOpponentCell(GameObject go, object data){
		DeathMatchPlayerCell playerCell = go.GetComponent<DeathMatchPlayerCell> ();
		DeathMatchPlayer opponent = data as DeathMatchPlayer;
		playerCell.SetupPlayerData (opponent, false);

		// The lambda captures this cell's opponent; its uid is used to request the detail, and the
		// detail response is what gets shown.
		playerCell.onClickCell = delegate (object cellObj) {
			manager.GetOpponentDetail (opponent.uid, delegate(DeathMatchPlayer opponentDetail) {
				manager.ShowPlayerTeamDetail (opponentDetail, false);
			});
		};
	}

	public void UpdateRefreshLabel(){
		// The cost label's parent is shown only when a paid refresh is possible. If a free refresh
		// is available, only the free label shows, and when no refresh is allowed the button
		// itself is hidden.
		refreshOpponentCostLabel.transform.parent.gameObject.SetActive (!manager.CanFreeRefreshOpponent && manager.CanRefreshOpponent);
		freeRefreshOpponentLabel.transform.gameObject.SetActive (manager.CanFreeRefreshOpponent);
		refreshOpponentCostLabel.text = manager.refreshCost.ToString ();
		m_BtnRefresh.gameObject.SetActive (manager.CanRefreshOpponent);

	}

	public void AdjustChallengeRemain(){
		// Shows remaining over maximum, with the remaining count wrapped in a colour tag; with
		// challengeMax 5 and challengeCount 2 the text becomes [B1FF00]3[-]/5.
		m_LabelChallengeRemain.text = "[B1FF00]" + (manager.challengeMax - manager.challengeCount) + "[-]/" + manager.challengeMax;

		m_BtnRefillChallengeLimit.gameObject.SetActive (manager.CanRefillChallenge);
	}

	public void SetOpponentList(List<DeathMatchPlayer> opponentList){
		// The refresh controls and the counter update even when the list is null or empty, in
		// which case the scroll keeps its previous data.
		UpdateRefreshLabel ();
		AdjustChallengeRemain ();
		if (opponentList != null && opponentList.Count > 0) {
			// Sorts the caller's list in place, highest point first.
			opponentList.Sort (delegate(DeathMatchPlayer x, DeathMatchPlayer y) {
				return y.point.CompareTo (x.point);
			});
			// The scroll module receives the opponents as plain objects, which UpdateOpponentCell
			// casts back to DeathMatchPlayer.
			List<System.Object> dataList = new List<object> ();
			for(int i=0;i<opponentList.Count;i++){
				dataList.Add (opponentList [i]);
			}
			scrollModule.SetDataList (dataList);
		}
	}

	#region click Button Event

	public void OnBtnRefreshClick(){

		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);

		// A free refresh is offered at a cost of 0. On confirm, opponents are requested with true
		// rather than the false used in Setup, and the result again goes through SetOpponentList.
		Utility.ShowConfirmPurchaseDialog (Localization.Get ("notice"), Localization.Get ("refreshDeathMatchOpponentMessage"), 
			RewardType.Gem, manager.CanFreeRefreshOpponent ? 0 : manager.refreshCost, string.Empty, delegate {
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("refreshPVPOpponentContent"), string.Empty);
			manager.GetOpponent(true, SetOpponentList);

		}, null);

	}

	public void OnBtnRefillClick(){

		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);

		// When no refill is left, the player is offered the VIP page instead of a purchase.
		if(manager.CanRefillChallenge){
			Utility.ShowConfirmPurchaseDialog(Localization.Get("DeathMatch_Popup_Buy_Challenge")
				, Localization.Get("DeathMatch_Popup_Buy_Challenge_Confirm")
				, RewardType.Gem, manager.refillCost, string.Empty, OnConfirmRefillCLick);
		}else{
			Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances")
				, delegate {
					NavBar.Instance.navTopBar.OnVIPButtonClick();
				});
		}
	}

	void OnConfirmRefillCLick(){
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		manager.RefillChallengeCount (OnSuccessRefill);
	}

	/// <summary>
	/// Re-reads the counts from the manager so the counter and the refill button reflect the
	/// purchase.
	/// </summary>
	void OnSuccessRefill(){
		AdjustChallengeRemain ();
		PopupAlert.ShowAlertMessage (Localization.Get ("popup_refill_success"));
	}

	#endregion


}
