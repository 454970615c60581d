/*
 * Sells items through the Nutaku SDK on top of the PayKit base flow and settles the resulting
 * server transactions. LetsGo turns on the NavBar blocker and runs the base flow. For a cash item,
 * the server's transaction id and product info are saved to PlayerPrefs, a Nutaku payment is
 * posted and its payment view opened, and a successful view leads to CollectTransaction, which
 * confirms with the server before success runs. Restore reuses the saved keys to collect an
 * unfinished transaction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Nutaku.Unity;
using SimpleJSON;
using UniRx;
using WebSocketSharp;

public class NutakuPayKit : PayKit
{
    private static NutakuPayKit _instance;
    /// <summary>
    /// Lazily creates a persistent GameObject holding the kit on first access; unlike AliPay it
    /// never looks for an existing object by name.
    /// </summary>
    public static NutakuPayKit Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("NutakuPayKit");
                DontDestroyOnLoad(go);
                _instance = go.AddMissingComponent<NutakuPayKit>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Both blocker helpers do nothing when no NavBar instance exists, so any callback can call
    /// them without a check.
    /// </summary>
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
    /// Asks the server to collect a transaction, polling each callback's result frame by frame. Up
    /// to three requests are sent, two seconds apart, as long as the server answers retry = 1. For
    /// example, retry, retry, then a plain answer succeeds on the third try, while three retry
    /// answers end the loop with no restoreFinish call and no alert.
    /// </summary>
    public override IEnumerator CollectTransaction(string transactionId, System.Action restoreFinish = null, bool showSuccessAlert = true)
    {
        Utility.showLoadingIndicator(false, 0.5f);

        Hashtable paras = new Hashtable();
        paras.Add("transaction_id", transactionId);
        paras.Add("purchase_type", "nutaku");

        bool wait = true;
        bool needRetry = true;
        int maxRetry = 3;
        WaitForSeconds retryDelay = new WaitForSeconds(2);

        SimpleJSON.JSONNode node = null;

        while (needRetry && maxRetry > 0)
        {
            maxRetry--;

            wait = true;
            APIRequest request = new APIRequest(APIPath.CollectTransaction, NetworkHandler.HTTP_METHOD_POST, paras);
            request.dontShowDataOutOfSync = true;
            APIRequester.Instance.SendAPIRequestWithResponse(request,
                (JSONNode response) =>
                {
                    //retry only when the server answers retry = 1
                    needRetry = (response["retry"] != null && response["retry"].Value.Equals("1"));

                    if (!needRetry)
                    {
                        //only parse none retry response
                        node = needRetry ? null : response;

                        wait = false;

                        // restoreFinish and the success alert fire only on the non-retry answer,
                        // which also ends the loop, so at most once per call.
                        if (restoreFinish != null)
                            restoreFinish();

                        if (showSuccessAlert)
                            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseSuccess"));
                    }

                    // Energy data is refreshed from any successful response that carries it, retry
                    // answers included.
                    if (response["whatsex_energy"] != null)
                        WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(response["whatsex_energy"]);
                },
                (WWW www, APIError apiError) =>
                {
                    // On an API error maxRetry is forced to zero, so the loop exits even though
                    // needRetry is still true; the two-second retry delay is still waited once
                    // before that exit.
                    node = null;
                    wait = false;
                    //won't retry when API failed
                    maxRetry = 0;
                }, (JSONNode modifyResponse) =>
                {
                    // The third callback only releases the wait. needRetry keeps its earlier
                    // value, which is true on the first attempt, so the loop pauses and sends
                    // again while attempts remain.
                    wait = false;
                });

            while (wait)
            {
                yield return null;
            }

            if (needRetry)
            {
                yield return retryDelay;
            }
        }

        Utility.hideHalfLoadingIndicator();

        yield return new WaitForEndOfFrame();

        DisableBlock();
    }

    /// <summary>
    /// Blocks navigation and runs the base purchase flow with its own success and failure handlers.
    /// For cash items the success handler returns right after subscribing to the asynchronous
    /// Nutaku chain, so the base coroutine can end while the payment view is still open. That is
    /// why the blocker is released at the end only for non-cash items, and otherwise by the chain's
    /// handlers.
    /// </summary>
    protected override IEnumerator LetsGo<T>(T item, Action<JSONNode> success, Action fail = null)
    {
        EnableBlock();

        Utility.showLoadingIndicator(false, 0.5f);

        yield return StartCoroutine(base.LetsGo<T>(item, (createResponse) =>
       {
           // Cash items go through the Nutaku payment view; the else branch below handles items
           // paid without cash.
           if (item.isPayCash)
           {
               string transactionId = createResponse["transaction_id"].Value;
               //save transaction info for restore information
               PlayerPrefs.SetString("transaction_id", transactionId);

               // Product type saved for restore: 2 for PayPack, 5 for PaySubscribe, 6 for
               // PayPeriodPack, and 1 for anything else such as PayGems.
               int productType = 1;

               if (item is PayPack)
                   productType = 2;
               else if (item is PaySubscribe)
                   productType = 5;
               else if (item is PayPeriodPack)
                   productType = 6;

               PlayerPrefs.SetInt("product_type", productType);
               PlayerPrefs.SetInt("product_setting_id", item.id);
               PlayerPrefs.Save();

               var localCreditItem = new Nutaku.Unity.Payment();
               localCreditItem.callbackUrl = APIPath.API_SUBSERVER_DOMAIN + "api/iap/nutaku_purchase";
               localCreditItem.finishPageUrl = "https://www.nutaku.net/";
               localCreditItem.message = string.Empty;

               var treasure = new Nutaku.Unity.PaymentItem();
               treasure.itemId = transactionId;
               treasure.itemName = item.name;
               // The float price is cast to int for the unit price, e.g. 120.0 becomes 120.
               treasure.unitPrice = (int)item.price;
               treasure.quantity = 1;
               // An icon path that is empty or the literal text "null" leaves imageUrl unset.
               // Otherwise one leading slash is dropped before joining it to the download URL, so
               // "/icons/a.png" and "icons/a.png" give the same address.
               if (!string.IsNullOrEmpty(item.iconPath) && item.iconPath != "null")
               {
                   if (item.iconPath.StartsWith("/"))
                   {
                       treasure.imageUrl = AssetsDownloader.dlUrl + item.iconPath.Remove(0, 1);
                   }
                   else
                   {
                       treasure.imageUrl = AssetsDownloader.dlUrl + item.iconPath;
                   }
               }
               treasure.description = item.name;

               localCreditItem.paymentItems.Add(treasure);

               Debug.Log("callbackUrl:" + localCreditItem.callbackUrl);
               Debug.Log("appID:" + localCreditItem.appId);
               Debug.Log("imageUrl:" + treasure.imageUrl);
               Debug.Log("paymentId:" + localCreditItem.paymentId);
               Debug.Log("transactionId:" + transactionId);

               Utility.showLoadingIndicator(false, 0.5f);

               // The payment is posted to the Nutaku REST API; its result is read only inside the
               // chain below, after a one-second timer, on the main thread.
               RestApiResult<Nutaku.Unity.Payment> paymentResult = RestApiHelper.Request.PostPayment(localCreditItem);

               Observable.Timer(TimeSpan.FromSeconds(1))
                   .ObserveOnMainThread()
                   .Select(t =>
                   {
                       Nutaku.Unity.Payment payResult = paymentResult.GetFirstEntry();

                       Debug.Log("verify payment success");

                       Debug.Log("PaymentId:" + payResult.paymentId);
                       Debug.Log("Status:" + payResult.status);
                       Debug.Log("OrderTime:" + payResult.orderedTime);

                       return payResult;
                   })
                   .SelectMany(payResult =>
                   {
                       // The Subject turns OpenPaymentView's callback into an observable that
                       // emits the one WebViewEvent and completes, so SelectMany passes the view's
                       // outcome down the chain.
                       var request = new Subject<WebViewEvent>();
                       SdkPlugin.OpenPaymentView(payResult, wve =>
                       {
                           request.OnNext(wve);
                           request.OnCompleted();
                       });
                       return request.AsObservable();
                   })
                .DoOnError((Exception error) =>
                {
                    // Any error in the chain, such as reading the payment result or opening the
                    // view, makes the server cancel the transaction. fail and the blocker release
                    // then run whether the cancel call succeeds or fails, and CatchIgnore below
                    // ends the sequence without reaching the switch.
                    Debug.Log("payment fail : " + error);

                    Hashtable paras = new Hashtable();
                    paras.Add("transaction_id", transactionId);

                    APIRequest.APICall(APIPath.CancelTransaction, NetworkHandler.HTTP_METHOD_POST, paras, (JSONNode response) =>
                    {
                        Utility.hideHalfLoadingIndicator();

                        if (fail != null)
                            fail();

                        DisableBlock();
                    }, () =>
                        {
                            Utility.hideHalfLoadingIndicator();

                            if (fail != null)
                                fail();

                            DisableBlock();
                        });
                })
                .CatchIgnore()
                .Subscribe(payResult =>
                {
                    Debug.Log("payment view response");
                    switch (payResult.kind)
                    {
                        case WebViewEventKind.Succeeded:
                            Debug.Log("Payment success");

                            // The reward list is built only for the PurchaseFinish report. Gems
                            // come from the mall item setting, and packs, period packs and
                            // subscriptions from their own settings. An id missing from its
                            // dictionary leaves a gem reward with its default value, or an empty
                            // list for the other types.
                            List<RewardData> rewardList = new List<RewardData>();
                            if (item is PayGems)
                            {
                                RewardData rewardItem = new RewardData();
                                rewardItem.RewardType = RewardType.Gem;
                                if(ServerSettingManager.Instance.dict_MallItemSetting.ContainsKey(item.id))
                                    rewardItem.Value = ServerSettingManager.Instance.dict_MallItemSetting[item.id].gems;
                                rewardList.Add(rewardItem);
                            }
                            else if (item is PayPack)
                            {
                                if(ServerSettingManager.Instance.dict_MallPackageSetting.ContainsKey(item.id))
                                    rewardList = ServerSettingManager.Instance.dict_MallPackageSetting[item.id].rewards;
                            }
                            else if (item is PayPeriodPack)
                            {
                                if(ServerSettingManager.Instance.dict_MallPeriodPackageSetting.ContainsKey(item.id))
                                    rewardList = ServerSettingManager.Instance.dict_MallPeriodPackageSetting[item.id].rewards;
                            }
                            else if (item is PaySubscribe)
                            {
                                if(ServerSettingManager.Instance.dict_MallSubscribeSetting.ContainsKey(item.id))
                                    rewardList = ServerSettingManager.Instance.dict_MallSubscribeSetting[item.id].bonusReward;
                            }

                            UserActivityStream.Instance.PurchaseFinish(MainGameController.RunningGame.playerInfo.progressionLevel, item.name, item.productId, item.price, "completed", rewardList);

                            // CollectTransaction is run through ToObservable rather than
                            // StartCoroutine. success gets the original create response only after
                            // collection completes, and an exception thrown by success is logged
                            // instead of escaping the subscription.
                            CollectTransaction(transactionId, null, true).ToObservable()
                                .DoOnCompleted(() =>
                                {
                                    try
                                    {

                                        if (success != null)
                                            success(createResponse);

                                    }
                                    catch (Exception  ex)
                                    {
                                        Debug.LogError(ex);
                                    }
                                })
                                .Subscribe();

                            break;
                        // A failed view calls fail and reports a failed purchase; a cancelled one
                        // below calls fail without a report.
                        case WebViewEventKind.Failed:

                            if (fail != null)
                                fail();

                            Debug.Log("Payment Failed");

                            UserActivityStream.Instance.PurchaseFinish(MainGameController.RunningGame.playerInfo.progressionLevel, item.name, item.productId, item.price, "failed");
                            break;
                        case WebViewEventKind.Cancelled:
                            Debug.Log("Payment Cancel");
                            //call fail callback when player cancel payment
                            if (fail != null)
                                fail();

                            break;
                    }

                    DisableBlock();
                    Utility.hideHalfLoadingIndicator();

                    // After any view outcome, the saved transaction is removed from PlayerPrefs,
                    // so Restore no longer finds it.
                    PlayerPrefs.DeleteKey("transaction_id");
                    PlayerPrefs.DeleteKey("product_type");
                    PlayerPrefs.DeleteKey("product_setting_id");
                    PlayerPrefs.Save();

                }, ex =>
                {
                    if (ex is Nutaku.Unity.HttpException)
                    {
                        var error = ex as Nutaku.Unity.HttpException;
                        PopupAlert.ShowAlertMessage(Localization.Get("Purchase Fail"), 2f, "ff0000");
                    }

                    DisableBlock();
                    Utility.hideHalfLoadingIndicator();

                    //call fail callback when send payment request to Nutaku server failed
                    if (fail != null)
                        fail();
                });
            }
            else
            {
                // Non-cash items succeed straight from the base response; whether the alert
                // appears depends on the base showPopup field.
                if (success != null)
                    success(createResponse);

                if (showPopup)
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseSuccess"));

                Utility.hideHalfLoadingIndicator();
            }
       }, () =>
       {
           //call fail callback
           if (fail != null)
               fail();
           // Base-flow failure: fail runs, then the blocker and loading indicator are released.
           DisableBlock();
           Utility.hideHalfLoadingIndicator();
       }));

        if (!item.isPayCash)
            DisableBlock();
    }

    /// <summary>
    /// Restores an interrupted cash purchase from the keys saved in LetsGo, after base.Restore.
    /// With restoreItem null, the keys are cleared and restoreCallBack runs at once. Otherwise the
    /// saved transaction id is read as the coroutine argument before the keys are deleted,
    /// CollectTransaction receives restoreFinish, and restoreCallBack is not called in that branch.
    /// </summary>
    public override void Restore(System.Action restoreCallBack, Action restoreFinish)
    {
        base.Restore(restoreCallBack, restoreFinish);

        Action callback = () =>
        {
            PlayerPrefs.DeleteKey("transaction_id");
            PlayerPrefs.DeleteKey("product_type");
            PlayerPrefs.DeleteKey("product_setting_id");
            PlayerPrefs.Save();

            restoreCallBack();
        };

        if (restoreItem == null)
        {
            callback();
        }
        else
        {
			StartCoroutine(CollectTransaction(PlayerPrefs.GetString("transaction_id"), restoreFinish));

            PlayerPrefs.DeleteKey("transaction_id");
            PlayerPrefs.DeleteKey("product_type");
            PlayerPrefs.DeleteKey("product_setting_id");
            PlayerPrefs.Save();
        }
    }
}
