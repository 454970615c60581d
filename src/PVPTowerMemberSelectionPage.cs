/*
 * Lets the player review the PVP tower pet pool and start a run with it. didAppear fills a fixed
 * row of icons from the manager's pool, and each icon opens the pool editor. OnEnterGame checks
 * the pool size, calls the init API, and pushes the tower page once the server has set up the run.
 * The background follows the manager's difficulty, and a shop page can be opened after it finishes
 * setting itself up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class PVPTowerMemberSelectionPage : PageControllerBase {
    public PVPTowerSelectPetIcon[] icons;
    public PVPTowerPage pvpTower;
    public PVPTowerShopPage pvpTowerShopPrefab;
    public ImageFromFile BG;

    #region Action

    public void OnBattleBtnSelected() {
    }

    public void OpenTeamEdit() {
        // The loading indicator only wraps the synchronous page push.
        Utility.showLoadingIndicator(false, 0f);
        PVPTowerManager.instance.SwtichToSelectPetPoolPage();
        Utility.hideHalfLoadingIndicator();
    }

    public void OnEnterGame() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Refuses to start with fewer pool pets than the server minimum. For example, 4 pets
        // against a minimum of 5 shows the alert.
        if (PVPTowerManager.instance.playerPetPool.Count < ServerSettingManager.Instance.pvpTowerPetPoolMinCount) {
            PopupAlert.ShowAlertMessage(Localization.Format("popup_pvp_tower_pet_pool_not_enough", ServerSettingManager.Instance.pvpTowerPetPoolMinCount.ToString()), 2f, "ff0000");
            return;
        }
        PVPTowerManager.instance.InitTowerAPICall(() => {
            var towerPage = Instantiate(pvpTower);
            towerPage.testShow(PVPTowerManager.instance.battleList.Count);
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(towerPage, null, true);
            // Back from the new tower page goes to the main page.
            towerPage.backButtonHandler = () => {
                MainSceneController.Instance.OnClick_PageMain();
            };
        });
    }

    #endregion Action

    #region PageLifeCycle

    public override void didAppear() {
        //歷史紀錄清單
        GameEngine_Pet.PetSerializedData_v2[] historyList = PVPTowerManager.instance.playerPetPool.Values.ToArray();
        // The first icons show pool pets in dictionary order. Any extra icons get null so they
        // show an empty slot that still opens the editor.
        for (int i = 0; i < icons.Length; i++) {
            if (i < historyList.Length) {
                icons[i].Setup(historyList[i], OpenTeamEdit);
            }
            else {
                icons[i].Setup(null, OpenTeamEdit);
            }
        }

        NavBar.Instance.navBackButton.Visible(true, true);
    }

    public override IEnumerator willAppear() {
        if (BG != null) {
            // The old texture is unloaded first. Difficulties other than Normal and Hard then get
            // no background.
            BG.Unload();
            switch (PVPTowerManager.instance.difficulty) {
                case PVPTowerDifficulty.Normal:
                    BG.LoadTex("/menu/main_bg.png");
                    break;

                case PVPTowerDifficulty.Hard:
                    BG.LoadTex("/menu/summon_top_bg.jpg");
                    break;

                default:
                    break;
            }
        }
        return base.willAppear();
    }

    public override void pageSignature() {
        signature = PageSignature.PVPTowerMemberEdit;
    }

    public override void TitleBarBeforeIn() {
        Title = Localization.Get("PVPTower_memberSelection");
        base.TitleBarBeforeIn();

        NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, Localization.Get("ruleDescription"), true);
        // Listeners are cleared before adding, so appearing again does not stack duplicate
        // handlers on the shared nav bar button.
        navTitleBar.instructionBtn.onClick.RemoveAllListeners();
        navTitleBar.instructionBtn.onClick.AddListener(PVPTowerManager.instance.ShowGamePlay);
        navTitleBar.instructionBtn.SetActive(true);
        navTitleBar.leftBtn.button.gameObject.SetActive(false);
        navTitleBar.sortBtn.button.gameObject.SetActive(false);
    }

    public override void didDisappear() {
        base.didDisappear();
    }

    private void OnDestory() {
        Resources.UnloadUnusedAssets();
    }

    public override void Start() {
        base.Start();

        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
    }

    #endregion PageLifeCycle

    #region Unused

    public override void WillBeBack() {
        base.WillBeBack();
        NavBar.Instance.ShowChatButton(true);
        NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
        navTitleBar.sortBtn.button.gameObject.SetActive(false);
    }

    #endregion Unused

    public void SwitchToShopPage() {
        StartCoroutine(WaitShopPageSetup());
    }

    /// <summary>
    /// Waits for the shop's SetupPage coroutine to finish before pushing it, so the page is never
    /// shown half built.
    /// </summary>
    private IEnumerator WaitShopPageSetup() {
        PVPTowerShopPage towerShop = Instantiate(pvpTowerShopPrefab);
        yield return StartCoroutine(towerShop.SetupPage());
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(towerShop, null, true);
    }
}
