using UnityEngine;

// Expedition and explore quests, companion training, the album and stories: the prefabs their
// pages load, with the children the scenes would give them.
public static partial class Scenes
{
	static partial void ExplorePrefabs()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= BattleStory;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += BattleStory;

		// Explore: the quest list, a quest's cell (its three difficulty stars) and the page that sends
		// a team on a quest (with the quest's cell on top).
		GameObject cell = Cell<ExploreQuestCell>("Prefabs/Pages UI/Explore/ExploreQuestCell");
		ExploreQuestCell questCell = cell.GetComponent<ExploreQuestCell>();
		for (int i = 1; i <= 3; i++) Add<UISprite>(questCell.starGrid.transform, "star" + i);
		Object.DestroyImmediate(questCell.rewardIcon.gameObject);  // made from its prefab on the first Setup
		questCell.rewardIcon = null;
		questCell.progressBar.transform.SetParent(Add<UIWidget>(cell.transform, "progress").transform, false);  // hidden with its frame
		questCell.timeLabel.transform.SetParent(questCell.progressBar.transform, false);  // the time left, on the bar
		explorePrefab = Page<ExploreMainPage>("Prefabs/Pages UI/Explore/ExploreMainPage");
		explorePrefab.GetComponent<ExploreMainPage>().questCellPrefab = cell;
		exploreTeamPrefab = Page<ExploreTeamArrangementPage>("Prefabs/Pages UI/Explore/ExploreTeamEditor");
		ExploreTeamArrangementPage team = exploreTeamPrefab.GetComponent<ExploreTeamArrangementPage>();
		team.exploreQuestCellPrefab = cell;
		Object.DestroyImmediate(team.exploreQuestCell.gameObject);  // made from its prefab when the page first shows
		team.exploreQuestCell = null;
		team.exploringLabel.transform.SetParent(Add<UIWidget>(exploreTeamPrefab.transform, "exploring").transform, false);  // shown while the team is out
		// Its team switcher holds the team editor's team views (Scenes.Story.cs); the page's selector is that switcher.
		TeamSelectionController teams = Field<TeamSelectionController>(team, "teamController");
		StoryTeams(teams);
		Object.DestroyImmediate(team.selector.gameObject);
		team.selector = teams;

