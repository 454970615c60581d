using System.Collections.Generic;
using UnityEngine;

// Mail, missions, friends, messages, leaderboard, settings and profile: the prefabs their pages
// come from, each carrying the controllers the code reads from it.
public static partial class Scenes
{
	// A prefab by path (Resources keeps it): it carries the game's component named like its last part.
	static GameObject Asset(string path)
	{
		return (GameObject)Resources.Load(path);
	}

	// The component T of a prefab, added once.
	static T On<T>(GameObject prefab) where T : Component
	{
		return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
	}

	static partial void SocialPrefabs()
	{
		// The mailbox lists its mails through a scroll pool of MailSelect rows; a row opens the mail's
		// popup, whose attachments are reward icons.
		GameObject mailBox = Asset("Prefabs/PageControllers/Mail/MailBoxPage");
		On<UIPanel>(mailBox);
		On<UIScrollModule>(mailBox)._elePrefab = Asset("Prefabs/PageControllers/Mail/MailSelect");
		MailBoxPage box = mailBox.GetComponent<MailBoxPage>();
		Set(box, "mailPopup", Asset("Prefabs/PageControllers/Mail/MailPopupPage"));
		Set(box, "ClaimAllMailPopup", Asset("Prefabs/PageControllers/Mail/MailClaimAllPopup"));
		MissionPrefabs();
		// The mask that fades in between two root pages is a panel over them.
		On<UIPanel>(Asset("Prefabs/Pages UI/Navigation/PagesManager").GetComponent<PagesManager>().pageChangingBlackLayer);
		// The daily sign-in popup: a grid of day cells, each a reward icon with its day.
		DailySignInPopup signIn = On<UIPanel>(Asset("Prefabs/Pages UI/DailySignIn/DailySignInPopup")).GetComponent<DailySignInPopup>();
		GameObject day = Asset("Prefabs/Pages UI/DailySignIn/DailyRewardController");
		On<UI2DSprite>(((RewardIconController)Get(day.GetComponent<DailyRewardController>(), "rewardIcon")).gameObject);
		On<UISprite>(((RewardIconController)Get(day.GetComponent<DailyRewardController>(), "rewardIcon")).petIcon.gameObject);
		Set(signIn, "dailyRewardIconPrefab", day);
		On<UIWidget>(((UIGrid)Get(signIn, "grid")).gameObject);
		On<UIPanel>(signIn.scrollView.gameObject);
		// Messages: the page lists its events and their conversations; a conversation's bubbles
		// go into its table, and its two reply slots sit on a board that slides in.
		WhatSexPage messages = On<UIPanel>(Asset("Prefabs/Event/WhatSex/WhatSexPage")).GetComponent<WhatSexPage>();
		messages.messageGroupPrefab = On<WhatSexMessageGroupButton>(Asset("Prefabs/Event/WhatSex/WhatSexMessageGroupButton")).gameObject;
		messages.threadPrefab = On<WhatSexThreadButton>(Asset("Prefabs/Event/WhatSex/WhatSexThreadButton")).gameObject;
		messages.whatSexMessageBubble = On<WhatSexMessage>(Asset("Prefabs/Event/WhatSex/WhatSexMessage")).gameObject;
		messages.bonusIconPrefab = On<WhatSexBonusIcon>(Asset("Prefabs/Event/WhatSex/WhatSexBonusIcon")).gameObject;
		On<TweenPosition>(messages.ChooseBoard.gameObject);
		On<UIScrollView>(messages.messagescrollBar.gameObject);
		messages.whatSexChoses = new[] { Add<WhatSexChoseMessage>(messages.ChooseBoardLeftGrid.transform, "reply1"), Add<WhatSexChoseMessage>(messages.ChooseBoardRightGrid.transform, "reply2") };
		foreach (WhatSexChoseMessage reply in messages.whatSexChoses)
		{
			Object.DestroyImmediate(reply.whatSexPage.gameObject);  // a reply belongs to its page, not to one of its own
			reply.whatSexPage = messages;
		}
		// The leaderboard: its two tabs (PvP, rank) and their lists' rows.
		LeaderBoardPage board = On<LeaderBoardPage>(On<UIPanel>(Asset("Prefabs/Pages UI/LeaderBoard/LeaderBoardPanel")).gameObject);
		board._TabBar.TabBtns = new[] { Tab(board._TabBar, "tabPvp"), Tab(board._TabBar, "tabRank") };
		// Each list sits in its tab's scroll view, which the page shows or hides with its tab; the
		// rank tab's is hidden until its tab opens (its grid lays out and fills its rows then).
		UIScrollModule pvpList = (UIScrollModule)Get(board, "PVPScrollModule"), rankList = (UIScrollModule)Get(board, "RankScrollModule");
		pvpList._elePrefab = Asset("Prefabs/Pages UI/LeaderBoard/PvPRankingElement");
		rankList._elePrefab = Asset("Prefabs/Pages UI/LeaderBoard/LeaderBoardRankingEle");
		pvpList.transform.SetParent(board.PVPScrollView.transform, false);
		rankList.transform.SetParent(board.RankScrollView.transform, false);
		board.RankScrollView.gameObject.SetActive(false);
		// A PvP row shows up to four pets of its player's team.
		PvPRankingElement pvpRow = Asset("Prefabs/Pages UI/LeaderBoard/PvPRankingElement").GetComponent<PvPRankingElement>();
		List<PetIconController_v2> pets = new List<PetIconController_v2>();
		for (int i = 0; i < 4; i++)
			pets.Add(Add<PetIconController_v2>(pvpRow.transform, "pet" + (i + 1)));
		Set(pvpRow, "m_PetIconList", pets);
		foreach (string row in new[] { "PvPRankingElement", "LeaderBoardRankingEle" })
			foreach (PetIconController_v2 icon in Asset("Prefabs/Pages UI/LeaderBoard/" + row).GetComponentsInChildren<PetIconController_v2>(true))
				On<UISprite>(icon.gameObject);
		// A friend's detail popup: its menu buttons and message line.
		FdDetailPage detail = On<FdDetailPage>(On<UIPanel>(Asset("Prefabs/PageControllers/FriendPage/FDDetailPanel")).gameObject);
		Set(detail, "_fdActionPrefab", Asset("Prefabs/PageControllers/FriendPage/FdDetailAction"));
		Set(detail, "_guildActionPrefab", Asset("Prefabs/PageControllers/FriendPage/FdDetailAction"));
		On<UILabel>((GameObject)Get(detail, "_messagePrefab"));
		On<UISprite>(detail.PetIconC.gameObject);
		SettingPage settings = On<UIPanel>(Asset("Prefabs/Pages UI/Setting/SettingPage")).GetComponent<SettingPage>();
		// The push switches: the popup saves them when one of its list has changed.
		PushNotificationPopupPage push = Asset("Prefabs/Pages UI/Setting/PushNotificationPopupPage").GetComponent<PushNotificationPopupPage>();
		push.switchButtonList = new[] { push._apSwitch, push._dailyLoginSwitch, push._dailyBossSwitch, push._freeDrawSwitch, push._fdCoopRoomSwitch, push._expeditonSwitch, push._exploreSwitch };
		Set(settings, "_notificationSettingPrefab", push.gameObject);
		// The chat templates' page that its button opens: a cell a template in a grid of a scroll view; a
		// cell's input saves an edit (the copies share the prefab's handler: the changed input's cell).
		ChatTemplatePage templates = Page<ChatTemplatePage>("Prefabs/Pages UI/Setting/ChatTemplatePage").GetComponent<ChatTemplatePage>();
		((UIGrid)Get(templates, "_grid")).transform.SetParent(((UIScrollView)Get(templates, "_scrollView")).transform, false);
		ChatTemplateEditCell templateCell = Asset("Prefabs/Pages UI/Setting/ChatTemplateEditCell").GetComponent<ChatTemplateEditCell>();
		EventDelegate.Add(templateCell.inputField.onChange, () => UIInput.current.GetComponentInParent<ChatTemplateEditCell>().onInputChanged(UIInput.current));
		Set(templates, "cellPerfab", templateCell.gameObject);
		Set(settings, "chatTemplateSettingPrefab", templates.gameObject);
		Add<UIButton>(settings.transform, "chatTemplateButton").onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<SettingPage>().onChatTemplateClicked()));
		// The account deletion's double confirmation: its confirm button (enabled once ticked) confirms.
		DoubleConfirmPopup confirm = On<DoubleConfirmPopup>(Asset("Prefabs/Pages UI/LoginRegister/DoubleConfirmPopup"));
		confirm.confirmBtn.onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<DoubleConfirmPopup>().OnConfirm()));
		// The profile popup: the player's info and the rename view.
		PlayerProfile profile = Asset("Prefabs/Pages UI/Profile/PlayerProfile").GetComponent<PlayerProfile>();
		On<UIPanel>(profile.info.gameObject);
		Object.DestroyImmediate(profile.info.leaderIcon.gameObject, true);  // made by Init from the pet icon prefab, with the PvP team's icons
		profile.info.leaderIcon = null;
		On<PetIconController_v2>(On<UIWidget>(Asset("Prefabs/Common/PetIconPrefab")).gameObject);
		On<GodIcon>(Asset("Prefabs/Common/GodIconPrefab"));
		ProfileRename rename = profile.rename;
		rename.panelRename = rename.panelRename ?? Add<UIPanel>(rename.transform, "panelRename");
		rename.panelConfirm = rename.panelConfirm ?? Add<UIPanel>(rename.transform, "panelConfirm");
		rename.newName = rename.newName ?? Add<UILabel>(rename.panelConfirm.transform, "newName");
		// A typed name goes through the name rule: the open profile's rename (a copy's delegate keeps the prefab's target).
		EventDelegate.Add(rename.inputField.onChange, () => Object.FindObjectOfType<PlayerProfile>().rename.OnInputName());
		On<UIPanel>(Asset("Prefabs/Pages UI/Setting/GiftCodeInput")).gameObject.AddComponent<GiftCodeInputPage>();
		Set(Asset("Prefabs/PageControllers/Mail/MailPopupPage").GetComponent<MailPopupPage>(), "m_AttachmentPref", RewardIcon());
		// Its delete button is a sprite with a collider, which a pinned mail greys and turns off.
		GameObject delete = ((UIButton)Get(Asset("Prefabs/PageControllers/Mail/MailPopupPage").GetComponent<MailPopupPage>(), "m_BtnDelete")).gameObject;
		On<UISprite>(delete);
		On<BoxCollider>(delete);
		MailClaimAllPopup claimAll = Asset("Prefabs/PageControllers/Mail/MailClaimAllPopup").GetComponent<MailClaimAllPopup>();
		((UIScrollModule)Get(claimAll, "m_ScrollModule"))._elePrefab = RewardIcon();
	}

	// The missions page: its tabs (daily, time-limited, achievements), two lists of quest rows
	// (the daily one for newbie quests) and the daily activity's reward boxes.
	static void MissionPrefabs()
	{
		GameObject missions = Asset("Prefabs/PageControllers/Mission/MissionMainPage");
		On<UIPanel>(missions);
		MissionMainPage page = missions.GetComponent<MissionMainPage>();
		TabBar tabs = (TabBar)Get(page, "m_TabBar");
		tabs.TabBtns = new[] { Tab(tabs, "tabDaily"), Tab(tabs, "tabTimeLimited"), Tab(tabs, "tabAchievements") };
		On<UIScrollModule>(missions)._elePrefab = QuestRow();
		page.dailyScrollModule._elePrefab = QuestRow();
		page.dailyScrollModule.transform.SetParent(Add<UIWidget>(missions.transform, "dailyList").transform, false);  // shown for newbie quests
		Transform boxes = Add<UIPanel>(page.dailyActivityProgress.transform, "boxes").transform;
		for (int i = 0; i < 4; i++)
		{
			RewardBoxModule box = Add<RewardBoxModule>(boxes, "box" + (i + 1));
			box.m_Particle.AddComponent<ParticleSystemRenderer>();
			page.dailyActivityProgress.m_BoxList.Add(box);
		}
		// A box opens the popup of its rewards and claim.
		GameObject boxPopup = Asset("Prefabs/PageControllers/Mission/DailyQuestActivityRewardPopup");
		On<UIPanel>(boxPopup);
		Set(page.dailyActivityProgress, "m_PopupPref", boxPopup);
	}

	// A quest event's page (seven days, newbie quests): its seven day buttons (named by their slot,
	// as SelectDay reads), each with its label and lock mask, and its list of quest rows, whose
	// claim shows the rewards' box.
	static T QuestEventPage<T>(string path) where T : SevenDayMissionPage
	{
		T page = (T)Page(On<T>(On<UIPanel>(Asset(path)).gameObject));
		if (page.DaySelectButtons.Length == 0)
		{
			Transform bar = Add<UIWidget>(page.transform, "days").transform;
			List<UIButton> buttons = new List<UIButton>();
			List<UILabel> labels = new List<UILabel>();
			List<UISprite> masks = new List<UISprite>();
			for (int i = 0; i < 7; i++)
			{
				UIButton button = Add<UIButton>(bar, i.ToString());
				buttons.Add(button);
				labels.Add(Add<UILabel>(button.transform, "dayLabel"));
				masks.Add(Add<UISprite>(button.transform, "mask"));
			}
			page.DaySelectButtons = buttons.ToArray();
			page.DaySelectLabels = labels.ToArray();
			page.DaySelectMask = masks.ToArray();
		}
		GameObject cell = Asset("Prefabs/PageControllers/Mission/SevenDayQuestCell_v2");
		On<BoxCollider>(cell.GetComponent<SevenDayQuestCell_v2>().dragScrollViewArea.gameObject);
		cell.GetComponent<SevenDayQuestCell_v2>().boxPopup = Asset("Prefabs/PageControllers/PetTablePage/GachaBoxPopup");
		page.scrollModule._elePrefab = cell;
		On<UI2DSprite>(page.RewardICon.gameObject);
		On<UISprite>(page.RewardICon.petIcon.gameObject);
		return page;
	}

	static GameObject QuestRow()
	{
		GameObject row = Asset("Prefabs/PageControllers/Mission/QuestElement");
		On<BoxCollider>(row.GetComponent<QuestElement>().dragScrollViewArea.gameObject);
		return row;
	}

	static partial void SocialPages(MainSceneController main)
	{
		// The bottom bar's pages are the scene's root pages: each replaces the one before, which the
		// page store keeps for the bar's next visit (the friend page is a new copy each time; the guild
		// pages are made once from their prefabs).
		foreach (GameObject root in new[] { main.pageMain, main.pageTeam, main.pageSummon, main.pageShop, main.pageFriend, main.prefabGuild, main.prefabCreateGuild })
		{
			PageControllerBase controller = root.GetComponent<PageControllerBase>();
			controller.IsRootPage = true;
			controller.destroyWhenPop = root == main.pageFriend;
		}
		MainPageController page = main.pageMain.GetComponent<MainPageController>();
		page._mailBoxPagePrefab = Asset("Prefabs/PageControllers/Mail/MailBoxPage");
		page._rewardPagePrefab = Asset("Prefabs/PageControllers/Mission/MissionMainPage");
		// The friend page's three lists (friends, search, requests) repeat a friend cell.
		GameObject cell = Asset("Prefabs/PageControllers/FriendPage/FriendSelectionBase");
		On<UISprite>(cell.GetComponent<FriendSelectionBase>().FdPetIcon.gameObject);  // the leader pet's icon is a widget
		foreach (FdListBase list in main.pageFriend.GetComponentsInChildren<FdListBase>(true))
			list.GetComponent<UIScrollModule>()._elePrefab = cell;
		main.prefabProfile = Asset("Prefabs/Pages UI/Profile/PlayerProfile");
		main.pageProfile = null;  // the first ShowProfile makes it from its prefab
		// The buttons of the quest events (top left) show a badge and the time left.
		On<NotificationObject>(page.prefabBtnQuestEvent);
		On<NotificationObject>(page.prefabBtnNewbieQuestEvent);
		On<NotificationObject>(page.prefabBtnLimitedTimeQuest);
		On<NotificationObject>(page.prefabWhatSexBtn);  // the messages' button, with the badge of a new message
		page.prefabSevenDayQuest = QuestEventPage<SevenDayMissionPage>("Prefabs/PageControllers/MainPage/SevenDayMissionPage");
		page.newbieQuestPage = QuestEventPage<NewbieQuestPage>("Prefabs/Pages UI/Mission/NewbieQuestPage");
		QuestEventPage<SevenDayMissionPage>("Prefabs/Pages UI/Mission/LimitedTime/LimitedTimeQuestPage");  // the limited-time quests' (ShowLimitedQuestPage loads it)
		Set(main, "_DailySigninPrefab", Asset("Prefabs/Pages UI/DailySignIn/DailySignInPopup"));
		Set(main, "_settingPagePrefab", Asset("Prefabs/Pages UI/Setting/SettingPage"));
		// The event marquee: a banner (its picture, time left and collider) and a page dot per
		// promoted event.
		Component<EventMarquee>(page.eventMarquee, "prefab").name = "EventMarquee";
		Component<UISprite>(page.eventMarquee, "prefabPoint");
		// Its banners (added under bannerWrap, a banner's width apart) sit in the scroll view's panel,
		// clipped to one banner, which the wrap's centring part (wrapUiCenter) turns to.
		MainPageEventMarquee marquee = page.eventMarquee;
		UIPanel bannerPanel = On<UIPanel>(marquee.bannerScrollView.gameObject);
		bannerPanel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		bannerPanel.SetRect(0f, 0f, 300f, 120f);
		marquee.bannerWrap.itemSize = 300;
		Object.Destroy(marquee.wrapUiCenter.gameObject);
		marquee.wrapUiCenter = Centred(marquee.bannerScrollView, marquee.bannerWrap);
	}

	// The reward icon the game loads by path: a widget, with its pet icon a widget too.
	static GameObject RewardIcon()
	{
		GameObject icon = Asset("Prefabs/Common/RewardIconPrefab");
		On<UI2DSprite>(icon);
		On<UISprite>(On<RewardIconController>(icon).petIcon.gameObject);
		return icon;
	}

	static object Get(object target, string field)
	{
		return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}

	// A serialized field that a prefab would fill (protected in the game's class).
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}
}
