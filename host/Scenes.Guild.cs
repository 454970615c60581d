using System.Reflection;
using UnityEngine;

// Chat, guild, guild raid and co-op: the pages their jobs open and the prefabs those pages load.
public static partial class Scenes
{
	static partial void GuildPrefabs()
	{
		// The chat page: its rooms' bubbles, the composer's template panel, input collider.
		ChatGroupPage chat = Page("Prefabs/Chat/ChatGroupPage").GetComponent<ChatGroupPage>();
		SetField(chat.chatRoom, "chatBubblePrefab", Loaded("Prefabs/Chat/ChatBubble_Room"));
		SetField(chat.guildChatRoopm, "chatBubblePrefab", Loaded("Prefabs/Chat/ChatBubble_Room"));
		// The composer posts a guild message and shows the answer in the page's guild room.
		Object.DestroyImmediate(((Component)GetField(chat.messageControl, "guildChatRoom")).gameObject);
		SetField(chat.messageControl, "guildChatRoom", chat.guildChatRoopm);
		UIWidget templates = (UIWidget)GetField(chat.messageControl, "chatTemplateContainer");
		ChatTemplateDisplayController display = templates.gameObject.AddComponent<ChatTemplateDisplayController>();
		// Its two pages (preset messages, emoji) are grids that centre a page; its page buttons are widgets that take touches.
		foreach (string grid in new[] { "msgScrollGrid", "emojiScrollGrid" })
			((Component)GetField(display, grid)).gameObject.AddComponent<UIGrid>();
		foreach (string button in new[] { "btn_pre", "btn_next" })
		{
			((GameObject)GetField(display, button)).AddComponent<UIWidget>();
			((GameObject)GetField(display, button)).AddComponent<BoxCollider>();
		}
		// A template's cell is a button that sends its text; the emoji atlas's sprites are the emoji
		// the panel offers (the preset messages come from the language table that the login loads).
		foreach (string cell in new[] { "ChartTamplateButtonPrefab", "EmojiTamplateButtonPrefab" })
		{
			GameObject button = Loaded("Prefabs/Chat/" + cell + "/ChatTemplateDisplayButton");
			button.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => UIButton.current.GetComponent<ChatTemplateDisplayButton>().onClicked()));
			SetField(display, cell, button);
		}
		foreach (string emoji in new[] { "emoji_smile", "emoji_cry", "emoji_thumbs_up" })
			display.emojiAtlas.spriteList.Add(new UISpriteData { name = emoji });
		UIInput input = (UIInput)GetField(chat.messageControl, "inputField");
		input.gameObject.AddComponent<BoxCollider>();
		input.label = Add<UILabel>(input.transform, "inputLabel");
		// The chat page's composer is not in a co-op battle.
		Object.DestroyImmediate(chat.messageControl.coopgame.gameObject);
		chat.messageControl.coopgame = null;
		// The guild page that a new guild opens.
		GuildPageCotorller guild = Page("Prefabs/Pages UI/Guild/GuildPanel").AddComponent<GuildPageCotorller>();
		// Its lobby: the members' list (a scroll module of player cells).
		GameObject lobby = Page("Prefabs/Pages UI/Guild/GuildLobbyNavPage");
		SetField(guild, "_guildLobbyPrefab", lobby);
		GuildLobbyNavPage lobbyPage = lobby.GetComponent<GuildLobbyNavPage>();
		UIScrollModule members = lobbyPage.MembersPanel.gameObject.AddComponent<UIScrollModule>();
		members._elePrefab = Loaded("Prefabs/Pages UI/Friend/FriendSelection");
		// Its tabs (the members, the applicants) and the applicants' list (a scroll module of the same player cells).
		Tabs(lobbyPage.TabBar, 2);
		lobbyPage.ManagePanel.gameObject.AddComponent<UIScrollModule>()._elePrefab = members._elePrefab;
		// The leader's editor of the bulletin and the description (TextEditorPopup): its input and its confirm button.
		GameObject editor = (GameObject)GetField(guild, "_textEditorPrefab");
		editor.name = "TextEditorPopup";
		editor.AddComponent<TextEditorPopup>().inputField.name = "editorInput";
		Add<UIButton>(editor.transform, "editorConfirm").onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<TextEditorPopup>().OnConfirm()));
		// Its buildings: a cell for each.
		GameObject buildings = Page("Prefabs/Pages UI/Guild/GuildBuildingNavPage");
		SetField(guild, "_guildBuildingPrefab", buildings);
		SetField(buildings.GetComponent<GuildBuildingNavPage>(), "_buildingCellPrefab", Loaded("Prefabs/Pages UI/Guild/GuildBuildingCell"));
		// A building's upgrade popup (its cell, the materials' cells) and the level-up popup that its
		// upgrade button opens (the ticket's cell); a material cell's icon is a sprite.
		GuildBuildingUpgradePage upgrade = Loaded("Prefabs/Pages UI/Guild/GuildBuildingUpgradePage").GetComponent<GuildBuildingUpgradePage>();
		SetField(buildings.GetComponent<GuildBuildingNavPage>(), "_upgradePopupPrefab", upgrade.gameObject);
		GameObject material = Loaded("Prefabs/Pages UI/Guild/GuildBuildingMaterialCell");
		((Component)GetField(material.GetComponent<GuildBuildingMaterialCell>(), "itemController")).gameObject.AddComponent<UI2DSprite>();
		SetField(upgrade, "_listCellPrefab", material);
		// Its donate (or upgrade) button sends the chosen materials.
		((UIButton)GetField(upgrade, "btn_qualityUp")).onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<GuildBuildingUpgradePage>().btn_confirmClicked()));
		upgrade.levelUpPopupPrefab = Loaded("Prefabs/Pages UI/Guild/GuildBuildingLevelUpPage");
		GuildBuildingLevelUpPage levelUp = upgrade.levelUpPopupPrefab.GetComponent<GuildBuildingLevelUpPage>();
		Object.DestroyImmediate(levelUp.need_material.gameObject);
		levelUp.need_material = null;  // made from its prefab
		levelUp.materialPrefab = material;
		// The guild creation's icon picker (its class is GuildIconSeletionPopupPage): a cell for each icon,
		// its sprite; the cell takes touches.
		GuildIconSeletionPopupPage icons = PrefabOf<GuildIconSeletionPopupPage>("Prefabs/Pages UI/Guild/GuildIconSelectionPopupPage");
		GameObject iconCell = (GameObject)GetField(icons, "_iconCellPrefab");
		Add<UI2DSprite>(iconCell.transform, "iconSprite");
		iconCell.AddComponent<BoxCollider>();
		// Its shop: a list of shop cells.
		GameObject shop = Page("Prefabs/Pages UI/Guild/GuildShopNavPage");
		SetField(guild, "_guildShopPrefab", shop);
		Cell<ShopItemCell>(shop.GetComponent<GuildShopNavPage>().shopCellGroup, "scrollModule", "GuildShopCell");
		// Its guild raid: the boss's tower of floors.
		GameObject boss = Page("Prefabs/Pages UI/Guild/GuildBossNavPage_V2");
		SetField(guild, "_guildBossPrefab", boss);
		GuildBossStagePage stage = boss.GetComponent<GuildBossNavPage_V2>().stagePanel;
		stage.floorPrefab = Loaded("Prefabs/Pages UI/Guild/GuildRaidFloorCell");
		// An enemy's HP bar over its panel, and the panels the page sorts.
		stage.hpBarPrefab = Loaded("Prefabs/Pages UI/Guild/PetHpBar");
		foreach (Component panel in new Component[] { stage.hpBarPrefab.transform, stage, stage.rewardScrollView, stage.skillIconScrollView })
			NGUITools.AddMissingComponent<UIPanel>(panel.gameObject);
		// Its tabs (the tower, the members' damage ranking, the last raid's) and the ranking's rows, whose floor sits in its group.
		GuildBossNavPage_V2 bossPage = boss.GetComponent<GuildBossNavPage_V2>();
		Tabs(bossPage.TabBar, 3);
		GuildRaidRankingCell row = Loaded("Prefabs/Pages UI/Guild/GuildRaidRankingCell").GetComponent<GuildRaidRankingCell>();
		row.floorLabel.transform.SetParent(Add<UIWidget>(row.transform, "floorGroup").transform, false);
		bossPage.rankingPanel.rankingCellPrefab = row.gameObject;
		bossPage.lastGuildRankingPanel.rankingCellPrefab = row.gameObject;  // the last raid's guilds: the same rows
		// An enemy's detail lies on the top panel with its close button, which closes it.
		stage.closeEnemyDetailBtn.transform.SetParent(stage.topUIPanel.transform, false);
		stage.closeEnemyDetailBtn.onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<GuildBossStagePage>().CloseEnemyDetail()));
		// The raid's skills: the list popup (a cell for each skill), the draw and use popup, a buff's icon on the page.
		GuildRaidSkillsPopup skills = PrefabOf<GuildRaidSkillsPopup>("Prefabs/Pages UI/Guild/GuildRaidSkillsPopup");
		skills.skillCellPrefab = Loaded("Prefabs/Pages UI/Guild/GuildRaidSkillCell");
		stage.skillListPopupPrefab = skills.gameObject;
		stage.skillUpdatePopupPrefab = Loaded("Prefabs/Pages UI/Guild/GuildRaidSkillUpdatePopup");
		Clear(stage.skillUpdatePopupPrefab.GetComponent<GuildRaidSkillUpdatePopup>(), "page");  // the raid page that opens it
		stage.skillIconPrefab = Loaded("Prefabs/Pages UI/Guild/GuildRaidSkillIcon");
		// The missions' crowns on the page and, in the missions' popup, each one's crown and line.
		stage.growns = new UISprite[3];
		stage.rewardPopup.missionCrowns = new UISprite[3];
		stage.rewardPopup.missionLabels = new UILabel[3];
		for (int i = 0; i < 3; i++)
		{
			stage.growns[i] = Add<UISprite>(stage.transform, "crown" + (i + 1));
			stage.rewardPopup.missionCrowns[i] = Add<UISprite>(stage.rewardPopup.transform, "missionCrown" + (i + 1));
			stage.rewardPopup.missionLabels[i] = Add<UILabel>(stage.rewardPopup.transform, "missionLabel" + (i + 1));
		}
		// Its altar (its group, which the ranking tab hides): the donation tiers' cells and the progress bar's reward boxes.
		GameObject altar = Page("Prefabs/Pages UI/Guild/GuildAltar");
		SetField(guild, "_guildAltarPrefab", altar);
		GuildAltar altarPage = altar.GetComponent<GuildAltar>();
		var tiers = new System.Collections.Generic.List<GuildDonateCell>();
		for (int i = 1; i <= 3; i++)
		{
			GameObject cell = new GameObject("DonateCell" + i);
			cell.transform.SetParent(altarPage.altarGroup.transform, false);
			cell.AddComponent<UIButton>();
			tiers.Add(cell.AddComponent<GuildDonateCell>());
		}
		SetField(altarPage, "m_DonateDetailList", tiers);
		Component progress = (Component)GetField(altarPage, "m_ProgressPage");
		progress.transform.SetParent(altarPage.altarGroup.transform, false);
		var boxes = new System.Collections.Generic.List<RewardBoxModule>();
		Transform boxPanel = Add<UIPanel>(progress.transform, "boxPanel").transform;
		for (int i = 1; i <= 4; i++)
		{
			RewardBoxModule box = Add<RewardBoxModule>(boxPanel, "RewardBox" + i);
			box.m_Particle.AddComponent<ParticleSystemRenderer>();
			boxes.Add(box);
		}
		SetField(progress, "m_BoxList", boxes);
		SetField(progress, "m_PopupPref", Page("Prefabs/Pages UI/Guild/GuildDonateRewardPopup"));  // a box's rewards and claim
		// Its claim button (disabled while the box is not reached or once claimed) claims the box.
		((UIButton)GetField(Loaded("Prefabs/Pages UI/Guild/GuildDonateRewardPopup").GetComponent<GuildDonateRewardPopup>(), "m_BtnClaim")).onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<GuildDonateRewardPopup>().OnBtnClaimClicked()));
		// Its tabs (the altar, the members' donation ranking) and the ranking's rows.
		Tabs(altarPage.TabBar, 2);
		altarPage.donateRankingPage.rankingCellPrefab = Loaded("Prefabs/Pages UI/Guild/GuildDonateRankingCell");
		// A member's cell shows the member's leader pet in an icon widget.
		members._elePrefab.AddComponent<FriendSelectionBase>().FdPetIcon.gameObject.AddComponent<UISprite>();
		Loaded("Prefabs/Pages UI/Guild/GuildCell").name = "GuildCell";
		// The game's settings asset (Resources/ConfigData) opens the guild raid; Config copies it when first
		// used, which a test process may have done before the start.
		Config.Data.bossBattleOpened = true;
		Config.bossBattleOpened = Config.Data.bossBattleOpened;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= CoopBattle;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += CoopBattle;
		// The co-op boss that a battle's end triggers: its boss pet is the pet panel that the panel loads,
		// none before (the blank the stand-in made would run a battle of its own).
		Clear(PrefabOf<CoopTriggerPanel>("Prefabs/Pages UI/Event/Cooperation/CoopTriggerPanel"), "Pet");
		// The co-op lobby: a scroll module of room cells.
		GameObject lobbyRooms = Page("Prefabs/Pages UI/CoopBattle/CoopLobbyNavPage");
		lobbyRooms.AddComponent<UIScrollModule>();
		CoopLobbyNavPage coop = lobbyRooms.GetComponent<CoopLobbyNavPage>();
		coop.joinRoomPrefab = Loaded("Prefabs/Pages UI/CoopBattle/CoopBattleRoomCell");
		// The create tab's popup: create for all, for players near the rank, or with a password.
		coop.prefabPopupCreate = Loaded("Prefabs/Pages UI/CoopBattle/CoopCreateRoomPopup");
		Tabs(coop.TabBar, 2);
		// The room's waiting page: its four seats (pet icon, name tag, ready, preparing and waiting marks).
		GameObject waiting = Page("Prefabs/Pages UI/CoopBattle/CoopRoomWaitingNavPage");
		coop.coopRoomPrefab = waiting;
		CoopRoomWaitingNavPage room = waiting.GetComponent<CoopRoomWaitingNavPage>();
		room.explorePetUI = new GameObject[4];
		room.InputField.label = Add<UILabel>(room.InputField.transform, "roomMessage");
		room.InputField.gameObject.AddComponent<BoxCollider>();
		Add<CoopRoomInOut>(waiting.transform, "inOut");
		for (int i = 0; i < 4; i++)
		{
			Transform seat = Add<UIWidget>(waiting.transform, "Seat" + i).transform;
			room.petIcons[i] = Add<TeamPetIconController>(seat, "petIcon");
			UIWidget tag = Add<UIWidget>(seat, "nameTag");
			room.nameTags[i] = new CoopRoomWaitingNavPage.RoomNameTag { group = tag, back = Add<UISprite>(tag.transform, "back"),
				circle = Add<UISprite>(tag.transform, "circle"), idx = Add<UILabel>(tag.transform, "idx"), name = Add<UILabel>(tag.transform, "name") };
			room.readyTags[i] = new GameObject("ready");
			room.prepareTags[i] = new GameObject("prepare");
			room.waitingGroup[i] = new GameObject("waiting");
			room.explorePetUI[i] = new GameObject("explorePet");
			foreach (GameObject mark in new[] { room.readyTags[i], room.prepareTags[i], room.waitingGroup[i], room.explorePetUI[i] })
				mark.transform.SetParent(seat, false);
			room.waitingLabel[i] = Add<UILabel>(room.waitingGroup[i].transform, "waitingLabel");
			// The ready and preparing marks' words.
			Add<UILabel>(room.readyTags[i].transform, "readyMark").text = "ready";
			Add<UILabel>(room.prepareTags[i].transform, "prepareMark").text = "preparing";
		}
	}

	// The co-op and raid battle scenes: the seats' holders under the board, their players' names and lag marks;
	// the raid's boost button opens the boost's popup, a buffs' group its buffs' strip.
	static void CoopBattle(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		GameObject system = GameObject.Find("GameSystem");
		Coop_LinkMatch core = system == null ? null : system.GetComponent<Coop_LinkMatch>();
		if (core == null) return;
		for (int i = 0; i < 4; i++)
		{
			core.coopPetsHolder[i] = Add<UIWidget>(core.coopPetGourp.transform, "Seat" + i);
			core.coopPetsName[i] = Add<UILabel>(core.coopPetsHolder[i].transform, "coopName");
			core.coopLagIcon[i] = Add<UISprite>(core.coopPetsHolder[i].transform, "lag");
		}
		if (core.modeGuildBoss == null) return;
		// The raid's overlay belongs to the scene's raid mode.
		RaidUI raid = core.modeGuildBoss.raidUi;
		Object.DestroyImmediate(raid.mode.gameObject);
		raid.mode = core.modeGuildBoss;
		NGUITools.AddMissingComponent<BoxCollider>(raid.btnBoost.gameObject);
		raid.btnBoost.onClick.Add(new EventDelegate(raid, "OnClick_Boost"));
		// The boost's popup: its panel, the skill's name, duration, icon and description, its confirm
		// button (its label) and its cancel button.
		RaidUIBoost boost = raid.uiBoost;
		boost.panel = NGUITools.AddMissingComponent<UIPanel>(boost.gameObject);
		boost.name = Add<UILabel>(boost.transform, "name");
		boost.duration = Add<UILabel>(boost.transform, "duration");
		boost.icon = Add<ImageFromFile>(boost.transform, "icon");
		boost.icon.ui1 = boost.icon.gameObject.AddComponent<UITexture>();
		boost.description = Add<UILabel>(boost.transform, "description");
		boost.BoostButton = Add<UIButton>(boost.transform, "BoostButton");
		boost.BoostButton.gameObject.AddComponent<BoxCollider>();
		boost.BoostButton.onClick.Add(new EventDelegate(boost, "OnClick_Confirm"));
		boost.BoostLabel = Add<UILabel>(boost.BoostButton.transform, "BoostLabel");
		Add<UIButton>(boost.transform, "CancelButton").onClick.Add(new EventDelegate(boost, "OnClick_Cancel"));
		raid.uiBoost.gameObject.SetActive(false);  // the boost's popup waits for its button
		// A buff's group on the buffs' bar: its icon and its time left (the bar gives it its overlay); its tap shows its buffs.
		Clear(raid.prefabBuffGroup.AddComponent<RaidBuffGroup>(), "ui");
		raid.prefabBuffGroup.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => UIButton.current.GetComponent<RaidBuffGroup>().OnClick_Detail()));
		// A buff of the detail's strip: its icon and its time left.
		Clear(raid.prefabBuffIcon.AddComponent<RaidBuffIcon>(), "ui");
		// The buffs' bar (its overlay): its grid of buff groups, its scroll bar, and the detail's strip with its grid of buffs.
		raid.uiBuffs.ui = raid;
		raid.uiBuffs.simple = Add<UIGrid>(raid.uiBuffs.transform, "simple");
		raid.uiBuffs.scroll = Add<UIScrollBar>(raid.uiBuffs.transform, "scroll");
		raid.uiBuffs.groupBuffs = Add<UIWidget>(raid.uiBuffs.transform, "groupBuffs");
		raid.uiBuffs.detail = Add<UIGrid>(raid.uiBuffs.groupBuffs.transform, "detail");
	}

	static partial void GuildPages(MainSceneController main)
	{
		// A pet's body (the battle's hook makes it) takes touches on its sprite: the raid's enemies are held for their details.
		AssetBundle.prefabMade -= RaidPetPrefab;
		AssetBundle.prefabMade += RaidPetPrefab;
		NavBar.Instance.chatGroupPrefab = Loaded("Prefabs/Chat/ChatGroupPage");
		main.pageMain.GetComponent<MainPageController>()._cooperationPagePrefab = Loaded("Prefabs/Pages UI/CoopBattle/CoopLobbyNavPage");
		// The no-guild page (the host gives its controller): its join list with guild cells, and the create form.
		CreateGuildPanel noGuild = main.prefabCreateGuild.GetComponent<CreateGuildPanel>();
		JoinGuildPage join = ((Component)GetField(noGuild, "_joinGuildPage")).gameObject.AddComponent<JoinGuildPage>();
		SetField(join, "_guildCellPerfab", Loaded("Prefabs/Pages UI/Guild/GuildCell"));
		CreateGuildPage create = ((Component)GetField(noGuild, "_createGuildPage")).gameObject.AddComponent<CreateGuildPage>();
		UIInput guildName = (UIInput)GetField(create, "_inputField");
		guildName.label = Add<UILabel>(guildName.transform, "nameLabel");  // the name's tip
		// Pages pushed over the main page take its panel's sorting order, and the freeze layer between them its own.
		NGUITools.AddMissingComponent<UIPanel>(main.pageMain);
		// A member's guild page (the scene's) opens the same sub-pages as the page a new guild opens.
		GuildPageCotorller panel = Loaded("Prefabs/Pages UI/Guild/GuildPanel").GetComponent<GuildPageCotorller>();
		foreach (string page in new[] { "_guildLobbyPrefab", "_guildBuildingPrefab", "_guildShopPrefab", "_guildAltarPrefab", "_guildBossPrefab", "_textEditorPrefab" })
			SetField(main.prefabGuild.GetComponent<GuildPageCotorller>(), page, GetField(panel, page));
		NGUITools.AddMissingComponent<UIPanel>(MainGameController.RunningGame.pageManager.freezeLayer);
	}

	static void RaidPetPrefab(string name, GameObject prefab)
	{
		Transform body = prefab.transform.Find("PetBody");
		if (body != null) NGUITools.AddMissingComponent<UISprite>(body.gameObject);
	}

	// A page's prefab: its root carries the page's panel.
	static GameObject Page(string path)
	{
		GameObject page = Loaded(path);
		NGUITools.AddMissingComponent<UIPanel>(page);
		return page;
	}

	static GameObject Loaded(string path)
	{
		return (GameObject)Resources.Load(path);
	}

	static object GetField(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
	}

	// A serialized field that a prefab would fill.
	static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
