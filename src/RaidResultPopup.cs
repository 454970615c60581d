/*
 * Shows a raid's result: experience and coin gains plus a grid of reward icons built from the
 * server response. Rewards are merged by asset type and ID before the icons are created. A static
 * target reward, when set, marks its matching icon with a shared indicator once the player owns
 * enough.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidResultPopup : PopupPageContainer {
	[SerializeField] protected UILabel m_LabClose;

	[SerializeField] protected UILabel expLabel;
	[SerializeField] protected UILabel coinLabel;
	public UIGrid rewardGrid;
	public GameObject enoughIcon;
	public GameObject rewardIconPrefab;

	/// <summary>
	/// Static, so it must be set before SetData runs, and it stays set for later popups until it is
	/// changed.
	/// </summary>
	public static RewardData targetRewardData;

	private void AttachmentIconUpdate(GameObject go, object data) {
		var iconController = go.GetComponent<RewardIconController> ();
		iconController.SetupRewardData ((RewardData)data);
	}

	protected void Start() {
		base.Start();
	}

	public void InitPage()
	{
		TitleLabel.text = Localization.Get ("raidResult");
		m_LabClose.text = Localization.Get ("close");
	}

	public override void OnClose() {
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_cancel);
		base.OnClose();
	}

	public void SetData(SimpleJSON.JSONNode responseNode){

		expLabel.text = "+" + responseNode ["reward_exp"].Value;
		coinLabel.text = "+" + responseNode ["reward_coin"].Value;

		var dataList = new List<object> ();

		if (responseNode ["rewards"] != null) {
			// Groups rewards by asset type and then asset ID, summing values so duplicates become
			// one icon. For example, two entries of 3 and 2 for the same item give a single icon
			// of 5.
			var rewardDict = new Dictionary<int, Dictionary<string, RewardData>>();
			foreach (SimpleJSON.JSONNode node in responseNode ["rewards"].AsArray) {
				int assetType = node ["asset_type"].AsInt;
				if (!rewardDict.ContainsKey (assetType)) {
					rewardDict [assetType] = new Dictionary<string, RewardData>();
				}
				
				string assetId = (string)node ["asset_id"];
				if (!rewardDict [assetType].ContainsKey (assetId)) {
					rewardDict [assetType] [assetId] = new RewardData ();
					rewardDict [assetType] [assetId].RewardType = (RewardType)assetType;
					rewardDict [assetType] [assetId].AssetId = (string)node ["asset_id"];
				}
				rewardDict [assetType] [assetId].Value += node ["value"].AsInt;
			}

			int index = 0;
			foreach(KeyValuePair<int, Dictionary<string, RewardData>> pair in rewardDict) {
				foreach(KeyValuePair<string, RewardData> p in pair.Value) {
					GameObject go = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
					RewardIconController iconController = go.GetComponent<RewardIconController>();
					iconController.SetupRewardData(p.Value);
					iconController.transform.parent = rewardGrid.transform;
					iconController.transform.localScale = Vector3.one;
					iconController.name = "RewardIcon_" + index;
					iconController.setDepth(50);

					if(targetRewardData != null && targetRewardData.AssetId == p.Value.AssetId) {
						// Uses the owned quantity from the item dictionary; if the item is missing
						// there, the reward's merged value is used instead.
						int ownAmount = !MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(targetRewardData.AssetId) ? p.Value.Value : MainGameController.RunningGame.playerInfo.itemDict[targetRewardData.AssetId].ItemQTY;

						if(ownAmount >= targetRewardData.Value) {
							// The single indicator object is reparented onto the matching icon and
							// offset by 40, 40.
							enoughIcon.transform.parent = iconController.transform;
							enoughIcon.transform.localPosition = new Vector3(40, 40, 0);
							enoughIcon.SetActive(true);
						}
					}
					index++;
				}
			}
			// Lays out the grid once every new icon has been parented to it.
			rewardGrid.Reposition();
		}
	}
}
