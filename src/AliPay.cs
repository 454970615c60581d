/*
 * Starts a payment through an Android Java bridge and, once the native side reports back,
 * continues with the base PayKit purchase flow. LetsGo calls Pay, then waits frame by frame on
 * waitAli until purchaseCallback or PurchaseError clears it. hasError then decides between the
 * fail callback and the base flow. The out_trade_no captured by purchaseCallback is what SetParams
 * adds to the request parameters, so the callback has to arrive before the base flow builds them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJSON;
using WebSocketSharp;

public class AliPay : PayKit {

    private static AliPay _instance;
    [Header("- RunTime -")]
    public bool isCalling = false;
    public bool hasError = false;

    [Header("- Ali Callback data -")]
    public string trade_no = string.Empty;
    public string out_trade_no = string.Empty;
    public string error = string.Empty;

    public bool waitAli = false;

    public static AliPay Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = GameObject.Find("AliPay") ?? new GameObject("AliPay");
                DontDestroyOnLoad(go);
                _instance = go.AddMissingComponent<AliPay>();
            }
            return _instance;
        }
    }

    protected override IEnumerator LetsGo<T>(T item, Action<JSONNode> success, Action fail = null)
    {
        string uid = MainGameController.RunningGame.playerInfo.UserID;
        bool isPack = (item is PayPack);
        // Server time as month, day, hour, minute and second, e.g. "0315091230"; the same string
        // is passed to Pay.
        string time = GameTime.Instance.ServerTime.ToString("MMddhhmmss");
        string orderKey = string.Format("{0}-{1}-{2}-{3}", uid, (isPack == false) ? "0" : "1", item.id, time);
        isCalling = true;
        waitAli = true;

        Pay(uid, isPack, item.id, item.name, item.name, item.price,time);

        while (waitAli) 
        {
            yield return null;
        }

        if (hasError)
        {
            //call fail callback
            if (fail != null)
                fail();
        }
        else
        {
            yield return StartCoroutine(base.LetsGo<T>(item, success, fail));
        }

        isCalling = false;
        co = null;
        
        Utility.hideHalfLoadingIndicator();

        yield break;
    }

    public void Pay(string uid, bool isPack, int packId, string name, string desc, float price, string time)
    {
        isCalling = true;
        hasError = false;
        error = string.Empty;
        AndroidJavaClass cls = new AndroidJavaClass("megami.symenia.com.alipaybridge.AliPayActivity");
        // The pack flag is sent as "0" or "1" and the price with one decimal, e.g. 30 becomes
        // "30.0".
        cls.CallStatic("PayCall", uid, (isPack == false) ? ("0") : ("1"), packId.ToString(), name, desc, price.ToString("0.0"),time);
    }

    public void purchaseCallback(string resultInfo)
    {
        // resultInfo is parsed as a URL query string, so "out_trade_no=A1&x=y" stores "A1"; the
        // other fields are ignored.
        System.Collections.Specialized.NameValueCollection returnInfo = WebSocketSharp.Net.HttpUtility.ParseQueryString(resultInfo);
        out_trade_no = returnInfo["out_trade_no"];

        waitAli = false;
    }

    public void PurchaseError(string Param)
    {
        waitAli = false;

        hasError = true;
    }

    protected override void SetParams<T>(Hashtable paras, T item)
    {
        base.SetParams<T>(paras, item);
        // Double quotes are stripped, so a value of "A1" wrapped in quotes is sent as A1.
        paras["transaction_id_out"] = out_trade_no.Replace("\"",string.Empty);
    }
}
