using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scene table (the build's scene list): each scene the game loads by build index or name,
/// with the root objects and components its code needs, and the few prefabs whose components
/// the flow needs. Fields a scene file would fill are left to the engine stand-in, which gives
/// them blank children.
/// </summary>
public static partial class Scenes
{
	// Each area of the game registers the prefabs its jobs load by path (once), and fills the
	// main menu's page fields with the controllers its pages carry (each time the scene opens), in
	// its own file (Scenes.<Area>.cs).
	static partial void HostPrefabs();
	static partial void StoryPrefabs();
	static partial void TutorialPrefabs();
	static partial void PetsPrefabs();
	static partial void ShopPrefabs();
	static partial void SocialPrefabs();
	static partial void GuildPrefabs();
	static partial void PvpPrefabs();
	static partial void ExplorePrefabs();
	static partial void BattlePrefabs();
	static partial void HostPages(MainSceneController main);
	static partial void StoryPages(MainSceneController main);
	static partial void TutorialPages(MainSceneController main);
	static partial void PetsPages(MainSceneController main);
	static partial void ShopPages(MainSceneController main);
	static partial void SocialPages(MainSceneController main);
	static partial void GuildPages(MainSceneController main);
	static partial void PvpPages(MainSceneController main);
	static partial void ExplorePages(MainSceneController main);

	public static void Register()
	{
		Prefab<FullScreenLoading>("Prefabs/Pages UI/NowLoadingPanel");
		Prefab<SceneLoading>("Prefabs/Pages UI/Scene Loading");
		Prefab<UIPanel>("Prefabs/Pages UI/Navigation/PagesManager");
		HostPrefabs();
		StoryPrefabs();
		TutorialPrefabs();
		PetsPrefabs();
		ShopPrefabs();
		SocialPrefabs();
		GuildPrefabs();
		PvpPrefabs();
		ExplorePrefabs();
		BattlePrefabs();
		SceneManager.sceneLoaded -= Icons;
		SceneManager.sceneLoaded += Icons;  // last: after the areas' own scene load handlers

		SceneTable.Clear();
		SceneTable.Add("Splash", Splash);                   // 0: SplashScreenHelper loads build index 1
		SceneTable.Add("Game_Login", Login);                // 1: ReloginUser loads build index 1
		SceneTable.Add("Intro", Intro);
		SceneTable.Add("MainGame_UserGuideScene", UserGuide);
		SceneTable.Add("MainGameScene", MainMenu);
		SceneTable.Add("Game_LinkMatch", Battle);
		SceneTable.Add("Game_PVP", Battle);
		SceneTable.Add("Game_GuildRaid", Battle);
		SceneTable.Add("PVP_ReplayMatch", Battle);
		SceneTable.Add("RegisterScene", RegisterScene);     // BattleMode_Guide loads it after the guide battle
	}

	// A prefab the flow loads whose component the engine stand-in cannot tell from its name gets it
	// (Resources keeps the loaded prefab).
	static void Prefab<T>(string path) where T : Component
	{
		var prefab = (GameObject)Resources.Load(path);
		if (typeof(PageControllerBase).IsAssignableFrom(typeof(T))) Page((PageControllerBase)(Component)prefab.AddComponent<UIPanel>().gameObject.AddComponent<T>());
		else prefab.AddComponent<T>();
	}

	// A page (scene object or prefab) carries its UIPanel beside its controller, as PageControllerBase.Awake
	// and PagesManager read it.
	static T Page<T>(GameObject page) where T : PageControllerBase
	{
		page.AddComponent<UIPanel>();
		return (T)Page(page.AddComponent<T>());
	}

	// A page's pageManager is the one that pushes it: a prefab made before the running game's keeps none,
	// nor do the pages it holds.
	static PageControllerBase Page(PageControllerBase page)
	{
		foreach (PageControllerBase held in page.GetComponentsInChildren<PageControllerBase>(true))
			if (held.pageManager != null && held.pageManager.transform.parent == held.transform)
			{
				Object.DestroyImmediate(held.pageManager.gameObject);
				held.pageManager = null;
			}
		return page;
	}

	// "UI Root" (UIRoot and its panel) with its "Camera", under which the game puts its pages.
	static Transform UIRoot()
	{
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		root.AddComponent<UIPanel>();
		var camera = new GameObject("Camera");
		camera.transform.SetParent(root.transform, false);
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		return camera.transform;
	}

	static T Add<T>(Transform parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	static void Splash()
	{
		Add<SplashScreenHelper>(UIRoot(), "Splash");
	}

	// The login layer under the navigation bar: LoginManager (found by name by the registration pages) with its
	// language list and its login buttons; a new player picks a first pet there (a click on a pet runs
	// PetPickingLayer.OnPetPicked, which registers with the object's name as the pet id).
	static void Login()
	{
		Transform camera = UIRoot();
		Add<NavBar>(camera, "NavBar").enabled = false;  // off at login: its Start polls the main scene's friend requests
		LoginManager login = Add<LoginManager>(camera, "LoginManager");
		// The language list waits hidden until the login asks for a pick; its choice prefab holds the
		// language's name and symbol labels, its background and the button a pick clicks.
		LanguageSelect languages = login.languageSelect;
		languages.gameObject.SetActive(false);
		Add<UILabel>(languages.prefabChoice.transform, "Label");
		Add<UILabel>(languages.prefabChoice.transform, "Label (1)");
		Add<UISprite>(languages.prefabChoice.transform, "Back");
		languages.prefabChoice.AddComponent<UIButton>();
		// Shown when an account is stored (no auto sign-in after a relogin): its click signs in with it.
		login.ResetObj.AddComponent<UIButton>().onClick.Add(new EventDelegate(login, "PrepareLoginFlow"));
		// The game's settings asset (Resources/ConfigData) unzips the downloaded zip patches once all are
		// in (AssetsDownloader.UnZip: Localization.zip); Config copies it when first used.
		Config.Data.dlAllUnzip = true;
		Config.dlAllUnzip = Config.Data.dlAllUnzip;
		// The picking page is one of the running game's pages (RegistrationLayer pushes it onto them).
		PagesManager pages = MainGameController.RunningGame.pageManager;
		UIPanel page = Add<UIPanel>(login.LoginButtons.transform, "PetPicking");
		PetPickingLayer picking = page.gameObject.AddComponent<PetPickingLayer>();
		picking.pageManager = pages;
		GameObject pet = new GameObject("1");
		pet.transform.SetParent(picking.transform, false);
		UIEventListener.Get(pet).onClick = picking.OnPetPicked;
	}

	static void Intro()
	{
		// The intro is loaded from its bundle (missing here: the loader skips it), not a scene object.
		IntroLoader loader = Add<IntroLoader>(UIRoot(), "Intro");
		Object.DestroyImmediate(loader.intro.gameObject);
		loader.intro = null;
	}

	// The main menu: the navigation bar first (its Instance is read by the scene controller's Start).
	static void MainMenu()
	{
		Transform camera = UIRoot();
		Add<NavBar>(camera, "NavBar");
		// The scene controller's objects are all made and set before any of them wakes, as a scene load does.
		var scene = new GameObject("MainSceneController");
		scene.SetActive(false);
		scene.transform.SetParent(camera, false);
		MainSceneController main = scene.AddComponent<MainSceneController>();
		// The pages wait in the scene's page store (inactive) until the scene opens them.
		main.pageStore.gameObject.SetActive(false);
		main.pageMain.transform.SetParent(main.pageStore, false);
		Page<MainPageController>(main.pageMain).IsRootPage = true;  // the main page, opened by the scene's Start
		HostPages(main);
		StoryPages(main);
		TutorialPages(main);
		PetsPages(main);
		ShopPages(main);
		SocialPages(main);
		GuildPages(main);
		PvpPages(main);
		ExplorePages(main);
		scene.SetActive(true);
	}

	static void RegisterScene()
	{
		Registration_v2 registration = Add<Registration_v2>(UIRoot(), "Registration");
		// The develop-time movies stay empty in the scene: the movies come from the asset download's bundles.
		Object.DestroyImmediate(registration.prefabPresent);
		Object.DestroyImmediate(registration.prefabOpening);
	}
}
