/*
 * Fills one chat or guild-log bubble from either a JSON log node or a socket chat message, then
 * lays it out over several frames. Both setup paths pick the side by comparing the sender id with
 * the running player's id, build a day label plus a time, and pass the text to saySomething.
 * saySomething picks the font size for emoji or plain text and starts resizeBubble. resizeBubble
 * waits for end of frame between steps so label sizes are recomputed, clamps width, positions
 * tail, text and time per side, and finally sets isReady. Guild system actions skip the bubble and
 * write lb_systemMsg directly.
 */
using UnityEngine;
using System.Collections;
using System;

public class ChatBubble_Private : MonoBehaviour
{
	[Header("Bubble Elements")]
	[SerializeField]
	protected UISprite bubble_body;
	[SerializeField]
	protected UISprite buddle_tail;
	[SerializeField]
	protected UILabel lb_msg;
	[SerializeField]
	protected UILabel lb_name;
	[SerializeField]
	protected UILabel lb_time;

    /// <summary>
    /// setupBubble sets this from log_id; SetupBubble leaves it at its current value.
    /// </summary>
    public int chatID = -1;
    /// <summary>
    /// Width limits used by resizeBubble: text at or above 250 wraps at 250, and text narrower than
    /// 50 is widened to 50.
    /// </summary>
    private const int maxWidth = 250;
	private const int minWidth = 50;
	private const int minHeight = 0;
	private bool isEmoji;

    private Color myMsgColor = new Color(0.658823549f, 0.9058824f, 0.894117653f);
    private Color theirsMsgColor = Color.white;

    public string message
    {
        get
        {
            return lb_msg.text;
        }
    }

    public string senderName
    {
        get
        {
            return lb_name.text;
        }
    }

    /// <summary>
    /// Set true at the end of resizeBubble or right after a guild system message is written; it
    /// stays false for skipped actions 1 and 2 and for nodes without action_id.
    /// </summary>
    public bool isReady = false;
    public BubbleSide side = BubbleSide.Player;
	private string _senderId = string.Empty;
	protected DateTime logDate;

	[Header("Guild Manage Message Element")]
	[SerializeField]
	private UILabel lb_systemMsg;

	[Header("Font")]
	[SerializeField]
	private UIFont emojiFont;

	public enum BubbleSide
	{
		Player,
		Others
	}
    
    private void Awake()
    {
        if (lb_msg != null)
        {
            lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
            // Starts far off-screen; resizeBubble later moves it beside the bubble once its size
            // is known.
            lb_msg.transform.localPosition = new Vector3(-1000, -1000);
        }

		if (lb_name != null)
		{
			lb_name.gameObject.SetActive(false);
		}
    }

	#region Guild Manage Message

