/*
 * Shows the guild chat room as a table of chat bubbles that is kept in step with the server's
 * history. loading clears the table and requests history with log_id 0. getNewMessageLoop requests
 * again every 15 seconds with currentChatID, and both hand the returned messages to setupHistory.
 * setupHistory reuses bubbles already in bubbleDict by message id, creates the rest, drops those
 * with empty text, destroys any bubble whose id is missing from the latest response, and then
 * repositions the table. StartGetNewMessageLoop is called from both Loading and didAppear, so
 * polling restarts each time the page appears.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GuildChatRoomPage : PageControllerBase
{
	[SerializeField] private UIScrollView scrollView;
	[SerializeField] private UITable table;
	[SerializeField] private SymeniaDragScrollView _dragScrollView;
	[SerializeField] private UIProgressBar progressBar;
	[SerializeField] private GameObject chatBubblePrefab;
	[SerializeField] private GameObject manageMessagePrefab;
	public bool creatingList;
	public bool forceStopSetup;
	protected string saveKey;
	/// <summary>
	/// Maps a message id to its bubble, so a later history response updates the existing bubbles
	/// instead of adding duplicates.
	/// </summary>
	private Dictionary<int,ChatBubble_Room> bubbleDict = new Dictionary<int, ChatBubble_Room>();
	private bool isFirstSetHistory = true;

	/// <summary>
	/// Sent as log_id by the polling loop, while the initial load sends 0 instead.
	/// </summary>
	public int currentChatID = -1;

	public override void pageSignature ()
	{
		signature = PageSignature.GuildChatRoomPage;
	}

	public override void Start ()
	{
		base.Start ();
		Title = Localization.Get("guild_chatroom");
		destroyWhenPop = true;
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	public void Loading()
	{
		StartCoroutine(loading());
		StartGetNewMessageLoop();
	}

	public void ClearBubbleList()
	{
		// GetComponentsInChildren also returns the table's own transform, which is skipped so that
		// only the bubbles are destroyed.
		Transform[] trans = table.GetComponentsInChildren<Transform>();
		foreach(Transform tran in trans)
		{
			if(tran != table.transform)
			{
				Destroy(tran.gameObject);
			}
		}
		bubbleDict.Clear();
	}

	protected override IEnumerator loading()
	{
		isFirstSetHistory = false;
		bool isGetHistoryEnd = false;
		ClearBubbleList();
		Hashtable args = new Hashtable();
		// The initial request sends log_id 0 right after the table and bubbleDict have been
		// cleared.
		args.Add("log_id", 0);
		APIRequest request = new APIRequest(APIPath.GuildChatRoom_GetHistory,
		                                    NetworkHandler.HTTP_METHOD_GET,
		                                    args);

		Utility.showLoadingIndicator(false,0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request,
		                                                 delegate (SimpleJSON.JSONNode responseJSONNode) {
			// History is set up only when both message and join_date are present; otherwise the
			// response just ends the wait.
			if(responseJSONNode["message"] !=null && responseJSONNode["join_date"]!=null)
			{
				StartCoroutine(setupHistory(responseJSONNode["message"],responseJSONNode["join_date"].AsInt));
			}

			isGetHistoryEnd = true;
			Utility.hideHalfLoadingIndicator();
		},
		                                                 delegate(WWW www, APIError apiError){
			Utility.Trace("Update chat room fail!!!!!");
			isGetHistoryEnd = true;
			Utility.hideHalfLoadingIndicator();
			return;
		}, null, 10f, false);

		// The flag is set by either callback.
		while (!isGetHistoryEnd) {
			yield return new WaitForEndOfFrame ();
		}

		yield break;
	}
	
	public override void didDisappear()
	{
		base.didDisappear();
		NavBar.Instance.ShowChatButton(true,true);
	}
	
	public override void didAppear()
	{
		NavBar.Instance.navTitleBar.Visible(true,true);

		StartGetNewMessageLoop();
	}

	public void StartGetNewMessageLoop()
	{
		// Stopping every coroutine on this component first means at most one polling loop runs
		// here.
		StopAllCoroutines();
		StartCoroutine(getNewMessageLoop());
	}
	
	public IEnumerator setupHistory(JSONNode historyNode,int joinGuildTime=0)
	{
		// Setting forceStopSetup makes every response skip the bubble update entirely.
		if(forceStopSetup)
			yield break;

		PlayerData player = new PlayerData();
		SimpleJSON.JSONNode playerNode = PlayerDataManager.PlayerDataNode;

		if(playerNode["message"]!=null && playerNode["message"]["user"]!=null)
		{
			player.UserID = DataChecker.GetStringFromJSONNode(playerNode["message"]["user"],PlayerConstants.KEY_USER_ID);
			player.Defense = DataChecker.GetIntFromJSONNode(playerNode["message"]["user"],PlayerConstants.KEY_USER_DEFENSE);
			player.PlayerName = DataChecker.GetStringFromJSONNode(playerNode["message"]["user"],PlayerConstants.KEY_USER_NICKNAME);
			player.Character = DataChecker.GetStringFromJSONNode(playerNode["message"]["user"],PlayerConstants.KEY_USER_CHARACTER);
			player.Level = DataChecker.GetIntFromJSONNode(playerNode["message"]["user"],PlayerConstants.KEY_USER_LEVEL);
		}

		if(playerNode["purchase"]!=null && playerNode["purchase"]["user_upgrade"]!=null)
		{
			player.LevelupAttributeName = DataChecker.GetStringFromJSONNode(playerNode["purchase"]["user_upgrade"],EnhanceCharacterItem.KEY_ITEM_NAME);
			player.levelupAttributeType = (EnhanceCharacterItem.CharacterAttribute)(DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_upgrade"][EnhanceCharacterItem.KEY_ITEM_EFFECT],1));
		}

		if(playerNode["purchase"]!=null && playerNode["purchase"]["user_item"]!=null)
		{
			//ItemUsedNode
			player.Cns = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11010"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.normalSkillEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11010"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
			player.earthQuakeAmount = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11020"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.earthQuakeEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11020"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
			player.fireAmount = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11030"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.fireEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11030"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
			player.iceAmount = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11040"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.iceEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11040"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
			player.poisonAmount = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11050"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.poisonEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11050"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
			player.vulcanAmount = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11060"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.vulcanEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11060"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
			player.skillAmount = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11070"],EnhanceCharacterItem.KEY_ITEM_AMOUNT);
			player.skillEffect = DataChecker.GetIntFromJSONNode(playerNode["purchase"]["user_item"]["11070"],EnhanceCharacterItem.KEY_ITEM_EFFECT);
		}

		int count=0;
		GameObject bubbleObject=null;
		// Collects the ids kept from this response; any bubble in bubbleDict whose id is not
		// listed here is removed afterwards.
		List<int> checkRemoveKey = new List<int>();
		string nilStr = "\xef\xbf\xb0";
		for(int i=0;i<historyNode.Count;i++)
		{
			ChatBubble_Room bubble;

			if(bubbleDict.ContainsKey(historyNode[i]["id"].AsInt))
			{
				bubble = bubbleDict[historyNode[i]["id"].AsInt];
			}
			else
			{
				bubbleObject = UnityEngine.MonoBehaviour.Instantiate(chatBubblePrefab);
				bubble = bubbleObject.GetComponent<ChatBubble_Room>();

				bubbleObject.transform.parent = table.transform;
				bubbleObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			}

			if(bubble != null)
			{
				bubble.SetupWithNode(historyNode[i],joinGuildTime);
				// A bubble whose text is empty or equals nilStr is destroyed at once and dropped
				// from bubbleDict. Its id is not recorded, so it is not shown.
				if(bubble.text.Equals(nilStr) || bubble.text.Length==0)
				{
					DestroyImmediate(bubble.gameObject);
					bubbleDict.Remove(historyNode[i]["id"].AsInt);
				}
				else
				{
					if(!bubbleDict.ContainsKey(historyNode[i]["id"].AsInt))
					{
						bubbleDict.Add(historyNode[i]["id"].AsInt,bubble);
					}
					
					count++;
					// The first ten bubbles are set up in the same frame. From index 10 on, g is
					// at least 1, so each further bubble waits a frame: i = 9 gives g = 0, and i =
					// 25 gives g = 2.
					int g = (i < 10) ? 0 : ((int)Mathf.Floor( i/10.0f ));
					if(g != 0)
						yield return new WaitForEndOfFrame();
					checkRemoveKey.Add(historyNode[i]["id"].AsInt);
				}
			}
		}

		// Removals are gathered in a separate list first, because the dictionary cannot be changed
		// while it is being enumerated.
		List<int> removeKeys = new List<int>();

		foreach(KeyValuePair<int,ChatBubble_Room> bubbleItem in bubbleDict)
		{
			// The ids checked here come from each bubble's chatID, so a stale bubble is found only
			// when its chatID matches the id it was stored under.
			if(!checkRemoveKey.Contains(bubbleItem.Value.chatID))
			{
				removeKeys.Add(bubbleItem.Value.chatID);
			}
		}

		foreach(int key in removeKeys)
		{
			ChatBubble_Room bubble = bubbleDict[key];
			NGUITools.Destroy(bubble.gameObject);
			bubbleDict.Remove(key);
		}

		// Layout runs only if at least one bubble was kept. repositionNow is set over several
		// frames, and the progress bar moves to 1 before the scroll view is reset.
		if(count>0)
		{			
			table.repositionNow = true;
			yield return null;
			
			//Wait one more frame, because our list created dynamically, we need to wait for its
			//creation finish-up.
			progressBar.value = 1;
			yield return null;
			table.repositionNow = true;
			yield return null;
			table.repositionNow = true;

			scrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Polls every 15 seconds and skips a round whenever creatingList is true. It keeps running
	/// until its coroutine is stopped.
	/// </summary>
	protected IEnumerator getNewMessageLoop()
	{
		while (true) {
			yield return new WaitForSeconds (15.0f);

			if(!creatingList)
			{
				bool isGetHistoryEnd = false;
				Hashtable args = new Hashtable();
				args.Add("log_id", currentChatID);
				APIRequest request = new APIRequest(APIPath.GuildChatRoom_GetHistory,
				                                    NetworkHandler.HTTP_METHOD_GET,
				                                    args);
				
				APIRequester.Instance.SendAPIRequestWithResponse(request,
				                                                 delegate (SimpleJSON.JSONNode responseJSONNode) {
					// Checking gameObject.activeSelf keeps an inactive page from rebuilding its
					// bubbles.
					if(responseJSONNode["message"] !=null && gameObject.activeSelf)
					{
						// setupHistory is started on the page manager's current content layer
						// rather than on this component, so this page's StopAllCoroutines does not
						// stop it.
						MainGameController.RunningGame.pageManager._currentDisplayConetentLayer.
							StartCoroutine(setupHistory(responseJSONNode["message"],responseJSONNode["join_date"].AsInt));
					}
					
					isGetHistoryEnd = true;

					Utility.hideHalfLoadingIndicator();
				},
				                                                 delegate(WWW www, APIError apiError){
					Utility.Trace("Update chat room fail!!!!!");
					isGetHistoryEnd = true;
					Utility.hideHalfLoadingIndicator();
					return;
				}, null, 10f, false);
				
				// The next wait begins only after a callback has set the flag.
				while (!isGetHistoryEnd) {
					yield return new WaitForEndOfFrame ();
				}
			}
		}
	}
}
