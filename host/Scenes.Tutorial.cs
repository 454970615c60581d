using UnityEngine;
using UnityEngine.SceneManagement;

// The tutorial's part of the scene table: the guide's scene (the prologue's chapter map with its
// four battle points and the story player of its stories), the guide's battle modes in the battle
// scene, and the main page's buttons that its
// guided steps point the finger at, which are sprites (the finger reads the target's widget).
public static partial class Scenes
{
	// The battle scene gets the guide's modes as it loads. The map's difficulty bar gets its map
	// from the map that makes it (none in the prefab).
	static partial void TutorialPrefabs()
	{
		SceneManager.sceneLoaded -= GuideBattle;
		SceneManager.sceneLoaded += GuideBattle;
		// A pet's skill alert in battle: its pet is the one tapped, its launch and cancel buttons ("Fire
		// Button", which the guide's finger finds, and "Cancel Button") take touches in the group a
		// battle shows; the info-only group has its cancel button.
		SkillAlert alert = ((GameObject)Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SkillAlert")).GetComponent<SkillAlert>();
		if (alert._pet != null)
		{
			BattleEmpty(alert, "_pet");
			Object.DestroyImmediate(alert._launchBtn.gameObject);
			Object.DestroyImmediate(alert._cancelBtn.gameObject);
			alert._launchBtn = BattleChild<UIButton>(alert.group2Buttons.transform, "Fire Button");
			alert._cancelBtn = BattleChild<UIButton>(alert.group2Buttons.transform, "Cancel Button");
			BattleChild<UIButton>(alert.group1Button.transform, "Cancel Button");
			foreach (UIButton button in alert.GetComponentsInChildren<UIButton>(true)) BattleLoaded<BoxCollider>(button.gameObject);
		}
		DifficultButtonBar bar = ((GameObject)Resources.Load("Prefabs/Pages UI/StageSelection/DifficultButtonBar")).GetComponent<DifficultButtonBar>();
		if (bar.map == null) return;  // the prefabs stay loaded from an earlier start
		Object.DestroyImmediate(bar.map.gameObject);
		bar.map = null;
	}

	// The battle scene holds the guide's battle modes (hidden, found by battle id under
	// "Mode/Mode - Tutorial"), each wired to the scene's game system, as the scene file holds them.
	static void GuideBattle(Scene scene, LoadSceneMode mode)
	{
		if (scene.name != "Game_LinkMatch") return;
		CoreGameSystem core = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>();
		// The board takes a finger's touches over its sprite, the blocks' bounds (x -296..301, y -550..-67),
		// through the UI camera, which shows the screen pixel for pixel as NGUI's root scales it.
		UISprite board = core._board.GetComponent<UISprite>() ?? core._board.AddComponent<UISprite>();
		board.pivot = UIWidget.Pivot.BottomLeft;
		board.transform.localPosition = new Vector3(-296f, -550f, 0f);
		board.width = 597;
		board.height = 483;
		core._camera.orthographicSize = Screen.height / 2f;
		// In the guide's battles the move count-down effect plays on its skeleton, and the guide's
		// charged attack follows the effect's end; other battles keep the blank effect.
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		bool guideBattle = battle != null && System.Array.IndexOf(new[] { "990", "991", "992", "993" }, battle.BattleId) >= 0;
		SkeletonAnimation countDown = core.prefabTapEffect.GetComponent<SkeletonAnimation>();
		if (guideBattle && countDown == null) core.prefabTapEffect.AddComponent<SkeletonAnimation>();
		if (!guideBattle && countDown != null) Object.DestroyImmediate(countDown);
		// The thunder's bolt prefab draws through its middle point, a child of the bolt.
		var bolt = ((GameSystem_LinkMatch)core).lightningBoltPrefab;
		var middle = new GameObject("MiddlePoint");
		middle.transform.SetParent(bolt.transform, false);
		bolt.MiddlePointTransform = middle.transform;
		var modes = new GameObject("Mode");
		modes.transform.SetParent(core.transform, false);
		var tutorial = new GameObject("Mode - Tutorial");
		tutorial.transform.SetParent(modes.transform, false);
		foreach (System.Type type in new[] { typeof(BattleMode_Guide990), typeof(BattleMode_Guide991), typeof(BattleMode_Guide992), typeof(BattleMode_Guide993) })
		{
			var guide = new GameObject(type.Name.Substring(type.Name.Length - 3));
			guide.SetActive(false);
			guide.transform.SetParent(tutorial.transform, false);
			BattlePrefabs prefabs = ((BattleMode_Guide)guide.AddComponent(type)).Prefabs;
			BattleLoaded<Animator>(prefabs.guideFinger);  // the finger plays its step's animation
		}
		BattleWire(tutorial, core, core.blocks, core.ui);
	}

	static partial void TutorialPages(MainSceneController main)
	{
		MainPageController page = main.pageMain.GetComponent<MainPageController>();
		foreach (UIButton button in new[] { page._mapBtn, page._questBtn, page.portalBtn, page.towerBtn })
		{
			if (button.GetComponent<UIWidget>() == null) button.gameObject.AddComponent<UISprite>();
			if (button.GetComponent<BoxCollider>() == null) button.gameObject.AddComponent<BoxCollider>();  // the finger takes its size
		}
	}

	// "MainGame_UserGuideScene": the prologue map, made before it wakes, as a scene load does. Its
	// points are named after their battles; the first is the one its Start selects. The black mask
	// (found by name after the battle's scene load) holds the scene change.
	static void UserGuide()
	{
		Transform camera = UIRoot();
		var page = new GameObject("ChapterMap_UserGuide");
		page.SetActive(false);
		page.transform.SetParent(camera, false);
		page.AddComponent<UIPanel>();
		ChapterMap_UserGuide map = (ChapterMap_UserGuide)Page(page.AddComponent<ChapterMap_UserGuide>());
		map.blackMask.name = "BlackMask";
		Object.DestroyImmediate(map.storyPlayer.gameObject);
		map.storyPlayer = Story(camera);
		GameObject first = (GameObject)typeof(ChapterMap_UserGuide).GetField("_firstBattlePoint", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(map);
		for (int battle = 990; battle <= 993; battle++)
		{
			GameObject point = battle == 990 ? first : new GameObject();
			point.name = battle.ToString();
			point.transform.SetParent(map._stageSelectionPanel.transform, false);
			point.AddComponent<UISprite>();
			point.AddComponent<BoxCollider>();
			UIEventListener.Get(point).onClick = map.OnStageIconSelected;
			RewardIconController drop = point.AddComponent<StageSelectionIcon>().dropTips.icon;  // a widget with its pet icon
			drop.gameObject.AddComponent<UI2DSprite>();
			drop.petIcon.gameObject.AddComponent<UISprite>();
		}
		page.SetActive(true);
	}

	// A scene's story player (shown when a story plays): its elements play for it, its backdrop
	// plays no movie until one is set, and its effects are the scene's prefabs: the message's
	// fade-in (effect 36), which the message rides when no other effect carries it.
	static StoryPlayer Story(Transform parent)
	{
		StoryPlayer story = Add<StoryPlayer>(parent, "StoryPlayer");
		story.gameObject.SetActive(false);
		foreach (StoryElement element in story.GetComponentsInChildren<StoryElement>(true))
		{
			if (element.player != null) Object.DestroyImmediate(element.player.gameObject);
			element.player = story;
		}
		Object.DestroyImmediate(story.storyBG.movie.gameObject);
		story.storyBG.movie = null;
		GameObject effect = (GameObject)Resources.Load("Prefabs/Story/Effects/MessageFadeIn");
		StoryFade fadeIn = effect.GetComponent<StoryFade>() ?? effect.AddComponent<StoryFade>();
		fadeIn.target = StoryTween.Target.Message;
		for (int i = 0; i < 36; i++) story.prefabEffects.Add(null);
		story.prefabEffects.Add(fadeIn.gameObject);
		return story;
	}
}
