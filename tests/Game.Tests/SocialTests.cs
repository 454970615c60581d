using System.Linq;
using Xunit;

// Mail, missions, friends, messages, leaderboard, settings and profile, each run from the main page
// as a player runs it, on the server stand-in's data (stubs/GameServer/data/api/...).
[Collection("Host")]
public class SocialTests : System.IDisposable
{
	readonly HostFixture host;

	public SocialTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static string[] Calls(int from)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Skip(from).Select(r => r.Method + " " + r.Path + " " + string.Join(",", r.Parameters.Select(p => p.Key + "=" + p.Value))).ToArray();
		}
	}

	static int CallCount()
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Count;
		}
	}

	// The main page anew, once its loading is over (a click meanwhile is not taken).
	void MainPage()
	{
		host.MainPage();
		for (int i = 0; i < 40 && (Utility.IsLoading || MainPageController.instance == null); i++) Host.Run("wait 0.5");
		Host.Run("wait 1");
	}

	[Fact]
	public void Mail_lists_opens_claims_one_and_claims_all()
	{
		MainPage();
		// The main page's new-mail sign: init_game's mails are new and unread.
		Assert.True(MainPageController.instance.m_NewMailSign.gameObject.activeSelf);
		int from = CallCount();
		Host.Run("call pageMain onMailClick");
		string box = HostFixture.WaitFor("label m_LabelTitle: Compensation", 5f);
		// Pinned first, then the newest; get_new_mails brought the last one.
		string[] titles = box.Split('\n').Where(l => l.StartsWith("label m_LabelTitle: ")).ToArray();
		Assert.Equal(new[] { "Event calendar", "Welcome gift", "Maintenance notice", "Compensation" }, titles.Select(l => l.Substring(20)));
		Assert.Contains("label m_LabelSender: mailSender: GameSystem_GM", box);

		// The pinned mail's delete button is greyed and takes no click.
		Host.Run("call MailSelect(Clone)#1 onMailClick");
		HostFixture.WaitFor("label m_Title: Event calendar", 2f);
		Assert.Equal("collider off: m_BtnDelete takes no click\n", Host.Run("click m_BtnDelete"));

		// A plain mail opened next (the same popup) is marked read; its delete button takes the
		// click again, and the mail leaves the list.
		Host.Run("call MailSelect(Clone)#3 onMailClick");
		Assert.Contains("label m_Content: The server rests", HostFixture.WaitFor("label m_Title: Maintenance notice", 2f));
		Host.Run("wait 1");
		Assert.Equal("", Host.Run("click m_BtnDelete"));
		Host.Run("call MailPopupPage OnDeleteClick");
		Host.Run("wait 2");
		Assert.DoesNotContain("Maintenance notice", Host.Show());
		Assert.True(MainGameController.RunningGame.playerInfo.MailList[302].Read);

		Host.Run("call MailSelect(Clone)#2 onMailClick");
		string mail = HostFixture.WaitFor("label m_Title: Welcome gift", 2f);
		Assert.Contains("label m_Content: Thank you for playing, Tester!", mail);
		Assert.Contains("label CommonAmountLabel: 100", mail);
		Assert.Contains("label CommonAmountLabel: 5000", mail);
		Assert.Contains("button m_BtnClaim", mail);
		Host.Run("call MailPopupPage OnClaim");
		Assert.Contains("label gems: 440", HostFixture.WaitFor("label gems: 440", 3f));

		Host.Run("call MailBoxPage(Clone) OnClaimAllMailsClick");
		string all = HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 3f);
		Assert.Contains("label gems: 490", all);
		Assert.Contains("label CommonAmountLabel: 50", all);
		// The server took the new flags off (mark_mail_un_new), so the sign has no new mail left to show.
		Assert.DoesNotContain(MainGameController.RunningGame.playerInfo.MailList.Values, m => m.NewMailCheck());

		string[] calls = Calls(from);
		Assert.Contains("GET /api/mail/get_new_mails ", calls);
		Assert.Contains("GET /api/mail/mark_mail_un_new ", calls);
		Assert.Contains("POST /api/mail/mark_mail_as_read mail_id=302", calls);
		Assert.Contains(calls, c => c.StartsWith("POST /api/mail/delete_mail ") && c.Contains("mail_id=302") && c.Contains("delete_all=0"));
		Assert.Contains("POST /api/mail/claim_mail_reward mail_id=301", calls);
		Assert.Contains("GET /api/mail/claim_all ", calls);
	}

	[Fact]
	public void Missions_list_daily_quests_claim_one_and_list_achievements()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call pageMain OnRewardClick");
		string daily = HostFixture.WaitFor("label m_Description: Win 3 battles", 6f);
		// The claimable quest first, with its progress, reward and activity points.
		Assert.Contains("label m_Description: Log in today\nlabel m_RewardTitle: reward: \nbutton m_Button\nlabel m_UILabel: claimReward\nlabel m_ProgressLabel: 1/1\nlabel CommonAmountLabel: 20\nlabel activityLabel: +20", daily);
		Assert.Contains("label m_ProgressLabel: 1/3", daily);
		Assert.Contains("label m_UILabel: 120", daily);  // the last activity reward box

		Host.Run("call QuestElement(Clone)#1 OnClaimRewardClick");
		HostFixture.WaitFor("label gems: 360", 4f);
		Host.Run("wait 1.5");  // the list is sorted again after the reward's animation
		string claimed = Host.Show();
		Assert.Contains("label m_CurrentDonatePoint: 20", claimed);
		// Collected sinks below the open quest.
		Assert.True(claimed.IndexOf("Win 3 battles") < claimed.IndexOf("Log in today"));

		// The first activity box (20 points, reached by the claim): its popup claims its reward.
		try
		{
			Host.Run("call box1 OnBoxClicked");
			Assert.Contains("label _LabelClaim: claim\n", HostFixture.WaitFor("label TitleLabel: claim_reward", 3f));
			Host.Run("call DailyQuestActivityRewardPopup OnBtnClaimClicked");
			Assert.Contains("label _LabelClaim: claimedAlready", HostFixture.WaitFor("label coins: 13,500", 4f));
			Assert.Equal(RewardBoxModule.RewardBoxState.Opened, UnityEngine.GameObject.Find("box1").GetComponent<RewardBoxModule>().BoxState);
			Host.Run("call DailyQuestActivityRewardPopup OnClose");
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/quest/get_daily_quest_activity_reward");
		}

		Host.Run("click tabAchievements");
		string achievements = HostFixture.WaitFor("label m_Description: Own 5 pets", 4f);
		Assert.Contains("label m_Description: Reach player level 10", achievements);
		Assert.Contains("label m_ProgressLabel: 12/10", achievements);
		Assert.Contains("label m_ProgressLabel: 2/5", achievements);

		string[] calls = Calls(from);
		Assert.Contains("GET /api/quest/daily_quest_data ", calls);
		Assert.Contains("GET /api/quest/achievement_data ", calls);
		Assert.Contains("POST /api/quest/claim_quest_reward reward_id=1001", calls);
		Assert.Contains("POST /api/quest/claim_daily_quest_activity_reward id=1", calls);
	}

	[Fact]
	public void Daily_sign_in_lists_the_days_and_signs_in_for_today()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call pageMain onDailySigninClicked");
		string popup = HostFixture.WaitFor("label lb_day: 6", 3f);
		Assert.Contains("label CommonAmountLabel: 50\nlabel lb_day: 3\nlabel CommonAmountLabel: 3000\nlabel lb_day: 3", popup);
		Assert.Contains("label CommonAmountLabel: 200\nlabel lb_day: 6", popup);  // the final reward
		// The record's count "10": day 1 signed, day 2 missed, day 3 is today's (its last sign-in was days ago).
		DailyRewardController[] days = Assert.Single(UnityEngine.Object.FindObjectsOfType<DailySignInPopup>()).GetComponentsInChildren<DailyRewardController>();
		Assert.Equal(new[] { DailyRewardController.CellMode.owned, DailyRewardController.CellMode.missed, DailyRewardController.CellMode.toGet, DailyRewardController.CellMode.toGet, DailyRewardController.CellMode.normal },
			days.Take(5).Select(d => d.Mode));

		Host.Run("wait 1");  // today's cells pop up first
		Host.Run("call DailySignInPopup OnClick_GetDaily");
		Assert.Contains("label gems: 390", HostFixture.WaitFor("label gems: 390", 3f));
		Host.Run("wait 1");
		Assert.Equal(DailyRewardController.CellMode.owned, days[2].Mode);
		Assert.Equal("101", MainGameController.RunningGame.playerInfo.playerDailySignInRecord.count);
		Assert.Contains("POST /api/user/sigin_get_reward group_id=DS2612", Calls(from));
		Host.Run("call DailySignInPopup OnClose");
		Host.Run("wait 1");
		Assert.DoesNotContain("lb_day", Host.Show());

		// The game left running into the next day (the popup seen yesterday): the day's first main
		// page opens it by itself.
		MainGameController.RunningGame.playerInfo.lastSignIn = GameTime.Instance.ServerTime.Date.AddDays(-1);
		MainGameController.RunningGame.RestorePageActionEnd();
		MainPage();
		Assert.Contains("lb_day", HostFixture.WaitFor("lb_day", 5f));
		Host.Run("wait 1");
		Host.Run("call DailySignInPopup OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void Seven_day_and_newbie_quests_list_their_days_progress_and_claim()
	{
		MainPage();
		int from = CallCount();
		Host.Run("click 4.QuestEvent");
		string week = HostFixture.WaitFor("label m_Description: Win 3 story battles", 4f);
		Assert.Contains("label claimAllProgressLabel: 1/3\nlabel CommonAmountLabel: 300", week);  // days done of three, the final reward
		Assert.Contains("label m_Description: Log in on the first day\nlabel m_RewardTitle: reward: \nbutton m_Button\nlabel m_UILabel: claimReward\nlabel m_ProgressLabel: 1/1\nlabel CommonAmountLabel: 60", week);
		Assert.Contains("label m_ProgressLabel: 2/3\nlabel CommonAmountLabel: 2000", week);
		// The event began yesterday: days 1 and 2 are open; day 3 (tomorrow) and the days without quests are locked.
		SevenDayMissionPage page = UnityEngine.Object.FindObjectsOfType<SevenDayMissionPage>().Single(p => p.name == "SevenDayMissionPage(Clone)");
		Assert.Equal(new[] { false, false, true, true, true, true, true }, page.DaySelectMask.Select(m => m.gameObject.activeSelf));
		Host.Run("call SevenDayQuestCell_v2(Clone)#1 OnClaimRewardClick");
		string claimed = HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 4f);
		Assert.Contains("label gems: 400", claimed);
		Assert.Contains("label CommonAmountLabel: 60\nlabel m_LabClose: close", claimed);
		Host.Run("call GachaBoxPopup OnClose");
		Host.Run("call SevenDayMissionPage(Clone) SelectDay 1");
		Assert.Contains("label m_ProgressLabel: 0/1\nlabel CommonAmountLabel: 80", HostFixture.WaitFor("label m_Description: Summon a pet", 3f));

		MainPage();
		Host.Run("click 5.NewbieQuestEvent");
		string newbie = HostFixture.WaitFor("label m_Description: Level up pets 3 times", 4f);
		Assert.Contains("label title: newbieQuestEvent", newbie);
		Assert.Contains("label claimAllProgressLabel: 0/2", newbie);  // no final quest: no day counts as done
		Assert.Contains("label m_Description: Clear stage 1-5\nlabel m_RewardTitle: reward: \nbutton m_Button", newbie);
		Host.Run("call SevenDayQuestCell_v2(Clone)#1 OnClaimRewardClick");
		Assert.Contains("label gems: 370", HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 4f));
		Host.Run("call GachaBoxPopup OnClose");

		// A seven-day cell's way to a pet quest opens the summon page: pets are open to this player.
		// (The cell, which no page here builds, is kept inactive.)
		UnityEngine.GameObject cellObject = new UnityEngine.GameObject("SevenDayQuestCell");
		cellObject.SetActive(false);
		SevenDayQuestCell cell = cellObject.AddComponent<SevenDayQuestCell>();
		typeof(SevenDayQuestCell).GetField("questSetting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(cell, new EventQuestSetting(SimpleJSON.JSON.Parse("{\"id\": 4199, \"game_system\": " + (int)GameSystem.Pet + "}")));
		cell.OnClick_Redirect();
		Assert.Contains("label title: summon", HostFixture.WaitFor("label title: summon", 5f));
		UnityEngine.Object.Destroy(cellObject);
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 1");

		string[] calls = Calls(from);
		Assert.Contains("GET /api/quest/event_quest_data ", calls);
		Assert.Contains("POST /api/quest/claim_event_quest quest_id=4111", calls);
		Assert.Contains("POST /api/quest/claim_event_quest quest_id=4211", calls);
	}

	[Fact]
	public void Settings_push_switch_rename_logout_and_log_in_again_then_a_gift_code()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call MainSceneController ShowSettingPage");
		string settings = HostFixture.WaitFor("label versionLabel: v1", 4f);
		Assert.Contains("button giftCodeButton", settings);  // init_setting's redeem_state

		// A push switch flipped in its popup is kept when the popup closes.
		bool fullAp = Config.Notification_FULL_AP;
		Host.Run("call SettingPage(Clone) OnNotificationSetting");
		Host.Run("wait 0.5");
		Host.Run("call _apSwitch OnClick");
		Host.Run("call PushNotificationPopupPage OnClose");
		Host.Run("wait 1");
		Assert.Equal(!fullAp, Config.Notification_FULL_AP);

		// The profile and a rename.
		Host.Run("call MainSceneController ShowProfile");
		Assert.Contains("label playerUID: 10001", HostFixture.WaitFor("label playerUID:", 3f));
		Host.Run("call PlayerProfile(Clone) ShowRename");
		Host.Run("type PlayerProfile(Clone)/rename/inputField Hero!");
		Host.Run("call PlayerProfile(Clone)/rename OnClick_Yes");
		Assert.Contains("label newName: Hero\n", Host.Show());  // the name rule drops the mark
		Host.Run("call PlayerProfile(Clone)/rename OnClick_Confirm");
		Assert.Contains("label playerName: Hero", HostFixture.WaitFor("label playerName: Hero", 3f));

		// A language change logs out to the login scene, which asks for the language among the server
		// list's; the pick is sent, stored for later starts, and a click on the stored account's button
		// signs in again (the server kept the new name).
		Host.Run("call SettingPage(Clone) OnClick_ChangeLanguage");
		// A plain notice: no cost line.
		Assert.DoesNotContain("costLabel", HostFixture.WaitFor("label messageLabel: Language_Change_Message", 2f));
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("scene Game_Login", HostFixture.WaitFor("button 0_zh", 15f));
		Assert.Contains("button 1_en\nlabel Label: English\nlabel Label (1): EN\nbutton 0_zh\nlabel Label: 中文\nlabel Label (1): 中\n", Host.Show());
		int relogin = CallCount();
		Host.Run("click 0_zh");
		HostFixture.WaitFor("button ResetObj", 15f);
		Assert.Equal("zh", SimpleJSON.JSONNode.LoadFromFile(Config.PersistentConfigPath)[ConfigKey.kLanguage].Value);
		Host.Run("click ResetObj");
		Assert.Contains("label playerName: Hero", HostFixture.WaitFor("label playerName: Hero", 30f));

		Host.Run("wait 2");
		Host.Run("call MainSceneController ShowSettingPage");
		HostFixture.WaitFor("label versionLabel: v1", 4f);
		// After the new login, a gift code: none yet keeps the claim button off; ten characters
		// turn it on, and the code is sent.
		Host.Run("call SettingPage(Clone) GiftCodeInput");
		HostFixture.WaitFor("label _lb_title: giftRedemption", 3f);
		Assert.False(GameObjectNamed("claimButton").GetComponent<UIButton>().isEnabled);
		Host.Run("type _inputField GIFT2026AB");
		Assert.True(GameObjectNamed("claimButton").GetComponent<UIButton>().isEnabled);
		Host.Run("call GiftCodeInput(Clone) ClaimGift");
		Assert.Contains("label messageLabel: claimGiftSuccess", HostFixture.WaitFor("claimGiftSuccess", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		Host.Run("wait 1");

		string[] calls = Calls(from);
		Assert.Contains("POST /api/user/calim_gift code=GIFT2026AB", calls);
		Assert.Contains("POST /api/user/change_nickname display_name=Hero", calls);
		Assert.Contains(Calls(relogin), c => c.StartsWith("GET /api/system/assets_download ") && c.Contains("lang=zh"));
		Assert.True(Calls(relogin).Any(c => c.StartsWith("POST /api/user/user_login ") && c.Contains("username=tester") && c.Contains("password=tester-pass")), string.Join("\n", Calls(from)));
		// The next tests' player keeps its language and name.
		Config.Language = Localization.language = "en";
		Config.CurrentSetting[ConfigKey.kLanguage] = "en";
		lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/user/init_game");
	}

	[Fact]
	public void Friends_list_detail_send_points_requests_refuse_and_search()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call MainSceneController OnClick_PageFriend");
		string list = HostFixture.WaitFor("label lb_petName: Bob", 5f);
		// Latest login first.
		Assert.True(list.IndexOf("label lb_petName: Alice") < list.IndexOf("label lb_petName: Bob"));
		Assert.Contains("label lb_lastLogin: time_last_days", list);
		// A friend's detail: pin to the chat's top or remove (sent to the chat server).
		Host.Run("call FriendSelectionBase(Clone)#1 DelayFriendSelected");
		string friend = HostFixture.WaitFor("label TextLabel: deleteFrd", 3f);
		Assert.Contains("label NameLabel: Alice\nlabel RankLabel: 30", friend);
		Assert.Contains("label TextLabel: setChatTop", friend);
		Host.Run("call FDDetailPanel OnClose");
		Host.Run("wait 1");
		Host.Run("call FriendSelectionBase(Clone)#1 onBtnSendAPClicked");
		HostFixture.WaitFor("giftAP", 2f);

		Host.Run("call pageFriend(Clone) OnFdRequestBtnClicked");
		Assert.Contains("label lb_petName: Dave", HostFixture.WaitFor("label lb_petName: Dave", 4f));
		// A request's detail offers accept and refuse.
		Host.Run("call FriendSelectionBase(Clone)#1 DelayFriendSelected");
		string detail = HostFixture.WaitFor("label TextLabel: rejectRequest", 3f);
		Assert.Contains("label NameLabel: Carol", detail);
		Assert.Contains("label TextLabel: acceptFrd", detail);
		// Refused: the popup closes and the requests are asked again.
		Host.Run("call FdDetailAction(Clone)#2 OnButtonClicked");
		Host.Run("wait 2");
		Assert.DoesNotContain("label NameLabel: Carol", Host.Show());

		// An id that nobody has: the page's own "no friend" line; then one that exists, added.
		Host.Run("call pageFriend(Clone) OnSearchFdBtnClicked");
		Host.Run("wait 1");
		Host.Run("type _input 99999");
		Host.Run("call _searchFdPanelObj OnSearchBtnTapped");
		Assert.Contains("label UILabel: no_friend", HostFixture.WaitFor("no_friend", 3f));
		Host.Run("type _input 20021");
		Host.Run("call _searchFdPanelObj OnSearchBtnTapped");
		Assert.Contains("label lb_lv: 41", HostFixture.WaitFor("label lb_petName: Erin", 3f));
		Host.Run("call FriendSelectionBase(Clone)#1 OnAddFdClicked");
		Host.Run("wait 1");

		string[] calls = Calls(from);
		Assert.Contains("GET /api/friend/added_fd_list ", calls);
		Assert.Contains("POST /api/friend/give_friend_ap fd_user_id=20001", calls);
		Assert.Contains("GET /api/friend/fd_request_list ", calls);
		Assert.Contains("POST /api/friend/cancel_fdrequest user_id=20011", calls);
		Assert.Contains("GET /api/friend/search_friend q=99999", calls);
		Assert.Contains("GET /api/friend/search_friend q=20021", calls);
		Assert.Contains("POST /api/friend/add_fd_request user_id=20021", calls);
	}

	[Fact]
	public void Leaderboard_lists_the_pvp_board_and_the_rank_board()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call pageMain OnClick_LeaderBoard");
		// The PvP board: each player's score floored, the places past the medals numbered.
		string pvp = HostFixture.WaitFor("label m_Position: 4", 6f);
		Assert.Contains("label m_RankPoints: 2210\nlabel m_LabPlayerName: Queen Ana", pvp);
		Assert.Contains("label m_LabPlayerName: Tester\nlabel m_Position: 4", pvp);
		Host.Run("wait 2");
		Host.Run("click tabRank");
		string board = HostFixture.WaitFor("label PlayerName: Tester", 4f);
		Assert.Contains("label PlayerName: Ivy\nlabel PlayerRank: 55", board);
		Assert.DoesNotContain("m_LabPlayerName", board);  // the PvP rows hide with their tab
		Assert.True(board.IndexOf("label PlayerName: Leo") < board.IndexOf("label PlayerName: Tester"));

		string[] calls = Calls(from);
		Assert.Contains("GET /api/pvp/pvp_ranking_list type=current", calls);
		Assert.Contains("GET /api/pvp/pvp_ranking_list type=previous", calls);
		Assert.Contains("GET /api/leaderboard/get_leader_borad_rank_list ", calls);
	}

	[Fact]
	public void Leaderboard_rank_tab_picked_before_the_pvp_board_answers_shows_the_rank_board_only()
	{
		MainPage();
		Host.Run("call pageMain OnClick_LeaderBoard");
		// The rank tab at once: the PvP board's answers (current, then previous) come after it and
		// leave the rank board as its own answer made it.
		Host.Run("click tabRank");
		HostFixture.WaitFor("label PlayerName: Tester", 4f);
		Host.Run("wait 2");
		string[] names = Host.Show().Split('\n').Where(l => l.StartsWith("label PlayerName: ")).ToArray();
		Assert.Equal(new[] { "Ivy", "Leo", "Tester" }, names.Select(l => l.Substring(18)));
	}

	[Fact]
	public void Messages_step_a_conversation_through_a_reply_and_a_dear_reply_opens_the_shop()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call pageMain OnClick_WhatSex");
		string page = HostFixture.WaitFor("label energyLable: 5/10", 4f);
		Assert.Contains("label nameLabel: Beach day", page);
		Assert.Contains("label nameLabel: After the festival", page);
		Assert.Contains("label messageGroupTitle: Summer messages", page);
		Host.Run("call EventGuidePopup OnClose");  // the help of a first visit
		// A new conversation: its first message is recorded, then the replies wait for a pick.
		Host.Run("call SubThread1_1 OnClick");
		string replies = HostFixture.WaitFor("label commonMessageContent: Let me take you to dinner!", 3f);
		Assert.Contains("label npcbubbleLable: Are you free this weekend?\nlabel npcName: Tide turtle", replies);
		Assert.Contains("label energyCount: 1\nlabel commonMessageContent: Sure, where do we go?", replies);
		// Ten energy with five: the code's own message, then the shop.
		Host.Run("call reply2 OnClickMessage");
		HostFixture.WaitFor("WhatSex_NoEnoughEnergy", 1f);
		Assert.Contains("label TitleLabel: shop", HostFixture.WaitFor("label gemQtyLabel: 340", 2f));
		Host.Run("call WhatSexShopPopup OnClose");
		Host.Run("wait 1");
		// The pick is sent; the answer that follows is recorded by itself.
		Host.Run("call reply1 OnClickMessage");
		string talk = HostFixture.WaitFor("label npcbubbleLable: The beach! See you there.", 8f);
		Assert.Contains("label mebubbleLable: Sure, where do we go?", talk);
		Assert.Contains("label energyLable: 4/10", talk);

		string[] calls = Calls(from);
		Assert.Contains(calls, c => c.StartsWith("POST /api/event/what_sex_record_message ") && c.Contains("message_id=1") && c.Contains("event_id=1") && c.Contains("thread_id=1") && c.Contains("sub_thread_id=11"));
		Assert.Contains(calls, c => c.StartsWith("POST /api/event/what_sex_select_message ") && c.Contains("message_id=2") && c.Contains("event_id=1") && c.Contains("thread_id=1") && c.Contains("sub_thread_id=11"));
		Assert.Contains(calls, c => c.StartsWith("POST /api/event/what_sex_record_message ") && c.Contains("message_id=4") && c.Contains("event_id=1") && c.Contains("thread_id=1") && c.Contains("sub_thread_id=11"));
		Assert.DoesNotContain(calls, c => c.Contains("message_id=3"));
	}

	[Fact]
	public void The_profile_picks_a_new_leader_pet_and_the_pet_list_goes_back_to_the_main_page()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call MainSceneController ShowProfile");
		HostFixture.WaitFor("label playerUID: 10001", 3f);
		PlayerProfile profile = UnityEngine.Object.FindObjectOfType<PlayerProfile>();
		Assert.Equal("1", profile.info.leaderIcon.SerializedPetData.SerialId);  // init_game's leader pet
		// The leader button opens the player's pets; the back button goes back to the main page.
		Host.Run("call PlayerProfile(Clone)/info OnClick_Leader");
		HostFixture.WaitFor("label title: selectPet", 3f);
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 1");
		string main = Host.Show();
		Assert.DoesNotContain("selectPet", main);
		Assert.DoesNotContain("lb_level", main);
		Assert.Contains("button _questBtn", main);

		// Again: the pet already leading sends nothing; the second pet (the tide turtle) is sent, and
		// the list goes back by itself.
		Host.Run("call MainSceneController ShowProfile");
		Host.Run("wait 1");
		Host.Run("call PlayerProfile(Clone)/info OnClick_Leader");
		Assert.Contains("label lb_level: 5", HostFixture.WaitFor("label title: selectPet", 3f));
		Host.Run("call PetIcon(Clone)#1 iconClicked");
		Host.Run("wait 1");
		Assert.DoesNotContain(Calls(from), c => c.Contains("set_leader"));
		Host.Run("call PetIcon(Clone)#2 iconClicked");
		Host.Run("wait 2");
		Assert.DoesNotContain("lb_level", Host.Show());
		Assert.Contains("POST /api/user/set_leader pet_serial_id=2", Calls(from));
		Host.Run("call MainSceneController ShowProfile");
		Assert.Contains("label playerUID: 10001", HostFixture.WaitFor("label playerUID: 10001", 3f));
		Assert.Equal("2", profile.info.leaderIcon.SerializedPetData.SerialId);
		Assert.Equal("2", profile.info.leaderLast);
		Host.Run("call PlayerProfile(Clone)/info OnClick_Close");
		Host.Run("wait 1");
	}

	static UnityEngine.GameObject GameObjectNamed(string name)
	{
		return UnityEngine.GameObject.Find(name);
	}
}
