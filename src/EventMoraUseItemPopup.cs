/*
 * Lets the player spend either the current event's refill item or gems to restore event energy in
 * a chosen number of units. Start reads the event setting and the player's balance, picks a
 * per-unit cost and sizes a stepped slider capped at ten units. The slider position then drives
 * the unit count, which OnSliderValueChange turns into cost and energy labels, while Update greys
 * out buttons at the slider ends. The add, less, min and max buttons only move the slider.
 * Confirming sends the item refill request directly, but for gems it first checks the balance and
 * asks for confirmation before OnConfirmClickGem sends the purchase request.
 */
using UnityEngine;
using System.Collections;

public class EventMoraUseItemPopup : PopupPageContainer {
    public ImageFromFile itemTexture;
    public UILabel itemUseCount;
    public UILabel itemCount;
    public UILabel itemWPAddAmount;
    public UILabel itemWPAddCount;
    public UISlider itemSlider;
    public UISprite GemSprite;
    public UILabel itemSlash;
    public UILabel wpSlash;
    /// <summary>
    /// Number of refill units chosen, from 1 up to numberOfSteps; the labels, colours and request
    /// parameters are all derived from it.
    /// </summary>
    int itemUsecount;
    /// <summary>
    /// Owned amount of the paying asset: item quantity in item mode, gem balance in gem mode; read
    /// once in Start and not refreshed afterwards.
    /// </summary>
    int itemQTY;
    /// <summary>
    /// Cost of one unit in the paying asset: 1 item, or the first gem price from the event setting.
    /// </summary>
    int itemRate;
    /// <summary>
    /// Energy restored per unit, taken from the event setting's refill amount.
    /// </summary>
    int itemFillEngry;
    /// <summary>
    /// Selects item or gem mode; only Item and Gem are handled, and any other value leaves rate,
    /// quantity and slider steps untouched.
    /// </summary>
    public RewardType rewardType = RewardType.Item;
    public UIButton addBtn;
    public UIButton lessBtn;
    public UIButton minBtn;
    public UIButton maxBtn;
    protected override void Start() {
        base.Start();
        // Read before the labels at the end of Start, which multiply by it.
        itemFillEngry = EventMoraManager.CurrentEventSetting().energyRefillAmount;
        //item
        if (rewardType.Equals(RewardType.Item)) {
            TitleLabel.gameObject.transform.GetComponent<UILabel>().text = Localization.Get("EventMora_UseitemPopup_Title_Item");
            itemRate = 1;
            itemTexture.LoadTex(ServerSettingManager.Instance.dict_AllItemBaseInfo[EventMoraManager.CurrentEventSetting().eventItem.AssetId].ItemIconPath);
            itemQTY = MainGameController.RunningGame.playerInfo.itemDict[EventMoraManager.CurrentEventSetting().eventItem.AssetId].ItemQTY;
            // One slider step per owned item, but at least two, so the step size 1/(steps-1) used
            // by the add and less buttons never divides by zero; with a single item, Update locks
            // the slider instead.
            itemSlider.numberOfSteps = (MainGameController.RunningGame.playerInfo.itemDict[EventMoraManager.CurrentEventSetting().eventItem.AssetId].ItemQTY) <= 2 ? 2 : MainGameController.RunningGame.playerInfo.itemDict[EventMoraManager.CurrentEventSetting().eventItem.AssetId].ItemQTY;
            GemSprite.gameObject.SetActive(false);
        }
        //Gem
        else if (rewardType.Equals(RewardType.Gem)) {
            TitleLabel.gameObject.transform.GetComponent<UILabel>().text = Localization.Get("EventMora_UseitemPopup_Title_Gem");
            itemTexture.ui1.gameObject.SetActive(false);
            // Only the first entry of energyRefillCost is used as the per-unit gem price; 200
            // applies when the list is empty.
            if (EventMoraManager.CurrentEventSetting().energyRefillCost.Count > 0) itemRate = EventMoraManager.CurrentEventSetting().energyRefillCost[0];
            else itemRate = 200;//defult
            itemQTY = MainGameController.RunningGame.playerInfo.GemsAmount;
            // Gem mode always offers ten units regardless of balance; OnSliderValueChange marks
            // unaffordable amounts in red.
            itemSlider.numberOfSteps = 10;
            GemSprite.gameObject.SetActive(true);
        }
        itemUsecount = 1;
        // Caps one refill at ten units: owning 25 items gives 25 steps, cut here to 10, so the
        // slider spans 1 to 10 units.
        if (itemSlider.numberOfSteps > 10) itemSlider.numberOfSteps = 10;
        itemWPAddAmount.text = (itemUsecount * itemFillEngry).ToString();
        // Shows the energy reachable at the top of the slider, e.g. 10 steps with a refill amount
        // of 5 reads 50.
        itemWPAddCount.text = (itemSlider.numberOfSteps * itemFillEngry).ToString();
        itemUseCount.text = (itemUsecount * itemRate).ToString();
        itemCount.text = itemQTY.ToString();
    }
    protected override void Update() {
        base.Update();
        // Re-evaluated every frame from the slider value, so button states follow any slider
        // change without extra calls. A single owned item locks everything at one unit; otherwise
        // less and min are disabled at the left end and add and max at the right end.
        if (itemQTY == 1 && rewardType == RewardType.Item)
        {
            addBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            lessBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            minBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            maxBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            addBtn.gameObject.GetComponent<BoxCollider>().enabled = false;
            lessBtn.gameObject.GetComponent<BoxCollider>().enabled = false;
            minBtn.gameObject.GetComponent<BoxCollider>().enabled = false;
            maxBtn.gameObject.GetComponent<BoxCollider>().enabled = false;
            // Pins the slider to its right end and disables dragging; OnSliderValueChange keeps
            // the count at one in this case.
            itemSlider.value = 1;
            itemSlider.gameObject.GetComponent<BoxCollider>().enabled = false;
            itemSlider.thumb.gameObject.GetComponent<BoxCollider>().enabled = false;
        }
        else if (itemSlider.value == 0)
        {
            lessBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            minBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            lessBtn.gameObject.GetComponent<BoxCollider>().enabled = false;
            minBtn.gameObject.GetComponent<BoxCollider>().enabled = false;

            addBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            maxBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            addBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
            maxBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
        }
        else if (itemSlider.value == 1)
        {
            addBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            maxBtn.gameObject.GetComponent<UISprite>().color = Color.gray;
            addBtn.gameObject.GetComponent<BoxCollider>().enabled = false;
            maxBtn.gameObject.GetComponent<BoxCollider>().enabled = false;

            lessBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            minBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            lessBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
            minBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
        }
        else {
            addBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            lessBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            minBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            maxBtn.gameObject.GetComponent<UISprite>().color = Color.white;
            addBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
            lessBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
            minBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
            maxBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
        }
    }

