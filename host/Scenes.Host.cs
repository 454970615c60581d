using UnityEngine;

// The host's part of the scene table: the bottom bar's pages (team, summon, shop, bag, guild,
// friends) and the alert templates.
public static partial class Scenes
{
	static partial void HostPrefabs()
	{
		Prefab<UISprite>("Prefabs/Common/Control - Background");  // the popups' dimming background (PopupPageContainer)
		Prefab<ItemBackpackPage>("Prefabs/PageControllers/PetTablePage/ItemBackpackPanel");  // the bag (MainPageController.OnClick_ItemBackpack)

		// The alerts (UIAlert, and EpisodeAlert in battle): the shared panel with its dimming sprite,
		// whose collider the open alert enables; each dialog template a sprite with a collider that
		// blocks touches behind it; each button template a button with its label.
		foreach (string kind in new[] { "UIAlert", "EpisodeAlert" })
		{
			GameObject panel = Template<UIPanel>(kind + "-Panel");
			var dim = new GameObject("blackBG");
			dim.transform.SetParent(panel.transform, false);
			dim.AddComponent<UISprite>();
			dim.AddComponent<BoxCollider>();
			foreach (string dialog in new[] { kind == "UIAlert" ? kind : "Prefabs/Pages UI/Epsiode/EpisodeAlert", kind + "-Confirm-Template", kind + "-ScrollView-Template", kind + "-Unlock-Template" })
			{
				GameObject template = Template<UISprite>(dialog);
				template.AddComponent<BoxCollider>();
				var alert = template.GetComponent<EpisodeAlert>() ?? (EpisodeAlert)template.AddComponent(kind == "UIAlert" ? typeof(UIAlert) : typeof(EpisodeAlert));
				// The dialog's buttons are added from the button templates, which the code then keeps.
				Object.DestroyImmediate(alert.buttonConfirm.gameObject);
				Object.DestroyImmediate(alert.buttonCancel.gameObject);
				// Only the confirm template holds a cost line (createConfirm sets its cost): a plain notice shows none.
				if (!dialog.EndsWith("Confirm-Template"))
				{
					Object.DestroyImmediate(alert.costLabel.gameObject);
					alert.costLabel = null;
				}
			}
			foreach (string button in new[] { "Confirm", "Cancel", "VIP" })
			{
				GameObject template = Template<UIButton>(kind + "-Button-" + button);
				var label = new GameObject("Label");
				label.transform.SetParent(template.transform, false);
				label.AddComponent<UILabel>();
				label.AddComponent<UILocalize>().key = button.ToLower();
			}
		}
	}

	static GameObject Template<T>(string path) where T : Component
	{
		var prefab = (GameObject)Resources.Load(path);
		prefab.AddComponent<T>();
		return prefab;
	}

	// The bottom bar's pages wait in the scene's page store until the bar opens them.
	static partial void HostPages(MainSceneController main)
	{
		// The main page's newbie quest page is a prefab (OnClick_NewbieEventBtn copies it).
		MainPageController mainPage = main.pageMain.GetComponent<MainPageController>();
		Object.DestroyImmediate(mainPage.newbieQuestPage.gameObject);
		mainPage.newbieQuestPage = Page<SevenDayMissionPage>((GameObject)Resources.Load("Prefabs/PageControllers/MainPage/NewbieQuestPage"));
		foreach (GameObject page in new[] { main.pageTeam, main.pageSummon, main.pageShop, main.pageFriend })
			page.transform.SetParent(main.pageStore, false);
		Buttons(Page<CharacterMenuControllerPage>(main.pageTeam), "_teamBtn", "_godButton", "_summonedPet", "_nonSummonedPet", "_spiritShop");
		Page<SummonPageController>(main.pageSummon);
		// The scene leaves the shop's package popup empty: nothing sets it, so back (MoveToShopMenu)
		// finds no open popup to close and leaves the gem shop.
		ShopController shop = Page<ShopController>(main.pageShop);
		Object.DestroyImmediate(shop.packagePopup.gameObject);
		shop.packagePopup = null;
		FriendPagePanel friends = Page<FriendPagePanel>(main.pageFriend);
		Buttons(friends, "FdListBtnObj", "SearchFdBtnObj", "FdRequestBtnObj");
		Child<UIScrollModule>(friends, "_fdListPanelObj").gameObject.AddComponent<FdListPanel>();
		Child<UIScrollModule>(friends, "_searchFdPanelObj").gameObject.AddComponent<SearchFdPanel>();
		Child<UIScrollModule>(friends, "_fdRequestPanelObj").gameObject.AddComponent<FdReuestPanel>();
		Page<GuildPageCotorller>(main.prefabGuild);
		Page<CreateGuildPanel>(main.prefabCreateGuild);
		// The scene leaves the guild pages empty (the first visit makes them from their prefabs), and
		// the chapter map (the map sets it).
		main.pageGuild = main.pageCreateGuild = null;
		Object.DestroyImmediate(main.curMap.gameObject);
		main.curMap = null;
		// The main page's announcement popup.
		mainPage.announcementPagePrefab.AddComponent<NewAnnouncementPage>();
	}

	// The page's buttons (blank children named after its fields) carry the UIButton the page reads.
	static void Buttons(Component page, params string[] names)
	{
		foreach (string name in names) page.transform.Find(name).gameObject.AddComponent<UIButton>();
	}

	// A blank child (named after the page's field) carries the controller the page reads from it.
	static T Child<T>(Component page, string name) where T : Component
	{
		return page.transform.Find(name).gameObject.AddComponent<T>();
	}
}
