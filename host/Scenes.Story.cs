using UnityEngine;

// Story chapters, team and battle: the chapter maps with their stage points, the stage icon the
// map makes for each point, and the pages and popups on the way to a battle.
public static partial class Scenes
{
	const int StagePoints = 3;

	static partial void StoryPrefabs()
	{
		// The icon the map puts on each stage point: its sprite, collider and number label.
		GameObject icon = (GameObject)Resources.Load("Prefabs/PageControllers/MainPage/NewStageSelectionIcon");
		icon.AddComponent<UISprite>();
		icon.AddComponent<BoxCollider>();
		StoryChild<UILabel>(icon.transform, "stageNumber");
		// Its drop tip (a stage whose battles give a pet's spirit, get_rederict_data's sources) shows
		// the pet's icon with its parts.
		Renew<PetIconController_v2>(icon.AddComponent<StageSelectionIcon>().dropTips.icon, "petIcon");
		// The stars under a stage icon.
		var stars = ((GameObject)Resources.Load("Prefabs/PageControllers/MainPage/MissionProgress")).AddComponent<MissionProgressController>();
		for (int i = 0; i < stars.star.Length; i++)
			stars.star[i] = StoryChild<UISprite>(stars.transform, "star" + (i + 1));
		// The chapter map's difficulty tabs.
		var difficulty = ((GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/DifficultButtonBar")).GetComponent<DifficultButtonBar>();
		string[] tabs = { "Normal", "Hard", "Expert" };
		for (int i = 0; i < tabs.Length; i++)
			difficulty.btns[i] = StoryChild<UIButton>(difficulty.transform, "btn" + tabs[i]);
		// The chapter's crown bar: a reward box at each crown threshold (its particle lights when
		// reached), and the reward popup a box opens.
		var crowns = StoryLoaded<ChapterCrownProgress>((GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/CrownProgressContainer"));
		if (crowns.m_BoxList.Count == 0)
		{
			for (int i = 0; i < ChapterManager.MAX_Chapter_REWARD_STAGE; i++)
			{
				RewardBoxModule box = StoryChild<RewardBoxModule>(crowns.transform, "RewardBox" + (i + 1));
				box.m_Particle.AddComponent<ParticleSystemRenderer>();
				crowns.m_BoxList.Add(box);
			}
			Transform popup = crowns.transform.Find("m_PopupPref");
			popup.name = "ChapterRewardPopup";
			popup.gameObject.AddComponent<ChapterRewardPopup>();
		}
		// The clock tower as a mission's goto loads it (MainSceneController.QuestRediect).
		StoryClockTower((GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerPagePanel"));
		StoryClockTowerStage();
		// A popup's dark background; the stage popup's reward icon (the drops).
		StoryLoaded<UIWidget>((GameObject)Resources.Load("Prefabs/Common/Control - Background"));
		StoryRewardIcon(((GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup")).GetComponent<StageDetailPopup>().RewardIconPrefab);
		// The alerts' reward icon (the AP purchase's confirm shows its cost there).
		foreach (string alert in new[] { "UIAlert", "UIAlert-Confirm-Template", "UIAlert-ScrollView-Template", "UIAlert-Unlock-Template" })
			StoryRewardIcon(((GameObject)Resources.Load(alert)).GetComponent<EpisodeAlert>().rewardIcon.gameObject);
	}

	static partial void StoryPages(MainSceneController main)
	{
		// The scene's UI Root, whose panel the chapter maps anchor to.
		main.uiRoot = main.GetComponentInParent<UIRoot>();
		// The pages on the way to a battle: the helper list (its cells are UI objects with a pet
		// icon) and the team editor; the scene leaves their slots empty until first asked for.
		if (main.prefabFriends.GetComponent<FriendSelectionPage>() == null)
		{
			GameObject cell = Page<FriendSelectionPage>(main.prefabFriends).fdSelecionBasePerfab;
			cell.AddComponent<RectTransform>();
			cell.AddComponent<FriendSelectionBase>().FdPetIcon.gameObject.AddComponent<UISprite>();
			StoryTeamEditor(Page<TeamArrangementPage>(main.prefabTeamEditor));
		}
		Object.Destroy(main.friendList);
		Object.Destroy(main.teamEditor);
		main.friendList = main.teamEditor = null;
		// The clock tower (the main page's portal): its two tabs and its pooled list of stage cells.
		StoryClockTower(main.pageMain.GetComponent<MainPageController>().prefabClockTower);
		// The scene's chapter maps by group (the map of group 0 stands before the first chapter):
		// each a panel with the stage points that the map replaces with stage icons.
		main.prefabChapter = new GameObject[2];
		for (int group = 0; group < main.prefabChapter.Length; group++)
		{
			GameObject map = (GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/ChapterMap" + group);
			if (map.GetComponent<ChapterMap>() == null)
			{
				ChapterMap chapter = Page<ChapterMap>(map);
				foreach (UIPanel panel in new[] { chapter._stageSelectionPanel, chapter._stageSelectionPanelHard })
					for (int i = 0; i < StagePoints; i++)
						StoryChild<StageSelectionIcon>(panel.transform, "point" + (i + 1)).transform.localPosition = new Vector3(i * 200f, 0f, 0f);
				// The map makes its crown bar when it has none.
				Object.DestroyImmediate(chapter.chapterCrownProgress.gameObject);
				chapter.chapterCrownProgress = null;
			}
			main.prefabChapter[group] = map;
		}
	}

	// A clock tower page: its two tabs and its pooled list of stage cells.
	static void StoryClockTower(GameObject prefab)
	{
		ClockTowerChapter tower = Page<ClockTowerChapter>(prefab);
		tower.buttonBar.TabBtns = new[] { StoryTab(tower.tabEvent, tower.buttonBar), StoryTab(tower.tabDaily, tower.buttonBar) };
		EventStageCell stageCell = tower.scrollModule._elePrefab.AddComponent<EventStageCell>();
		StoryDrop(stageCell, "clockTower");  // the page sets it on each cell
		stageCell.board.gameObject.AddComponent<BoxCollider>();
	}

	// A clock tower stage with a shop (EventStageCell.OnSelected opens it): its battle list, a stage's
	// list as the stage's own page has it, and its shop layer, a list of shop cells bought with the
	// stage's points.
	static void StoryClockTowerStage()
	{
		ClockTowerStagePage page = Page<ClockTowerStagePage>("Prefabs/Pages UI/StageSelection/ClockTowerStagePagePanel").GetComponent<ClockTowerStagePage>();
		StageSelectionLayer battles = Renew<StageSelectionLayer>(page, "stageLayer");
		Page(battles);
		StageList(battles);
		((UIScrollModule)StoryField(battles, "scrollModule"))._elePrefab = (GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/BattleSelectionCell");
		Link(page.shopLayer, "stagePage", page);
		Widgets(Cell<ShopItemCell>(Renew<ShopCellGroup>(page.shopLayer, "shopCellGroup"), "scrollModule", "EventShopItemCell").rewardIcon);
	}

	// The team editor: its battle button and its team switcher.
	static void StoryTeamEditor(TeamArrangementPage page)
	{
		page.btn_battle.gameObject.AddComponent<UIButton>();
		StoryTeams(page.teamController);
	}

	// A team switcher (the team editor's, the explore team editor's): its arrow buttons, and the
	// three team views (the shown team and its neighbours), each dragging its pets.
	static void StoryTeams(TeamSelectionController teams)
	{
		StoryLoaded<BoxCollider>(teams.btn_nextTeam.gameObject);
		StoryLoaded<BoxCollider>(teams.btn_preTeam.gameObject);
		// The controller and the views find their page in their parents (Start): none of their own.
		StoryDrop(teams, "teampage", "exploreTeamPage", "deathMatchTeamPage");
		foreach (string view in new[] { "_currentTeamInfoContainer", "_preTeamInfoContainer", "_nextTeamInfoContainer" })
		{
			GameObject container = teams.transform.Find(view).gameObject;
			StoryLoaded<UIWidget>(container);
			TeamSwapIconController swap = StoryLoaded<TeamSwapIconController>(container);
			StoryDrop(swap, "teampage", "onDragingItem");
			// Each view's five pet icons in its grid (four of the team, the helper's last) that drag
			// among themselves, and its god banner.
			TeamInfoContainer info = container.GetComponent<TeamInfoContainer>();
			var icons = (System.Collections.Generic.List<TeamPetIconController>)StoryField(info, "petIconList");
			var drags = (System.Collections.Generic.List<TeamDragDropItem>)StoryField(swap, "dragItemList");
			for (int i = 0; i < 5; i++)
			{
				TeamPetIconController icon = StoryChild<TeamPetIconController>(info.iconGrid.transform, "TeamPet" + (i + 1));
				icon.gameObject.AddComponent<UISprite>();
				icon.gameObject.AddComponent<BoxCollider>();
				StoryDrop(icon, "prefabAddByGod");  // loaded by path when a god joins
				TeamDragDropItem drag = icon.gameObject.AddComponent<TeamDragDropItem>();
				StoryDrop(drag, "clone", "originItem");
				icons.Add(icon);
				drags.Add(drag);
			}
			((System.Collections.Generic.List<GodBannerController>)StoryField(info, "godBannerList")).Add(StoryChild<GodBannerController>(container.transform, "GodBanner"));
		}
	}

	// Fields of a component that a prefab leaves empty: the blank objects made for them go.
	static void StoryDrop(Component owner, params string[] fields)
	{
		foreach (string name in fields)
		{
			object value = StoryField(owner, name);
			GameObject blank = value as GameObject ?? (value as Component)?.gameObject;
			if (blank == null) continue;
			Object.DestroyImmediate(blank);
			owner.GetType().GetField(name).SetValue(owner, null);
		}
	}

	static object StoryField(object owner, string name)
	{
		return owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
	}

	// A tab of a tab bar: its button.
	static TabButton StoryTab(UIButton button, TabBar bar)
	{
		TabButton tab = button.gameObject.AddComponent<TabButton>();
		Object.DestroyImmediate(tab.Button.gameObject);
		tab.Button = button;
		StoryDrop(tab, "tabBar");
		tab.tabBar = bar;
		return tab;
	}

	// A reward icon: its sprite and the pet icon (a sprite) that shows the reward.
	static void StoryRewardIcon(GameObject prefab)
	{
		StoryLoaded<UI2DSprite>(prefab);
		RewardIconController reward = StoryLoaded<RewardIconController>(prefab);
		StoryLoaded<UISprite>(reward.petIcon.gameObject);
	}

	// The component of a prefab, added where it lacks it (other areas may load the same prefab).
	static T StoryLoaded<T>(GameObject prefab) where T : Component
	{
		return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
	}

	static T StoryChild<T>(Transform parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}
}
