using UnityEngine;
using System;

/// <summary>
/// Chat page hosting the global, guild and private rooms, with tab switching and unread markers per
/// channel.
/// </summary>
public class ChatGroupPage : PageControllerBase
{
	public MessagerControllerPanel	messageControl;
	public GuildChatRoomPage guildChatRoopm;
	public ChatRoomPage chatRoom;

	public PrivateChatRoomPage prviatePage;

	public GameObject newGlobalMessageTips;
	public GameObject newGuildMessageTips;
	public GameObject newPrivateMessageTips;

	public ChatSocket.ChatType type = ChatSocket.ChatType.GlobalChat;

	public override void pageSignature ()
	{
		signature = PageSignature.ChatGroupPage;
	}

	public override void Start ()
	{
		base.Start();
		
		destroyWhenPop = true;

		SetUp(ChatSocket.ChatType.GlobalChat);
		buttonBar.OnTabBarSelected = onTabBarSelected;
	}

    public TabBar buttonBar;
    public UIButton[] channelTabs;
	public UIButton globalTab;
	public UIButton guildTab;

    public UIButton privateTab;
	public UIPanel buttonPanel;

	public bool creatingList;

	/// <summary>
	/// Order matters: the unread flag of the channel being left is cleared before this.type is
	/// overwritten.
	/// </summary>
	public void SetUp(ChatSocket.ChatType type)
	{
		if (this.type == ChatSocket.ChatType.GlobalChat)
		{
			ChatSocket.hadNewGlobalMessage = false;
			newGlobalMessageTips.SetActive(false);
		}
		else if (this.type == ChatSocket.ChatType.GuildChat)
		{
			NavBar.Instance.hadNewGuildChatMessage = false;
			newGuildMessageTips.SetActive(false);
		}

		ChatSocket.ChatType oldType = this.type;
		this.type = type;

		// Guild room loading is stopped on every switch and restarted only when switching to
		// guild.
		guildChatRoopm.StopAllCoroutines ();
		guildChatRoopm.forceStopSetup = true;

		UIButton btn = null;
		switch (type) 
		{
		case ChatSocket.ChatType.GlobalChat:

			Title = Localization.Get("global_chatroom");
			btn = globalTab;

			// The global composer shows the player's current leader pet.
			MessagerControllerPanel.iconPetId = MainGameController.RunningGame.playerInfo.LeaderPetData.pet_id;
			messageControl.DisplayModeUpdate(MessagerControllerPanel.DisplayMode.Global);

			chatRoom.chatType = ChatSocket.ChatType.GlobalChat;
			ChatSocket.hadNewGlobalMessage = false;
			chatRoom.didAppear();
			chatRoom.SetUpHistory();
			
			prviatePage.gameObject.SetActive(false);
			break;	
		case ChatSocket.ChatType.GuildChat:

			Title = Localization.Get("guild_chatroom");
			btn = guildTab;

			messageControl.DisplayModeUpdate(MessagerControllerPanel.DisplayMode.GuildChat);

			// Guild and private rooms clear these callbacks so no earlier room keeps receiving
			// messages.
			MainSceneController.Instance.TalkCallBack = null;
			MainSceneController.Instance.ReceviceCallBack = null;

			guildChatRoopm.forceStopSetup = false;
			guildChatRoopm.Loading ();
			prviatePage.gameObject.SetActive(false);
			NavBar.Instance.hadNewGuildChatMessage = false;
			break;
			
		case ChatSocket.ChatType.FriendChat:
			// Leaving for private chat empties the room being left. Any old type except global is
			// taken as guild.
			if(oldType == ChatSocket.ChatType.GlobalChat)
				chatRoom.ClearBubbleList();
			else
				guildChatRoopm.ClearBubbleList();

			Title = Localization.Get("private_chatroom");
			btn = privateTab;

			messageControl.DisplayModeUpdate(MessagerControllerPanel.DisplayMode.Private); 

			MainSceneController.Instance.TalkCallBack = null;
			MainSceneController.Instance.ReceviceCallBack = null;
			prviatePage.gameObject.SetActive(true);

			prviatePage.didAppear();
			break;	
		}


		// Tab art is chosen by swapping "Off" and "On" in the sprite name, so tab sprite names
		// must contain one of them.
		foreach (UIButton switchBtn in channelTabs)
		{
			if(btn == switchBtn)
			{
				switchBtn.normalSprite = switchBtn.normalSprite.Replace("Off", "On");
			}
			else
			{
				switchBtn.normalSprite = switchBtn.normalSprite.Replace("On", "Off");
			}
		}
	}
    
