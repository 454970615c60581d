/*
 * Shows one boss entry for a difficulty. SetData fills in the level, ticket cost, progress bar and
 * lock state, and the buttons open the boss popup or a locked alert. When the popup closes, the
 * owned ticket count is written to ticketQTY, which is a separate label from the cost label.
 */
using UnityEngine;

using GameEngine_Pet;
using GameEngine_Battle;

public class SubspaceBossCell : MonoBehaviour {
	public SubspaceDifficulty difficulty;
	public UIButton enterBtn;
	public GameObject notificationIcon;
	public UILabel levelLabel;
	public UISprite hpBar;
	public AssetIconModule ticketIcon;
	public UILabel ticketQtyLabel;
	public GameObject lockIcon;
	public UILabel ticketQTY;
	

	public void Start(){
        ticketIcon.SetAsset(RewardType.Item, SubspaceManager.CurrentSubspaceSetting().bossTicketId);
	}
	
	public void SetData(SubspaceDifficulty difficulty){
		this.difficulty = difficulty;
		PetSerializedData_v2 petData = SubspaceManager.GetBossData(difficulty);
		levelLabel.text = Localization.Format("SubspaceBossLevel",petData.currentLv);
		// Only the first battle in the boss's list is checked for the unlocked state below.
		BattleObject battle = SubspaceManager.GetBossBattleList(difficulty).First();
		ticketQtyLabel.text = "x" + SubspaceManager.GetBossStage(difficulty).ticketCostQty;

		// An unfinished record shows the fraction of HP remaining. Failing that, an unlocked first
		// battle shows a full bar. Both cases show the notification and hide the cost. Any other
		// state hides the bar and shows the cost.
		if(SubspaceManager.Instance.UserSubspaceBossRecords.ContainsKey(difficulty)
			   && !SubspaceManager.Instance.UserSubspaceBossRecords[difficulty].isFinish)
		{
			notificationIcon.SetActive(true);
			hpBar.fillAmount = SubspaceManager.Instance.UserSubspaceBossRecords[difficulty].bossRemainHp/(int)petData.FullHP;
			hpBar.gameObject.SetActive(true);
			ticketQtyLabel.gameObject.SetActive(false);
		}
		else if(MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey(battle.BattleId) &&  
			!MainGameController.RunningGame.playerInfo.DataEventBattleList[battle.BattleId].IsLocked)
		{
			notificationIcon.SetActive(true);
			hpBar.fillAmount = 1;
			hpBar.gameObject.SetActive(true);
			ticketQtyLabel.gameObject.SetActive(false);
		}
		else{
			notificationIcon.SetActive(false);
			hpBar.fillAmount = 1;
			hpBar.gameObject.SetActive(false);
			ticketQtyLabel.gameObject.SetActive(true);
		}
		if(SubspaceManager.CanBossEnter(difficulty)){
			enterBtn.isEnabled = true;
			lockIcon.SetActive(false);
		}
		else{
			enterBtn.isEnabled = false;
			lockIcon.SetActive(true);
		}
	}
	

	
	public void OnClickBossBtn(){
		var pageInstance = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceBossPopup") as GameObject, false);
		SubspaceBossPopup popup = pageInstance.GetComponent<SubspaceBossPopup>();
		popup.SetData(difficulty);
		// When the popup closes, ticketQTY is re-read from SubspaceManager.
		popup.onCloseDelegate = SetTokenQty;
	}

	public void OnClickLockBtn(){
		// The localization key comes from the enum name, so a difficulty named X uses the key
		// SubspaceXBossIsLock.
		PopupAlert.ShowAlertMessage(Localization.Get("Subspace" + difficulty.ToString() + "BossIsLock"), 2f, "ff0000", 10002, false);
	}

	private void SetTokenQty(){
		ticketQTY.text = SubspaceManager.UserBossTicketQty() + "";
	}
}
