/*
 * Fills in and lays out one chat-room bubble from either a guild log JSON node or a live socket
 * chat message. Both setup paths set the side, sender id, leader pet and time label, then call
 * saySomething, which sizes the font and starts the resizeBubble coroutine. That coroutine spreads
 * its layout over several end-of-frame waits and sets isReady last. Guild log nodes whose action
 * is not 9 write a localized notice into the system label instead. The stored sender id and pet id
 * later feed the add-friend popup and its request.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;

public class ChatBubble_Room : MonoBehaviour
{
	[Header ("Bubble Elements")]
	[SerializeField] protected UISprite					bubble_body;		
	[SerializeField] protected UISprite					buddle_tail;
	[SerializeField] protected UILabel					lb_msg;
	[SerializeField] protected UILabel					lb_name;
	[SerializeField] protected UILabel					lb_time;

	[SerializeField] UIWidget chatIconContainer;
	[SerializeField] UITexture iconImage;

	/// <summary>
	/// These are the bounds resizeBubble enforces on the message label: anything 350 or wider wraps
	/// at 350, and anything narrower than 50 is widened to 50 with height 0.
	/// </summary>
	const int maxWidth = 350;
	const int minWidth = 50;
	const int minHeight = 0;

	public enum BubbleSide
	{
		Player, Others
	}

	public int				chatID = -1;

	/// <summary>
	/// This is set true at the end of resizeBubble, or right after a system notice is written.
	/// </summary>
	public bool isReady;

	Color 			myMsgColor 			= new Color (168.0f / 255.0f, 231.0f / 255.0f, 228.0f / 255.0f);
	Color 			theirsMsgColor 		= Color.white;
	private bool 		isEmoji;

	public BubbleSide		side;
	/// <summary>
	/// ShowAddFriendPopup and addFD use this as the friend id; it is cleared for system entries.
	/// </summary>
	private string 			_senderId = string.Empty;

	private string 			petID = string.Empty;

	[Header ("Guild Manage Message Element")]
	[SerializeField] private UILabel		lb_systemMsg;


	[Header ("Font")]
	[SerializeField] private UIFont 		emojiFont;

	public string message {
		get{
			return lb_msg.text;
		}
	}

	public string senderName {
		get{
			return lb_name.text;
		}
	}

	/// <summary>
	/// The text shown: the chat message, or the notice of a system entry; empty when neither was set.
	/// </summary>
	public string text {
		get{
			if(lb_msg != null && !string.IsNullOrEmpty(lb_msg.text))
				return lb_msg.text;
			if(lb_systemMsg != null && lb_systemMsg.text != null)
				return lb_systemMsg.text;
			return string.Empty;
		}
	}

	protected DateTime 		logDate;

	private void Awake ()
	{
		if(lb_msg != null)
		{
			lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
			// The label is parked off view until resizeBubble places it after sizing.
			lb_msg.transform.localPosition = new Vector3(-1000.0f, -1000.0f);
		}

		if(chatIconContainer != null)
		{
			chatIconContainer.gameObject.SetActive(false);
		}

		if(lb_name != null)
		{
			lb_name.gameObject.SetActive(false);
		}
	}

	public void setupBubble (JSONNode node)
	{
		// Only nodes with action_id are handled: action 9 becomes a member chat bubble, and any
		// other action becomes a system notice when lb_systemMsg is set.
		if(node["action_id"] != null)
		{
			chatID = node["log_id"].AsInt;

			string sender_name =  node["sender_name"].Value;
			string target_name =  node["target_name"].Value;
			var unix_timestamp 	= 	node["log_date"].AsLong;
			logDate 	= 	Utility.UnixtimeToDateTime(unix_timestamp, true);

			DateTime selfTime 	= 	GameTime.Instance.ServerTime;

			if(node["action_id"].AsInt == 9)
			{
				side 		= 	(node["user_id_sender"].Value.Equals(MainGameController.RunningGame.playerInfo.UserID)) ? BubbleSide.Player : BubbleSide.Others;
				_senderId 	= 	node["user_id_sender"].Value;
				setIconImage(node["sender_leader_pet"].Value);

				petID 	= 	node["sender_leader_pet"].Value;

				string msg 	= 	node["message"].Value;

				string position = string.Empty;
				// Leader and co-leader get a localized title in an NGUI color markup span after
				// the name; other positions get nothing.
				if(node["sender_position"].AsInt == (int)GuildMemberData.GuildPos.Leader)
				{
					position = string.Format(" [9DE308FF]({0})[-]", Localization.Get("president"));
				}
				else if(node["sender_position"].AsInt == (int)GuildMemberData.GuildPos.CoLeader)
				{
					position = string.Format(" [9DE308FF]({0})[-]", Localization.Get("vicePresident"));
				}

				lb_name.text = sender_name + position;

				// Compares whole calendar dates, so earlier months and month boundaries are handled.
				string day = string.Empty;
				if((selfTime.Date - logDate.Date).Days == 0)
				{
					day = Localization.Get("Today");
				}
				else if((selfTime.Date - logDate.Date).Days == 1)
				{
					day = Localization.Get("lastDay");
				}
				else
				{
					// Two or more days back (for example, server March 3 against a log date of
					// March 1) fall through to the chat_day format of the log date.
					day = Localization.Format("chat_day", logDate);
				}

				lb_time.text = day + Utility.newLine + Localization.Format("chat_time", logDate);

				saySomething(msg);
			}
			else if(lb_systemMsg != null)
			{
				_senderId = string.Empty;
				petID = string.Empty;

				int actionID = node["action_id"].AsInt;
				// Actions 1 and 2 are skipped: the label keeps its text and isReady stays false.
				if(actionID != 1 && actionID != 2)
				{
					string targetString = string.Empty;
					string tarString_final = string.Empty;

					// The key pads the id to two digits, so 5 gives Action_ID_05; ids with no case
					// below leave the notice text empty.
					targetString = Localization.Get("Action_ID_" + actionID.ToString("D2"));

					switch(actionID)
					{
					case 0:
						tarString_final = string.Format(targetString, logDate.ToShortDateString());
						break;
					case 3:
						tarString_final = string.Format(targetString, target_name);
						break;
					case 4:
						tarString_final = string.Format(targetString, sender_name);
						break;
					case 5:
						tarString_final = string.Format(targetString, target_name);
						break;
					case 6:
						// Argument order differs per action: 6 passes the sender then the target,
						// 8 the target then the sender, and the localized string's {0} and {1}
						// receive them in that order.
						tarString_final = string.Format(targetString, sender_name, target_name);
						break;
					case 7:
						tarString_final = string.Format(targetString, target_name);
						break;
					case 8:
						tarString_final = string.Format(targetString, target_name, sender_name);
						break;
					}
					
					lb_systemMsg.text = tarString_final;

					// Notices wider than 570 are clamped to a 570 by 52 box, with content shrunk
					// to fit.
					if(lb_systemMsg.width > 570)
					{
						lb_systemMsg.overflowMethod = UILabel.Overflow.ShrinkContent;
						lb_systemMsg.width = 570;
						lb_systemMsg.height = 52;
						lb_systemMsg.spacingY = 2;
					}

					isReady = true;
				}


			}
		}


	}

	/// <summary>
	/// Guild history entry. Entries logged before the player joined the guild (joinGuildTime in
	/// unix seconds, 0 for no limit) are left empty.
	/// </summary>
	public void SetupWithNode(JSONNode node, int joinGuildTime = 0)
	{
		if(joinGuildTime > 0 && node["log_date"].AsLong < joinGuildTime)
			return;
		setupBubble(node);
	}

	public void SetupBubble(ChatSocket.ChatMessage chatMessage)
	{
		// There is no action check here, so every socket message becomes a chat bubble; the
		// player's own name comes from playerInfo rather than from the message.
		side 			= 	(chatMessage.uid.Equals(MainGameController.RunningGame.playerInfo.UserID)) ? BubbleSide.Player : BubbleSide.Others;
		_senderId 		= 	chatMessage.uid;
		petID 	= 	chatMessage.leaderPetId;
		setIconImage(chatMessage.leaderPetId);
		
		string msg 		= 	chatMessage.message;
		logDate 		= 	chatMessage.time;

		DateTime selfTime 	= 	GameTime.Instance.ServerTime;

		if(side == BubbleSide.Player)
		{
			lb_name.text = MainGameController.RunningGame.playerInfo.PlayerName;
		}
		else
		{
			lb_name.text = chatMessage.who;
		}
		

		string day = string.Empty;
		if((selfTime.Date - logDate.Date).Days == 0)
		{
			day = Localization.Get("Today");
		}
		else if((selfTime.Date - logDate.Date).Days == 1)
		{
			day = Localization.Get("lastDay");
		}
		else
		{
			day = Localization.Format("chat_day", logDate);
		}

		// The time is built by hand, with the hour unpadded and the minute in two digits, for
		// example 9:05.
		lb_time.text = day + Utility.newLine + logDate.Hour + ":" + logDate.Minute.ToString("D2");

		saySomething(msg);
	}
	
	protected void saySomething (string msg)
	{
		// Emoji messages get double font size and, in resizeBubble, no bubble body or tail.
		isEmoji = UIEmojiLabel.HasEmoji(msg);

		// String size resize
		lb_msg.fontSize = !isEmoji ? 30 : 60;

		lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
		lb_msg.text = msg;

		// The label's new size can only be read after a frame end, so the layout runs in the
		// coroutine.
		StartCoroutine (resizeBubble ());
	}

	protected void setIconImage(string PetID)
	{
		// An empty id leaves the previous icon texture in place.
		if(PetID != string.Empty)
		{
			iconImage.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(PetID);
		}
	}

	protected IEnumerator resizeBubble ()
	{
		// Each wait lets NGUI apply the previous size or overflow change before the next step
		// reads the width or height.
		yield return new WaitForEndOfFrame ();

		// For example, text measuring 500 wide switches to ResizeHeight and is pinned to 350, so
		// it wraps and grows taller; text 30 wide is set to 50.
		if (lb_msg.width >= maxWidth) 
		{
			lb_msg.overflowMethod = UILabel.Overflow.ResizeHeight;

			yield return new WaitForEndOfFrame ();

			lb_msg.width = maxWidth;
		} 
		else if (lb_msg.width < minWidth) 
		{
			lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
			
			yield return new WaitForEndOfFrame ();
			
			lb_msg.height = minHeight;
			lb_msg.width = minWidth;
		}

		yield return new WaitForEndOfFrame();

		bubble_body.gameObject.SetActive(!isEmoji);
		buddle_tail.gameObject.SetActive(!isEmoji);

		if(side == BubbleSide.Player)
		{
			// The tail sits on the body's right edge for the player: a body 200 wide and a tail 20
			// wide give x = 100 + 10 - 6 = 104, using integer division; for others it is mirrored,
			// lowered by 7 and flipped.
			buddle_tail.transform.localPosition = new Vector3(bubble_body.width/2 + buddle_tail.width/2 - 6, bubble_body.height / 2, 0f);
			buddle_tail.flip = UIBasicSprite.Flip.Nothing;
			bubble_body.color = buddle_tail.color = myMsgColor;
		}
		else if(side == BubbleSide.Others)
		{
			buddle_tail.transform.localPosition = new Vector3(-bubble_body.width/2 - buddle_tail.width/2  + 6, bubble_body.height/2 - 7, 0f);
			buddle_tail.flip = UIBasicSprite.Flip.Horizontally;
			bubble_body.color = buddle_tail.color = theirsMsgColor;
		}
		
		yield return new WaitForEndOfFrame ();

		// Message Panel To Right 
		if(side == BubbleSide.Player)
		{
			// Player text is placed from the right: a width of 200 gives x = 320 - 100 - 30 = 190.
			lb_msg.transform.localPosition = new Vector3(320 - lb_msg.width/2 - 30, -15f, 0.0f);

			// The time label is anchored to the left of its target (offsets -100 to -10) for the
			// player and to the right (10 to 100) for others; emoji bubbles lift it by 30.
			lb_time.leftAnchor.relative = 0.0f;
			lb_time.leftAnchor.absolute = -100;

			lb_time.rightAnchor.relative = 0.0f;
			lb_time.rightAnchor.absolute = -10;

			lb_time.bottomAnchor.absolute = !isEmoji ? 0 : 30;
			lb_time.UpdateAnchors();
			lb_time.alignment = NGUIText.Alignment.Right;

			chatIconContainer.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(false);
		}
		else if(side == BubbleSide.Others)
		{
			// Others' text starts after the icon: an icon x of -300 and a width of 200 give -300 +
			// 40 + 100 + 45 = -115.
			lb_msg.transform.localPosition = new Vector3(chatIconContainer.transform.localPosition.x + 40 + lb_msg.width /2 + 45, -15.0f, 0.0f);
			
			chatIconContainer.gameObject.SetActive(true);
			lb_name.gameObject.SetActive(true);

			lb_time.leftAnchor.relative = 1.0f;
			lb_time.leftAnchor.absolute = 10;
			
			lb_time.rightAnchor.relative = 1.0f;
			lb_time.rightAnchor.absolute = 100;

			lb_time.bottomAnchor.absolute = !isEmoji ? 0 : 30;
			lb_time.UpdateAnchors();
			lb_time.alignment = NGUIText.Alignment.Left;
		}

		yield return new WaitForEndOfFrame();

		isReady = true;

		yield break;
	}

	public void ShowAddFriendPopup()
	{
		// Checks run in order: a blocked friend system shows its tip, an existing friend shows a
		// notice, and otherwise the confirm popup opens.
		if(MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend))
		{
			PopupAlert.ShowAlertMessage(MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Friend].Tips, 2, "eb3b1e");
		}
		else if(MainGameController.RunningGame.playerInfo.FriendIDList.Contains(_senderId))
		{
			PopupAlert.ShowAlertMessage(Localization.Get("10000_ALREADY_FRIEND").Replace("(10000)", string.Empty), 2, "eb3b1e");
		}
		else
		{
			// The popup is parented to the current content layer at z -100 with unit scale;
			// confirming it calls addFD.
			GameObject obj = GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/Result/AddFDConfirmPopup") as GameObject) as GameObject;
			obj.transform.parent = MainGameController.RunningGame.pageManager._currentDisplayConetentLayer.transform;
			obj.transform.localPosition = new Vector3(0,0,-100);
			obj.transform.localScale = Vector3.one;
			
			var confirm = obj.GetComponent<AddFDPopup>();
			if(confirm != null)
			{
				confirm.importPlayerData(lb_name.text, petID, addFD);
			}
		}


	}

	private void addFD(TeamateData sender)
	{
		// The request body carries the stored _senderId as user_id.
		Hashtable obj = new Hashtable ();
		obj.Add ("user_id", _senderId);

		var apiData = new APIRequest (APIPath.AddFdRequest, NetworkHandler.HTTP_METHOD_POST, obj);
		apiData.dontShowDataOutOfSync = true;

		// All three response callbacks hide this indicator; only the third reads friend_id and,
		// when it is present, passes it to ChatSocket.AcceptFriend.
		Utility.showLoadingIndicator (false, 0.5f);

		APIRequester.Instance.SendAPIRequestWithResponse (
			apiData,
			( responseJSONNode ) =>
			{
				Utility.hideHalfLoadingIndicator ();
				
			},
			( responseWWW, apiError ) =>
			{
				Utility.hideHalfLoadingIndicator ();
			},
			( responseJson ) =>
			{
				Utility.hideHalfLoadingIndicator ();

				if(responseJson["friend_id"] != null)
				{
					// send socket
					ChatSocket.Instance.AcceptFriend((string)responseJson["friend_id"]);
				}

			}
		);

	}
}
