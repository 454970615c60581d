using UnityEngine;

// Pets, gods, glyphs, items and spirit recycle: the prefabs their pages load and the cells their
// lists instantiate (a prefab would carry the cell's component).
public static partial class Scenes
{
	static partial void PetsPrefabs()
	{
		PrefabOf<UISprite>("Prefabs/Common/Control - Background");  // a popup's dark background
		Component<UIPanel>(PrefabOf<PagesManager>("Prefabs/Pages UI/Navigation/PagesManager"), "freezeLayer");
		// The item backpack: its three tabs, the icon its lists repeat and the box popup of a use.
		ItemBackpackPage bag = PrefabOf<ItemBackpackPage>("Prefabs/PageControllers/PetTablePage/ItemBackpackPanel");
		TabBar tabs = (TabBar)Field(bag, "tabBar");
		tabs.gameObject.AddComponent<UISprite>();
		bag.buttonList = new[] { Tab(tabs, "tabItems"), Tab(tabs, "tabMaterials"), Tab(tabs, "tabGlyphs") };
		foreach (UIScrollView view in new[] { bag.accItemScrollView, bag.materialItemScrollView, bag.glyphScrollView })
			view.gameObject.AddComponent<UIPanel>();
		Cell<ItemIconController>(bag, "_accItemScrollModule", "ItemIcon").gameObject.AddComponent<UI2DSprite>();
		Cell<ItemIconController>(bag, "_materialItemScrollModule", "MaterialIcon").gameObject.AddComponent<UI2DSprite>();
		Cell<GlyphIcon>(bag, "_glyphScrollModule", "GlyphIcon");
		GachaBoxPopup box = Component<GachaBoxPopup>(bag, "GachaBoxPopup");
		Cell<RewardIconController>(box, "m_ScrollModule", "RewardIcon").gameObject.AddComponent<UI2DSprite>();
		SpiritRecyclePrefabs();
	}

	// Spirit recycle (the team page's spirit shop): the list of pets whose spirit can be recycled
	// and the popup with the return.
	static void SpiritRecyclePrefabs()
	{
		SpiritRecyclePage recycle = PrefabOf<SpiritRecyclePage>("Prefabs/Pages UI/SpiritRecycle/SpiritRecyclePage");
		PrefabOf<UIPanel>("Prefabs/Pages UI/SpiritRecycle/SpiritRecyclePage");
		Link(recycle.petListLayer, "RecycleMainPage", recycle);
		recycle.tabBar.TabBtns = new[] { Tab(recycle.tabBar, "tabExchange"), Tab(recycle.tabBar, "tabShop") };
		Cell<PetIcon2>(recycle.petListLayer, "petScroll", "PetIcon").gameObject.AddComponent<UI2DSprite>();
		Cell<GodBannerController>(recycle.petListLayer, "godScroll", "GodBanner");
		Link(recycle.shopLayer, "RecycleMainPage", recycle);
		SpiritRecycleResultPopup result = PrefabOf<SpiritRecycleResultPopup>("Prefabs/Pages UI/SpiritRecycle/SpiritRecycleResultPopup");
		result.ExchangePrefab.AddComponent<SpiritExchangeElement>();
	}

	static partial void PetsPages(MainSceneController main)
	{
		// The scene leaves empty the pages it makes and keeps (SetPetList reads the pet detail's).
		main.summonedList = main.nonSummonList = main.godList = main.godDetail = main.petDetail = null;
		// The team page's badge on its spirit shop button.
		((Prompt)Field(main.pageTeam.GetComponent<CharacterMenuControllerPage>(), "shopPrompt")).gameObject.AddComponent<UISprite>();
	}

	static T PrefabOf<T>(string path) where T : Component
	{
		GameObject prefab = (GameObject)Resources.Load(path);
		return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
	}

	static TabButton Tab(Component page, string name)
	{
		UISprite sprite = Add<UISprite>(page.transform, name + "Tab");
		sprite.width = 200;
		TabButton tab = sprite.gameObject.AddComponent<TabButton>();
		tab.Button.name = name;
		return tab;
	}

	// The component a prefab's GameObject field carries.
	static T Component<T>(object owner, string field) where T : Component
	{
		GameObject go = (GameObject)Field(owner, field);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// The cell a list (UIScrollModule field) instantiates: an inactive template carrying T.
	static T Cell<T>(object owner, string field, string name) where T : Component
	{
		UIScrollModule list = (UIScrollModule)Field(owner, field);
		list._elePrefab.SetActive(false);
		list._elePrefab.name = name;
		return list._elePrefab.GetComponent<T>() ?? list._elePrefab.AddComponent<T>();
	}

	// A field that points back to the page holding it: the blank the stand-in made for it goes.
	static void Link(Component owner, string field, Component page)
	{
		Object.DestroyImmediate(((Component)Field(owner, field)).gameObject, true);
		owner.GetType().GetField(field).SetValue(owner, page);
	}

	static object Field(object owner, string name)
	{
		for (System.Type t = owner.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (f != null) return f.GetValue(owner);
		}
		return null;
	}
}
