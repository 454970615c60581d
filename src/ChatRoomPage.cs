/*
 * Shows a chat room's message history as a vertical list of bubble objects inside a scroll view.
 * Every rebuild goes through SetUpHistory, which restarts the setupHistory coroutine. That
 * coroutine reads the messages for chatType, reuses or re-fills existing bubbles by index, and
 * creates bubbles for the rest. It then waits until each bubble is ready before laying out the
 * table and resetting the scroll view. didAppear installs a refresh callback on
 * MainSceneController, and OnDestroy removes it only while it still belongs to this page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;



public class ChatRoomPage : PageControllerBase
{
    public bool isLobbyRoom;

    /// <summary>
    /// Chooses which history ChatSocket.Get returns. In didAppear it also decides whether the page
    /// rebuilds on appearing and whether TalkCallBack gets the refresh callback.
    /// </summary>
    public    ChatSocket.ChatType chatType = ChatSocket.ChatType.GlobalChat;
    public    int currentChatID            = -1;

    /// <summary>
    /// Set in Awake to the page that woke most recently, and set back to null in didDisappear.
    /// </summary>
    public static ChatRoomPage instance;

    /// <summary>
    /// Limits the render-order bump in didAppear to the first appearance only.
    /// </summary>
    public bool isFirstTime = true;

    #region INSPECTOR_SETUP
    /// <summary>
    /// 聊天室的UI狀態
    /// </summary>
    [SerializeField]
    UIScrollView scrollView;
    [SerializeField]
    UITable table;

    [SerializeField]
    SymeniaDragScrollView _dragScrollView;
    [SerializeField]
    UIProgressBar progressBar;

    /// <summary>
    /// 聊天室內部message
    /// </summary>
    [SerializeField]
    private GameObject chatBubblePrefab;
    [SerializeField]
    private GameObject manageMessagePrefab;
    #endregion

    /// <summary>
    /// Appended to each new bubble's name and then incremented. ClearBubbleList does not reset it,
    /// so names stay distinct across rebuilds.
    /// </summary>
    public int index;

    /// <summary>
    /// Bubbles kept in the same order as the messages from ChatSocket.Get, because setupHistory
    /// matches them by index.
    /// </summary>
    private List<ChatBubble_Room> bubbleList = new List<ChatBubble_Room>();

    /// <summary>
    /// Handle to the running history coroutine, kept so SetUpHistory can stop it before starting
    /// another.
    /// </summary>
    private System.Collections.IEnumerator _setHistoryCoroutine;

    public override void pageSignature()
    {
        this.signature = PageSignature.GuildChatRoomPage;
    }

    // Use this for initialization
    void Awake()
    {
        ChatRoomPage.instance = this;
    }

    void Start()
    {
        Title = Localization.Get("chatRoom");

        PlayerData player = MainGameController.RunningGame.playerInfo;

        destroyWhenPop = true;
    }
    void OnDestroy()
    {
        var controller = MainSceneController.Instance;
        if (controller != null)
        {
            // The refresh lambda set in didAppear calls an instance method of this page, so its
            // Target is this page. Checking Target leaves untouched a callback that a newer page
            // installed.
            if (controller.ReceviceCallBack != null && controller.ReceviceCallBack.Target == (object)this)
            {
                controller.ReceviceCallBack = null;
            }
            if (controller.TalkCallBack != null && controller.TalkCallBack.Target == (object)this)
            {
                controller.TalkCallBack = null;
            }
        }
    }
    #region Unity component life

    void OnApplicationPause(bool pause)
    {
    }

    #endregion

    protected override IEnumerator loading()
    {
        SetUpHistory();
        yield break;
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
    }
    public void ClearBubbleList()
    {
        // GetComponentsInChildren also returns the table's own transform, which is skipped so the
        // table survives. Destroy only takes effect at the end of the frame, so bubbleList is
        // emptied explicitly right away.
        var children = table.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child != table.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        bubbleList.Clear();
    }

    public override void didDisappear()
    {
        base.didDisappear();

        instance = null;
    }

    public override void didAppear()
    {
        // Lobby chat keeps its bubbles and only shows the nav title bar. Every other chat type
        // clears and rebuilds its whole history on each appearance.
        if (chatType == ChatSocket.ChatType.LobbyChat)
        {
            NavBar.Instance.navTitleBar.Visible(true, true);
        }
        else
        {
            ClearBubbleList();
            SetUpHistory();
        }


        //定義當訓練場收到訊息的回呼，一旦收到訊息要如何刷新視窗
        MainSceneController.Instance.ReceviceCallBack = () =>
        {
            // Assigning this lambda replaces any earlier callback, so only the page that appeared
            // last refreshes when a message arrives.
            SetUpHistory();
        };
        //一旦訓練場有需要回復訊息，會發生的事件
        MainSceneController.Instance.TalkCallBack = null;

        if (chatType == ChatSocket.ChatType.GlobalChat)
        {
            MainSceneController.Instance.TalkCallBack = null;

        }
        else
        {
            // Outside global chat both callbacks share the same refresh delegate, which is also
            // why OnDestroy can match each of them by Target.
            MainSceneController.Instance.TalkCallBack = MainSceneController.Instance.ReceviceCallBack;

        }

        //將頁面自身設定到最上層
        if (isFirstTime)
        {
            Utility.AddRenderOrder(this.gameObject, 10, true);
            isFirstTime = false;
        }

    }

    public void SetUpHistory()
    {
        // Stopping the earlier run keeps two coroutines from adding bubbles to bubbleList at the
        // same time.
        if (_setHistoryCoroutine != null)
        {
            StopCoroutine(_setHistoryCoroutine);
        }
        _setHistoryCoroutine = setupHistory();
        StartCoroutine(_setHistoryCoroutine);



    }
    public IEnumerator setupHistory()
    {
        // A null list skips the whole rebuild and leaves the table and the loading indicator as
        // they were.
        List<ChatSocket.ChatMessage> msgList = ChatSocket.Get(chatType, int.MaxValue);

        if (msgList != null)
        {
            //從聊天記錄確認有沒有
            Utility.showLoadingIndicator(false, 0.5f);

            //重設歷史紀錄
            if (msgList.Count > 0 && bubbleList.Count == msgList.Count)
            {
                // Equal, non-zero counts drop the oldest bubble so the loop below runs. For
                // example, 5 messages and 5 bubbles leave 4 bubbles. Indices 0 to 3 are then
                // re-filled where sender or text differ, and index 4 gets a new bubble.
                GameObject go = bubbleList[0].gameObject;
                bubbleList.RemoveAt(0);
                Destroy(go);
            }

            if (msgList.Count > bubbleList.Count)
            {
                int newMsgCount = msgList.Count - bubbleList.Count;

                // Indices below bubbleList.Count reuse an existing bubble. Higher indices get a
                // new bubble appended to the list, so list order keeps matching message order.
                for (var i = 0; i < msgList.Count; i++)
                {
                    ChatSocket.ChatMessage msg = msgList[i];

                    if (i >= bubbleList.Count)
                    {
                        var obj       = GameObject.Instantiate(this.chatBubblePrefab) as GameObject;
                        obj.name      = "chatBubble_" + index;
                        this.index += 1;

                        if (obj != null)
                        {
                            // New bubbles start far off-screen until table.Reposition gives them
                            // their place.
                            obj.transform.localPosition = new Vector3(-5000, -5000, 0);
                            var bubbleController         = obj.GetComponent<ChatBubble_Room>();

                            if (bubbleController != null)
                            {
                                bubbleController.SetupBubble(msg);
                                bubbleList.Add(bubbleController);

                                bubbleController.transform.parent        = table.transform;
                                bubbleController.transform.localPosition = new Vector3(-5000, -5000, 0);
                                bubbleController.transform.localScale    = Vector3.one;
                            }
                        }
                    }
                    else
                    {
                        var bubbleController     = bubbleList[i];

                        //如果本來的bubble和傳進來的訊息不一致，就要更新。
                        if (bubbleController.senderName != msg.who || bubbleController.message != msg.message)
                        {
                            bubbleController.SetupBubble(msg);
                        }

                    }
                }
            }


            if (bubbleList != null && bubbleList.Count > 0)
            {
                for (var i = 0; i < bubbleList.Count; i++)
                {
                    // Layout waits, checking once per frame, until every bubble reports isReady,
                    // so Reposition measures finished bubbles.
                    while (!bubbleList[i].isReady)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            table.Reposition();
            scrollView.ResetPosition();

            // 這行很重要，如果下方的Gameobject Set false 一次再 set true 一次ResetPosition不會有作用，有可能會卡在聊天室中間，數個小時才force update 成正確的地方
            scrollView.gameObject.SetActive(false);
            scrollView.gameObject.SetActive(true);


            _dragScrollView.resizeCollisionBox();

            // Set after the scroll view reset, so the bar ends at its end value.
            progressBar.value = 1;
            Utility.hideHalfLoadingIndicator();
        }
    }





}
