/*
 * Controls the PvP tower page where the player picks normal or hard difficulty or opens the shop.
 * A pick stores the difficulty on the shared PVPTowerManager and pushes a member-selection page
 * once the half loading screen finishes. The hard button is replaced by a lock layer while the
 * player's level or challengable level does not qualify, and tapping the lock shows the first
 * reason that applies. When the page appears, a pending restore action for the shop opens the shop
 * straight away.
 */
using UnityEngine;
using System.Collections;

public class PVPTowerDifficultySelection : PageControllerBase {
	public PVPTowerMemberSelectionPage pvpTowerMemberSelectionPage;
	public PVPTowerShopPage pvpTowerShopPrefab;
	PetIconController_v2 petIcon;
	public UITexture hardBanner;
	public UILabel hardUnlockLabel;
	public GameObject hardLockLayer;
	public UIButton hardButton;

	public void OnNormalSelected()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		PVPTowerManager.instance.difficulty = PVPTowerDifficulty.Normal;
		Utility.ShowHalfLoadingBeforeFinish(() =>
		{
			var nextPage = Instantiate(pvpTowerMemberSelectionPage);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage);
		});
	}

	public void OnHardSelected()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		PVPTowerManager.instance.difficulty = PVPTowerDifficulty.Hard;
		Utility.ShowHalfLoadingBeforeFinish(() =>
		{
			var page = Instantiate(pvpTowerMemberSelectionPage);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
		});
	}

	public void OnLockedSelected()
	{
		// Level is checked first, so a player failing both conditions only sees the level message;
		// if neither fails, no alert appears.
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		// 等級限制
		if (MainGameController.RunningGame.playerInfo.Level < ServerSettingManager.Instance.pvpTowerHardUnlockLevel)
			PopupAlert.ShowAlertMessage(Localization.Format("tipsStringFormat_rank", ServerSettingManager.Instance.pvpTowerHardUnlockLevel.ToString()), 2f, "ff0000", 10002);
		// 前置關卡限制
		else if (PVPTowerManager.instance.challengableLevel == PVPTowerChallengableLevel.None)
			PopupAlert.ShowAlertMessage(Localization.Get("PVPTower_UnlockByNormal"), 2f, "ff0000", 10002);
	}

	public override IEnumerator willAppear ()
	{
		CheckHardBtnState();
		return base.willAppear ();
	}

	void CheckHardBtnState()
	{
		bool showLock = true;
		// Either failing condition greys the banner and swaps the button for the lock layer. When
		// both pass nothing is changed, so the prefab's own state stands.
		if (PVPTowerManager.instance.challengableLevel == PVPTowerChallengableLevel.None ||
			MainGameController.RunningGame.playerInfo.Level < ServerSettingManager.Instance.pvpTowerHardUnlockLevel)
		{
			if (showLock)
				hardBanner.color = new Color(0.4f, 0.4f, 0.4f);
			hardLockLayer.SetActive(showLock);
			hardButton.gameObject.SetActive(!showLock);
		}
	}

	public override void didAppear ()
	{
		CheckHardBtnState();
		NavBar.Instance.navBackButton.Visible(true);
		// Opens the shop on top of this page when the saved restore action names the PvP tower
		// shop.
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Tower_Shop)
			SwitchToShopPage();
	}

	public override void pageSignature ()
	{
		this.signature = PageSignature.PVPTower;
	}

	public override void TitleBarBeforeIn ()
	{
		Title = Localization.Get("PVPTower");
		base.TitleBarBeforeIn();
		var titleBar = NavBar.Instance.navTitleBar;
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, Localization.Get("ruleDescription"));
		// Clearing listeners first keeps repeated title bar setups from stacking several
		// ShowGamePlay handlers.
		titleBar.instructionBtn.onClick.RemoveAllListeners();
		titleBar.instructionBtn.onClick.AddListener(PVPTowerManager.instance.ShowGamePlay);
		titleBar.instructionBtn.button.gameObject.SetActive(true);
	}

	public override void didDisappear ()
	{
		base.didDisappear ();
	}

	void OnDestory() {
		Resources.UnloadUnusedAssets ();
	}

	public override void Start ()
	{
		base.Start();
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
	}

	public override void WillBeBack ()
	{
		base.WillBeBack ();
		NavBar.Instance.ShowChatButton(true);
		var titleBar = NavBar.Instance.navTitleBar;
		titleBar.sortBtn.button.gameObject.SetActive(false);
	}

	public void SwitchToShopPage()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		StartCoroutine(WaitShopPageSetup());
	}

	IEnumerator WaitShopPageSetup()
	{
		var page = Instantiate(pvpTowerShopPrefab);
		// Waits for the shop's SetupPage coroutine to complete, so the page is pushed only after
		// its setup is done.
		yield return StartCoroutine(page.SetupPage());
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
	}
}