    void Update()
    {
        // Drops a stale guild unread flag once the player has no guild.
        if(NavBar.Instance.hadNewGuildChatMessage && MainGameController.RunningGame.playerInfo.guildData == null)
        {
            NavBar.Instance.hadNewGuildChatMessage = false;
        }

        // Each channel's marker is refreshed only while another channel is open. The private
        // marker is refreshed always.
        switch (type)
        {
            case ChatSocket.ChatType.GlobalChat:
                if (newGuildMessageTips.activeSelf != NavBar.Instance.hadNewGuildChatMessage)
                {
                    newGuildMessageTips.SetActive(NavBar.Instance.hadNewGuildChatMessage);
                }
                break;
            case ChatSocket.ChatType.GuildChat:
                if (newGlobalMessageTips.activeSelf != ChatSocket.hadNewGlobalMessage)
                {
                    newGlobalMessageTips.SetActive(ChatSocket.hadNewGlobalMessage);
                }
                break;
            case ChatSocket.ChatType.FriendChat:
                if (newGuildMessageTips.activeSelf != NavBar.Instance.hadNewGuildChatMessage)
                {
                    newGuildMessageTips.SetActive(NavBar.Instance.hadNewGuildChatMessage);
                }

                if (newGlobalMessageTips.activeSelf != ChatSocket.hadNewGlobalMessage)
                {
                    newGlobalMessageTips.SetActive(ChatSocket.hadNewGlobalMessage);
                }
                break;
        }

        if (newPrivateMessageTips.activeSelf != ChatSocket.hadNewPrivateMessage)
        {
            newPrivateMessageTips.SetActive(ChatSocket.hadNewPrivateMessage);
        }
    }

	void OnDestroy()
	{
	}

	/// <summary>
	/// Leaving the page marks the channel being viewed as read.
	/// </summary>
	public override void didDisappear ()
	{
		base.didDisappear ();

		NavBar.Instance.ShowChatButton(true);

		switch (type)
        {
            case ChatSocket.ChatType.GlobalChat:
                ChatSocket.hadNewGlobalMessage = false;
                break;
            case ChatSocket.ChatType.GuildChat:
                NavBar.Instance.hadNewGuildChatMessage = false;
                break;
        }
	}

	public override void didAppear ()
	{
		NavBar.Instance.navTitleBar.Visible(true, true);
		Utility.ResetRenderOrder(messageControl.gameObject, 30, true);
	}
	
	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear (isPageIn, nextPage);
	}

	public bool titleIn;

	public override void TitleBarAfterIn ()
	{
		base.TitleBarAfterIn ();

		titleIn = true;
	}

	public override void TitleBarBeforeOut ()
	{
		base.TitleBarBeforeOut ();

		titleIn = false;
	}

	public override void TitleBarBeforeIn ()
	{
		base.TitleBarBeforeIn ();

		NavTitleBar bar = NavBar.Instance.navTitleBar;
	}

	float switchTime;

	/// <summary>
	/// Debounced to one switch per second and ignored until the title bar is in. Global and guild
	/// toggle each other; friend re-runs its own setup.
	/// </summary>
	public void ChangeChatRoom()
	{
		if(UnityEngine.Time.time - switchTime > 1.0f)
		{
			switchTime = UnityEngine.Time.time;

			if(titleIn)
			{
				switch (type) 
				{
                    case ChatSocket.ChatType.Battle:
                        break;
                    case ChatSocket.ChatType.LobbyChat:
                        break;
                    case ChatSocket.ChatType.GlobalChat:
                        ChatSocket.hadNewGlobalMessage = false;
                        SetUp(ChatSocket.ChatType.GuildChat);
                        break;	
                    case ChatSocket.ChatType.GuildChat:
                        NavBar.Instance.hadNewGuildChatMessage = false;
                        SetUp(ChatSocket.ChatType.GlobalChat);
                        break;
                    case ChatSocket.ChatType.FriendChat:
                        SetUp(ChatSocket.ChatType.FriendChat);
                        break;
				}
			}
		}

	}

	/// <summary>
	/// The tab bar has two tabs: index 0 is global, 1 is private. Other indexes do nothing.
	/// </summary>
	protected void onTabBarSelected(int selectedIndex)
	{
		switch (selectedIndex) 
		{
		case 0:
			SwitchToGlobalChannel();
			break;
		case 1:
			SwitchToPrivateChannel();
			break;
		}
	}

	public void SwitchToGlobalChannel()
	{
		if(type != ChatSocket.ChatType.GlobalChat && titleIn)
        {
            ChatSocket.hadNewGlobalMessage = false;
			newGlobalMessageTips.SetActive(false);
			SetUp(ChatSocket.ChatType.GlobalChat);
		}
	}

	/// <summary>
	/// Blocked while the guild system is locked or the player has no guild. The lock tip wins over
	/// the no-guild tip.
	/// </summary>
	public void SwitchToGuildChannel()
	{
		if(type != ChatSocket.ChatType.GuildChat && titleIn)
		{
			if(MainSceneController.Instance.lockGuild != null || MainGameController.RunningGame.playerInfo.guildData == null)
			{
				string tips = MainSceneController.Instance.lockGuild == null ? Localization.Get("noGuild") :  MainSceneController.Instance.lockGuild.Tips;
				PopupAlert.ShowAlertMessage(tips, 2, "eb3b1e");
			}
			else
			{
				NavBar.Instance.hadNewGuildChatMessage = false;
				newGuildMessageTips.SetActive(false);
				SetUp(ChatSocket.ChatType.GuildChat);
			}
		}
	}

	public void SwitchToPrivateChannel()
	{
		if(type != ChatSocket.ChatType.FriendChat && titleIn)
		{
			if(MainSceneController.Instance.lockFriend != null)
			{
				string tips = MainSceneController.Instance.lockFriend.Tips;
				PopupAlert.ShowAlertMessage(tips, 2, "eb3b1e");
			}
			else
				SetUp(ChatSocket.ChatType.FriendChat);
		}
	}
}
