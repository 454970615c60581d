/*
 * Shows one giftable companion item: its name, icon, owned quantity and reward text. Setup reads
 * the player's inventory and falls back to the server's item base info when the player has none.
 * It runs again after a multi-give popup closes, so the quantity stays current. Giving opens that
 * popup when at least one item is owned, or otherwise a redirect popup for getting the item.
 */
using System.Collections;
using UnityEngine;
using UniRx;
using Spine.Unity;
using System.Text;

public class CompanionGiftItem : MonoBehaviour
{
    public ImageFromFile itemIcon;
    public UILabel itemNameLabel;
    public UILabel itemDesc;
    public UILabel quantityLabel;
    public UIButton giveBtn;

    private CompanionItemSetting itemSetting;
    private string companionId;
    private int itemQTY;

    public void Setup(CompanionItemSetting itemSetting, string companionId)
    {
        this.companionId = companionId;
        this.itemSetting = itemSetting;

        ItemData itemData;
        if (!MainGameController.RunningGame.playerInfo.itemDict.TryGetValue(itemSetting.id, out itemData))
        {
            // When the player owns none, quantity is zeroed before the lookup, so a missing
            // base-info entry still leaves the row at 0 and a give click goes to the redirect
            // popup. The indexer's missing-key exception is caught and an alert is shown, leaving
            // name, icon and text as they were.
            try
            {
                itemQTY = 0;
                quantityLabel.text = "0";
                itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[itemSetting.id];
            }
            catch
            {
                PopupAlert.ShowAlertMessage("No Item " + itemSetting.id);
                return;
            }
        }
        else
        {
            itemQTY = itemData.ItemQTY;
            quantityLabel.text = itemData.ItemQTY.ToString();

        }

		itemNameLabel.text = itemData.ItemName;
        // Unloading before changing filePath lets a re-run of Setup replace the icon it loaded
        // earlier.
        itemIcon.Unload();
        itemIcon.filePath = itemData.ItemIconPath;
        itemIcon.LoadTex();

        var descText = new StringBuilder();
        // Zero rewards are omitted. Loyalty 5 and skill points 0 give the loyalty label, a space,
        // 5 and a newline; both zero leave the text empty.
        if (itemSetting.loyaltyReward != 0)
        {
            descText.Append(Localization.Get("loyaltyReward") + " " + itemSetting.loyaltyReward + "\n");
        }
        if (itemSetting.skillPoinReward != 0)
        {
            descText.Append(Localization.Get("skillPointReward") + " " + itemSetting.skillPoinReward);
        }
        itemDesc.text = descText.ToString();
    }

    public void ShowSuccessEffectOn(GameObject obj)
    {
        GameObject fx_pet_levelup_catalogue = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));

        fx_pet_levelup_catalogue.transform.parent = obj.transform;
        fx_pet_levelup_catalogue.transform.localScale = new Vector3(1.7f, 1.7f, 1.1f);
        fx_pet_levelup_catalogue.transform.localPosition = Vector3.zero;

        Utility.ResetRenderOrder(fx_pet_levelup_catalogue, 300);

        SkeletonAnimation animation = fx_pet_levelup_catalogue.GetComponentInChildren<SkeletonAnimation>();
        if (animation != null)
        {
            animation.state.SetAnimation(0, "play", false);
            // Destruction after four seconds is scheduled only when the effect has a
            // SkeletonAnimation child to play.
            Destroy(fx_pet_levelup_catalogue, 4.0f);
        }
    }

    public void OnGiveClick()
    {
        if (itemQTY > 0)
        {
            GameObject popupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Companion/CompanionGiveMultiItemPopupPage") as GameObject, false);

            if (popupObj.GetComponent<CompanionGiveMultiItemPopup>() != null)
            {
                CompanionGiveMultiItemPopup popup = popupObj.GetComponent<CompanionGiveMultiItemPopup>();
                popup.SetUpItemData(itemSetting, companionId);

                // Assignment replaces any earlier close handler, and closing re-runs Setup so the
                // row shows the quantity left.
                popup.onCloseDelegate = () =>
                {
                    Setup(itemSetting, companionId);
                };
            }
        }
        else
        {
            ShowRedirectPopup();
        }
    }

    public void ShowRedirectPopup()
    {
        GameObject redirectPopupObj = null;
        // Without redirect data for this item, no popup opens.
        RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(RewardType.Item, itemSetting.id);
        if (redirectData != null)
        {
            redirectPopupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false) as GameObject;

            RedirectPopup popup = redirectPopupObj.GetComponent<RedirectPopup>();
            if (popup != null)
            {
                popup.onCloseDelegate = () =>
                {
                    redirectPopupObj = null;
                };

                Hashtable subscribeApiMessage = new Hashtable();
                subscribeApiMessage.Add("page_id", RestorePageId.None);

                popup.setupPopup(redirectData, subscribeApiMessage);
            }
        }
    }
}
