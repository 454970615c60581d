/*
 * Runs a server-side purchase request for a Payable item as a Unity coroutine, and rebuilds a
 * pending purchase from PlayerPrefs so it can be restored. PayForIt is the entry point and refuses
 * to start while the co field holds a running coroutine. LetsGo then builds the request with
 * SetParams, posts it to the item's API path, waits for the callback, and reports through the
 * success or fail delegates before clearing co. Restore reads the saved product type and setting
 * id, and SetRestoreItem turns them into a concrete Payable from the server settings tables.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;

public abstract class PayKit : MonoBehaviour
{
    public enum Payment
    {
        Cancel = 0,
        GooglePlay = 1,
        AppleAppStore = 2,
        OneStore = 3,
    }

    public static PayKit Instance
    {
        // Static properties cannot be overridden, so code calling PayKit.Instance or GetInstance
        // gets this accessor's result even when a derived class declares its own static Instance.
        get { return NutakuPayKit.Instance; }
    }

    public static PayKit GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// Starts a purchase only when an instance exists and co is null, so a second call while a
    /// purchase is running is dropped, not queued. showPopup is stored on the instance because
    /// LetsGo reads the field, not a parameter, and the item's transaction string is reset before
    /// each attempt.
    /// </summary>
    public static void PayForIt<T>(T item, Action<JSONNode> success, Action fail = null, bool showPopup = true) where T : Payable
    {
        PayKit instance = Instance;
        if (instance != null && instance.co == null)
        {
            instance.showPopup = showPopup;
            item.transaction = string.Empty;
            // co must be assigned here, because LetsGo sets it back to null when it finishes,
            // which reopens the gate for the next purchase.
            instance.co = instance.StartCoroutine(instance.LetsGo(item, success, fail));
        }
    }

    /// <summary>
    /// Handle of the purchase coroutine in progress; a non-null value acts as the busy flag checked
    /// by PayForIt.
    /// </summary>
    protected Coroutine co;

    /// <summary>
    /// Sends the purchase request and turns the server's answer into either success(node) or
    /// fail().
    /// </summary>
    protected virtual IEnumerator LetsGo<T>(T item, Action<JSONNode> success, Action fail = null) where T : Payable
    {
        yield return new WaitForSeconds(1);

        bool needRetry = true;
        // Attempt budget: each pass decrements it before sending, and the error callback forces it
        // to zero. Starting at 1, the first pass leaves 0, so the loop ends after one request; a
        // retry reply leaves node null and takes the fail path.
        int maxRetry = 1;
        WaitForSeconds wlHalfSec = new WaitForSeconds(2);
        JSONNode node = null;
        bool wait = true;
        Hashtable hashtable = new Hashtable();
        // Parameters are built once and reused for every attempt; derived classes add fields by
        // overriding SetParams.
        SetParams(hashtable, item);
        do
        {
            maxRetry--;

            wait = true;
            APIRequest.APICall(item.API, NetworkHandler.HTTP_METHOD_POST, hashtable, (JSONNode response) =>
            {
                // A reply with retry equal to "1" is not final, so node is cleared and cannot
                // count as success.
                needRetry = response["retry"] != null && response["retry"].Value.Equals("1");
                node = needRetry ? null : response;
                wait = false;
            }, () =>
            {
                // A transport failure ends the loop at once by zeroing maxRetry, and the null node
                // sends control to the fail path.
                node = null;
                wait = false;
                maxRetry = 0;
            });
            // APICall reports through callbacks, so the coroutine polls once per frame until
            // either callback clears wait.
            while (wait)
            {
                yield return null;
            }

            if (needRetry)
            {
                yield return wlHalfSec;
            }
        } while (needRetry && maxRetry > 0);

        // Success is decided only by a non-null node; when showPopup is set, the alert appears
        // before success is invoked.
        if (node != null)
        {
            if (showPopup)
            {
                Utility.ShowAlertMessageBox( Localization.Get("notice"), Localization.Get("purchaseSuccess"), String.Empty, null,NGUIText.Alignment.Center,0 );
            }

            if (success != null)
            {
                success(node);
            }
        }
        else if (fail != null)
        {
            fail();
        }

        // Runs on both success and failure, so a new PayForIt call is accepted as soon as this
        // coroutine ends.
        co = null;

        Utility.hideHalfLoadingIndicator();

        yield break;
    }

    /// <summary>
    /// The base request body holds only the item id and amount; with the default amount this sends
    /// 1.
    /// </summary>
    protected virtual void SetParams<T>(Hashtable paras, T item) where T : Payable
    {
        paras["id"] = item.id;
        paras["amount"] = item.amount;
    }

    /// <summary>
    /// Set by SetRestoreItem, and left at its previous value when that lookup finds nothing.
    /// </summary>
    public Payable restoreItem = null;
    public bool showPopup = true;

    /// <summary>
    /// Restores only when a transaction_id key is saved; GetInt then reads type and setting id and
    /// returns 0 for a missing key. Without the key, failCallback runs at once and must not be
    /// null.
    /// </summary>
    public virtual void Restore(Action failCallback, Action restoreFinish)
    {
        if (PlayerPrefs.HasKey("transaction_id"))
        {
            var productType = PlayerPrefs.GetInt("product_type");
            var settingID = PlayerPrefs.GetInt("product_setting_id");
            SetRestoreItem(productType, settingID);
        }
        else
        {
            failCallback.Invoke();
        }
    }

    /// <summary>
    /// Maps a saved product type to the matching settings dictionary and builds a Payable with
    /// isPayCash set, copying id, price, product id and tracking fields. The ContainsKey check
    /// avoids the exception an indexer throws for a missing id; an unknown type or absent id leaves
    /// restoreItem unchanged.
    /// </summary>
    public void SetRestoreItem(int itemType, int settingID)
    {
        switch (itemType)
        {
            case (int)MallItemSetting.ProductType.MallGem:
                MallItemSetting miSet = ServerSettingManager.Instance.dict_MallItemSetting.ContainsKey(settingID) ? ServerSettingManager.Instance.dict_MallItemSetting[settingID] : null;
                if (miSet != null)
                {
                    restoreItem = new PayGems {id = miSet.id, price = miSet.price, gems = miSet.gems, productId = miSet.productId, adjustTrackToken = miSet.adjustToken, adjustPrice = miSet.adjustPrice, isPayCash = true, currencyType = miSet.currencyType};
                }
                break;
            // Uses the ProductSetting constant, the same one the purchase flow writes for
            // packages, so saved and restored values agree.
            case (int)ProductSetting.ProductType.MallPackage:
                MallPackageSetting mpSet = ServerSettingManager.Instance.dict_MallPackageSetting.ContainsKey(settingID) ? ServerSettingManager.Instance.dict_MallPackageSetting[settingID] : null;
                if (mpSet != null)
                {
                    restoreItem = new PayPack {id = mpSet.id, name = mpSet.name, price = mpSet.price, productId = mpSet.productId, adjustTrackToken = mpSet.adjustToken, adjustPrice = mpSet.adjustPrice, iconPath = mpSet.iconUrl, isPayCash = true, currencyType = mpSet.currencyType};
                }
                break;
            case (int)MallItemSetting.ProductType.MallSubscribe: 
                MallSubscribeSetting mssSet = ServerSettingManager.Instance.dict_MallSubscribeSetting.ContainsKey(settingID) ? ServerSettingManager.Instance.dict_MallSubscribeSetting[settingID] : null;
                if (mssSet != null)
                {
                    restoreItem = new PaySubscribe {id = mssSet.id, name = mssSet.name, price = mssSet.price, productId = mssSet.productId, adjustTrackToken = mssSet.adjustToken, adjustPrice = mssSet.adjustPrice, isPayCash = true, currencyType = mssSet.currencyType};
                }
                break;
            case (int)MallItemSetting.ProductType.MallPeriodPackage:
                MallPeriodPackageSetting mppSet = ServerSettingManager.Instance.dict_MallPeriodPackageSetting.ContainsKey(settingID) ? ServerSettingManager.Instance.dict_MallPeriodPackageSetting[settingID] : null;
                if (mppSet != null)
                {
                    restoreItem = new PayPeriodPack {id = mppSet.id, name = mppSet.name, price = mppSet.price, productId = mppSet.productId, adjustTrackToken = mppSet.adjustToken, adjustPrice = mppSet.adjustPrice,iconPath = mppSet.iconUrl, isPayCash = true, currencyType = mppSet.currencyType};
                }
                break;
        }
    }

    /// <summary>
    /// Yields once and finishes without doing anything; derived classes supply real collection.
    /// </summary>
    public virtual IEnumerator CollectTransaction(string transactionId, Action restoreFinish = null, bool showSuccessAlert = true)
    {
        yield return 0;
        yield break;
    }
}

/// <summary>
/// API selects the server endpoint LetsGo posts to, so each subclass decides which purchase route
/// is used.
/// </summary>
[System.Serializable]
public abstract class Payable
{
    public int id;
    public string productId = string.Empty;
    public double adjustPrice;
    public string adjustTrackToken = string.Empty;
    public string name = string.Empty;
    public string desc = string.Empty;
    public string iconPath = string.Empty;
    /// <summary>
    /// A price of 8 applies whenever a caller does not set one; restored items overwrite it from
    /// settings.
    /// </summary>
    public float price = 8f;
    public int amount = 1;
    /// <summary>
    /// Reset to empty by PayForIt at the start of every purchase.
    /// </summary>
    public string transaction = string.Empty;
    public int currencyType;

    /// <summary>
    /// When true, the derived flow treats the server reply as a created transaction to pay for;
    /// when false, the reply is the finished purchase.
    /// </summary>
    public bool isPayCash;

    public abstract string API { get; }
}

[System.Serializable]
public class PayPack : Payable
{
    public override string API
    {
        get { return APIPath.PurchasePackage; }
    }
}
[System.Serializable]
public class PayPeriodPack : Payable
{
    public override string API
    {
        get { return APIPath.PurchasePeriodPackage; }
    }
}
[System.Serializable]
public class PaySubscribe : Payable
{
    public override string API
    {
        get { return APIPath.PurchaseSubscribe; }
    }
}
