/*
 * Shows the tower climb as a scrolling map. It stacks background segments, sets up one room icon
 * per entry in the icons array, and scrolls toward the player's current level. The nav bar's left
 * button is wired to a paid tower reset and the instruction button to the gameplay help. Lifecycle
 * overrides pick the background by difficulty, finish or forward pending page restores, and show
 * or hide nav bar buttons. The shop opens by creating the shop page, waiting for its server data,
 * then pushing it.
 */
using System;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using System.Collections.Generic;

public class PVPTowerPage : PageControllerBase
{
	public UIGrid sactionGrid;
	public GameObject iconGroup;
	public UITexture background;
	public UIScrollView scrollView;
	public UIScrollBar scrollBar;
	public UITexture[] towerBG;
	public UITexture[] towerHardBG;
	public PVPTowerRoomIcon iconPrefab;
	public UISprite roadDock;
	public PVPTowerShopPage pvpTowerShopPrefab;

    public ImageFromFile BG;

    private int iconPerMap = 5;

	public int[] iconPositionXs = { -220, 0, 220, 0 };

	private int heightPerIcon = 120;

	public PVPTowerRoomIcon[] icons;

	public void testShow(int enemySize)
	{
		NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("PVPTower_Restart");
		NavBar.Instance.navTitleBar.leftBtn.onClick.RemoveAllListeners();
		NavBar.Instance.navTitleBar.leftBtn.onClick.AddListener(ResetTowerBattle);

		Title = Localization.Get("PVPTower_Title_" + (int)PVPTowerManager.instance.difficulty);
		UITexture[] textures = towerBG;
		if (PVPTowerManager.instance.difficulty == PVPTowerDifficulty.Hard)
		{
			textures = towerHardBG;
		}

		// Segment count is ceil(enemySize / iconPerMap), at least 2; e.g. 12 enemies gives
		// ceil(2.4) = 3 segments. Textures cycle by modulo, so with two textures the third segment
		// reuses the first.
		for (int i = 0; i < Mathf.Max(2, Mathf.CeilToInt((float)enemySize / iconPerMap)); i++)
		{
			var map = GameObject.Instantiate<UITexture>(textures[i%textures.Length], sactionGrid.transform);
			ImageFromFile tempImage = map.gameObject.GetComponent<ImageFromFile>();
			// Each cloned segment reloads its image from file through its own ImageFromFile
			// component.
			tempImage.Unload();
			tempImage.LoadTex();
		}

		// An icon's array position becomes its index into PVPTowerManager.battleList, which
		// SetupIcon reads, so the index must be set before SetupIcon runs.
		for (int i = 0; i < icons.Length; i++)
		{
			var icon = icons[i];
			icon.index = i;
			icon.SetupIcon();
		}

		// Level 0 maps to 1 and the last battle maps to 0; e.g. 11 battles at currentLevel 5 give
		// 5 / 10 = 0.5, so the bar goes halfway.
		float scrollBarValue = Mathf.Lerp(1f, 0f, (float)PVPTowerManager.instance.currentLevel / (float)(PVPTowerManager.instance.battleList.Count - 1));
		StartCoroutine(setScrollbar(scrollBarValue));
	}

	public IEnumerator setScrollbar(float value)
	{
		// Waiting for the end of the frame lets the newly created segments and icons lay out
		// before the scroll position is applied.
		yield return new WaitForEndOfFrame();
		// The timer callback ignores its progress argument and writes the final value directly.
		yield return Utility.Timer(0.5f, (t) =>
		{
			scrollBar.value  = value;
		}, true);
	}


	public void SetEenermies()
	{
	}

