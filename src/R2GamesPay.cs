/*
 * Extends the base purchase flow with an external payment step handled by an SDK object. LetsGo
 * first asks the server to create a transaction, saves its id and product details in PlayerPrefs,
 * and hands payment to the SDK through Pay. It then waits until purchaseCallback or PurchaseError
 * clears waitR2Games. On error it reports a cancellation to the server; otherwise CollectItem asks
 * the server to deliver the item, retrying while the server answers retry. Restore replays
 * CollectItem for a transaction left in PlayerPrefs, and the runtime fields and out_trade_no are
 * state shared by all these steps.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class R2GamesPay : PayKit
{
    private static R2GamesPay _instance;

    /// <summary>
    /// Finds or creates a GameObject named after the class, keeps it across scene loads and
    /// attaches the component through AddMissingComponent, so repeated access returns the cached
    /// component.
    /// </summary>
    public static R2GamesPay Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = GameObject.Find("R2GamesPay") ?? new GameObject("R2GamesPay");
                DontDestroyOnLoad(go);
                _instance = go.AddMissingComponent<R2GamesPay>();
            }
            return _instance;
        }
    }
    // -------------------------runtime----------------------
    [Header("- RunTime -")]
    public bool isCalling;
    /// <summary>
    /// Set by PurchaseError and reset by Pay; LetsGo reads it after its wait to choose between
    /// cancel and collect.
    /// </summary>
    public bool hasError;
    /// <summary>
    /// LetsGo sets it before Pay and polls it each frame; only purchaseCallback and PurchaseError
    /// clear it, and the coroutine keeps waiting until one of them runs.
    /// </summary>
    public bool waitR2Games;

    // -------------------------R2GamesPay Callback data ----------------------
    [Header("- R2GamesPay Callback data -")]
    public string productId = string.Empty;
    /// <summary>
    /// Server transaction id for the current purchase, sent to the cancel and collect calls and
    /// saved under transaction_id.
    /// </summary>
    public string out_trade_no = string.Empty;
    public string errorMsg = string.Empty;

    public void SetTransactionId(string transactionId)
    {
        out_trade_no = transactionId;
    }

    public void EnableBlock()
    {
        if (NavBar.Instance != null)
        {
            NavBar.Instance.EnableBlocker();
        }
    }

    public void DisableBlock()
    {
        if (NavBar.Instance != null)
        {
            NavBar.Instance.DisableBlocker();
        }
    }

    /// <summary>
    /// Three phases: create the transaction on the server through the base flow, pay through the
    /// SDK, then cancel or collect depending on hasError.
    /// </summary>
    protected override IEnumerator LetsGo<T>(T item, Action<JSONNode> success, Action fail = null)
    {
        Utility.showLoadingIndicator(false,0.5f);
        
        EnableBlock();

        //setTransaction
        productId = item.productId;
        // Becomes true only when the create call succeeds for a cash item; any other outcome ends
        // the coroutine before anything is saved.
        bool createSuccess = false;
        // The base coroutine is awaited, and its own co = null and indicator hiding run before the
        // code below continues.
        yield return StartCoroutine(base.LetsGo<T>(item,
             (responseNode) =>
                 {
                     // Cash items only create a transaction here; non-cash items are complete with
                     // this reply, so success runs now and payment is skipped.
                     if (item.isPayCash)
                     {
                         SetTransactionId(responseNode["transaction_id"].Value);
                         createSuccess = true;
                     }
                     else
                     {
                         if (success != null)
                         {
                             success(responseNode);
                         }
                         Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseSuccess"),
                             string.Empty, null,NGUIText.Alignment.Center,0);
                     }
                 },
             () =>
             {
                 if (fail != null)
                 {
                     fail();
                 }
                 Utility.hideHalfLoadingIndicator();
             }
             ));

        // Also reached for non-cash items, whose success already ran, so the blocker is lifted and
        // nothing is saved.
        if (!createSuccess)
        {
            DisableBlock();
            yield break;
        }

        // Saving the id, type and setting id before payment lets Restore rebuild the item and
        // collect it if collection never finishes in this run.
        PlayerPrefs.SetString("transaction_id", out_trade_no);

        // PayPack maps to the package type and PaySubscribe to the subscribe type; every other
        // Payable keeps the gem type.
        int productType = (int) MallItemSetting.ProductType.MallGem;
        if (item is PayPack) {
            productType = (int) ProductSetting.ProductType.MallPackage;
        } else if (item is PaySubscribe) {
            productType = (int) MallItemSetting.ProductType.MallSubscribe;
        }   
        PlayerPrefs.SetInt("product_type", productType);
        PlayerPrefs.SetInt("product_setting_id", item.id);
        PlayerPrefs.Save();

        Utility.showLoadingIndicator(false, 0.5f);

        string userId = MainGameController.RunningGame.playerInfo.UserID;
        string serverId = MainGameController.RunningGame.playerInfo.ServerPrefix;
        bool isPackage = item is PayPack;
        string uidTime =  GameTime.Instance.ServerTime.ToString("MMddhhmmss");
        string orderUid = string.Format("{0}-{1}-{2}-{3}", userId, isPackage ? "1" : "0", item.id, uidTime);

        isCalling = true;
        waitR2Games = true;

        // Pay resets hasError, so an earlier error does not carry into this purchase.
        Pay(item.productId, serverId, userId, out_trade_no, item.adjustTrackToken, item.adjustPrice);

        // Polled once per frame until purchaseCallback or PurchaseError sets waitR2Games to false.
        while (waitR2Games)
        {
            yield return null;
        }

        Utility.showLoadingIndicator(false, 0.5f);

        if (hasError)
        {
            // The cancel request is not awaited: the cleanup after this block runs at once, and
            // fail and DisableBlock run later from either callback.
            Hashtable paras = new Hashtable();
            paras.Add("transaction_id", out_trade_no);
            paras.Add("reason", errorMsg);
            //报告付费失败 -> 取消交易
            APIRequest.APICall(APIPath.CancelTransaction, NetworkHandler.HTTP_METHOD_POST, paras, (JSONNode response) =>
                {
                    Utility.hideHalfLoadingIndicator();
                    if (fail != null)
                    {
                        fail();
                    }
                    DisableBlock();
                }, () =>
                {
                    Utility.hideHalfLoadingIndicator();
                    if (fail != null)
                    {
                        fail();
                    }
                    DisableBlock();
                });
        }
        else
        {
            //add event
            SytaLiaSDK.instance.UnlockAchievement(SytaLiaSDK.achievement_PayFirst);
            // Collection is awaited, so the saved keys below are removed only after it finishes.
            yield return StartCoroutine(CollectItem(item, true, success,fail));
        }

        // Runs on both the cancel and collect paths, clearing the transaction id and every saved
        // restore key.
        isCalling = false;
        co = null;
        out_trade_no = string.Empty;
        PlayerPrefs.DeleteKey("transaction_id");
        PlayerPrefs.DeleteKey("product_type");
        PlayerPrefs.DeleteKey("product_setting_id");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Asks the server to deliver the item for out_trade_no, which must be set before the call. A
    /// final reply adds item.price to the top-up event score and consumer record, then calls
    /// success and shows the optional popup.
    /// </summary>
    public IEnumerator CollectItem(Payable item, bool showPopup, Action<JSONNode> success, Action fail = null)
    {
        Utility.showLoadingIndicator(false,0.5f);

        Hashtable paras = new Hashtable();
        paras.Add("transaction_id", out_trade_no);
        paras.Add("purchase_type", "1");

        JSONNode node = null;
        bool wait = true;
        bool needRetry = true;
        // Trace: 3 becomes 2 on the first pass; after retry replies the next passes leave 1 and
        // then 0, so at most three requests are sent, two seconds apart.
        int maxRetry = 3;
        WaitForSeconds wlHalfSec = new WaitForSeconds(2);

        Dictionary<string, string> fbValues = new Dictionary<string, string>();
        fbValues.Add("af_currency", "USD");
        fbValues.Add("af_revenue", item.adjustPrice.ToString());
        fbValues.Add("af_quantity", "1");
        string afContentType = "1";

        if (item is PayPack) {
            afContentType = "2";
        } else if (item is PaySubscribe) {
            afContentType = "5";
        }    
        
        fbValues.Add("af_content_type", afContentType);
        fbValues.Add("af_content_id", String.Concat(afContentType, "-", item.id.ToString()));

        do
        {
            maxRetry--;

            wait = true;
            APIRequest apiObject = new APIRequest(
                APIPath.CollectTransaction, NetworkHandler.HTTP_METHOD_POST, paras);
            apiObject.dontShowDataOutOfSync = true;
            APIRequester.Instance.SendAPIRequestWithResponse(apiObject, (response) =>
            {
                needRetry = response["retry"] != null && response["retry"].Value.Equals("1");
                if (!needRetry)
                {
                    node = needRetry ? null : response;
                    wait = false;

                    WelfareEventData weventData = MainGameController.RunningGame.currentTopupEvent;
                    if (weventData.record != null)
                    {
                        if (weventData.record["current_score"] != null)
                        {
                            // Example: a current_score of "100" and a price of 8 gives "108",
                            // stored back as a string.
                            weventData.record["current_score"].Value = (weventData.record["current_score"].AsFloat + item.price).ToString();
                        }
                    }
                    MainGameController.UpdateSingleSingleConsumerEventRecord(item.price);

                    if (success != null)
                    {
                        success(response);
                    }
                    if (showPopup)
                    {
                        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseSuccess"), string.Empty, null,NGUIText.Alignment.Center,0);
                    }                   
                }
            }, (www, apiError) =>
            {
                // on failed
                node = null;
                // A request failure stops retrying by zeroing maxRetry and reports fail
                // immediately.
                wait = false;
                maxRetry = 0;
                if (fail != null)
                {
                    fail();
                }
            }, (modifyResponse) =>
            {
                // Ends the wait without touching needRetry, which keeps its previous value; fail
                // is called only once the attempt budget is spent.
                wait = false;
                if (maxRetry <= 0)
                {
                    if (fail != null)
                    {
                        fail();
                    }
                }
            }, 10);

            while (wait)
            {
                yield return null;
            }

            if (needRetry)
            {
                yield return wlHalfSec;
            }
        } while (needRetry && maxRetry > 0);

        Utility.hideHalfLoadingIndicator();
        yield return new WaitForEndOfFrame();
        DisableBlock();
    }

    /// <summary>
    /// Marks a call in progress, clears hasError and forwards the purchase to the SDK; the result
    /// arrives later through purchaseCallback or PurchaseError.
    /// </summary>
    public void Pay(string productId, string serverId, string uid, string mobileTrans, string adjustTrackToken, double price)
    {
        isCalling = true;
        hasError = false;
        SytaLiaSDK.instance.IabPayExternalTrack(productId, serverId, uid, mobileTrans, adjustTrackToken, price);
    }

    public void purchaseCallback(string resultInfo)
    {
        // Only the first comma-separated field is used, as the product id; a string with no comma
        // yields the whole string.
        string[] resultList = resultInfo.Split(',');
        productId = resultList[0];
        waitR2Games = false;
    }

    public void PurchaseError(string Param)
    {
        // Stores the error text for the cancel request and marks the failure that LetsGo checks
        // when its wait ends.
        errorMsg = Param;
        waitR2Games = false;
        hasError = true;
    }

    protected override void SetParams<T>(Hashtable paras, T item)
    {
        base.SetParams(paras, item);        
        // Reads the field that LetsGo sets from the item just before calling the base flow, so the
        // create request carries the current product id.
        paras.Add("product_id", productId);
    }

    /// <summary>
    /// Base Restore fills restoreItem from the saved keys, or calls restoreCallBack directly when
    /// no transaction id is saved. With no item built, the keys are cleared; otherwise the saved
    /// transaction is collected without a popup, and both outcomes clear the keys and call
    /// restoreCallBack.
    /// </summary>
    public override void Restore(Action restoreCallBack, Action restoreFinish = null)
    {
        base.Restore(restoreCallBack, restoreFinish);
        Action callBack = () =>
        {
            out_trade_no = string.Empty;
            PlayerPrefs.DeleteKey("transaction_id");
            PlayerPrefs.DeleteKey("product_type");
            PlayerPrefs.DeleteKey("product_setting_id");
            PlayerPrefs.Save();
            restoreCallBack();
        };
        if (restoreItem == null)
        {
            callBack();
        }
        else
        {
            out_trade_no = PlayerPrefs.GetString("transaction_id");
            StartCoroutine(CollectItem(restoreItem, false,
                (responseNode) => { callBack(); },
                () => { callBack(); }));
        }
    }
}
