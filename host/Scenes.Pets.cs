using UnityEngine;

// Pets, gods, glyphs, items and spirit recycle: the prefabs their pages load and the cells their
// lists instantiate (a prefab would carry the cell's component).
public static partial class Scenes
{
	static partial void PetsPrefabs()
	{
		PrefabOf<UIWidget>("Prefabs/Common/Control - Background");  // a popup's dark background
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
	}

	static partial void PetsPages(MainSceneController main)
	{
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
