/*
 * Fetches the number of open co-op rooms, either from an HTTP API call or from the co-op lobby
 * socket, and uses it to show or hide the "has room" indicators on the main page and on the bottom
 * navigation bar. Each coroutine stores its result in AvailableRoom, passes it to SetRoom and then
 * sets co back to null. SetRoom checks which content layer the page manager is showing. That
 * decides which indicator it can reach and whether the player's own room is subtracted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class CoopRoomCount : MonoBehaviour
{
    static CoopRoomCount _ptr = null;

    public static CoopRoomCount Instance
    {
        get
        {
            return null;
        }
    }

    public const string api = "coop_battle/get_coop_room_count";
    
    public float interval = 5f;
    public float next = 0f;

    public int AvailableRoom = 0;

    public Coroutine co = null;

    // Use this for initialization
    void Start()
    {
        interval = 5f;
        // With Config.showHasCoopRoom false the component starts disabled, so Unity does not call
        // its Update.
        enabled = Config.showHasCoopRoom;
        // interval is reset to 5 here, overriding any Inspector value, and next is placed five
        // seconds past the current Time.time.
        next = Time.time + 5f;
    }

    void Update()
    {
    }

    IEnumerator CallAPI()
    {
        // The request callbacks set wait and fail. The loop below polls wait once per frame, so
        // the coroutine resumes only after the success or the error handler has run.
        bool wait = true;
        bool fail = false;
        int room = 0;

        APIRequest request = new APIRequest(CoopRoomCount.api, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, (_responseJSONNode) =>
        {
            if (_responseJSONNode["room_list"] != null)
            {
                // The room count is the number of entries in the room_list dictionary. A response
                // without room_list leaves it at 0, which still counts as success.
                foreach (var pair in _responseJSONNode["room_list"].JSONDict)
                {
                    room++;
                }
            }

            wait = false;
        }, (_www, _apiError) =>
        {
            wait = false;
            fail = true;
        }, null);

        while (wait)
        {
            yield return null;
        }

        // On error the previous AvailableRoom and indicator state are left unchanged.
        if (fail == false)
        {
            SetRoom(room);
            AvailableRoom = room;
        }

        co = null;
    }

    IEnumerator CallSocket()
    {
        float time = Time.time;

        CoopLobbySocket.GetRoomCount();

        // Polls once per frame while the socket request is pending and gives up after 10 seconds
        // of Time.time. For example, if it starts at 3.0s, the loop breaks on the first frame
        // where Time.time reaches 13.0.
        while (CoopLobbySocket.Instance.callAPI)
        {
            if ((Time.time - time).CompareTo(10) < 0)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        CoopLobbySocket s = CoopLobbySocket.Instance;

        // Only a finished socket request (callAPI cleared) updates the count; a timeout keeps the
        // old value.
        if (s.callAPI == false)
        {
            int room = s.roomCount;
            SetRoom(room);
            AvailableRoom = room;
        }

        co = null;
    }

    public void SetRoom(int count)
    {
        GameObject mainPage = null;
        GameObject navPage = null;
        PagesManager manager = MainGameController.RunningGame.pageManager;

        // Only the main page has a coopHasRoom indicator. On the waiting page mainPage stays null
        // and only the nav indicator changes.
        if (manager._currentDisplayConetentLayer is MainPageController)
        {
            MainPageController mainPageController = manager._currentDisplayConetentLayer as MainPageController;
            if (mainPageController != null && mainPageController.coopHasRoom != null)
            {
                mainPage = mainPageController.coopHasRoom.gameObject;
            }
        }
        else if (manager._currentDisplayConetentLayer is CoopRoomWaitingNavPage)
        {
            CoopRoomWaitingNavPage coopRoomWaitingNavPageController = manager._currentDisplayConetentLayer as CoopRoomWaitingNavPage;
            if (coopRoomWaitingNavPageController != null && coopRoomWaitingNavPageController._isRoomOwner)
            {
                // A room owner's own room is not counted: a count of 1 becomes 0, and the nav
                // indicator hides.
                count -= 1;
            }
        }

        // Without a NavBar instance nothing is changed, not even the main page indicator.
        if (NavBar.Instance != null)
        {
            NavBottomBar bottom = NavBar.Instance.navBottomBar;
            navPage = bottom.coopHelpMessage.gameObject;
            // When co-op is disabled in config or blocked by the system guide, both indicators are
            // hidden whatever the count.
            if (!Config.coopEnable || MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.CoopBattle))
            {
                if (mainPage != null) mainPage.SetActive(false);
                if (navPage != null) navPage.SetActive(false);
            }
            else
            {
                if (mainPage != null) mainPage.SetActive(count > 0);
                if (navPage != null) navPage.SetActive(count > 0);
            }
        }
    }
}
