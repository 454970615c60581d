/*
 * Friend management panel that fetches the friend list from the server, sorts it and feeds it to
 * the scroll module. It also keeps the friend-limit label and the give-all or collect-all AP
 * buttons current. Enabling the panel sets the static reload flag and runs DoRefreshList, which
 * first refreshes the collectable AP records and then calls loadFdList, whose callback starts
 * setupList. AP counts taken after a list load are compared with fresh counts in OnDestroy to
 * report what was given and collected during the visit. RELOAD_FRIEND_LIST and normalSort are
 * static, so all instances share them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FdListPanel : FdListBase 
{
    public const int ADD_FRIEND_LIMIT_GEM_COST = 50;
	public const int ADD_FRIEND_INCREASE_LIMIT = 5;
	[SerializeField] UILabel _fdLimitLabel;
	
	#region UIButton

	public UIButton facebookShareBtn;

	public UIButton giveAPAllBtn;

	public UIButton collectAllAPBtn;
	
	public UIButton addFdLimitBtn;
	#endregion

	/// <summary>
	/// Checked by DoRefreshList and cleared once loadFdList is called; set on enable, after giving
	/// AP, or when a reload is asked for while the panel is inactive.
	/// </summary>
	public static bool RELOAD_FRIEND_LIST = false;

    /// <summary>
    /// Friend count seen at the last setupList; a larger current count makes setupList replace the
    /// data list rather than refresh it.
    /// </summary>
    public int currentFriendCount;

	private WaitForEndOfFrame eof = new WaitForEndOfFrame();
    private UILabel lb_nofriend;
    /// <summary>
    /// Picks the LastLoginTime order in FriendSorting: true puts the latest login first, and
    /// ChangeSort flips it.
    /// </summary>
    public static bool normalSort = true;
    /// <summary>
    /// Counts taken by CountGiveGetAPCount after a list load and compared with fresh counts in
    /// OnDestroy.
    /// </summary>
    private int canGiveAPCount;
    private int canGetAPCount;
    public override void Awake()
    {
        base.Awake();

        facebookShareBtn.gameObject.SetActive(false);
	}

    void CountGiveGetAPCount()
    {
        // Friends who can still be given AP are counted; the loop is skipped when the player list
        // is null.
        if (PlayerDataManager.Manager.dataPlayerList != null)
        {
            foreach (var _data in PlayerDataManager.Manager.dataPlayerList.Values.ToList())
            {
                if (_data.playerType == PlayerData.PlayerDataType.Friend && _data.CanGiveAP)
                {
                    ++canGiveAPCount;
                }
            }
        }
        canGetAPCount = InfoManagerOf<FriendAPReceiveRecord>.instance.InfoMap.Count;
    }

    void OnDestroy()
    {
        var curCanGiveAPCountInList = 0;
        if (PlayerDataManager.Manager.dataPlayerList != null)
        {
            foreach (var _data in PlayerDataManager.Manager.dataPlayerList.Values.ToList())
            {
                if (_data.playerType == PlayerData.PlayerDataType.Friend && _data.CanGiveAP)
                {
                    ++curCanGiveAPCountInList;
                }
            }
        }

        // Friends who could be given AP at load but no longer can are taken as given during this
        // visit, e.g. 5 at load and 2 now gives 3; Mathf.Max keeps the result at zero or above.
        var canReceiveApCount = Mathf.Max(0, canGiveAPCount - curCanGiveAPCountInList);

        var canGetApCountInList = InfoManagerOf<FriendAPReceiveRecord>.instance.InfoMap.Count;

        // Receive records that disappeared since load count as collected, e.g. 4 then 1 gives 3,
        // clamped the same way.
        var canCollectApCount = Mathf.Max(0, canGetAPCount - canGetApCountInList);

        UserActivityStream.Instance.ViewFriendPage(MainGameController.RunningGame.playerInfo.CurrentFriendCount, canCollectApCount, canReceiveApCount);
    }

    #region WebRequest Callback and Btn Event
    //FriendList called back then put all iterm on the list.
    private void FrdListAPICallback(SimpleJSON.JSONNode responseJSONNode)
    {
        // An inactive GameObject cannot start coroutines, so the list is built only while active;
        // otherwise the loading indicator is just hidden.
        if (isActiveAndEnabled)
        {
            StartCoroutine(setupList(responseJSONNode));
        }
        else
        {
            Utility.hideHalfLoadingIndicator();
        }
    }
    
    /// <summary>
    /// Shows count/limit, green while below the limit and red at or above it, e.g. 30/30 is red;
    /// the purchase button shows only when the limit differs from the server's friendLimit setting.
    /// </summary>
    private void UpdateFriendLimit(int fdCount, int fdLimit)
    {
        _fdLimitLabel.text = fdCount + "/" + fdLimit;
		
		addFdLimitBtn.gameObject.SetActive(fdLimit != ServerSettingManager.Instance.friendLimit);
		
		if (fdCount < fdLimit)
        {
            _fdLimitLabel.color = Color.green;
        }
        else
        {
            _fdLimitLabel.color = Color.red;
        }
    }

    /// <summary>
    /// Comparison for the friend list: chatSortTop entries come first, and within the same group
    /// LastLoginTime decides, descending when normalSort is true and ascending otherwise.
    /// </summary>
    public int FriendSorting(object a, object b)
    {
        TeamateData StageDataA = a as TeamateData;
        TeamateData StageDataB = b as TeamateData;
        if (StageDataA.chatSortTop == StageDataB.chatSortTop)
        {
            return normalSort?StageDataB.LastLoginTime.CompareTo(StageDataA.LastLoginTime) :StageDataA.LastLoginTime.CompareTo(StageDataB.LastLoginTime);
        }
        else
        {
            if (StageDataA.chatSortTop && !StageDataB.chatSortTop)
                return -1;
            if (!StageDataA.chatSortTop && StageDataB.chatSortTop)
                return 1;
            return 0;
        }
    }
    protected IEnumerator setupList(SimpleJSON.JSONNode responseJSONNode)
	{
		Utility.hideHalfLoadingIndicator();

		// Without an fd_list field the list and label stay as they were, but the AP counts and
		// buttons are still updated at the end.
		if (responseJSONNode["fd_list"] != null)
		{
			// FriendIDList is rebuilt from the response, so every friend in it is added back
			// below, including friends left out of the display list.
			MainGameController.RunningGame.playerInfo.FriendIDList.Clear();
			
			UpdateFriendLimit(MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);

			
			if (_fdSelecionBasePerfab != null)
			{
				var list = new List<object>();

				foreach (SimpleJSON.JSONNode node in responseJSONNode["fd_list"].AsArray)
				{
					// Every friend node is registered with PlayerDataManager, but only friends
					// with LeaderPetData are displayed.
					var _Data = PlayerDataManager.Manager.AddPlayer(node);
					if(_Data.LeaderPetData!=null)
					{
						list.Add(_Data);
					}
					MainGameController.RunningGame.playerInfo.FriendIDList.Add(_Data.UserID);
				}

				list.Sort(FriendSorting);

				// An empty list shows a no_friend label created once on this GameObject and reused
				// on later loads; a non-empty list hides that label if it exists.
				if(list.Count == 0)
				{
				    if(lb_nofriend == null)
                    {
                        lb_nofriend = NGUITools.AddWidget<UILabel>(gameObject);
                    }
				    lb_nofriend.gameObject.SetActive(true);
                    lb_nofriend.applyGradient = false;
                    lb_nofriend.effectStyle = UILabel.Effect.Outline;
                    lb_nofriend.width = 450;
                    lb_nofriend.height = 80;
                    lb_nofriend.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
                    lb_nofriend.fontSize = 30;
                    lb_nofriend.text = Localization.Get("no_friend");
                    lb_nofriend.alpha = 0.8f;
				}
				else if(list.Count >0 && lb_nofriend != null)
                   {
				    lb_nofriend.gameObject.SetActive(false);
				}

                // Three or fewer friends let the scroll view turn off dragging when the content
                // fits.
                if (list.Count <= 3)
                {
                    _scrollModule._scrollView.disableDragIfFits = true;
                }
                else
                {
                    _scrollModule._scrollView.disableDragIfFits = false;
                }

			    // A new data list is set when none is shown yet or the friend count grew since the
			    // last load; otherwise the current items are refreshed in place and redrawn.
			    if (_scrollModule.dataList == null || _scrollModule.dataList.Count == 0 || MainGameController.RunningGame.playerInfo.CurrentFriendCount > currentFriendCount)
			    {
			        _scrollModule.SetDataList(list, false);
			    }
			    else
			    {
			        _scrollModule.RefreshDataList(list);
			        _scrollModule._listGrid.UpdateAllItems();
			    }
			    // Stored so the next load can tell whether friends were added.
			    currentFriendCount = MainGameController.RunningGame.playerInfo.CurrentFriendCount;
                    yield return eof;
			}
			else
			{
				Utility.Trace("[Warnning] " + name + " -- Unity setup error {No fdSelecionBasePerfab}");
			}
		}

		// Runs after the friends are registered, so the AP counts and buttons match the new player
		// data.
		CountGiveGetAPCount();
		UpdateGiveAPAllButton();
	}
	#endregion

	#region Ap Btn Event
	/// <summary>
	/// Any friend who can be given AP wins and stops the scan, showing give-all. Otherwise a
	/// pending receive record for a scanned player enables collect-all. With neither, collect-all
	/// is shown disabled.
	/// </summary>
	public void UpdateGiveAPAllButton()
	{
		var canGiveAP = false;
		var showCollectBtn = false;
        foreach (var _data in PlayerDataManager.Manager.dataPlayerList.Values.ToList())
		{
			if (_data.playerType == PlayerData.PlayerDataType.Friend && _data.CanGiveAP)
			{
				canGiveAP = true;
				break;
			}

            if (InfoManagerOf<FriendAPReceiveRecord>.instance.InfoMap.ContainsKey(_data.UserID))
			{
				showCollectBtn = true;
			}
		}
		
		if (canGiveAP)
		{
			giveAPAllBtn.gameObject.SetActive(true);
			collectAllAPBtn.gameObject.SetActive(false);
			giveAPAllBtn.isEnabled = true;
			giveAPAllBtn.SetState(UIButtonColor.State.Normal, false);
		}
		else if (showCollectBtn)
		{
			giveAPAllBtn.gameObject.SetActive(false);
			collectAllAPBtn.gameObject.SetActive(true);
			collectAllAPBtn.isEnabled = true;
			collectAllAPBtn.SetState(UIButtonColor.State.Normal, false);
		}
		else
		{
			giveAPAllBtn.gameObject.SetActive(false);
			collectAllAPBtn.gameObject.SetActive(true);
			collectAllAPBtn.isEnabled = false;
			collectAllAPBtn.SetState(UIButtonColor.State.Disabled, false);
		}
	}

	
	/// <summary>
	/// Replaces the local receive records with the server's collectable list, then yields each end
	/// of frame until either callback clears wait, so DoRefreshList resumes only after the request
	/// finishes.
	/// </summary>
	private IEnumerator QueryAPGiftList()
	{
		bool wait = true;
		Utility.showLoadingIndicator(false);
		APIRequest.APICall(APIPath.QueryCollectableAP, NetworkHandler.HTTP_METHOD_GET, null, 
			response => { InfoManagerOf<FriendAPReceiveRecord>.instance.Clear(); InfoManagerOf<FriendAPReceiveRecord>.instance.AddOrUpdate(response["receive_record_lists"].JSONDict.Select(kvp => new FriendAPReceiveRecord(kvp.Value))); wait = false; Utility.hideHalfLoadingIndicator();}, 
			() => { wait = false; Utility.hideHalfLoadingIndicator();});

		while (wait) { yield return eof; }
	}
	
	// Use this for initialization
	public new void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
	
	private Coroutine refreshListRoutine = null;
	
	/// <summary>
	/// Starts at most one refresh at a time; calls made while one is running are ignored.
	/// </summary>
	public void RefreshList()
	{
		if (refreshListRoutine == null)
		{
			refreshListRoutine = StartCoroutine(DoRefreshList());
		}
	}
	
    private IEnumerator DoRefreshList()
    {
		// AP records are refreshed before the list loads, so the buttons updated at the end of
		// setupList see them.
		yield return QueryAPGiftList();
		
		if (RELOAD_FRIEND_LIST == true)
        {
            loadFdList();
			RELOAD_FRIEND_LIST = false;
        }
		
		// Cleared here so the next RefreshList can start another run.
		refreshListRoutine = null;
    }

    void OnEnable()
    {
        RELOAD_FRIEND_LIST = true;
		// Coroutines stop when the panel is disabled, so any earlier refresh is no longer running.
		refreshListRoutine = null;
		RefreshList();
        // Shows the stored limit at once, before the list request returns.
        UpdateFriendLimit(MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);
    }

    protected override void loadFdList()
	{
		Utility.showLoadingIndicator(false);

		string pJSON = APIPath.AddedFdList;
		// On failure only the loading indicator is hidden; on success FrdListAPICallback builds
		// the list.
		APIRequest.APICall(pJSON, NetworkHandler.HTTP_METHOD_GET, null, FrdListAPICallback, Utility.hideHalfLoadingIndicator);
	}
	
	public void OnIncreaseFrdLimitClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		Utility.ShowConfirmPurchaseDialog(	Localization.Get("purchase"),
											Localization.Format("friendLimit", FdListPanel.ADD_FRIEND_INCREASE_LIMIT),
											RewardType.Gem,
											FdListPanel.ADD_FRIEND_LIMIT_GEM_COST,
											string.Empty,
											OnConfirmFrdLimitPurchase,
											null);
	}
	
	/// <summary>
	/// Checks the gem balance locally before posting the cost and the current limit. The new limit
	/// comes back in AddFrdLimitCallback, and the last handler redraws the label from the stored
	/// values.
	/// </summary>
	public void OnConfirmFrdLimitPurchase()
	{
		if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(RewardType.Gem, string.Empty, FdListPanel.ADD_FRIEND_LIMIT_GEM_COST))
		{
			Utility.showLoadingIndicator(false, 0.5f);
			
			var hashtable = new Hashtable();
			hashtable.Add("gem_cost", FdListPanel.ADD_FRIEND_LIMIT_GEM_COST);
			hashtable.Add("current_limit", MainGameController.RunningGame.playerInfo.FriendLimit);
			
			var request = new APIRequest(APIPath.AddFriendLimit, NetworkHandler.HTTP_METHOD_POST, hashtable);
			APIRequester.Instance.SendAPIRequestWithResponse(request, AddFrdLimitCallback, (www, apiError) => {Utility.hideHalfLoadingIndicator();}, (modifedNode) => 
			{Utility.hideHalfLoadingIndicator(); UpdateFriendLimit(MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);});
		}
		else
		{
			StartCoroutine(Utility.ShowAlertMessageBoxAfterDelay(Localization.Get("notice"), Localization.Get("popup_no_gem"), null, 0.2f));
		}
	}

	public void AddFrdLimitCallback(SimpleJSON.JSONNode responseNode)
	{
		// The server's fd_limit replaces the stored limit before the label and purchase button are
		// redrawn.
		MainGameController.RunningGame.playerInfo.FriendLimit = responseNode["fd_limit"].AsInt;
		
		UpdateFriendLimit(MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);
		
		Utility.hideHalfLoadingIndicator();
	}
    /// <summary>
    /// Reloads at once when active; otherwise the flag defers the reload to the refresh run by the
    /// next OnEnable.
    /// </summary>
    protected override void reloadFdListUI()
    {
		if(isActiveAndEnabled)
		{
        	loadFdList();
		}
		else
		{
			RELOAD_FRIEND_LIST = true;
		}
    }
	
	/// <summary>
	/// Sends one request for all friends who can be given AP, with target_coins set to their count
	/// times 30, e.g. 4 friends give 120; success reloads the list and shows that amount.
	/// </summary>
	public void GiveAPAll()
	{
		Utility.showLoadingIndicator(false, 0.5f);

		int count = 0;

		int coinGet = 0;
        foreach (var _data in PlayerDataManager.Manager.dataPlayerList.Values.ToList())
		{
			if (_data.playerType == PlayerData.PlayerDataType.Friend && _data.CanGiveAP)
			{
				count++;
			}
		}
		coinGet = count * 30;
        
        Hashtable hashtable = new Hashtable();
        hashtable.Add("target_coins", coinGet);
        
        APIRequest theRequest = new APIRequest(APIPath.GiveAllFriendAP, NetworkHandler.HTTP_METHOD_POST, hashtable);
        APIRequester.Instance.SendAPIRequestWithResponse( theRequest,
		    (responseJSONNode) =>
		    {
				// The flag is set before RefreshList so that DoRefreshList reloads the friend list
				// after refreshing the AP records.
				RELOAD_FRIEND_LIST = true;
				RefreshList();
                PopupAlert.ShowAlertMessage(Localization.Get("giftAP").Replace("@amount",coinGet.ToString()),2);							
		    },
			(www, error)=>
            {
				Utility.hideHalfLoadingIndicator();
            },
            (modifiedNode) =>
            {
				Utility.hideHalfLoadingIndicator();
				RELOAD_FRIEND_LIST = true;
				RefreshList();
			});
	}

	public void CollectAllAP()
	{
	    StartCoroutine(DoCollectAllAP());
	}

	/// <summary>
	/// Waits for the collect request. On success the local receive records are cleared, the sort
	/// order is flipped through ChangeSort and the buttons are recomputed; on failure nothing
	/// changes.
	/// </summary>
	public IEnumerator DoCollectAllAP()
	{
	    WaitForEndOfFrame eof = new WaitForEndOfFrame();

        Utility.showLoadingIndicator(false, 0.5f);

        var wait = true;

	    var collectSuccess = false;
	    APIRequest.APICall(APIPath.CollectAllAP,
            NetworkHandler.HTTP_METHOD_GET,
	        null,
            node =>
            {
                Utility.hideHalfLoadingIndicator();
                Utility.ShowRewardListPopup(
                    node["rewards"].AsArray.Childs.Select(x => new RewardData(x)).ToArray(), 
                    false, RewardType.NONE, 0, string.Empty);
                collectSuccess = true;
                wait = false;
            },
            () =>
            {
                Utility.hideHalfLoadingIndicator();
                wait = false;
            });

        while (wait)
            yield return eof;

	    if (collectSuccess)
	    {
	        InfoManagerOf<FriendAPReceiveRecord>.instance.Clear();

	        yield return eof;
	        ChangeSort();
            UpdateGiveAPAllButton();
        }
	}

	/// <summary>
	/// Gives AP to each eligible friend one request at a time, waiting for each reply before the
	/// next, and counts only successes for the final message, e.g. 3 of 4 succeeding shows 90.
	/// </summary>
	public IEnumerator StartGiveAPAll()
	{
		WaitForEndOfFrame eof = new WaitForEndOfFrame();

		Utility.showLoadingIndicator(false, 0.5f);
		int count = 0;

		foreach (var _data in PlayerDataManager.Manager.dataPlayerList.Values.ToList())
		{
			if (_data.playerType == PlayerData.PlayerDataType.Friend && _data.CanGiveAP)
			{
			    var isWait = true;
				APIRequest.APICall(APIPath.GiveFriendAP, NetworkHandler.HTTP_METHOD_POST, new Hashtable() { {"friendId" , _data.UserID} }, 
                    (node) => {isWait = false; count++; }, 
                    () => { isWait = false; });
			
				while (isWait)
				{
					yield return eof;
				}
			}
		}
		
		Utility.hideHalfLoadingIndicator();
		
		if (count > 0)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("giftAP").Replace("@amount",(count * 30).ToString()), 2);
		}
	}
	
	protected override void FdCellUpdate(GameObject go, object data)
	{
		base.FdCellUpdate(go, data);
		
		var theCell = go.GetComponent<FriendSelectionBase>();
		// Lets a cell recompute the give-all and collect-all buttons after AP is given to that
		// friend.
		theCell.giveAPCallBack = UpdateGiveAPAllButton;
	}
	
	/// <summary>
	/// Flips the shared order, re-sorts the shown data in place and refreshes the cells, so a data
	/// list must already be set.
	/// </summary>
	public void ChangeSort()
	{
        normalSort = !normalSort;
        _scrollModule.dataList.Sort(FriendSorting);
        _scrollModule.RefreshDataList(_scrollModule.dataList);
    }
	
	#endregion
}
