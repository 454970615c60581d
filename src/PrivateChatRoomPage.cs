using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Private chat of the chat page: the list of friends (pinned chats first, then by last login)
/// and the conversation with the friend chosen, read from the chat socket's friend channel. The
/// friend list is loaded from the server each time the page appears, as the friend list panel does.
/// </summary>
public class PrivateChatRoomPage : PageControllerBase
{
	[SerializeField]
	private UIGrid friendGrid;
	[SerializeField]
	private GameObject friendCellPrefab;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UITable table;
	[SerializeField]
	private SymeniaDragScrollView _dragScrollView;
	[SerializeField]
	private UIProgressBar progressBar;
	[SerializeField]
	private GameObject chatBubblePrefab;
	[SerializeField]
	private GameObject noFriendLabel;

	private List<ChatFriendCell> friendCells = new List<ChatFriendCell>();
	private List<ChatBubble_Private> bubbleList = new List<ChatBubble_Private>();
	private IEnumerator _setHistoryCoroutine;

	public override void pageSignature()
	{
		signature = PageSignature.ChatGroupPage;
	}

	public override void didAppear()
	{
		base.didAppear();
		ChatSocket.hadNewPrivateMessage = false;
		MainSceneController.Instance.ReceviceCallBack = () =>
		{
			SetUpHistory();
			RefreshNewMessageMarks();
		};
		MainSceneController.Instance.TalkCallBack = MainSceneController.Instance.ReceviceCallBack;
		LoadFriendList();
	}

	private void LoadFriendList()
	{
		Utility.showLoadingIndicator(false);
		APIRequest.APICall(APIPath.AddedFdList, NetworkHandler.HTTP_METHOD_GET, null, response =>
		{
			List<TeamateData> friends = new List<TeamateData>();
			foreach (SimpleJSON.JSONNode node in response["fd_list"].AsArray)
			{
				TeamateData friend = PlayerDataManager.Manager.AddPlayer(node) as TeamateData;
				// Friends without a leader pet cannot be shown in a cell.
				if (friend != null && friend.LeaderPetData != null)
				{
					friends.Add(friend);
				}
			}
			friends.Sort((a, b) =>
			{
				if (a.chatSortTop != b.chatSortTop)
				{
					return a.chatSortTop ? -1 : 1;
				}
				return b.LastLoginTime.CompareTo(a.LastLoginTime);
			});
			SetupFriendList(friends);
			Utility.hideHalfLoadingIndicator();
		}, Utility.hideHalfLoadingIndicator);
	}

	private void SetupFriendList(List<TeamateData> friends)
	{
		foreach (ChatFriendCell cell in friendCells)
		{
			Destroy(cell.gameObject);
		}
		friendCells.Clear();
		if (noFriendLabel != null)
		{
			noFriendLabel.SetActive(friends.Count == 0);
		}
		foreach (TeamateData friend in friends)
		{
			GameObject obj = NGUITools.AddChild(friendGrid.gameObject, friendCellPrefab);
			ChatFriendCell cell = obj.GetComponent<ChatFriendCell>();
			cell.Setup(friend, OnFriendSelected);
			if (cell.selectedArrow != null)
			{
				cell.selectedArrow.SetActive(friend.UserID == ChatSocket.Instance.targetFriendUserId);
			}
			friendCells.Add(cell);
		}
		friendGrid.Reposition();
		SetUpHistory();
	}

	private void RefreshNewMessageMarks()
	{
		ChatSocket.ChatChannel.Friend channel = ChatSocket.Instance.SwitchChannel(ChatSocket.ChatType.FriendChat) as ChatSocket.ChatChannel.Friend;
		foreach (ChatFriendCell cell in friendCells)
		{
			cell.newMessageIcon.SetActive(channel != null && channel.HadNewMessage(cell.friendData.UserID));
		}
	}

	private void OnFriendSelected(TeamateData friend)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		ChatSocket.Instance.targetFriendUserId = friend.UserID;
		foreach (ChatFriendCell cell in friendCells)
		{
			if (cell.selectedArrow != null)
			{
				cell.selectedArrow.SetActive(cell.friendData == friend);
			}
		}
		ClearBubbleList();
		SetUpHistory();
	}

	public void ClearBubbleList()
	{
		foreach (ChatBubble_Private bubble in bubbleList)
		{
			Destroy(bubble.gameObject);
		}
		bubbleList.Clear();
	}

	/// <summary>
	/// Only one rebuild of the conversation runs at a time.
	/// </summary>
	public void SetUpHistory()
	{
		if (_setHistoryCoroutine != null)
		{
			StopCoroutine(_setHistoryCoroutine);
		}
		_setHistoryCoroutine = setupHistory();
		StartCoroutine(_setHistoryCoroutine);
	}

	private IEnumerator setupHistory()
	{
		if (string.IsNullOrEmpty(ChatSocket.Instance.targetFriendUserId))
		{
			yield break;
		}
		List<ChatSocket.ChatMessage> msgList = ChatSocket.Get(ChatSocket.ChatType.FriendChat, int.MaxValue);
		if (msgList == null)
		{
			yield break;
		}
		// Bubble i shows message i; new messages get new bubbles.
		for (int i = 0; i < msgList.Count; i++)
		{
			ChatSocket.ChatMessage msg = msgList[i];
			if (i >= bubbleList.Count)
			{
				GameObject obj = NGUITools.AddChild(table.gameObject, chatBubblePrefab);
				obj.name = "chatBubble_" + i;
				ChatBubble_Private bubble = obj.GetComponent<ChatBubble_Private>();
				bubble.SetupBubble(msg);
				bubbleList.Add(bubble);
			}
			else if (bubbleList[i].message != msg.message)
			{
				bubbleList[i].SetupBubble(msg);
			}
		}
		// Reposition reads the bubble sizes, so it waits until every bubble has measured itself.
		foreach (ChatBubble_Private bubble in bubbleList)
		{
			while (!bubble.isReady)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		table.Reposition();
		scrollView.ResetPosition();
		_dragScrollView.resizeCollisionBox();
		// The newest messages are at the end.
		progressBar.value = 1;
		_setHistoryCoroutine = null;
	}
}