	/// <summary>
	/// A restore aimed at this page ends here; a restore aimed at the shop opens the shop, whose
	/// own didAppear ends the restore.
	/// </summary>
	public override void didAppear()
	{
		NavBar.Instance.navBackButton.Visible(true);
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Tower)
		{
			MainGameController.RunningGame.RestorePageActionEnd();
		}
		else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Tower_Shop)
		{
			SwitchToShopPage();
		}
	}

    public override IEnumerator willAppear()
    {
        if (BG != null)
        {
            BG.Unload();
            // Only Normal and Hard choose a background; any other difficulty leaves BG unloaded.
            switch (PVPTowerManager.instance.difficulty)
            {
                case PVPTowerDifficulty.Normal:
                    BG.LoadTex("/menu/main_bg.png");
                    break;
                case PVPTowerDifficulty.Hard:
                    BG.LoadTex("/menu/summon_top_bg.jpg");
                    break;
            }
            
        }

        return base.willAppear();
    }

	override public void pageSignature()
	{
		signature = PageSignature.PVPTower;
	}

	public override void TitleBarBeforeIn()
	{
		base.TitleBarBeforeIn();

		var titleBar = NavBar.Instance.navTitleBar;
		// This mode hides all function buttons, so the instruction button is then re-enabled and
		// rewired by hand.
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, Localization.Get("ruleDescription"), true);
		titleBar.instructionBtn.onClick.RemoveAllListeners();
		titleBar.instructionBtn.onClick.AddListener(PVPTowerManager.instance.ShowGamePlay);
		titleBar.instructionBtn.SetActive(true);
		titleBar.sortBtn.button.gameObject.SetActive(false);
	}

	public override void TitleBarAfterIn()
	{
		base.TitleBarAfterIn();
		// The left (restart) button shows only while this title bar is in, and TitleBarAfterOut
		// hides it again.
		NavBar.Instance.navTitleBar.leftBtn.button.gameObject.SetActive(true);
	}

	public override void TitleBarAfterOut()
	{
		base.TitleBarAfterOut();
		NavBar.Instance.navTitleBar.leftBtn.button.gameObject.SetActive(false);
	}

	public override void didDisappear()
	{
		base.didDisappear();
	}

	void OnDestory()
	{
		Resources.UnloadUnusedAssets();
	}

	public override void Start()
	{
		base.Start();
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
	}

	public override void WillBeBack()
	{
		base.WillBeBack();
		NavBar.Instance.ShowChatButton(true);
		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		titleBar.sortBtn.button.gameObject.SetActive(false);
	}

	/// <summary>
	/// Opens a VIP dialog once resetCount reaches the progression limit. Otherwise it opens a gem
	/// purchase dialog whose confirm action asks the manager to reset at the quoted price.
	/// </summary>
	public void ResetTowerBattle()
	{
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		ProgressionSetting progressionSetting = playerInfo.GetCurrentProgressionSetting();
		if (progressionSetting.pvpTowerResetLimit <= PVPTowerManager.instance.resetCount)
		{
			//No free restart
			Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances"), () =>
			{
				NavBar.Instance.navTopBar.OnVIPButtonClick();
			}, null);
			return;
		}

		// The index is clamped to the last cost entry; e.g. costs {0, 50, 100} with resetCount 5
		// use index 2, so 100 gems.
		int index = Mathf.Min(PVPTowerManager.instance.resetCount, ServerSettingManager.Instance.pvpTowerResetCost.Length - 1);
		int diamonds = ServerSettingManager.Instance.pvpTowerResetCost[index];
		string msg = Converter.ColorString(Localization.Get("PVPTower_Reset_msg1"), EColor.LIGHT_RED);
		// The second message is chosen once the player has cleared at least one level.
		if (PVPTowerManager.instance.currentLevel > 0)
		{
			msg = Converter.ColorString(Localization.Get("PVPTower_Reset_msg2"), EColor.LIGHT_RED);
		}
		string title = Localization.Get("PVPTower_Free_Restart");
		string description = msg;
		RewardType rewardCategory = RewardType.Gem;
		int rewardAmount = diamonds;
		string rewardItemID = string.Empty;
		Action confirmAction = () =>
		{
			PVPTowerManager.instance.ResetTowerBattle(diamonds);
		};
		// Shows remaining and total resets; e.g. a limit of 3 with resetCount 1 gives "2/3".
		string limitStr = string.Format("({0} {1}/{2})", Localization.Get("purchaseChances"), progressionSetting.pvpTowerResetLimit - PVPTowerManager.instance.resetCount, progressionSetting.pvpTowerResetLimit);

		Utility.ShowConfirmPurchaseDialog(title, description, rewardCategory, rewardAmount, rewardItemID,
			confirmAction, null, true, limitStr);
	}

	public void SwitchToShopPage()
	{
		StartCoroutine(WaitShopPageSetup());
	}

	private IEnumerator WaitShopPageSetup()
	{
		// Awaiting SetupPage means the shop's data request has finished before the page is pushed.
		PVPTowerShopPage page = UnityEngine.Object.Instantiate(pvpTowerShopPrefab) as PVPTowerShopPage;
		yield return StartCoroutine(page.SetupPage());
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
	}
}