    /// <summary>
    /// Recomputes the unit count from the slider position and refreshes every label and its colour.
    /// The position 0..1 is scaled to steps-1, truncated, then increased by one: with 10 steps,
    /// value 0 gives 1 unit, 0.5 gives (int)4.5+1 = 5, and 1 gives 10.
    /// </summary>
    public void OnSliderValueChange()
    {
        if (itemQTY == 1 && rewardType == RewardType.Item)
        {
            itemUsecount = 1;
            // With one item the slider has two steps but only one unit is possible, so the maximum
            // shown is one unit's energy rather than two.
            itemWPAddCount.text = ((itemSlider.numberOfSteps - 1) * itemFillEngry).ToString();
        }else{
            itemWPAddCount.text = (itemSlider.numberOfSteps * itemFillEngry).ToString();
             itemUsecount = (int)(itemSlider.value * (itemSlider.numberOfSteps - 1)) + 1;        
        }

        // Only gem mode is checked, against the live gem balance rather than itemQTY; item mode
        // always keeps the normal colour.
        if (rewardType == RewardType.Gem && itemUsecount * itemRate > MainGameController.RunningGame.playerInfo.GemsAmount)
        {
            itemWPAddAmount.color = Color.red;
            itemWPAddCount.color = Color.red;
            itemUseCount.color = Color.red;
            itemCount.color = Color.red;
            itemSlash.color = Color.red;
            wpSlash.color = Color.red;
        }else{
            // Normal text colour, the same 0/73/134 blue that the wine cells use for available
            // counts.
            itemWPAddAmount.color = new Color(0, 0.28627452f, 0.5254902f);
            itemWPAddCount.color = new Color(0, 0.28627452f, 0.5254902f);
            itemUseCount.color = new Color(0, 0.28627452f, 0.5254902f);
            itemCount.color = new Color(0, 0.28627452f, 0.5254902f);
            itemSlash.color = new Color(0, 0.28627452f, 0.5254902f);
            wpSlash.color = new Color(0, 0.28627452f, 0.5254902f);
        }
        itemWPAddAmount.text = (itemUsecount *itemFillEngry).ToString();
        itemUseCount.text = (itemUsecount * itemRate).ToString();
        itemCount.text = itemQTY.ToString();
    }

