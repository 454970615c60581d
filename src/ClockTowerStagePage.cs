/*
 * Shows one clock tower stage with two tabs: a battle list handled by stageLayer and an event shop
 * handled by shopLayer. SetStage must be called first, because the tab handlers read the stored
 * stage object and the StageObj it gives stageLayer. Whether the stage's timeslot has ended is
 * kept in isTimeout, and once it is true the battle tab is refused and the shop is shown. The
 * navigation bar's sort filter button opens the shop's filter popup and shows only on the shop
 * tab. The loading routine waits for the battle list when that tab is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class ClockTowerStagePage : PageControllerBase
{
    public ImageFromFile bgLoader;
    public ImageFromFile topLoader;
    public UIButton tabBattleList;
    public UIButton tabEventShop;
    public UIButton stageDetailSwitchBtn;  
    public StageSelectionLayer stageLayer;
    public EventShopNavPage shopLayer;
    public GameObject sortFilterPrefab;

    StageObject _stageObj;

    public override void pageSignature()
    {
        signature = PageSignature.FriendSelectionPage;
    }

    protected void Awake()
    {
        base.Awake();

        // The title bar starts in sort filter mode with the shop's filter prefab, and its button
        // opens the shop's sort filter popup.
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, shopLayer.sortFilterPrefab, Localization.Get("Filter"), false);
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        NavBar.Instance.sortFilterButton.openSortFilter = shopLayer.OpenSortFilterPopup;

        stageDetailSwitchBtn.gameObject.SetActive(true);
    }

    public void SetStage(StageObject stageObj, bool toEventShop = false)
    {
        title = Localization.Get(stageObj.Name);
        _stageObj = stageObj;
        // stageLayer gets the stage before either tab handler runs, because both handlers read
        // stageLayer.StageObj.Description.
        stageLayer.StageObj = _stageObj;
        stageLayer.SetEventPoint();
        stageLayer.Visible(true);
        stageLayer.Loading();

        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        // A stage times out only when the player has a timeslot for it and that timeslot isn't in
        // time; a stage with no timeslot entry never times out.
        isTimeout = playerInfo.stageTimeslots.ContainsKey(stageObj.StageId) && !playerInfo.stageTimeslots[stageObj.StageId].inTime(0, false);
        // A timed-out stage, or a caller asking for the shop, opens the event shop tab; otherwise
        // the battle list opens.
        if (isTimeout || toEventShop)
        {
            OnClick_TabEventShop();
        }
        else
        {
            OnClick_TabBattleList();
        }
	}

    public override void restorePageActionImplementation()
    {
        // Only a story restore carrying battle info is handled here, and for it the restore is
        // always ended.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story
            && MainGameController.RunningGame.RestorePageAction.Info.Contains("battle"))
        {
            bool isRetry = false;
            // isRetry is false when absent, so the stored battle is entered again only when the
            // restore info marks it as a retry.
            if (MainGameController.RunningGame.RestorePageAction.Info.Contains("isRetry"))
            {
                isRetry = (bool)MainGameController.RunningGame.RestorePageAction.Info["isRetry"];
            }
            if (isRetry)
            {
                stageLayer.enterBattle((GameEngine_Battle.BattleObject)MainGameController.RunningGame.RestorePageAction.Info["battle"]);
            }
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    public void BackAction()
    {
        // The stage layer's own back handler takes precedence while that layer is active;
        // otherwise this page drops its handler and lets the page manager go back.
        if (stageLayer.gameObject.activeInHierarchy && stageLayer.backButtonHandler != null)
        {
            stageLayer.backButtonHandler();
        }
        else
        {
            backButtonHandler = null;
            MainGameController.RunningGame.pageManager.OnBackButtonTapped();
        }
    }

    public override IEnumerator willAppear()
    {
        bgLoader.LoadTex();
        topLoader.LoadTex();
        return base.willAppear();
    }
    public override void didAppear()
    {
        base.didAppear();
        // BackAction becomes the page's back handler each time the page appears.
        backButtonHandler = BackAction;
    }
    public override void didDisappear()
    {
        base.didDisappear();
        bgLoader.Unload();
        topLoader.Unload();
    }
    public override void WillBeBack()
    {
        base.WillBeBack();
        // Unlike ClockTowerChapter, both textures are reloaded on return whether or not they are
        // still loaded.
        bgLoader.LoadTex();
        topLoader.LoadTex();
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();

        // When the title bar comes in, the sort filter set-up is applied again if the shop is
        // active, and the right info button is shown if the stage layer is active and the stage
        // has a description.
        if (shopLayer.isActiveAndEnabled)
        {
            NavBar.Instance.sortFilterButton.gameObject.SetActive(true);
            NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, shopLayer.sortFilterPrefab, Localization.Get("Filter"), false);
            startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
            NavBar.Instance.sortFilterButton.openSortFilter = shopLayer.OpenSortFilterPopup;
        }

        if (stageLayer.isActiveAndEnabled && stageLayer.StageObj.Description != string.Empty)
        {
            NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Set by SetStage and by the battle tab check; once true, the battle tab doesn't check again
    /// until SetStage recomputes it.
    /// </summary>
    public bool isTimeout;

    public void OnClick_TabBattleList()
    {
        if (!isTimeout)
        {
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            isTimeout = playerInfo.stageTimeslots.ContainsKey(_stageObj.StageId) && !playerInfo.stageTimeslots[_stageObj.StageId].inTime(0, false);
        }
        // A timed-out stage shows the battle end alert and leaves the current tab as it is.
        if (isTimeout)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("battleEnd"), 2.0f, "eb3b1e", 10002);
            return;
        }
        tabBattleList.normalSprite = "Tap_2_Left_On";
        tabEventShop.normalSprite = "Tap_2_Right_Off";

        stageDetailSwitchBtn.gameObject.SetActive(true);
        stageLayer.gameObject.SetActive(true);

        // The stage layer's scroll view is refreshed after the layer is activated.
        stageLayer.RefreshScrollView();

        if (stageLayer.StageObj.Description != string.Empty)
        {
            NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(true);
        }
        shopLayer.gameObject.SetActive(false);

        NavBar.Instance.sortFilterButton.gameObject.SetActive(false);

        // Setting this makes loading() wait until stageLayer has at least one battle.
        inBattleList = true;

    }

    public bool inBattleList;

    protected override IEnumerator loading()
    {
        // While the battle list tab is active, the routine yields each frame until
        // stageLayer.battleList is non-null and non-empty; on the shop tab it ends at once.
        while (inBattleList && (stageLayer.battleList == null || stageLayer.battleList.Count == 0))
        yield return null;
    }

    public void OnClick_TabEventShop()
    {
        tabBattleList.normalSprite = "Tap_2_Left_Off";
        tabEventShop.normalSprite = "Tap_2_Right_On";
        stageDetailSwitchBtn.gameObject.SetActive(false);
        shopLayer.gameObject.SetActive(true);
        stageLayer.gameObject.SetActive(false);


        // The info button is hidden only for stages with a description, matching the condition
        // under which the battle tab shows it.
        if (stageLayer.StageObj.Description != string.Empty)
        {
            NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(false);
        }

        NavBar.Instance.sortFilterButton.gameObject.SetActive(true);
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, shopLayer.sortFilterPrefab, Localization.Get("Filter"), false);
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        NavBar.Instance.sortFilterButton.openSortFilter = shopLayer.OpenSortFilterPopup;


        // The shop is filled for the current stage id, so SetStage must have run before this
        // handler.
        shopLayer.SetupEventShop(_stageObj.StageId);

        inBattleList = false;
    }

    public void OnClick_SwtichDetail()
    {
        stageLayer.SwitchDisplayMode();
    }

}
