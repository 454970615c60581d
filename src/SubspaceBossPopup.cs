/*
 * Shows one subspace boss difficulty: an animated boss model, its level, the remaining HP, a
 * difficulty colour, the reward pool, and either a ticket cost or a plain challenge label. SetData
 * must run before any button is used, because it stores the difficulty, stage, battle and cost
 * that the click handlers read. Entering goes straight to EnterBattle unless the battle needs
 * unlocking and is still locked. In that case it checks tickets, shows a confirm dialog and makes
 * an unlock API call first. The add-ticket button opens the shop and refreshes the ticket count
 * and cost colour when the shop closes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet;
using UniRx;

public class SubspaceBossPopup : PopupPageContainer
{
	SubspaceDifficulty difficulty;
	/// <summary>
	/// Set only in SetData's locked-battle branch and left null otherwise; OnClickEnterBtn uses the
	/// null check to skip the unlock path.
	/// </summary>
	RewardData cost;
	StageObject stageObj;
	BattleObject battleObj;

	public AssetIconModule ticketIcon;
	public UILabel ticketQtyLabel;
	public UIPanel bossPanel;
	public UILabel bossLevelLabel;
	public UISprite difficultyBar;
	public UILabel difficultyLabel;
	public UISprite hpBar;
	public UIGrid rewardGrid;

	public UILabel cancelBtnLabel;

	public AssetIconModule costIcon;
	public UILabel costQtyLabel;
	public UILabel enterLabel;

	protected override void Start()
	{
		base.Start();

		TitleLabel.text = Localization.Get("SubspaceBossPopupTitle");
		ticketQtyLabel.text = SubspaceManager.UserBossTicketQty().ToString();
		cancelBtnLabel.text = Localization.Get("cancel");
		enterLabel.text = Localization.Get("challenge");
	}

	public void SetData(SubspaceDifficulty difficulty)
	{
		this.difficulty = difficulty;

		stageObj = SubspaceManager.GetBossStage(difficulty);
		// Only the first battle of the difficulty's list drives the unlock check, the reward icons
		// and battle entry.
		battleObj = SubspaceManager.GetBossBattleList(difficulty).First();

		PetSerializedData_v2 bossData = SubspaceManager.GetBossData(difficulty);

		// The boss model loads as a coroutine, so the popup fills in its labels without waiting
		// for the asset bundle.
		StartCoroutine(LoadBoss(bossData.pet_id));

		ticketIcon.SetAsset(RewardType.Item, SubspaceManager.CurrentSubspaceSetting().bossTicketId);
		bossLevelLabel.text = Localization.Format("SubspaceBossLevel", bossData.currentLv);

		// The bar shows a fraction only for an unfinished record; with no record, or a finished
		// one, it is full.
		if (SubspaceManager.Instance.UserSubspaceBossRecords.ContainsKey(difficulty))
		{
			UserSubspaceBossRecord record = SubspaceManager.Instance.UserSubspaceBossRecords[difficulty];
			if (!record.isFinish)
			{
				// The float cast makes the division fractional, so 2500 remaining of 10000 full HP
				// gives 0.25 rather than 0.
				hpBar.fillAmount = SubspaceManager.Instance.UserSubspaceBossRecords[difficulty].bossRemainHp / (float)bossData.FullHP;
			}
			else
			{
				hpBar.fillAmount = 1F;
			}
		}
		else
		{
			hpBar.fillAmount = 1F;
		}

		// Difficulties not listed here keep the bar colour set in the prefab.
		if (difficulty == SubspaceDifficulty.Normal)
			difficultyBar.color = new Color(95F / 255F, 164F / 255F, 233F / 255F, 1F);
		else if (difficulty == SubspaceDifficulty.Hard)
			difficultyBar.color = new Color(232F / 255F, 95F / 255F, 113F / 255F, 1F);
		else if (difficulty == SubspaceDifficulty.Inferno)
			difficultyBar.color = new Color(152F / 255F, 82F / 255F, 198F / 255F, 1F);

		difficultyLabel.text = difficulty.ToString().ToUpper();

		// The cost is shown only while a battle that needs unlocking has no unlocked entry in the
		// player's event battle list. For example, a stage with ticketCostQty 3 shows "x3",
		// coloured red when the player holds fewer tickets.
		if (battleObj.Meta.NeedUnlock)
		{
			if (MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey(battleObj.BattleId) && !MainGameController.RunningGame.playerInfo.DataEventBattleList[battleObj.BattleId].IsLocked)
			{
				costIcon.gameObject.SetActive(false);
				costQtyLabel.gameObject.SetActive(false);
				enterLabel.gameObject.SetActive(true);
			}
			else
			{
				cost = new RewardData(RewardType.Item, SubspaceManager.CurrentSubspaceSetting().bossTicketId, stageObj.ticketCostQty);
				costIcon.SetAsset(cost.RewardType, cost.AssetId);
				costQtyLabel.text = "x" + cost.Value;

				if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(cost))
				{
					costQtyLabel.color = Color.red;
					costQtyLabel.effectStyle = UILabel.Effect.None;
				}

				costIcon.gameObject.SetActive(true);
				costQtyLabel.gameObject.SetActive(true);
				enterLabel.gameObject.SetActive(false);
			}
		}
		else
		{
			costIcon.gameObject.SetActive(false);
			costQtyLabel.gameObject.SetActive(false);
			enterLabel.gameObject.SetActive(true);
		}

		// Each reward in the pool gets its own icon under the grid, with the amount hidden.
		// Reposition is called once after the loop to lay them all out.
		foreach (KeyValuePair<string, RewardData> pair in battleObj.Meta.RewardsPool)
		{
			GameObject rewardItemObj = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab") as GameObject);
			rewardItemObj.transform.parent = rewardGrid.transform;
			rewardItemObj.transform.Reset();
			rewardItemObj.transform.localScale = new Vector3(0.85F, 0.85F, 1F);

			RewardIconController rewardItem = rewardItemObj.GetComponent<RewardIconController>();
			rewardItem.SetupRewardData(pair.Value);
			rewardItem.CommonAmountLabel.gameObject.SetActive(false);
		}

		rewardGrid.Reposition();
	}

	public IEnumerator LoadBoss(string petID)
	{
		string petId = petID;
		AssetBundle bundle = AssetsManager.LoadPet(petId);
		if (bundle == null)
			yield break;

		// The prefab is looked up inside the pet's bundle by its lowercased id; if the bundle is
		// missing, the coroutine ends without showing a model.
		String assetPath = ("pet" + petId.ToLower() + ".prefab");
		Utility.Log("Assets path: " + assetPath);
		AssetBundleRequest request = bundle.LoadAssetAsync(assetPath, typeof(GameObject));

		yield return request;

		GameObject boss = (GameObject)Instantiate(request.asset);
		if (boss != null)
		{
			boss.transform.parent = bossPanel.transform;
			boss.transform.Reset();
			boss.SetActive(true);

			// The Spine shader is assigned on shared materials, so every renderer using those
			// materials is affected, not only this instance.
			Shader spineShader = Shader.Find("Spine/Skeleton");
			foreach (MeshRenderer r in boss.GetComponentsInChildren<MeshRenderer>())
			{
				for (int i = 0; i < r.sharedMaterials.Length; i++)
				{
					r.sharedMaterials[i].shader = spineShader;
				}
			}

			SkeletonAnimation ani = boss.GetComponentInChildren<SkeletonAnimation>();
			ani.state.AddAnimation(0, "Idle", true, 0);
			// Matching the panel's sorting order keeps the model drawn within the popup's layer.
			ani.gameObject.GetComponent<MeshRenderer>().sortingOrder = bossPanel.sortingOrder;
		}
	}

	public void OnClickAddTicketBtn()
	{
		// An id of -1 means no subspace event is running; the alert closes this popup.
		if (SubspaceManager.CurrentSubspaceId() == -1)
		{
			Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, OnClose);
			return;
		}

		GameObject g = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceShopPopup") as GameObject, false);
		SubspaceShopPopup popup = g.GetComponent<SubspaceShopPopup>();
		popup.eventId = SubspaceManager.CurrentSubspaceId();
		popup.eventItemType = RewardType.Item;
		popup.eventItemId = SubspaceManager.CurrentSubspaceSetting().bossTicketId;
		popup.gemPackages = SubspaceManager.GetGemPackage();
		popup.goldPackages = SubspaceManager.GetNutakuGoldPackage();
		// The refresh runs after a purchase so the count and the red or outlined cost style match
		// the new ticket balance.
		popup.onCloseDelegate = ()=>
		{
			ticketQtyLabel.text = SubspaceManager.UserBossTicketQty().ToString();

			if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(cost))
			{
				costQtyLabel.color = Color.red;
				costQtyLabel.effectStyle = UILabel.Effect.None;
			}
			else
			{
				costQtyLabel.color = Color.white;
				costQtyLabel.effectStyle = UILabel.Effect.Outline;
			}
		};
	}

	public void OnClickEnterBtn()
	{
		if (SubspaceManager.CurrentSubspaceId() == -1)
		{
			Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, OnClose);
			return;
		}

		if (battleObj.Meta.NeedUnlock && cost != null)
		{
			if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(cost))
			{
				PopupAlert.ShowAlertMessage(Localization.Get("BossTicketNoEnough"), 2.0f, "ff0000", 10002);
				// The shop opens one second after the alert. AddTo(this) ties the timer to this
				// component, so it is dropped if the popup is destroyed first.
				Observable.Timer(new TimeSpan(0, 0, 1)).Subscribe(x => { OnClickAddTicketBtn(); }).AddTo(this);

				return;
			}

			Utility.ShowConfirmUnlockDialog(Localization.Get("unlockMsg"), Localization.Get("unlock"), cost, OnConfirmUnlockClicked);
		}
		else
		{
			EnterBattle();
		}
	}

	private void OnConfirmUnlockClicked()
	{
		Hashtable data = new Hashtable();
		data.Add("battle_id", battleObj.BattleId);

		Utility.showLoadingIndicator();
		// On success the unlock is logged and the battle starts. On failure only the loading
		// indicator is hidden, and the popup stays open.
		APIRequest.APICall(APIPath.UnlockBattle, NetworkHandler.HTTP_METHOD_POST, data,
			(node) =>
			{
				Utility.hideHalfLoadingIndicator();

				UserActivityStream.Instance.UnlockSubspaceBoss(SubspaceManager.CurrentSubspaceId().ToString(), difficulty.ToString());

				EnterBattle();
			}, () =>
			{
				Utility.hideHalfLoadingIndicator();
			}
		);
	}

	/// <summary>
	/// Passes the completion flag and stage to PrepareBattle, pushes the friend selection page for
	/// the battle, then closes this popup.
	/// </summary>
	public void EnterBattle()
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;
		Hashtable extraData = new Hashtable();
		extraData.Add("complete", player.IsCompleteBattle(battleObj.BattleId));
		extraData.Add("stage", stageObj);

		ToolTip.hiddenToolTip();

		BattleManager.PrepareBattle(battleObj, extraData);
		FriendSelectionPage.PushPage(battleObj);

		OnClose();
	}
}