    public void AddGiveQuantity()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Moves the slider one step; the step size 1/(steps-1) equals one unit, e.g. 1/9 with ten
        // steps.
        itemSlider.value += (1f/(itemSlider.numberOfSteps - 1));      
    }
    public void PrevGiveQuantity()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Moves back by the same one-unit step size.
        itemSlider.value -= (1f / (itemSlider.numberOfSteps - 1));
    }
    public void MaxQuantity()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        itemSlider.value = 1;
    }
    public void MinQuantity()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        itemSlider.value = 0;
    }

    /// <summary>
    /// Item mode sends the refill request below with the chosen count. Gem mode returns early: it
    /// either closes the popup when the balance cannot cover count × rate, or opens a purchase
    /// confirmation whose accept callback is OnConfirmClickGem. The loading indicator shown first
    /// is hidden on each early return and in each response callback.
    /// </summary>
    public void OnConfirmClick(){
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

        Utility.showLoadingIndicator(false, 0.5f);
        string apiName = string.Empty; 
        Hashtable param = new Hashtable();
        if (rewardType.Equals(RewardType.Item)) {
            apiName = APIPath.RefillEnergy;
            param = GetItemParam();
        } else if (rewardType.Equals(RewardType.Gem)) {
            // Cost is units × per-unit gem price, e.g. 3 units at 200 = 600 gems; if that is
            // unaffordable, the popup closes without any message.
            if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(new RewardData(RewardType.Gem, "0", itemUsecount * itemRate))) {
                OnClose();
                Utility.hideHalfLoadingIndicator();
                return;
            }
            Utility.ShowConfirmPurchaseDialog(
                                        Localization.Get("EventMora_UseGem_confirm"), 
                                        Localization.Format("EventMora_UseGem_Willpower", EventMoraManager.CurrentEventSetting().energyRefillAmount * itemUsecount),                                        
                                        RewardType.Gem, 
                                        itemUsecount * itemRate,
                                        "0",
                                        OnConfirmClickGem,
                                        null,
                                        true,
                                        string.Empty);
            // The confirmation dialog takes over from here, so the loading indicator is dropped
            // before returning.
            Utility.hideHalfLoadingIndicator();
            return ;
        }
        
        APIRequest request = new APIRequest(apiName, NetworkHandler.HTTP_METHOD_POST, param);
        // The error callback below shows its own alert, with a dedicated message for the
        // expired-event code and the server message otherwise.
        request.dontShowError = true;

        APIRequester.Instance.SendAPIRequestWithResponse(request, 
            (responseJSONNode) =>                        
            {        
                EventMoraManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]); 
                Utility.hideHalfLoadingIndicator();
                // On success the server's event user data replaces the local copy and the popup
                // closes; on error the popup stays open.
                OnClose();
            }, 
            (www, apiError) =>
            {         
                if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED) {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), string.Empty, null, NGUIText.Alignment.Center);
                } else {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null, NGUIText.Alignment.Center);
                }
                Utility.hideHalfLoadingIndicator();
            },                        
            (updatedObj) =>                        
            {         
                // The item quantity from the update payload is written into the local inventory
                // under the current event item id.
                Utility.hideHalfLoadingIndicator(); 
                if (updatedObj["item"] != null)
                {
                    MainGameController.RunningGame.playerInfo.itemDict[EventMoraManager.CurrentEventSetting().eventItem.AssetId].ItemQTY = updatedObj["item"].AsInt;
                }
            },
            10f,
            false);
    }

    /// <summary>
    /// Runs as the accept callback of the gem confirmation dialog and sends the purchase request
    /// built from the current itemUsecount and itemRate.
    /// </summary>
    void OnConfirmClickGem()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        string apiName = APIPath.PurchaseEnergy; 
        Hashtable param = GetGemParam();

        APIRequest request = new APIRequest(apiName, NetworkHandler.HTTP_METHOD_POST, param);
        request.dontShowError = true;

        APIRequester.Instance.SendAPIRequestWithResponse(request, 
            (responseJSONNode) =>                        
            {        
                EventMoraManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]);
                Utility.hideHalfLoadingIndicator();
                OnClose();
            }, 
            (www, apiError) =>
            {         
                if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED) {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), string.Empty, null, NGUIText.Alignment.Center);
                } else {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null, NGUIText.Alignment.Center);
                }
                Utility.hideHalfLoadingIndicator();
            },                        
            (updatedObj) =>                        
            {         
                Utility.hideHalfLoadingIndicator(); 
                // The returned item amount is stored under a fixed item id, and only when that id
                // already exists in the local inventory.
                if (updatedObj["item"] != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001006"))
                {
                    MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY = updatedObj["item"].AsInt;
                }
            },
            10f,
            false);
    }

    /// <summary>
    /// Builds the item refill body: event id, unit count, and a one-entry cost array that names the
    /// event item with a value equal to the count, since one item pays for one unit.
    /// </summary>
    Hashtable GetItemParam()
    {
        var param = new Hashtable();
        param.Add("eventId", EventMoraManager.CurrentEventId());
        param.Add("count", itemUsecount);
        var costArray = new SimpleJSON.JSONArray();
        var costItem = SimpleJSON.JSON.Parse("{}");
        costItem["asset_id"] = EventMoraManager.CurrentEventSetting().eventItem.AssetId;
        // Asset type is sent as the integer value of the RewardType enum.
        costItem["asset_type"].AsInt = (int)EventMoraManager.CurrentEventSetting().eventItem.RewardType;
        costItem["value"].AsInt = itemUsecount;
        costArray.Add(costItem);
        param.Add("cost", costArray);
        return param;
    }

    /// <summary>
    /// Builds the gem purchase body, where cost is the total gem amount, count × rate; the event id
    /// key here is event_id, while the item request uses eventId.
    /// </summary>
    Hashtable GetGemParam()
    {
        var param = new Hashtable();
        param.Add("event_id", EventMoraManager.CurrentEventId());
        param.Add("count", itemUsecount);
        param.Add("cost", itemUsecount * itemRate);
        return param;
    }
}
