/*
 * Popup driven by two calls and a close. SetPlayerOldData stores the level and points from before
 * the sweep. Setup reads the server answer, totals its AccExp and COIN rewards into the two labels
 * and places one icon per other reward in the grid. OnClose compares the answer's old and new
 * levels to decide whether to open the rank-up view with the stored values.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Result of a sweep (repeated expedition of a cleared stage): the exp, coins and other rewards of
/// the server's answer; closing it shows the rank-up popup when the player's rank rose.
/// </summary>
public class SweepResultPopup : PopupPageContainer
{
	public CoinRewardType coinType;

	public UILabel addExpLabel;
	public UILabel addCoinsLabel;
	public UISprite coinIcon;
	public UIGrid rewardGrid;
	public UIScrollView rewardScrollView;

	private int oldLevel;
	private int oldAP;
	private int oldCurrentAP;
	private int oldFD;
	private JSONNode userAddExpNode;

	/// <summary>
	/// Must be called before the popup closes, since OnClose hands these values to RankUp; if it is
	/// never called they stay 0.
	/// </summary>
	public void SetPlayerOldData(int oldLevel, int oldAP, int oldCurrentAP, int oldFD)
	{
		this.oldLevel = oldLevel;
		this.oldAP = oldAP;
		this.oldCurrentAP = oldCurrentAP;
		this.oldFD = oldFD;
	}

	public void Setup(JSONNode response)
	{
		// Kept for OnClose; a missing entry compares equal to null in SimpleJSON, which skips the
		// rank-up check.
		userAddExpNode = response["user_add_exp"];
		int addExp = 0, addCoin = 0;
		// Old icons are cleared first, so running Setup again does not stack rewards.
		rewardGrid.RemoveAllChild();
		if (response["reward_list"] != null) {
			// Exp and coins are added up; every other reward gets an icon.
			foreach (var kvp in Utility.ConvertJsonToRewardData(response["reward_list"])) {
				foreach (var kvp2 in kvp.Value) {
					RewardData reward = kvp2.Value;
					if (reward.RewardType == RewardType.AccExp) {
						addExp += reward.Value;
					} else if (reward.RewardType == RewardType.COIN) {
						addCoin += reward.Value;
					} else {
						GameObject icon = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
						icon.GetComponent<RewardIconController>().SetupRewardData(reward);
						icon.transform.parent = rewardGrid.transform;
						icon.transform.localScale = Vector3.one;
					}
				}
			}
		}
		addExpLabel.text = "+ " + addExp;
		addCoinsLabel.text = "+ " + addCoin;
		// Any coin type other than gold shows the energy icon.
		coinIcon.spriteName = coinType == CoinRewardType.gold ? "SystemIcon_Coin_big" : "SystemIcon_Energy_big";
		rewardGrid.Reposition();
		rewardScrollView.ResetPosition();
	}

	public override void OnClose()
	{
		base.OnClose();
		if (userAddExpNode != null && userAddExpNode["new"]["lv"].AsInt > userAddExpNode["old"]["lv"].AsInt) {
			GameObject rankUpObj = Instantiate(Resources.Load("Prefabs/Other/MenuRankUp")) as GameObject;
			rankUpObj.transform.parent = MainSceneController.Instance._controllerContainer.transform.parent;
			rankUpObj.transform.localPosition = new Vector3(0, 0, -100);
			rankUpObj.transform.localScale = Vector3.one;
			rankUpObj.GetComponent<RankUp>().SetUp(oldLevel, oldAP, oldCurrentAP, oldFD);
			SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
		}
	}
}
