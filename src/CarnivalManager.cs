/*
 * Holds carnival state in a lazily created singleton: shop items per event parsed from JSON, the
 * server's purchase record, and the current event setting. Pages read shop contents and currency
 * through it and route product clicks to OnProductClicked, which remembers the clicked item. The
 * dialog's confirmation then posts the purchase. On success the record is replaced, the item's
 * local stock is reduced and successPurchaseCallBack is invoked, so the page that registered last
 * can refresh.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarnivalManager
{
    static CarnivalManager _instance;
    public static CarnivalManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new CarnivalManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Keyed by event id, then by the gift key from the JSON; SetupShopSetting replaces an event's
    /// inner dictionary wholesale.
    /// </summary>
    public Dictionary<int, Dictionary<string, CarnivalShopItem>> shopItemDict = new Dictionary<int, Dictionary<string, CarnivalShopItem>>();
    public JSONNode shopRecordNode;

    public int displayShopItemAmount = 4;

    private QuestEventSetting _setting;

    public int currency
    {
        get
        {

            // An id of 0 means no carnival event; a currency the player does not hold also reads
            // as 0.
            if(setting.id != 0)
            {
                if (MainGameController.RunningGame.playerInfo.gameCurrency.ContainsKey(setting.currencyId))
                {
                    return MainGameController.RunningGame.playerInfo.gameCurrency[setting.currencyId];
                }
            }
            
            return 0;
        }
    }

    public QuestEventSetting setting
    {
        get{
            // Uses _setting only while its id is nonzero and its time slot is current; otherwise
            // it falls back to the next carnival event, which IsOpen treats as absent when its id
            // is 0.
            if(_setting.id != 0 && _setting.timeSlot.inTime())
            {
                return _setting;
            }
            else{
                return EventQuestManager.Next(QuestEventType.Carnival);                
            }
        }
    }

    public string festival = "Chirstmas";
    private ShopItemData _currentShopItemData;

    /// <summary>
    /// A single slot rather than an event: each assignment replaces the previous page's handler.
    /// </summary>
    public Action successPurchaseCallBack;

    public bool IsOpen()
    {
        return EventQuestManager.Next(QuestEventType.Carnival).id == 0 ? false : true;
    }

    public void SetupShopSetting(JSONNode json)
    {
        foreach(var event_pair in json.JSONDict)
        {
            // Top-level keys must be numeric event ids, since Int32.Parse throws on anything else.
            var event_id = Int32.Parse(event_pair.Key);
            shopItemDict[event_id] = new Dictionary<string, CarnivalShopItem>();
            foreach(var pair in event_pair.Value.JSONDict)
            {
                shopItemDict[event_id][pair.Key] = new CarnivalShopItem(pair.Value);
            }
        }
    }


    public Dictionary<string, CarnivalShopItem> GetShopDict()
    {
        if(shopItemDict.ContainsKey(this.setting.id))
        {
            return shopItemDict[this.setting.id];
        }

        // Returns a new empty dictionary when the current event has no shop data; entries added to
        // it are not kept.
        return new Dictionary<string, CarnivalShopItem>();
    }


    public void GetPurchaseRecord()
    {
        Utility.showLoadingIndicator();
        APIRequest.APICall(
            APIPath.GetCarnivalStoreRecord
            , NetworkHandler.HTTP_METHOD_GET
            , null
            , (JSONNode response) =>
            {
                // On failure shopRecordNode keeps its previous value; the indicator is hidden
                // either way.
                shopRecordNode = response["user_store_record"];
                Utility.hideHalfLoadingIndicator();
            }
            , () =>
            {
                Utility.hideHalfLoadingIndicator();
            });
    }


    public void OnProductClicked(ShopItemCell cell, ShopItemData data)
    {
        // Kept for OnConfirmPurchaseClicked, which receives only the chosen amount from the
        // dialog.
        _currentShopItemData = data;
        var currentAmount = data.currentAmount;
        var price = data.discount <= 0 ? (int)data.price : (int)data.discountPrice;
        if(data.currentAmount > 0 && currentAmount > 0)
        {
            // The remaining stock is passed to the dialog along with the unit price, which is the
            // discounted price only when discount is above zero.
            Utility.ShowMultiPurchaseDialog(setting.currencyId, price, data.rewardData, currentAmount
                ,
                OnConfirmPurchaseClicked
                );
        }else{
            PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2, "eb3b1e");;
        }
    }

    private void OnConfirmPurchaseClicked(int amount)
    {
        var price = _currentShopItemData.discount <= 0 ? (int)_currentShopItemData.price : (int)_currentShopItemData.discountPrice;
        var param = new Hashtable();
        param["event_id"] = setting.id;
        
        param["gift_id"] = (_currentShopItemData.oriDataObject as CarnivalShopItem).id;
        param["amount"] = amount;
        // Total cost is unit price times amount, e.g. a price of 30 for 3 units sends 90.
        param["cost"] = price * amount;

        Utility.showLoadingIndicator();
        APIRequest.APICall(
            APIPath.CarnivalStorePurchase
            ,NetworkHandler.HTTP_METHOD_POST
            ,param
            , (response) =>
            {
                SuccessPurchase(amount, response);
            }
            , () =>
            {
                Utility.hideHalfLoadingIndicator();
            }
        );
    }

    private void SuccessPurchase(int amount, JSONNode purchaseNode)
    {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

                    // Local stock drops by the bought amount, so the cell refreshed by the
                    // callback shows it.
                    _currentShopItemData.currentAmount -= amount;
                    // Replaced before the callback runs, so pages reading
                    // CarnivalShopItem.currentAmmount see the new counts.
                    shopRecordNode = purchaseNode["user_store_record"];

                    if(successPurchaseCallBack != null)
                    {
                        successPurchaseCallBack();
                    }

                    // Wheel chips change the wheel record, so it is fetched again when a wheel
                    // event is active; a failed request is ignored.
                    if(_currentShopItemData.rewardData.RewardType == RewardType.Wheel_Chip)
                    {
                        var wheel = WheelEventManager.Instance.GetCurrentEvent();
                        if(!String.IsNullOrEmpty(wheel.id) && wheel.timeSlot.inTime())
                        {
                            var param = new Hashtable();
                            param["type"] = (int)WheelEventManager.Instance.GetCurrentEvent().wheelType;
                            
                            APIRequest.APICall(
                                APIPath.QueryUserWheelRecord
                                ,NetworkHandler.HTTP_METHOD_GET
                                ,param
                                , (response) =>
                                {
                                    MainGameController.RunningGame.playerInfo.WheelRecord = new UserWheelData(response["user_record"]);
                                    
                                }
                                , () =>
                                {
                                    return;
                                }
                            );
                        }
                    }

                    PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2, "FFFFFFFF");
    }


    
}
