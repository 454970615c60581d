/*
 * Lists the intimacy level rows for the current event and closes itself when a row reports an
 * upgrade or a gift shortage. SetData builds one IntimacyLevelBar per level setting except the
 * last, and showShopPage records that the close was caused by a shortage.
 */
using UnityEngine;

public class IntimacyLevelPopup : PopupPageContainer
{
    public bool showShopPage = false;
    public AssetIconModule giftIcon;
    public UILabel giftQtyLabel;
    public UILabel introductionLabel;
    public UIGrid levelBarGrid;

    protected override void Start()
    {
        base.Start();
        TitleLabel.text = Localization.Get("intimacytitle");
        introductionLabel.text = Localization.Get("intimacydescription");
        SetData();
    }

    public void SetData()
    {
        // Without settings for the current event, nothing is built and the grid stays empty.
        if (!EventManager.Instance.EventSettings.ContainsKey(EventManager.CurrentEventId()))
        {
            return;
        }

        var playerInfo = MainGameController.RunningGame.playerInfo;
        UserEventData userEventData = EventManager.Instance.UserEventData;
        EventSetting currentEventSetting = EventManager.CurrentEventSetting();
        var barList = currentEventSetting.intimacyLevelSetting;
        giftQtyLabel.text = EventManager.Instance.PlayerGiftQty().ToString();
        giftIcon.SetAsset((RewardType)currentEventSetting.eventExpItemType, currentEventSetting.eventExpItemId.ToString());

        // Walks the list backwards from the second-to-last entry, so the last setting gets no row
        // and rows are created in reverse list order.
        for (int i = barList.Count - 2; i >= 0; i--)
        {
            var temp = (GameObject.Instantiate(Resources.Load("Prefabs/Event/IntimacyLevelBar")) as GameObject).GetComponent<IntimacyLevelBar>();
            temp.SetData(barList[i], UpdateLevel, OnAddGiftButtonClick);
            temp.transform.parent = levelBarGrid.transform;
            temp.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        // Lays out the rows once all of them are parented to the grid.
        levelBarGrid.Reposition();
    }

    public void OnAddGiftButtonClick()
    {
        // Set before OnClose so it is already true when the popup closes.
        showShopPage = true;
        OnClose();
    }

    public void UpdateLevel()
    {
        OnClose();
    }
}
