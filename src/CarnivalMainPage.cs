/*
 * Drives the carnival landing page: once the quest scroll pool is built, Setup fills the sorted
 * quest list, a small random preview of starred shop items, the currency balance and the event
 * dates, then enables Update to refresh the countdown about once a second. All event data comes
 * from the CarnivalManager singleton. This page and the full shop page each take over that
 * singleton's single successPurchaseCallBack slot in turn. Quest claims and returns from other
 * pages rerun the refreshes, and a return after the event has closed goes back to the main page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//////////////////狂歡節 活動入口////////////////////
public class CarnivalMainPage : PageControllerBase
{
    public UIScrollModule questScrollModule;
    public UIGrid miniShopGrid;
    public GameObject miniShopCellPrefab;
    public UILabel remainTimeLabel;
    public UILabel dateLabel;
    
    public UILabel currencyLabel;
    public UI2DSprite currencyIcon;

    public GameObject prefabShopPage;
    
    public ImageFromFile banner;
    public ImageFromFile bottomBg;

    float time = 0;

    /// <summary>
    /// Index i of this data list belongs to the cell at index i of displayShopItemCell; both lists
    /// are filled once, on the first MiniShopUpdate.
    /// </summary>
    private List<ShopItemData> displayShopItem = new List<ShopItemData>();
    private List<ShopItemCell> displayShopItemCell = new List<ShopItemCell>();

    public override void pageSignature()
    {
        signature = PageSignature.CarnivalMainPage;
    }

    public override void Awake()
    {
        base.Awake();
        title = Localization.Get("Carnival");

        banner.LoadTex(CarnivalManager.instance.setting.bannerUrl);
        bottomBg.LoadTex(CarnivalManager.instance.setting.backgroundUrl);
        currencyIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_GameCurrencySetting[CarnivalManager.instance.setting.currencyId].iconPath, true);
        // Keeps Update from running before Setup; Setup enables it again.
        this.enabled = false;
    }

    protected override IEnumerator loading()
    {
        yield return StartCoroutine(questScrollModule.initPool(5, this.UpdateQuestCell, 1, 2));
        
        Setup();
    }

    void Update()
    {
        time += Time.deltaTime;
        if(time > 1)
        {
            RemainTimeUpdate();
            time = 0;
        }
    }

    public void Setup()
    {

        QuestUpdate();
        MiniShopUpdate();
        CurrencyUpdate();
        // Enabled before RemainTimeUpdate because that call disables the component when no time is
        // left; in the other order an expired event would keep ticking.
        this.enabled = true;
        RemainTimeUpdate();
        UpdateDateLabel();
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        
        // Clearing first stops repeated entries from stacking several RulePopUp handlers on the
        // shared button.
        NavBar.Instance.navTitleBar.instructionBtn.onClick.RemoveAllListeners();
        NavBar.Instance.navTitleBar.instructionBtn.onClick.AddListener(RulePopUp);
        NavBar.Instance.navTitleBar.instructionBtn.SetActive(true);
    }

    public override void didAppear()
    {
        base.didAppear();
        ManagerQuest.Instance.UpdateEventQuestData(() =>
        {
            Utility.hideHalfLoadingIndicator();
            QuestUpdate();
        });
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        // Otherwise purchases made on the shop page are shown here, and MiniShopUpdate also takes
        // back the purchase callback slot.
        if(CarnivalManager.instance.IsOpen() == false)
        {
            MainSceneController.Instance.OnClick_PageMain();
        }
        else{
            MiniShopUpdate();
            CurrencyUpdate();
        }
    }

    private void CurrencyUpdate()
    {
        currencyLabel.text = CarnivalManager.instance.currency.ToString();
    }
    
    private void RemainTimeUpdate()
    {
        // A closed event counts as zero seconds, which shows the time-up text and stops Update.
        var remainTime = CarnivalManager.instance.IsOpen() == false ? 0 : (long)CarnivalManager.instance.setting.timeSlot.GetRemainTime().TotalSeconds;
        if(remainTime > 0)
        {
            remainTimeLabel.text = Localization.Format("remainTime", " " + Utility.TimeLeftString(remainTime));
        }
        else{
            remainTimeLabel.text = Localization.Get("Timeup");
            this.enabled = false;
        }
    }

    public void UpdateDateLabel()
    {
        dateLabel.text = Utility.TimeSlotString(CarnivalManager.instance.setting.timeSlot.from) + "-" + Utility.TimeSlotString(CarnivalManager.instance.setting.timeSlot.to);
    }

    private void MiniShopUpdate()
    {
        CarnivalManager.instance.successPurchaseCallBack = () =>
        {
            MiniShopUpdate();
            CurrencyUpdate();
        };

        // The preview is picked once per page; later calls only refresh the remaining stock on the
        // same cells from the purchase record.
        if(displayShopItemCell.Count == 0)
        {
            var rewardList = new List<CarnivalShopItem>();
            foreach(var item in CarnivalManager.instance.GetShopDict())
            {
                if(item.Value.starred == 1)
                {
                    rewardList.Add(item.Value);
                }
            }
            
            // Draws starred items without replacement until displayShopItemAmount cells exist or
            // the pool is empty: with 6 starred items and an amount of 4, the fourth draw breaks;
            // with 3 starred items, all three appear in random order.
            for(int i = 0, c = rewardList.Count; i<c; i++)
            {
                var randomIndex = UnityEngine.Random.Range(0, rewardList.Count);
                var sourceData = rewardList[randomIndex];
                displayShopItem.Add(new ShopItemData(sourceData));
                var shopItemCell = GameObject.Instantiate(miniShopCellPrefab, miniShopGrid.transform).GetComponent<ShopItemCell>();
                shopItemCell.SetData(displayShopItem[i]);
                displayShopItemCell.Add(shopItemCell);
                shopItemCell.onClickCallBack = CarnivalManager.instance.OnProductClicked;;

                if(displayShopItem.Count == CarnivalManager.instance.displayShopItemAmount)
                {
                    break;
                }
                else{
                    rewardList.RemoveAt(randomIndex);
                }
            }
        }
        else{
            for(int i = 0; i<displayShopItemCell.Count; i++)
            {
                displayShopItem[i].currentAmount = (displayShopItem[i].oriDataObject as CarnivalShopItem).currentAmmount;
                displayShopItemCell[i].SetData(displayShopItem[i]);
            }
        }

        miniShopGrid.Reposition();
    }

    private void UpdateMiniShopCell(GameObject go, object data)
    {
        ShopItemCell sc = go.GetComponent<ShopItemCell>();
        sc.SetData(data as ShopItemData);

        sc.onClickCallBack = CarnivalManager.instance.OnProductClicked;
    }


    public void SwitchShopPage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // SetupShop runs before the push, so the shop page holds the purchase callback from the
        // start.
        var go = GameObject.Instantiate(prefabShopPage);
        var page = go.GetComponent<CarnivalShopPage>();
        page.SetupShop(CarnivalManager.instance.shopRecordNode);
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
    }

    #region Quest

    /// <summary>
    /// Higher status values come first, with Collected forced to -1 so it falls behind statuses
    /// valued zero or more; ties go by ascending id. Statuses 2, 0 and Collected sort in that
    /// order.
    /// </summary>
    private int SortQuestData(object a, object b)
    {
        EventQuestSetting item1 = (EventQuestSetting)a;
        EventQuestSetting item2 = (EventQuestSetting)b;
        int status1 = item1.Status == QuestStatus.Collected ? -1 : (int)item1.Status;
        int status2 = item2.Status == QuestStatus.Collected ? -1 : (int)item2.Status;
        if (status1 == status2)
        {
            return item1.id.CompareTo(item2.id);
        }

        return status2.CompareTo(status1);
    }
    private void QuestUpdate()
    {
        // The scroll module takes plain objects, so the quests are copied into an object list.
        var list = new List<object>();
        foreach(var item in QuestEventHelper.GetQuestList(CarnivalManager.instance.setting))
        {
            list.Add(item);
        }

        list.Sort(this.SortQuestData);
        
        questScrollModule.SetDataList(list, true, -200);
    }

    private void UpdateQuestCell(GameObject go, object data)
    {
        CarnivalQuestCell qc = go.GetComponent<CarnivalQuestCell>();
        // A claim can change quest status, currency and shop stock, so all three are refreshed.
        qc.Setup(data as EventQuestSetting, () =>
        {
            QuestUpdate();
            CurrencyUpdate();
            MiniShopUpdate();
        });
    }

    #endregion

    public void RulePopUp()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("Carnival"), Localization.Get("carnivalInstruction"), string.Empty, null);
    }
}
