/*
 * Keeps a lazily created singleton dictionary of purchasable items keyed by string and sends
 * purchase requests to the server. UpdataItemDic fills the dictionary from a JSON object whose
 * entries each carry an "item" and a "purchase_cost" array. FindPurchaseItem reads from that
 * dictionary. BuyPurchaseItem is a coroutine: it stores the close callback in a static field,
 * posts a target node and a one-entry cost array, and then yields every frame until either
 * response handler marks the request done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class PurchaseItemManager {

    private static PurchaseItemManager _instance;
    public static PurchaseItemManager Instance{
        get{
            if (_instance == null){
                _instance = new PurchaseItemManager();
            }
            return _instance;
        }
    }


    public delegate void OnCloseDelegate ();
    /// <summary>
    /// Static, so a second BuyPurchaseItem call replaces the callback of one that is still waiting
    /// for its response.
    /// </summary>
    public static OnCloseDelegate onCloseDelegate;


    public Dictionary<string, PurchaseItem> purchaseItemDic = new Dictionary<string, PurchaseItem>();
    
    public static PurchaseItem FindPurchaseItem(string target)
    {
        // Unknown keys give null rather than an exception.
        return Instance.purchaseItemDic.ContainsKey (target) ? Instance.purchaseItemDic [target] : null;
    }

    public static void UpdataItemDic(JSONNode node)
    {
        if (node == null)
            return;
        
        // Keys already present are overwritten and new ones are added; keys missing from this node
        // stay in the dictionary unchanged.
        foreach (KeyValuePair<string, JSONNode> pair in node.JSONDict)
        {
            if (Instance.purchaseItemDic.ContainsKey (pair.Key))
            {
                Instance.purchaseItemDic [pair.Key] = new PurchaseItem(new RewardData(pair.Value["item"]), pair.Value["purchase_cost"]);
            }
            else
            {
                Instance.purchaseItemDic.Add(pair.Key, new PurchaseItem(new RewardData(pair.Value["item"]), pair.Value["purchase_cost"]));
            }
        }
    }
                                
    /// <summary>
    /// amount scales both sides. For example, amount 3 with a target value of 10 and a cost value
    /// of 50 sends 30 and 150.
    /// </summary>
    public static IEnumerator BuyPurchaseItem(int amount, RewardData target, RewardData cost, OnCloseDelegate closeDelegate = null)
    {
        PurchaseItemManager.onCloseDelegate = closeDelegate;
        Utility.showLoadingIndicator (false, 0.5f);

        Hashtable tmpData = new Hashtable ();
        
        JSONNode requestTargetNode = JSON.Parse ("{}");
        requestTargetNode ["asset_id"] = target.AssetId;
        requestTargetNode ["asset_type"].AsInt = (int)target.RewardType;
        requestTargetNode ["value"].AsInt = target.Value * amount;
        tmpData.Add ("target", requestTargetNode);
        
        JSONArray responseCostArray = new JSONArray ();
        JSONNode requestCostNode = JSON.Parse ("{}");
        requestCostNode ["asset_id"] = cost.AssetId;
        requestCostNode ["asset_type"].AsInt = (int)cost.RewardType;
        requestCostNode ["value"].AsInt = cost.Value * amount;
        // The cost is sent as an array holding just this one entry.
        responseCostArray.Add (requestCostNode);
        tmpData.Add ("cost", responseCostArray);
        
        var r = new APIRequest (APIPath.BuyPurchaseItem, NetworkHandler.HTTP_METHOD_POST, tmpData);
        // The request itself shows no error; the failure handler only ends the wait and hides the
        // indicator, without calling the close callback.
        r.dontShowError = true;
       
        bool done = false;
        APIRequester.Instance.SendAPIRequestWithResponse(r, (responseJSONNode) => 
        {      
            done = true;
            if (PurchaseItemManager.onCloseDelegate != null)
                PurchaseItemManager.onCloseDelegate();
            Utility.hideHalfLoadingIndicator();
        }, delegate(WWW www, APIError apiError)
        {
            done = true;
            Utility.hideHalfLoadingIndicator();
        });
        
        // The caller's coroutine finishes only after one of the two handlers above has set done.
        while(!done)
            yield return new WaitForEndOfFrame();
    }
}



public class PurchaseItem
{
    public RewardData purchaseItem;
    public RewardData purchaseItemCost;

    /// <summary>
    /// cost is read as an array and each element overwrites purchaseItemCost, so only the last
    /// entry is kept; an empty array leaves it null.
    /// </summary>
    public PurchaseItem(RewardData item, JSONNode cost)
    {
        purchaseItem = item;
        foreach (JSONNode costItem in cost.AsArray)
        {
            purchaseItemCost = new RewardData (costItem);
        }	
    }
}