		// An expedition: the chapter maps' icon (shown while the player is on one; its click opens the
		// expedition's status, or claims it once ended), the status popup (a cell a stage, with its
		// skip and its rewards, under the expedition's battle) and the result page of a claim.
		GameObject result = expeditionResult = PrefabOf<ExpeditonResultPage>("Prefabs/Pages UI/Expedition/ExpeditonResultPage").gameObject;
		result.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => UIButton.current.GetComponent<ExpeditonResultPage>().OnConfirmClicked()));  // its confirm
		ExpeditionStatusPopupPage status = PrefabOf<ExpeditionStatusPopupPage>("Prefabs/Pages UI/Expedition/ExpeditionStatusPopupPage");
		status.ExpeditionResultPrefab = result;
		status.BattleCellPrefab = (GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/BattleSelectionCell");
		ExpeditionCell stage = status.ExpeditionCellPrefab.AddComponent<ExpeditionCell>();
		stage.gameObject.AddComponent<UIDragScrollView>();
		stage.SkipButton.gameObject.AddComponent<BoxCollider>();
		stage.RewardObj = (GameObject)Resources.Load("Prefabs/Common/RewardIconPrefab");
		stage.CountDownLabel.transform.SetParent(stage.ProcessContainerObj.transform, false);  // the stage's time and skip, while it runs
		stage.SkipButton.transform.SetParent(stage.ProcessContainerObj.transform, false);
		stage.SkipRequireLabel.transform.SetParent(stage.ProcessContainerObj.transform, false);

		// The album: a characters tab and a monsters tab, a pool of album boxes.
		GameObject album = Page<AlbumPage>("Prefabs/Pages UI/Album/AlbumPage");
		AlbumPage albumPage = album.GetComponent<AlbumPage>();
		albumPage.buttonBar.TabBtns = new[] { Tab(albumPage.charactersButton), Tab(albumPage.monstersButton) };
		albumPage.scrollModule._elePrefab = Cell<AlbumBox>("Prefabs/Pages UI/Album/AlbumBox");
		albumPage.scrollView.gameObject.AddComponent<UIPanel>();
		// An info page gets its pet's background spine when it shows a pet (none in the prefab).
		InfoPage info = Page<InfoPage>("Prefabs/Pages UI/Album/InfoPage").GetComponent<InfoPage>();
		Object.DestroyImmediate(info.PetBGSpine.gameObject);
		Object.DestroyImmediate(info.petBG.gameObject);
		info.PetBGSpine = null;
		info.petBG = null;
		PetDetailFullViewButton backgrounds = info.fullViewBtnController;  // a background button for each of the five stars
		backgrounds.button = new UIButton[5];
		backgrounds.lockSprite = new UISprite[5];
		for (int i = 0; i < 5; i++)
		{
			backgrounds.button[i] = Add<UIButton>(backgrounds.transform, "bg" + (i + 1));
			backgrounds.lockSprite[i] = Add<UISprite>(backgrounds.button[i].transform, "lock");
		}
		// A pet's event album: its CG boxes, and the panel that shows a CG with its dialogue player.
		EventAlbumPage eventAlbum = Page<EventAlbumPage>("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPage").GetComponent<EventAlbumPage>();
		eventAlbum.scrollModule._elePrefab = Cell<EventAlbumBox>("Prefabs/Pages UI/Event/EventAlbum/EventAlbumBox");
		eventAlbum.scrollView.gameObject.AddComponent<UIPanel>();
		EventAlbumPanel albumPanel = Page<EventAlbumPanel>("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPanel").GetComponent<EventAlbumPanel>();
		albumPanel.gameObject.AddComponent<EventAlbumStoryPlayer>();
		// Its god parts (the god detail's) make their god's body when they show one.
		Clear(albumPanel.bottomUI.detail, "godShowing", "godSpine");
		Clear(albumPanel.middleUI.detail, "godShowing", "godSpine");
		albumPanel.bottomUI.curve = albumPanel.middleUI.curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);  // their slide-in

		// Companion training: the list of owned companions (a cell with its name label), a
		// companion's training room, and the episode gallery's six episode buttons.
		trainingPrefab = Page<TrainingMainPage>("Prefabs/Pages UI/Companion/TrainingMainPage");
		TrainingMainPage training = trainingPrefab.GetComponent<TrainingMainPage>();
		training.companionCellPrefab = (GameObject)Resources.Load("Prefabs/Pages UI/Companion/CompanionCell");
		Add<UILabel>(training.companionCellPrefab.transform, "name");
		CompanionTrainingPage room = Page<CompanionTrainingPage>("Prefabs/Pages UI/Companion/TrainRoomPage").GetComponent<CompanionTrainingPage>();
		room.heartEffect.AddComponent<MeshRenderer>();
		// Its energy's top-up button (enabled at no energy) offers the energy's purchase.
		room.topupBtn.onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<CompanionTrainingPage>().OnTopupTrainPoint()));
		CompanionPlayRoom();
		episodePrefab = Page<EpisodeMainPage>("Prefabs/Pages UI/Companion/EpisodeGalleryPage");
		EpisodeMainPage episodes = episodePrefab.GetComponent<EpisodeMainPage>();
		episodes.episodeButtons = new CompanionEpisodeButton[6];
		for (int i = 0; i < 6; i++)
		{
			episodes.episodeButtons[i] = Add<CompanionEpisodeButton>(episodePrefab.transform, "episode" + (i / 3 + 1) + "_" + (i % 3 + 1));
			episodes.episodeButtons[i].gameObject.AddComponent<UIButton>();
		}

		// A stage's battle list (the clock tower's stages open it): a cell for each battle with its
		// three mission crowns and descriptions; the stage's popup opens the sweep.
		StageSelectionLayer layer = Page<StageSelectionLayer>("Prefabs/Pages UI/StageSelection/StageSelectionLayer").GetComponent<StageSelectionLayer>();
		Page(layer);
		StageList(layer);
		GameObject battleCell = Cell<BattleSelectionCell>("Prefabs/Pages UI/StageSelection/BattleSelectionCell");
		battleCell.AddComponent<UIDragScrollView>();
		BattleSelectionCell battle = battleCell.GetComponent<BattleSelectionCell>();
		battle.m_LockSprite.transform.SetParent(Add<UIWidget>(battleCell.transform, "locked").transform, false);  // the lock cover
		foreach (PetRestrictionIcon restriction in new[] { battle.PetRestrictionIcon, battle.PetRestrictionDescriptionPrefeb.icon })
			restriction.typeIcon.gameObject.AddComponent<TweenAlpha>();  // the icon's blink
		StageDetailPopup stagePopup = ((GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup")).GetComponent<StageDetailPopup>();
		for (int i = 1; i <= 3; i++)
		{
			stagePopup.crowns[i - 1] = Add<UISprite>(stagePopup.transform, "crown" + i);
			stagePopup.targetLabels[i - 1] = Add<UILabel>(stagePopup.transform, "target" + i);
			battle.Crowns.Add(Add<UISprite>(battle.DetailContainerObj.transform, "crown" + i));
			battle.MissionCrowns.Add(Add<UISprite>(battle.MissionContainerObj.transform, "missionCrown" + i));
			battle.MissionDescLabels.Add(Add<UILabel>(battle.MissionContainerObj.transform, "missionDesc" + i));
		}
		((UIScrollModule)typeof(StageSelectionLayer).GetField("scrollModule", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(layer))._elePrefab = battleCell;
	}

	// A stage's battle list's parts: no chapter map, the clock tower's keys and the ticket row in groups of their own.
	static void StageList(StageSelectionLayer layer)
	{
		Object.DestroyImmediate(layer.map.gameObject);  // the chapter map it came from, none here
		layer.map = null;
		Transform keys = Add<UIWidget>(layer.transform, "keys").transform;  // shown on a clock tower stage
		foreach (Component key in new Component[] { layer.key1, layer.key2, layer.key1Owned, layer.key2Owned }) key.transform.SetParent(keys, false);
		layer.raidTicketLabel.transform.SetParent(Add<UIWidget>(layer.transform, "raidTicket").transform, false);  // the ticket row
	}

	// The companion play room (CompanionListPage, class CompanionBossListPage): the collected and
	// locked tabs over a list of companion banners (the banner's cell), and the popups of a banner's
	// gift (a row an item, and the popup that gives several) and skills (a bar a skill).
	static void CompanionPlayRoom()
	{
		CompanionBossListPage room = Page<CompanionBossListPage>("Prefabs/Pages UI/Companion/CompanionListPage").GetComponent<CompanionBossListPage>();
		room.buttonBar.TabBtns = new[] { Tab(room.btnCollected.gameObject), Tab(room.btnLocked.gameObject) };
		room.scrollModule._elePrefab = Cell<CompanionBanner>("Prefabs/Pages UI/Companion/CompanionBanner");
		// A banner shows one of its three contents: an owned companion's level, skill points and
		// buttons; the unlock of one whose criteria are met; the criteria of a locked one.
		CompanionBanner banner = room.scrollModule._elePrefab.GetComponent<CompanionBanner>();
		Clear(banner, "companionBossListPage");  // the page that lists it
		foreach (Component part in new Component[] { banner.levellLB, banner.skillPointLB, banner.bossExpBar, banner.vedioBtn, banner.skillUpBtn, banner.giftBtn, banner.trainBtn })
			part.transform.SetParent(banner.unlockedContent.transform, false);
		banner.unlockBtn.transform.SetParent(banner.completedContent.transform, false);
		banner.ConditionGrid.transform.SetParent(banner.lockedContent.transform, false);
		((GameObject)Resources.Load("Prefabs/Pages UI/Companion/CompanionGiveItemPopup")).GetComponent<CompanionGiveItemPopup>().giftItemPrefab.name = "CompanionGiftItem";
		((GameObject)Resources.Load("Prefabs/Pages UI/Companion/CompanionUpgradeSkillPopup")).GetComponent<CompanionUpgradeSkillPopup>().companionSkillPrefab.name = "CompanionSkillBar";
		PrefabOf<CompanionGiveMultiItemPopup>("Prefabs/Pages UI/Companion/CompanionGiveMultiItemPopupPage");
	}

	static partial void ExplorePages(MainSceneController main)
	{
		main.prefabExploreTeamEditor = exploreTeamPrefab;
		Object.Destroy(main.exploreTeamEditor);  // made from its prefab on the first quest opened
		main.exploreTeamEditor = null;
		MainPageController page = main.pageMain.GetComponent<MainPageController>();
		page.bossTrainingPrefab = trainingPrefab;
		page.playRoomBtn.onClick.Add(new EventDelegate(page, "OnClick_PlayRoom"));  // as the scene wires it
		page.episodeGalleryPrefab = episodePrefab;
		page._explorePagePrefab = explorePrefab;
		// The chapter maps' expedition icon (their prefabs made in StoryPages).
		foreach (GameObject map in main.prefabChapter)
		{
			GameObject button = map.GetComponent<ChapterMap>().expeditionButton;
			if (button.GetComponent<ExpeditionMapIcon>() != null) continue;
			ExpeditionMapIcon icon = button.AddComponent<ExpeditionMapIcon>();
			button.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => UIButton.current.GetComponent<ExpeditionMapIcon>().PopUpExpedition()));
			icon.ExpeditionResultPrefab = expeditionResult;
		}
		// The scene's story player (the chapter map's story after a battle), hidden until a story plays.
		Object.DestroyImmediate(main.storyPlayer.gameObject);
		main.storyPlayer = Story(main.transform);
		// The clock tower's list spaces its stage cells a board's height apart (a daily stage's board is 460 high).
		main.pageMain.GetComponent<MainPageController>().prefabClockTower.GetComponent<ClockTowerChapter>().scrollModule._listGrid.itemSize = 460;
	}

	// The battle scene's story player (a battle's opening and closing story), hidden until a story
	// plays, with its elements as the main scene's.
	static void BattleStory(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		if (scene.name != "Game_LinkMatch") return;
		BattleUI ui = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>().ui;
		Transform parent = ui.Story.transform.parent;
		Object.DestroyImmediate(ui.Story.gameObject);
		ui.Story = Story(parent);
		StoryActor actor = ui.Story.prefabActor.AddComponent<StoryActor>();  // a speaker's portrait, made for each speaker
		Object.DestroyImmediate(actor.player.gameObject);
		actor.player = ui.Story;
		// The portraits' effects: the one not speaking dims (17) and lights up again when it speaks
		// (16); one in the middle fades out (19) and in (20).
		foreach ((int id, string name, float from, float to) in new[] { (16, "ActorLight", 0.5f, 1f), (17, "ActorDim", 1f, 0.5f), (19, "ActorFadeOut", 1f, 0f), (20, "ActorFadeIn", 0f, 1f) })
		{
			GameObject effect = (GameObject)Resources.Load("Prefabs/Story/Effects/" + name);
			StoryFade fade = effect.GetComponent<StoryFade>() ?? effect.AddComponent<StoryFade>();
			fade.target = StoryTween.Target.Actor;
			fade.from = from;
			fade.to = to;
			ui.Story.prefabEffects[id] = effect;
		}
	}

	static GameObject trainingPrefab, episodePrefab, explorePrefab, exploreTeamPrefab, expeditionResult;

	// A page prefab: its controller on a panel, made a page as Page() makes one.
	static GameObject Page<T>(string path) where T : PageControllerBase
	{
		GameObject page = (GameObject)Resources.Load(path);
		if (page.GetComponent<UIPanel>() == null) page.AddComponent<UIPanel>();
		Page(page.GetComponent<T>() ?? page.AddComponent<T>());
		return page;
	}

	// A tab of a tab bar: its button.
	static TabButton Tab(GameObject button)
	{
		TabButton tab = button.AddComponent<TabButton>();
		Object.DestroyImmediate(tab.Button.gameObject);
		tab.Button = button.AddComponent<UIButton>();
		return tab;
	}

	// A list cell's prefab: its component and texture.
	static GameObject Cell<T>(string path) where T : Component
	{
		GameObject cell = (GameObject)Resources.Load(path);
		if (cell.GetComponent<T>() == null) cell.AddComponent<T>();
		cell.AddComponent<UITexture>();
		return cell;
	}
}