	public void setupBubble(SimpleJSON.JSONNode node)
	{
		// Nodes without action_id are ignored entirely.
		if (node["action_id"] != null)
		{
			chatID = node["log_id"].AsInt;

			string senderName = node["sender_name"].Value;
			string targetName = node["target_name"].Value;
			long logTimestamp = node["log_date"].AsLong;
			logDate = Utility.UnixtimeToDateTime(logTimestamp, true);

			DateTime serverTime = GameTime.Instance.ServerTime;

			
			// 如果是聊天文字
			if (node["action_id"].AsInt == 9)	
			{
				// Action 9 takes the chat-line path; the sender id is compared with the current
				// player's id to choose the side.
				side = node["user_id_sender"].Value.Equals(MainGameController.RunningGame.playerInfo.UserID) ? BubbleSide.Player : BubbleSide.Others;
				_senderId = node["user_id_sender"].Value;
				string msg = node["message"].Value;

				string position = string.Empty;
				// Positions 1 and 2 append a localized title wrapped in NGUI color markup; any
				// other value appends nothing.
				if (node["sender_position"].AsInt == 1)
				{
					position = string.Format(" [9DE308FF]({0})[-]", Localization.Get("president"));
				}
				else if (node["sender_position"].AsInt == 2)
				{
					position = string.Format(" [9DE308FF]({0})[-]", Localization.Get("vicePresident"));
				}
					 
				lb_name.text = senderName + position;
				string timeString = string.Empty;
				// The difference is in calendar days, not elapsed hours: a log at 23:59 yesterday
				// read at 00:01 today gives 1, so lastDay is shown.
				int dayDiff = (serverTime.Date - logDate.Date).Days;
				if (dayDiff == 0)
				{
					timeString = Localization.Get("Today");
				}
				else if (dayDiff == 1)
				{
					timeString = Localization.Get("lastDay");
				}
				else
				{
					timeString = Localization.Format("chat_day", logDate);
				}
				
				// The time line uses the localized chat_time format here, whereas SetupBubble
				// builds hours and minutes by hand.
				lb_time.text = timeString + Utility.newLine + Localization.Format("chat_time", logDate);
				saySomething(msg);
			}

			// 如果是職稱異動訊息
			else
			{
				if (lb_systemMsg != null)
				{
					_senderId = string.Empty;
					int actionId = node["action_id"].AsInt;
					if (actionId != 1 && actionId != 2)	// 暫時 DISABLE 掉設定工會 / 取消設定工會
					{
						string systemMsg = string.Empty;
						string format = string.Empty;
						// The key is zero-padded to two digits, e.g. action 5 gives Action_ID_05.
						string key = "Action_ID_" + actionId.ToString("D2");
						format = Localization.Get(key);
						// Action ids not listed below leave systemMsg empty, so the label is
						// cleared.
						switch (actionId)
						{
							case 0:		// Action_ID_00 : XX 於 OOO 編輯工會資訊 0=time
									systemMsg = string.Format(format, logDate.ToShortDateString());
									break;
							case 3:		// Action_ID_03 : XX 加入工會
									systemMsg = string.Format(format, targetName);
									break;
							case 4:		// Action_ID_04 : XX 離開工會 0=sender
									systemMsg = string.Format(format, senderName);
									break;
							case 5:		// Action_ID_05 : XX 把 YY 踢出工會
									systemMsg = string.Format(format, targetName);
									break;
							case 6:		// Action_ID_06 : XX 將 YY 設定為副會長 0=sender 1=receiver
									systemMsg = string.Format(format, senderName, targetName);
									break;
							case 7:		// Action_ID_07 : XX 取消 YY 的副會長
									systemMsg = string.Format(format, targetName);
									break;
							case 8:		// Action_ID_08 : XX 讓出會長給 YY
									systemMsg = string.Format(format, targetName, senderName);
									break;

						}
						lb_systemMsg.text = systemMsg;
						// When the label's width with the new text exceeds 650, it is fixed at 650
						// by 52 and the content shrinks to fit instead of widening further.
						if (lb_systemMsg.width > 650)
						{
							lb_systemMsg.overflowMethod = UILabel.Overflow.ShrinkContent;
							lb_systemMsg.width = 650;
							lb_systemMsg.height = 52;
							lb_systemMsg.spacingY = 2;
						}

						isReady = true;
					}
				}
			}	
		}
	}

	#endregion

    public void SetupBubble(ChatSocket.ChatMessage chatMessage)
    {
        // Own messages show the local player's name rather than chatMessage.who.
        side = chatMessage.uid.Equals(MainGameController.RunningGame.playerInfo.UserID) ? BubbleSide.Player : BubbleSide.Others;
        _senderId = chatMessage.uid;
        string msg = chatMessage.message;

		logDate = chatMessage.time;
        DateTime server = GameTime.Instance.ServerTime;

        if (side == BubbleSide.Player)
            lb_name.text = MainGameController.RunningGame.playerInfo.PlayerName;
        else
            lb_name.text = chatMessage.who;

        string timeString = string.Empty;

        int dayDiff = (server.Date - logDate.Date).Days;
        if (dayDiff == 0)
            timeString = Localization.Get("Today");
        else if (dayDiff == 1)
            timeString = Localization.Get("lastDay");
        else
            timeString = Localization.Format("chat_day", logDate);
        
        // Minutes are zero-padded but hours are not, e.g. 9:05.
        lb_time.text = timeString + Utility.newLine + logDate.Hour + ":" + logDate.Minute.ToString("D2");
        saySomething(msg);
    }

