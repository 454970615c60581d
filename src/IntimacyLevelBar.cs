/*
 * Shows one intimacy level row and lets the player pay to reach it. SetData fills labels and
 * hearts from that level's setting and also captures the setting for the player's current level,
 * whose upgrade cost is what the check and the request charge. UpdateStatus compares the row's
 * level with the next level to reach and shows a lock, an upgrade button or a tick. The two
 * callbacks hand control back to the owning popup after a successful upgrade or when gifts run
 * short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IntimacyLevelBar : MonoBehaviour
{
    public System.Action AfterUpgradeLevel;
    public System.Action GiftNotEnough;

    public int eventId;
    public IntimacyLevelSetting setting;
    public IntimacyLevelSetting currentSetting;
    public int barLevel;
    public int playerGiftQty;

    public ImageFromFile characterIconLoader;
    public UISprite[] heartIcons;
    public UILabel levelLabel;
    public UILabel xpLabel;
    public UILabel energyLabel;
    public GameObject lockIcon;
    public GameObject tickIcon;
    public GameObject upgradeButton;
    public AssetIconModule giftIcon;
    public UILabel needGiftLabel;

    public void SetData(IntimacyLevelSetting setting, System.Action AfterUpgradeLevel, System.Action GiftNotEnough)
    {
        eventId = EventManager.CurrentEventId();
        this.setting = setting;
        this.AfterUpgradeLevel = AfterUpgradeLevel;
        this.GiftNotEnough = GiftNotEnough;

        barLevel = setting.level;
        characterIconLoader.LoadTex(EventManager.GetPetIconPath(setting.poseLevel));
        levelLabel.text = Localization.Get("IntimacyLevel") + setting.level;
        xpLabel.text = "+" + setting.clickExp;
        energyLabel.text = "-" + setting.energyCost;

        currentSetting = EventManager.CurrentIntimacySetting();
        // The needed amount comes from the current level's setting, while the icon on the next
        // line uses this row's own cost asset.
        needGiftLabel.text = currentSetting.upgradeCost.Value.ToString();
        giftIcon.SetAsset(setting.upgradeCost.RewardType, setting.upgradeCost.AssetId);

        // Fills one heart per level, so heartIcons needs at least setting.level entries.
        for (int i = 0; i < setting.level; i++)
        {
            heartIcons[i].spriteName = "UI_icon_Heart1";
        }
        UpdateStatus();
    }

    public void UpdateStatus()
    {
        var playerInfo = MainGameController.RunningGame.playerInfo;
        // Next level to reach: at intimacy level 2 this is 3, so row 3 shows the upgrade button,
        // rows 1 and 2 a tick, and rows 4 and up a lock with a grey tint.
        int currentLevel = EventManager.CurrentIntimacyLevel() + 1;
        if (currentSetting.upgradeCost.RewardType == RewardType.Gem)
        {
            playerGiftQty = playerInfo.GemsAmount;
        }
        else if (currentSetting.upgradeCost.RewardType == RewardType.Item)
        {
            playerGiftQty = EventManager.Instance.PlayerGiftQty();
        }
        else
        {
            // Any other cost type counts as owning nothing, so the upgrade is refused unless the
            // cost is zero.
            playerGiftQty = 0;
        }

        lockIcon.SetActive(currentLevel < barLevel);
        upgradeButton.SetActive(currentLevel == barLevel);
        needGiftLabel.gameObject.SetActive(currentLevel == barLevel);
        tickIcon.SetActive(currentLevel > barLevel);

        GetComponent<UISprite>().color = (currentLevel >= barLevel) ? new Color32(255, 255, 255, 255) : new Color32(218, 229, 235, 255);
        needGiftLabel.color = playerGiftQty >= currentSetting.upgradeCost.Value ? needGiftLabel.color = Color.white : needGiftLabel.color = Color.red;
    }

    public void OnClickUpgradeButton()
    {
        // Uses the quantity cached by the last UpdateStatus call, not a fresh read.
        if (playerGiftQty < currentSetting.upgradeCost.Value)
        {
            StartCoroutine(OnGiftNotEnough());
            return;
        }

        string apiName = APIPath.UpgradeBooster;
        SimpleJSON.JSONArray costArray = new SimpleJSON.JSONArray();
        // The cost entry is built with JSONObject and re-parsed into a SimpleJSON node so it can
        // be added to the SimpleJSON array.
        JSONObject costItem = new JSONObject();
        costItem.AddField("asset_id", currentSetting.upgradeCost.AssetId);
        costItem.AddField("asset_type", (int)currentSetting.upgradeCost.RewardType);
        costItem.AddField("value", currentSetting.upgradeCost.Value);
        costArray.Add(SimpleJSON.JSONNode.Parse(costItem.ToString()));
        
        Hashtable param = new Hashtable();
        param.Add("eventId", eventId);
        // The requested level is this row's level, while the cost is the current level's.
        param.Add("level", setting.level);
        param.Add("cost", costArray);
        var request = new APIRequest(apiName, NetworkHandler.HTTP_METHOD_POST, param);

        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(request, 
            (responseJSONNode) =>
            {        
                EventManager.Instance.UpdateUserEventData(responseJSONNode["pet_event_user"]);
                Utility.hideHalfLoadingIndicator();
                if (AfterUpgradeLevel != null) AfterUpgradeLevel();
            }, 
            (www, apiError) =>
            {         
                // Failures only hide the loading indicator; no message is shown here.
                Utility.hideHalfLoadingIndicator();
            },
            null,
            10f,
            false);
    }

    /// <summary>
    /// Shows a one-second red alert and waits that second before calling GiftNotEnough, so the
    /// alert is seen before the callback runs.
    /// </summary>
    public IEnumerator OnGiftNotEnough()
    {
        PopupAlert.ShowAlertMessage(Localization.Get("intimacyitemnotenough"), 1f, "ff0000", 10002, false);
        yield return new WaitForSeconds(1f);
        if (GiftNotEnough != null) GiftNotEnough();
    }
}
