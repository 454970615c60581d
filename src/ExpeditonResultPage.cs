/*
 * Builds the expedition result screen from fields that must be set before Start runs: Start writes
 * the exp and coin labels and spawns one reward icon per RewardData under rewardGrid.
 * OnConfirmClicked then either shows the rank-up popup, giving it the old stats and Confirmed as
 * its close callback, or calls Confirmed at once. Either way, OnConfirmed runs last, after the
 * popup closes if one was shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Result of a finished expedition: the stage, the exp and coins gained and the other rewards. On
/// confirm it shows the rank-up popup when the player's rank rose, then runs OnConfirmed.
/// </summary>
public class ExpeditonResultPage : MonoBehaviour
{
	public UILabel StageNumberLabel;
	public UILabel StageNameLabel;
	public UILabel addExpLabel;
	public UILabel addCoinsLabel;
	public UIGrid rewardGrid;

	public List<RewardData> rewards = new List<RewardData>();
	public int oldLevel;
	public int oldAP;
	public int oldCurrentAP;
	public int oldFD;
	public int AddExpValue = 0;
	public int AddCoinValue = 0;
	public JSONNode UserRankUpNode;

	public Action OnConfirmed;

	/// <summary>
	/// Set on the first confirm so that repeated clicks cannot open a second popup or run
	/// OnConfirmed twice.
	/// </summary>
	private bool clickedConfirm = false;

	void Start()
	{
		addExpLabel.text = "+ " + AddExpValue;
		addCoinsLabel.text = "+ " + AddCoinValue;
		foreach (RewardData reward in rewards) {
			GameObject icon = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
			icon.GetComponent<RewardIconController>().SetupRewardData(reward);
			icon.transform.parent = rewardGrid.transform;
			icon.transform.localScale = Vector3.one;
		}
		// Lays out the icons just parented to the grid; it runs once, after the loop, so every
		// icon is included.
		rewardGrid.Reposition();
	}

	public void OnConfirmClicked()
	{
		if (clickedConfirm)
			return;
		clickedConfirm = true;

		// The popup shows only when the new lv is above the old one: old 5 and new 6 shows it,
		// while equal levels go straight to Confirmed.
		if (UserRankUpNode != null && UserRankUpNode["new"]["lv"].AsInt > UserRankUpNode["old"]["lv"].AsInt) {
			GameObject rankUpObj = Instantiate(Resources.Load("Prefabs/Other/MenuRankUp")) as GameObject;
			rankUpObj.transform.parent = this.gameObject.transform.parent;
			rankUpObj.transform.localPosition = new Vector3(0, 0, -100);
			rankUpObj.transform.localScale = Vector3.one;
			RankUp rankUp = rankUpObj.GetComponent<RankUp>();
			rankUp.SetUp(oldLevel, oldAP, oldCurrentAP, oldFD);
			rankUp.rankupClosed = Confirmed;
			SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
		} else {
			Confirmed();
		}
	}

	void Confirmed()
	{
		if (OnConfirmed != null)
			OnConfirmed();
	}
}