    protected void saySomething(string msg)
    {
		// Emoji text gets font size 60 and later hides the bubble sprites; plain text gets 30.
		isEmoji = UIEmojiLabel.HasEmoji(msg);
		lb_msg.fontSize = isEmoji ? 60 : 30;
		lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
        lb_msg.text = msg;
        StartCoroutine(resizeBubble());
    }
    
    

    protected IEnumerator resizeBubble()
    {
        // Each yield gives NGUI a frame to apply the overflow or size change before lb_msg.width
        // is read again.
        yield return new WaitForEndOfFrame();
        // E.g. width 300 switches to ResizeHeight and is set to 250 so the text wraps and grows
        // downward; width 30 is set to 50 wide; widths 50 to 249 keep their natural size.
        if (lb_msg.width >= maxWidth)
        {
			lb_msg.overflowMethod = UILabel.Overflow.ResizeHeight;
            yield return new WaitForEndOfFrame();
            lb_msg.width = maxWidth;
        }

        else
        {
			if (lb_msg.width < minWidth)
			{
				lb_msg.overflowMethod = UILabel.Overflow.ResizeFreely;
				yield return new WaitForEndOfFrame();
				lb_msg.height = minHeight;
				lb_msg.width = minWidth;
			}
            
        }

        yield return new WaitForEndOfFrame();

        bubble_body.gameObject.SetActive(!isEmoji);
        buddle_tail.gameObject.SetActive(!isEmoji);

		if (side == BubbleSide.Player)
		{
			// The tail sits at the body's right edge, overlapping it by 6, at half the body's
			// height; the Others branch mirrors it to the left edge, 7 lower, and flips the
			// sprite.
			buddle_tail.transform.localPosition = new Vector3(bubble_body.width / 2 + buddle_tail.width / 2 - 6, bubble_body.height / 2, 0);
			buddle_tail.flip = UIBasicSprite.Flip.Nothing;

            bubble_body.color = myMsgColor;
            buddle_tail.color = myMsgColor;

            yield return new WaitForEndOfFrame();
            
            // Places the text so its right edge lands at 165, e.g. width 100 gives x 115; the
            // Others branch negates this so the left edge lands at -165.
            lb_msg.transform.localPosition = new Vector3(200 - lb_msg.width / 2 - 35, -15, 0);

            // Own messages anchor the time to the left side of its anchor target, spanning -100 to
            // -10 and right-aligned; the Others branch anchors to the right side from 10 to 100,
            // left-aligned.
            lb_time.leftAnchor.relative = 0;
            lb_time.leftAnchor.absolute = -100;

            lb_time.rightAnchor.relative = 0;
            lb_time.rightAnchor.absolute = -10;

            // Emoji bubbles raise the time label 30 above its bottom anchor.
            lb_time.bottomAnchor.absolute = isEmoji ? 30 : 0;

            lb_time.UpdateAnchors();
            lb_time.alignment = NGUIText.Alignment.Right;
			// The name label is hidden for own messages; the Others branch leaves its active state
			// unchanged.
			lb_name.gameObject.SetActive(false);
        }
		else if (side == BubbleSide.Others)
		{
			buddle_tail.transform.localPosition = new Vector3(-bubble_body.width / 2 - buddle_tail.width / 2 + 6, bubble_body.height / 2 - 7, 0);
			buddle_tail.flip = UIBasicSprite.Flip.Horizontally;

            bubble_body.color = theirsMsgColor;
            buddle_tail.color = theirsMsgColor;

            yield return new WaitForEndOfFrame();
            
            lb_msg.transform.localPosition = new Vector3(-(200 - lb_msg.width / 2 - 35), -15, 0);

            lb_time.leftAnchor.relative = 1;
            lb_time.leftAnchor.absolute = 10;

            lb_time.rightAnchor.relative = 1;
            lb_time.rightAnchor.absolute = 100;

            lb_time.bottomAnchor.absolute = isEmoji ? 30 : 0;

            lb_time.UpdateAnchors();
            lb_time.alignment = NGUIText.Alignment.Left;
        }

		yield return new WaitForEndOfFrame();
        // Callers can poll isReady to know the layout has settled.
        isReady = true;
    }
}
