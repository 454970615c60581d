/*
 * Displays one wine choice in the wine selection popup and lets the player select it. Setup fills
 * in the icon, owned count and experience gain, then subscribes to the main page's selected-wine
 * index so the tick and choose button update whenever the selection changes. Choosing a wine that
 * is unlimited or owned sets that index; otherwise the popup closes and, through its close
 * delegate, opens the shop.
 */
using UnityEngine;
using UniRx;


public class EventMoraWineCell : MonoBehaviour {
    public ImageFromFile WineTexture;
    public UILabel WineCount;
    public UILabel WinePowerValue;
    public WineSetting cellItem;
    public GameObject tickGo;
    public GameObject chooseBtn;
    EventMoraMainPage page;
    WineSetting item;
    EventMoraChooseWinePopup winePopup;
    public void Setup(WineSetting m_item, EventMoraMainPage m_page, EventMoraChooseWinePopup m_winePopup) {
        winePopup = m_winePopup;
        page = m_page;
        item = m_item;
        // Red is the count colour for wines the player owns none of; the two branches below switch
        // it to blue.
        WineCount.color = new Color(238 / 255f, 82 / 255f, 87 / 255f);
        WineTexture.LoadTex("/pet_event/Event_" + page.eventMoraSetting.eventId + ServerSettingManager.Instance.dict_AllItemBaseInfo[m_item.itemId].ItemIconPath);
        string itemCount = "0";
        // wineSort 1 marks a wine shown as unlimited that never needs to be owned; OnClickChoose
        // applies the same rule.
        if (m_item.wineSort == 1) {
            WineCount.color = new Color(0, 73 / 255f, 134 / 255f);
            itemCount = Localization.Get("EventMora_Wine_Infinity");
        }
        else if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(m_item.itemId)&& MainGameController.RunningGame.playerInfo.itemDict[m_item.itemId].ItemQTY > 0) {
            WineCount.color = new Color(0, 73 / 255f, 134 / 255f);
            // Quantities above 9999 are shown as 9999+.
            itemCount = (MainGameController.RunningGame.playerInfo.itemDict[m_item.itemId].ItemQTY) <= 9999 ? MainGameController.RunningGame.playerInfo.itemDict[m_item.itemId].ItemQTY.ToString() : "9999+";
        }
        WineCount.text = Localization.Format("EventMora_ChooseWine_WineCount_Format", itemCount);
        WinePowerValue.text = "+" + m_item.expGain;
        cellItem = m_item;
				// displayChooseWine holds an index into wineDataList; matching by itemId shows the
				// tick on the selected cell and the choose button on all others. AddTo(this) ends
				// the subscription when this cell is destroyed.
				page.displayChooseWine.Subscribe(valueChange => {                   
            tickGo.SetActive(page.eventMoraSetting.wineDataList[valueChange].itemId == cellItem.itemId);
            chooseBtn.SetActive(page.eventMoraSetting.wineDataList[valueChange].itemId != cellItem.itemId);                    
        }).AddTo(this);
    }

    public void OnClickChoose() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if ((MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(item.itemId)  && MainGameController.RunningGame.playerInfo.itemDict[item.itemId].ItemQTY > 0) || item.wineSort == 1) {
            page.displayChooseWine.Value = page.eventMoraSetting.wineDataList.IndexOf(cellItem);
        }
        else {
            winePopup.onCloseDelegate = delegate () { page.OnClickShopButton(); };
            winePopup.OnClose();
        }
    }
}
