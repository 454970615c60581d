/*
 * Runs the summon page. The page lists the draw machines that are open now and sets one up with
 * its banners, its buttons and its free-draw countdown. When a draw is confirmed it posts a summon
 * request and plays the result over the page. `_currentMachineData` is shared state:
 * `SetupMachine` must run before the button, countdown and draw methods read it. While a result
 * animation exists (`summonAnimationGo` is not null), the appear and return handlers skip
 * rebuilding the page. The result's completion callback refreshes the page and calls `didAppear`
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;

public class SummonPageController : PageControllerBase
{
    private const int TICKET_COST = 1;

    /// <summary>
    /// Draw-type codes held in `_drawType`. `GetSummonParam` maps them to the request's "type"
    /// value: `API_PARAM_MULTI` for multi and `API_PARAM_SINGE` for anything else.
    /// </summary>
    public static readonly int DRAW_TYPE_SINGLE = 0;

    public static readonly int DRAW_TYPE_MULTI = 1;

    public static readonly string API_PARAM_SINGE = "once";

    public static readonly string API_PARAM_MULTI = "ten";

    /// <summary>
    /// Set by the click handlers before `OnConfirmSummonClick` runs, so the request it builds
    /// matches the button that was pressed.
    /// </summary>
    private int _drawType = DRAW_TYPE_SINGLE;

    public ImageFromFile bgLoader;

    [SerializeField]
    protected CarouselSlider m_CarouselSlider;

    [SerializeField]
    protected UILabel m_TicketRemain;


    [SerializeField]
    protected UILabel m_FreeDrawCountDown;

    [SerializeField]
    protected PurchaseButtonModule m_BtnSingle;

    [SerializeField]
    protected PurchaseButtonModule m_BtnMulti;

    [SerializeField]
    private GameObject _summonResultPrefab;

    [SerializeField]
    private GameObject _summonResultPrefab2;

    [SerializeField]
    private GameObject _summonResultPopup;

    [SerializeField]
    protected CatalogMenu m_Catalog;

    [SerializeField]
    protected GameObject _btnMulti;

    [SerializeField]
    protected GameObject _btnSingleDraw;

    [SerializeField]
    protected GameObject _ticketHolder;

    [SerializeField]
    protected UIWidget _btnSingleDrawWidget;

    public GameObject firstMultiDrawTips;

    public GameObject multiDrawTips;

    public GameObject freeSprite;

    public UIPanel glowPanel;

    /// <summary>
    /// Quantity of item "4001006" in the player's items, or 0 if absent. `UpdateDrawButtons` uses
    /// it to decide whether the single draw can be paid with that item.
    /// </summary>
    private int _ticketsCount;

    private int _currentMachineID;

    private DataDrawMachine _currentMachineData;

    private JSONNode _nodeData;

    public bool hadSummon;

    /// <summary>
    /// Seconds until the next free draw, written by `updateCountDownText`. `startCountDownCR` loops
    /// while it is above zero.
    /// </summary>
    private int _countdownRemainTime;

    private WaitForSeconds _countDownDelay;

    /// <summary>
    /// The running countdown enumerator. It is nulled whenever the countdown ends or is stopped, so
    /// the next start builds a fresh one instead of resuming a finished enumerator.
    /// </summary>
    private IEnumerator ICountdown;

    /// <summary>
    /// Result object spawned by `PlayResultAnimation(JSONArray)`. Non-null means a result is on
    /// screen, and several lifecycle methods skip their normal work then.
    /// </summary>
    private GameObject summonAnimationGo;

    public override void pageSignature()
    {
        signature = PageSignature.SummonPageController;
    }

    /// <summary>
    /// A machine is listed when the server countdown time is at or past its `StartTime` and it has
    /// not expired (an `ExpireTime` of 0 means no expiry). If the machine has a timeslot, its
    /// `inTime()` must also be true. For example, with `StartTime` 100, `ExpireTime` 0 and no
    /// timeslot, a machine is listed from time 100 onward.
    /// </summary>
    private void PrepareCatalog()
    {
        long serverUnixForCountDown = GameTime.Instance.ServerUnixForCountDown;
        List<CatalogData> list = new List<CatalogData>();
        foreach (KeyValuePair<int, DataDrawMachine> item in ServerSettingManager.Instance.dict_GachaSettings)
        {
            if (serverUnixForCountDown >= item.Value.StartTime && (item.Value.ExpireTime == 0 || serverUnixForCountDown < item.Value.ExpireTime))
            {
                if (item.Value.timeslot != null)
                {
                    if (item.Value.timeslot.inTime())
                    {
                        CatalogData cat = new CatalogData
                        {
                            CatID = item.Value.MachineID,
                            SpriteName = item.Value.MenuBannerPath
                        };
                        list.Add(cat);
                    }
                }
                else
                {
                    CatalogData cat2 = new CatalogData
                    {
                        CatID = item.Value.MachineID,
                        SpriteName = item.Value.MenuBannerPath
                    };
                    list.Add(cat2);
                }
            }
        }
        m_Catalog.OnCatChanged = OnCatalogUpdate;
        m_Catalog.SetCatagoryList(list);
    }

    /// <summary>
    /// Re-blocks the back button if a result is still showing. `updateCountDownText` runs before
    /// `startCountDown` so `_countdownRemainTime` is current when the loop checks it.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        NavBar.Instance.navBackButton.Visible(false);
        MainSceneController.Instance.blockBackButton = (summonAnimationGo != null);
        updateCountDownText();
        startCountDown();
    }

    public override IEnumerator willAppear()
    {
        startupUIMode = NavBar.NavBarMode._0Normal;
        bgLoader.LoadTex();
        // While a result animation exists, the current machine is left as it is.
        if (summonAnimationGo == null)
        {
            SetupMachine(_currentMachineID);
        }
        PrepareCatalog();
        return base.willAppear();
    }

    public override void didAppear()
    {
        NavBar.Instance.ShowChatButton(false);
        // Base appearance and the slider add-ons run only when no result is on screen. The
        // completion callback of `PlayResultAnimation` calls this method again once the result is
        // gone.
        if (summonAnimationGo == null)
        {
            base.didAppear();
            StartCoroutine(ActiveSliderAddons());
        }
        glowPanel.sortingOrder = 2;
        MainGameController.RunningGame.RestorePageActionEnd();
    }

    public override void didDisappear()
    {
        base.didDisappear();
        m_CarouselSlider.DestoryBanner();
        m_CarouselSlider.ClearTextureBuffer();
        bgLoader.Unload();
        NavBar.Instance.ShowChatButton(true);
    }

    [DebuggerHidden]
    private IEnumerator ActiveSliderAddons()
    {
        // The work runs after the current frame has rendered, which is later than the `didAppear`
        // call that started the coroutine.
        yield return new WaitForEndOfFrame();
        m_CarouselSlider.ActivateAddons(true);
        m_Catalog.ResetSliderSize();
        PetAnimationBox[] pets = GetComponentsInChildren<PetAnimationBox>();
        for (int i = 0; i < pets.Length; i++)
        {
            PetAnimationBox petAnimationBox2 = pets[i];
            if (petAnimationBox2.PetSpine != null)
            {
                MeshRenderer mesh = petAnimationBox2.PetSpine.SkeletonAnim.GetComponent<MeshRenderer>();
                if (mesh != null)
                {
                    // Raises each pet's Spine mesh to sorting order 5, above the 2 given to
                    // `glowPanel` in `didAppear`.
                    mesh.sortingOrder = 5;
                }
            }
        }
        m_Catalog.m_CenterOnChild.Recenter();
        // In the draw-pet tutorial step, the tutorial overlay is hidden and one more frame passes.
        // Then a forced finger is shown on the single-draw button, and it hides again when
        // triggered.
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DrawPet)
        {
            pageManager.TutorialControl.Hide();
            yield return new WaitForEndOfFrame();
            PagesManager pagesManager = MainGameController.RunningGame.pageManager;
            pagesManager.TutorialControl.ShowFingerOnTarget(_btnSingleDrawWidget, TutorialManager.TutorialMode.Forcibly, delegate
            {
                pagesManager.TutorialControl.Hide();
            });
        }
    }

    /// <summary>
    /// Any running countdown is stopped first, so two coroutines never tick the label at once.
    /// </summary>
    private void startCountDown()
    {
        if (ICountdown != null)
        {
            StopCoroutine(ICountdown);
            ICountdown = null;
        }
        if (ICountdown == null)
        {
            ICountdown = startCountDownCR();
        }
        StartCoroutine(ICountdown);
    }

    private void stopCountDown()
    {
        if (ICountdown != null)
        {
            StopCoroutine(ICountdown);
        }
    }

    [DebuggerHidden]
    private IEnumerator startCountDownCR()
    {
        while (_countdownRemainTime > 0)
        {
            updateCountDownText();
            // One `WaitForSeconds` instance is created lazily and reused every tick.
            if (_countDownDelay == null)
            {
                _countDownDelay = new WaitForSeconds(1f);
            }
            yield return _countDownDelay;
        }
        ICountdown = null;
    }

    private void updateCountDownText()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if (!_currentMachineData.CanFreeDraw || playerData.CanFreeDraw)
        {
            m_FreeDrawCountDown.gameObject.SetActive(value: false);
            UpdateDrawButtons();
            return;
        }
        if (!m_FreeDrawCountDown.gameObject.activeInHierarchy)
        {
            m_FreeDrawCountDown.gameObject.SetActive(value: true);
        }
        _countdownRemainTime = (int)(playerData.NextFreeDraw - GameTime.Instance.ServerUnixForCountDown);
        TimeSpan timeSpan = TimeSpan.FromSeconds(_countdownRemainTime);
        m_FreeDrawCountDown.text = Localization.Get("FreeDrawCount").Replace("@time", timeSpan.ToString());
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        if (summonAnimationGo == null)
        {
            startupUIMode = NavBar.NavBarMode._0Normal;
        }
        m_CarouselSlider.ActivateAddons(false);
        // The countdown stops while the page is hidden. `ICountdown` is cleared so the next
        // `startCountDown` creates a new enumerator.
        stopCountDown();
        ICountdown = null;
    }

    public override void Start()
    {
        base.Start();
        title = Localization.Get("summon");
        UpdateDrawTips();
        m_CarouselSlider.AutoPlay = true;
        m_CarouselSlider.TextureHeight = 640;
        m_CarouselSlider.TextureWidth = 640;
        m_CarouselSlider.ScrollForce = 0.000687f;
        m_BtnMulti.CostTag = "x";
        m_BtnMulti.LabelString = string.Empty;
        m_BtnSingle.CostTag = "x";
        m_BtnSingle.LabelString = string.Empty;
    }

    /// <summary>
    /// If the requested ID is not in the gacha settings, it falls back to the first configured key,
    /// so `_currentMachineData` is always a configured machine. Then the banners, button layout,
    /// countdown, ticket count and buttons are rebuilt from that machine.
    /// </summary>
    public void SetupMachine(int MachineID)
    {
        _currentMachineID = MachineID;
        if (!ServerSettingManager.Instance.dict_GachaSettings.ContainsKey(_currentMachineID))
        {
            _currentMachineID = ServerSettingManager.Instance.dict_GachaSettings.FirstKey();
        }
        _currentMachineData = ServerSettingManager.Instance.dict_GachaSettings[_currentMachineID];
        m_CarouselSlider.SetSliderContent(_currentMachineData.BannerDataList);
        _btnMulti.SetActive(_currentMachineData.CanMultiDraw);
        // With a multi button, the two buttons sit at x -150 and 150. Otherwise the single button
        // is centred at x 0.
        if (_currentMachineData.CanMultiDraw)
        {
            m_BtnSingle.transform.localPosition = new Vector3(-150f, 80f, 0f);
            _btnMulti.transform.localPosition = new Vector3(150f, 80f, 0f);
        }
        else
        {
            m_BtnSingle.transform.localPosition = new Vector3(0f, 80f, 0f);
        }
        m_FreeDrawCountDown.gameObject.SetActive(_currentMachineData.CanFreeDraw);
        if (_currentMachineData.CanFreeDraw)
        {
            updateCountDownText();
            startCountDown();
        }
        else
        {
            stopCountDown();
        }
        UpdateTicketCount();
        UpdateDrawButtons();
    }

    [DebuggerHidden]
    private IEnumerator positionCatalog()
    {
        yield return new WaitForSeconds(0.08f);
        // The scroll view shifts 343 units per machine ID, and the clip offset moves the opposite
        // way so the view stays aligned. For example, ID 2 gives position x -686 and clip offset x
        // 686.
        m_Catalog.m_ScrollView.transform.localPosition = new Vector3(-343 * _currentMachineID, 44f, 0f);
        m_Catalog.m_ScrollView.panel.clipOffset = new Vector2(343 * _currentMachineID, 0f);
    }

    private void OnCatalogUpdate(int MachineID)
    {
        // Selecting the machine already shown does not rebuild it.
        if (_currentMachineID != MachineID)
        {
            _currentMachineID = MachineID;
            SetupMachine(_currentMachineID);
        }
    }

    public void UpdateDrawTips()
    {
        int tenDrawCount = 0;
        if (MainGameController.RunningGame.playerInfo.MetaNode["gachapon_10_draw_count"] != null)
        {
            tenDrawCount = MainGameController.RunningGame.playerInfo.MetaNode["gachapon_10_draw_count"].ToObject<int>();
        }
        // The multi-draw tip shows only while the player's "gachapon_10_draw_count" meta value is
        // 0 or missing.
        multiDrawTips.SetActive(tenDrawCount == 0);
    }

    public void UpdateTicketCount()
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        _ticketsCount = (playerInfo.itemDict.ContainsKey("4001006") ? playerInfo.itemDict["4001006"].ItemQTY : 0);
        // Shows the count wrapped in the label's colour markup, followed by "/1".
        m_TicketRemain.text = "[04FE00]" + _ticketsCount + "[-]/1";
    }

    public void UpdateDrawButtons()
    {
        if (_currentMachineData != null)
        {
            // The single-draw payment is chosen in priority order: a free draw if both the machine
            // and the player allow it, then the "4001006" item if the machine accepts it and the
            // player holds at least one, and otherwise the machine's `SingleCost`. The `AssetType`
            // chosen here later decides the request's "cost_type".
            if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
            {
                m_BtnSingle.ActivateUIElements(enable: false);
                m_BtnSingle.AssetType = RewardType.NONE;
                _ticketHolder.SetActive(value: false);
                freeSprite.SetActive(value: true);
                m_BtnSingle.AssetIcon.gameObject.SetActive(value: false);
                // For English, the free sprite moves to x -82.
                if (Config.Language == "en")
                {
                    freeSprite.transform.localPosition = new Vector3(-82f, 0f);
                }
            }
            else if (_currentMachineData.CanUseTicket && _ticketsCount > 0)
            {
                m_BtnSingle.ActivateUIElements(enable: false);
                _ticketHolder.SetActive(value: true);
                freeSprite.SetActive(value: false);
                m_BtnSingle.AssetIcon.gameObject.SetActive(value: true);
                m_BtnSingle.AssetType = RewardType.Item;
                m_BtnSingle.AssetID = "4001006";
                m_BtnSingle.Value = 1;
            }
            else
            {
                m_BtnSingle.ActivateUIElements(enable: true);
                _ticketHolder.SetActive(value: false);
                freeSprite.SetActive(value: false);
                m_BtnSingle.AssetIcon.gameObject.SetActive(value: true);
                m_BtnSingle.AssetType = _currentMachineData.SingleCost.RewardType;
                m_BtnSingle.AssetID = _currentMachineData.SingleCost.AssetId;
                m_BtnSingle.Value = _currentMachineData.SingleCost.Value;
            }
            if (_currentMachineData.CanMultiDraw)
            {
                m_BtnMulti.AssetType = _currentMachineData.MultiCost.RewardType;
                m_BtnMulti.AssetID = _currentMachineData.MultiCost.AssetId;
                m_BtnMulti.Value = _currentMachineData.MultiCost.Value;
            }
        }
    }

    public void OnBtnSingleDrawClicked()
    {
        MainGameController.RunningGame.pageManager.TutorialControl.Hide();
        // A new-day relogin check that returns true cancels the draw.
        if (MainSceneController.Instance.CheckNewDayRelogin())
        {
            return;
        }
        _drawType = DRAW_TYPE_SINGLE;
        // A free draw skips the confirmation dialog. `AssetType` is forced to NONE so
        // `GetSummonParam` sends `cost_type` 2.
        if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
        {
            m_BtnSingle.AssetType = RewardType.NONE;
            OnConfirmSummonClick();
            return;
        }
        // A gem-priced draw without enough gems stops here without showing the dialog. Other asset
        // types still reach the dialog.
        if (!m_BtnSingle.HasEnoughAsset() && m_BtnSingle.AssetType == RewardType.Gem)
        {
            return;
        }
        Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"), Localization.Get("summon"), m_BtnSingle.AssetType, m_BtnSingle.Value, m_BtnSingle.AssetID, OnConfirmSummonClick, null);
    }

    public void OnBtnMultiDrawClicked()
    {
        if (!MainSceneController.Instance.CheckNewDayRelogin())
        {
            if (!m_BtnMulti.HasEnoughAsset() && m_BtnMulti.AssetType == RewardType.Gem)
            {
                return;
            }
            // The dialog takes its price straight from the machine's `MultiCost`, with an empty
            // asset ID. `_drawType` is set to multi so the request built on confirm is the "ten"
            // draw.
            Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"), Localization.Get("summon"), _currentMachineData.MultiCost.RewardType, _currentMachineData.MultiCost.Value, string.Empty, OnConfirmSummonClick, null);
            _drawType = DRAW_TYPE_MULTI;
        }
    }

    private Hashtable GetSummonParam()
    {
        Hashtable hashtable = new Hashtable();
        // A multi draw always sends `cost_type` 0. A single draw sends 2 for a free draw (NONE), 1
        // for the item payment (Item) and 0 for any other asset type.
        if (_drawType == DRAW_TYPE_MULTI)
        {
            hashtable.Add("type", API_PARAM_MULTI);
            hashtable.Add("id", _currentMachineID);
            hashtable.Add("cost_type", 0);
        }
        else
        {
            hashtable.Add("type", API_PARAM_SINGE);
            hashtable.Add("id", _currentMachineID);
            switch (m_BtnSingle.AssetType)
            {
                default:
                    hashtable.Add("cost_type", 0);
                    break;
                case RewardType.NONE:
                    hashtable.Add("cost_type", 2);
                    break;
                case RewardType.Item:
                    hashtable.Add("cost_type", 1);
                    break;
            }
        }
        return hashtable;
    }

    private void OnConfirmSummonClick()
    {
        // Clears the back-button handler and shows the loading indicator before the request is
        // sent.
        backButtonHandler = null;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        Utility.showLoadingIndicator(false, 0.5f);
        int tenDrawCount = 0;
        if (MainGameController.RunningGame.playerInfo.MetaNode["gachapon_10_draw_count"] != null)
        {
            tenDrawCount = MainGameController.RunningGame.playerInfo.MetaNode["gachapon_10_draw_count"].ToObject<int>();
        }
        // `dontShowError` is set because the error callback below shows its own alerts.
        APIRequest request = new APIRequest(APIPath.SummonPet, NetworkHandler.HTTP_METHOD_POST, GetSummonParam())
        {
            dontShowError = true
        };
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
        {
            onSuccessDrawCallback(responseJSONNode);
        }, delegate (WWW www, APIError apiError)
        {
            // An expired opening time shows a notice. Confirming it rebuilds the root view and
            // reopens the summon page, so the machine list is built again. Any other error shows
            // the server message.
            if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
            {
                string content = Localization.Get("11024_OPENING_TIME_EXPIRED");
                Utility.ShowAlertMessageBox(Localization.Get("notice"), content, string.Empty, delegate
                {
                    MainSceneController.Instance.SwitchRootView(delegate
                    {
                        MainSceneController.Instance.OnClick_PageSummon();
                    });
                });
            }
            else
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty);
            }
            Utility.hideHalfLoadingIndicator();
        }, delegate (JSONNode updatedObj)
        {
            // This response callback also refreshes the ticket count and buttons, so the page
            // reflects the new balance.
            Utility.hideHalfLoadingIndicator();
            // The server may return the updated ticket quantity. This writes into the entry for
            // 4001006 directly when that entry exists.
            if (updatedObj["item"] != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001006"))
            {
                MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY = updatedObj["item"].AsInt;
            }
            UpdateTicketCount();
            UpdateDrawButtons();
        });
    }

    private void onSuccessDrawCallback(JSONNode node)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        UpdateDrawTips();
        if (MainSceneController.Instance != null)
        {
            MainSceneController.Instance.CountDownFreeDraw();
        }
        m_CarouselSlider.ActivateAddons(false);
        int gemCost = 0;
        int ticketCost = 0;
        // Only the first entry of "cost" is read. A gem cost is only recorded. An item cost is
        // subtracted from the "4001006" entry locally, and the ticket label is refreshed.
        RewardType rewardType = (RewardType)node["cost"].AsArray[0]["asset_type"].AsInt;
        int asInt = node["cost"].AsArray[0]["value"].AsInt;
        if (rewardType == RewardType.Gem)
        {
            gemCost = asInt;
        }
        else if (rewardType == RewardType.Item)
        {
            MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY -= asInt;
            UpdateTicketCount();
            ticketCost = asInt;
        }
        hadSummon = true;
        NM.ScheduleFreeDraw();
        Utility.hideHalfLoadingIndicator();
        // The response is kept so `ShowPopup` can build its result popup from the last successful
        // draw.
        _nodeData = node;
        JSONArray asArray = node["rewards"].AsArray;
        string[] rewardIds = new string[asArray.Count];
        for (int i = 0; i < asArray.Count; i++)
        {
            RewardData rewardData = new RewardData(asArray[i]);
            rewardIds[i] = rewardData.AssetId;
        }
        PlayResultAnimation(asArray);
    }

    /// <summary>
    /// The back button is blocked for the whole animation. Rewards with an empty `AssetId` are
    /// dropped. The result prefab is parented to this page's grandparent, so it sits beside the
    /// page rather than inside it. The catalog is hidden until the completion callback runs. That
    /// callback refreshes the tickets, buttons and countdown, then clears `summonAnimationGo`
    /// before calling `didAppear`, so the guard there lets the normal appearance work run.
    /// </summary>
    public void PlayResultAnimation(JSONArray rewardList)
    {
        MainSceneController.Instance.blockBackButton = true;
        List<RewardData> list = new List<RewardData>();
        foreach (JSONNode item in rewardList)
        {
            RewardData rewardData = new RewardData(item);
            if (!string.IsNullOrEmpty(rewardData.AssetId))
            {
                list.Add(rewardData);
            }
        }
        startupUIMode = NavBar.NavBarMode._6FullScreen;
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen, false);
        GameObject gameObject = UnityEngine.Object.Instantiate(_summonResultPrefab);
        gameObject.transform.parent = base.gameObject.transform.parent.parent;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        SummonResultController component = gameObject.GetComponent<SummonResultController>();
        summonAnimationGo = gameObject;
        component.SetResultDetail(_currentMachineData.MachineID, list, delegate
        {
            UpdateTicketCount();
            UpdateDrawButtons();
            updateCountDownText();
            startCountDown();
            summonAnimationGo = null;
            didAppear();
            m_Catalog.gameObject.SetActive(true);
            Resources.UnloadUnusedAssets();
            hadSummon = false;
        }, NavBar.NavBarMode._0Normal);
        m_Catalog.gameObject.SetActive(false);
        Utility.hideHalfLoadingIndicator();
    }

    public void PlayResultAnimation(string petID, bool isGod, int fragments = 0)
    {
        SummonResultPageController summonResultPageController = setupResultController();
        summonResultPageController.SetResultDetail(petID, isGod, fragments);
    }

    public void PlayResultAnimation(List<SummonPetData> dataList)
    {
        SummonResultPageController summonResultPageController = setupResultController(hasCallback: false);
        summonResultPageController.SetMultiResultDetail(_currentMachineData.MachineID, dataList);
    }

    /// <summary>
    /// Shared by the single-pet and list overloads of `PlayResultAnimation`. Only callers that keep
    /// `hasCallback` true get `ShowPopup` as the finish handler, so the `SummonPetData` list
    /// overload ends without the popup.
    /// </summary>
    private SummonResultPageController setupResultController(bool hasCallback = true)
    {
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen, false);
        GameObject gameObject = UnityEngine.Object.Instantiate(_summonResultPrefab);
        gameObject.transform.parent = base.gameObject.transform.parent.parent;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        SummonResultPageController component = gameObject.GetComponent<SummonResultPageController>();
        if (hasCallback)
        {
            component.OnFinished = ShowPopup;
        }
        return component;
    }

    /// <summary>
    /// Turns the slider add-ons back on, shows the result popup filled from `_nodeData` when it has
    /// a `SummonResultPopup`, and reactivates the main scene.
    /// </summary>
    private void ShowPopup()
    {
        m_CarouselSlider.ActivateAddons(true);
        GameObject gameObject = CommonMethod.ShowPopUpPage(_summonResultPopup, animation: false);
        if (gameObject.GetComponent<SummonResultPopup>() != null)
        {
            gameObject.GetComponent<SummonResultPopup>().SetupSummonResult(_nodeData);
        }
        MainSceneController.ActivateMainScene(true);
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
        NavBar.Instance.navTitleBar.rightBtn.btnLabel.text = Localization.Get("summonContent");
        // Old listeners are removed first, so repeated title-bar entries leave one
        // `ShowSummonPool` handler.
        NavBar.Instance.navTitleBar.rightBtn.onClick.RemoveAllListeners();
        NavBar.Instance.navTitleBar.rightBtn.onClick.AddListener(ShowSummonPool);
    }

    public void ShowSummonPool()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("summonContent"), _currentMachineData.Description, string.Empty, null, NGUIText.Alignment.Left, true);
    }
}
