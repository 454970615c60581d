/*
 * Fetches the player's teammate list from the server and keeps it both as the raw JSON array and
 * as parsed TeamateData objects. RequestList starts the CallApi coroutine unless one is already
 * running. CallApi sends a GET request through APIRequester and then waits one frame at a time
 * until either callback clears its wait flag. The Share instance is created lazily under the
 * APIRequester object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class APIBattleFriends : MonoBehaviour {
    public static APIBattleFriends _Ptr;
    public static APIBattleFriends Share
    {
        get
        {
            if (_Ptr == null)
            { 
                GameObject go = new GameObject("api_battlefriends");
                go.transform.parent = APIRequester.Instance.transform;
                // The instance is created on first access and parented under APIRequester's
                // object, so later accesses reuse it.
                _Ptr = (APIBattleFriends)go.AddComponent<APIBattleFriends>();
            }
            return _Ptr;
        }
    }

    public JSONArray friendList;
    public List<TeamateData> friendHelperList = new List<TeamateData>();

    public bool isCalling = false;
    public bool loadInBackground = true;

    public void RequestList()
    {
        // isCalling is only set inside CallApi, so a request made while one is pending is dropped
        // rather than queued.
        if (!isCalling) {
            StartCoroutine(CallApi());
        }
    }

    public IEnumerator CallApi()
    {
        // The loading indicator is shown and hidden only when the call is not marked as a
        // background load.
        if (!loadInBackground) {
            Utility.showLoadingIndicator(false, 0.5f);
        }
        isCalling = true;
        var wait = true;

        Hashtable param = new Hashtable();
        APIRequest request = new APIRequest(APIPath.FriendList, NetworkHandler.HTTP_METHOD_GET, param);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
        {
            friendList = responseJSONNode["teammate_list"].AsArray;
            friendHelperList.Clear();
            friendHelperList = new List<TeamateData>();
            foreach (JSONNode j in friendList)
            {                
                friendHelperList.Add(new TeamateData(j));
            }

            wait = false;
        }, delegate(WWW www, APIError apiError)
        {
            wait = false;
        });

        // The success and failure delegates both clear wait, so the loop ends whichever way the
        // request finishes.
        var endOfFrame = new WaitForEndOfFrame();
        while (wait)
        {
            yield return endOfFrame;
        }

        if (!loadInBackground) {
            Utility.hideHalfLoadingIndicator();
        }
        isCalling = false;
        yield break;
    }
}
