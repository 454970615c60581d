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
		// Each list scrolls in its view (a use that changes the number of kinds moves it).
		((UIScrollModule)Field(bag, "_accItemScrollModule"))._scrollView = bag.accItemScrollView;
		((UIScrollModule)Field(bag, "_materialItemScrollModule"))._scrollView = bag.materialItemScrollView;
		((UIScrollModule)Field(bag, "_glyphScrollModule"))._scrollView = bag.glyphScrollView;
		// An item icon shows its tooltip while held (its press trigger).
		foreach (ItemIconController icon in new[] { Cell<ItemIconController>(bag, "_accItemScrollModule", "ItemIcon"), Cell<ItemIconController>(bag, "_materialItemScrollModule", "MaterialIcon") })
			icon.gameObject.AddComponent<UI2DSprite>().gameObject.AddComponent<UIEventTrigger>();
		PrefabOf<ToolTip>("Prefabs/Common/ToolTipPanel");
		Cell<GlyphIcon>(bag, "_glyphScrollModule", "GlyphIcon");
		GachaBoxPopup box = Component<GachaBoxPopup>(bag, "GachaBoxPopup");
		Cell<RewardIconController>(box, "m_ScrollModule", "RewardIcon");
		// A god's icon (a PvP battle's guardian, a limit break's god before and after).
		PrefabOf<GodIcon>("Prefabs/Common/GodIconPrefab");
		// A limit break's result: the pet's stats before and after, then its skills before and after.
		PetQualityUpSuccessPage starUp = PrefabOf<PetQualityUpSuccessPage>("Prefabs/Pages UI/PetQuality/PopupPetQualityResultPanel");
		starUp.beforePetIcon.gameObject.AddComponent<UIWidget>();
		starUp.currentPetIcon.gameObject.AddComponent<UIWidget>();
		PetLimitBreakResultPopup limitBreak = PrefabOf<PetLimitBreakResultPopup>("Prefabs/Pages UI/PetLimitBreak/PetLimitBreakResultPopup");
		limitBreak.oldTargetPet.gameObject.AddComponent<UIWidget>();
		limitBreak.targetPet.gameObject.AddComponent<UIWidget>();
		// A skill's levels (SkillDetailPopup): its page, a dot a star level (the pets' max_star 6 + 1).
		SkillDetailPopupPage skills = PrefabOf<SkillDetailPopupPage>("Prefabs/common/SkillDetailPopup");
		skills.points = new UISprite[7];
		for (int i = 0; i < skills.points.Length; i++)
			skills.points[i] = Add<UISprite>(skills.pointGrid.transform, "point" + (i + 1));
		// Its three panels (a level before, the level, a level after), each a skill and a PvP skill
		// with its icon (too deep for the stand-in's fill).
		foreach (SkillDetail panel in new[] { skills.preSkillDetail, skills.currentSkillDetail, skills.nextSkillDetail })
			foreach (SkillElement skill in new[] { panel.skillElement1, panel.skillElement2 })
				Renew<PetSkillIcon>(skill, "m_SkillIcon");
		skills.btn_preTeam.gameObject.AddComponent<BoxCollider>();  // off while the panels slide
		skills.btn_nextTeam.gameObject.AddComponent<BoxCollider>();
		// Where a pet's spirit or an item is found (a star up short of spirit, a bag material): the
		// reward's icon and name, and its sources, each a cell whose click takes the player there.
		GameObject source = PrefabOf<RedirectPopup>("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup").redirectCellPrefab;
		source.AddComponent<RedirectCell>();
		source.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => UIButton.current.GetComponent<RedirectCell>().clicked()));
		SpiritRecyclePrefabs();
		GlyphPrefabs();
		// The guide dialog (the guide of a pet's first quality up) fades in and out with its tweener.
		GuideDialog guide = PrefabOf<GuideDialog>("Prefabs/Other/GuideDialog");
		if (Field(guide, "_tweener") == null) FieldOf(guide, "_tweener").SetValue(guide, guide.gameObject.AddComponent<TweenAlpha>());
	}

	// Spirit recycle (the team page's spirit shop): the list of pets whose spirit can be recycled
	// and the popup with the return, and its shop of goods for points.
	static void SpiritRecyclePrefabs()
	{
		SpiritRecyclePage recycle = Page<SpiritRecyclePage>("Prefabs/Pages UI/SpiritRecycle/SpiritRecyclePage").GetComponent<SpiritRecyclePage>();
		Link(recycle.petListLayer, "RecycleMainPage", recycle);
		recycle.tabBar.TabBtns = new[] { Tab(recycle.tabBar, "tabExchange"), Tab(recycle.tabBar, "tabShop") };
		Cell<PetIcon2>(recycle.petListLayer, "petScroll", "PetIcon").gameObject.AddComponent<UI2DSprite>();
		// Each list sits in its group, which the title bar's switch shows or hides.
		recycle.petListLayer.petScroll.transform.SetParent(recycle.petListLayer.petGroup.transform, false);
		recycle.petListLayer.godScroll.transform.SetParent(recycle.petListLayer.godGroup.transform, false);
		// A god's cell draws its god's banner sprite, as the god list's.
		Renew<UI2DSprite>(Cell<GodBannerController>(recycle.petListLayer, "godScroll", "GodBanner"), "godBanner");
		Link(recycle.shopLayer, "RecycleMainPage", recycle);
		// Its shop tab: the goods a list of shop cells (their reward icons widgets).
		Widgets(Cell<ShopItemCell>(Renew<ShopCellGroup>(recycle.shopLayer, "shopCellGroup"), "scrollModule", "SpiritShopCell").rewardIcon);
		ScrollList(recycle.shopLayer.shopCellGroup.scrollModule);
		SpiritRecycleResultPopup result = PrefabOf<SpiritRecycleResultPopup>("Prefabs/Pages UI/SpiritRecycle/SpiritRecycleResultPopup");
		result.ExchangePrefab.AddComponent<SpiritExchangeElement>();
	}

	// The glyph popup of a pet's detail: its slot cell, the glyph list, the detail panel, the
	// selling page (four rune point slots) and the level-up popup (its costs and effect cells).
	static void GlyphPrefabs()
	{
		GlyphMainPagePopup glyphs = PrefabOf<GlyphMainPagePopup>("Prefabs/Pages UI/Glyph/GlyphMainPagePopup");
		glyphs.petIcon.gameObject.AddComponent<UIWidget>();
		glyphs.slotPrefab.name = "GlyphSlot";
		glyphs.slotPrefab.AddComponent<GlyphSlotCell>().glyphIcon.gameObject.AddComponent<UI2DSprite>();
		glyphs.pveSlotGrid.gameObject.AddComponent<UIWidget>();
		glyphs.pvpSlotGrid.gameObject.AddComponent<UIWidget>();
		Cell<GlyphIcon>(glyphs, "glyhpScroll", "GlyphIcon");
		ScrollList(glyphs.glyhpScroll);
		glyphs.tabBar.TabBtns = new[] { Tab(glyphs.tabBar, "tabPVE"), Tab(glyphs.tabBar, "tabPVP") };
		glyphs.glyphDetail.compareRoot.SetActive(false);
		Clear(glyphs.glyphDetail, "SelectCostPopup");  // set by the cost picker that holds a detail
		GlyphSellingPage selling = glyphs.sellingPage;
		selling.gameObject.SetActive(false);
		Points(selling.transform, out selling.pointSprite, out selling.pointLabel, "point");
		selling.glyphSellPrefab.AddComponent<GlyphSellEle>();
		// Its sell button calls the popup's ConfirmSell (the copy's, not the prefab's).
		selling.confirmSellButton.onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<GlyphMainPagePopup>().ConfirmSell()));
		GlyphLevelUpPopup levelUp = PrefabOf<GlyphLevelUpPopup>("Prefabs/Pages UI/Glyph/GlyphLevelUpPopup");
		Points(levelUp.pointGroup.transform, out levelUp.pointSprite, out levelUp.pointLabel, "point");
		Points(levelUp.costGroup.transform, out levelUp.costSprite, out levelUp.costLabel, "cost");
		levelUp.effectCellPrefab.AddComponent<GlyphEffectCell>();
		levelUp.maxLabel.gameObject.SetActive(false);
		levelUp.resultButton.gameObject.SetActive(false);
		// The glyphs a level up gives up (GlyphSelectCostPopup): its list of glyph icons, as the glyph
		// page's, and its detail (the popup sets itself as the detail's).
		GlyphSelectCostPopup costs = PrefabOf<GlyphSelectCostPopup>("Prefabs/Pages UI/Glyph/GlyphSelectCostPopup");
		Cell<GlyphIcon>(costs, "glyhpScroll", "GlyphIcon");
		ScrollList(costs.glyhpScroll);
		costs.glyphDetail.compareRoot.SetActive(false);
		Clear(costs.glyphDetail, "SelectCostPopup");
		// A glyph set's skills (GlyphSetSkillPopup): its page and its cell, a set level with an icon
		// a slot's shape.
		GlyphSetBonusPopup sets = PrefabOf<GlyphSetBonusPopup>("Prefabs/Glyph/GlyphSetSkillPopup");
		sets.cellPrefab.name = "GlyphSetBonusCell";
		sets.cellPrefab.AddComponent<GlyphSetBonusCell>().iconPrefab.AddComponent<GlyphIcon>();
	}

	// Four slots of an icon and its count (rune points, costs).
	static void Points(Transform parent, out UI2DSprite[] sprites, out UILabel[] labels, string name)
	{
		sprites = new UI2DSprite[4];
		labels = new UILabel[4];
		for (int i = 0; i < 4; i++)
		{
			sprites[i] = Add<UI2DSprite>(parent, name + "Icon" + (i + 1));
			labels[i] = Add<UILabel>(parent, name + "Label" + (i + 1));
		}
	}

	// A list's grid and scroll view, where the engine stand-in made none.
	static void ScrollList(UIScrollModule list)
	{
		if (list._listGrid == null) list._listGrid = Add<UIBetterGrid>(list.transform, "grid");
		if (list._scrollView == null) list._scrollView = list.gameObject.AddComponent<UIScrollView>();
		list._scrollView.gameObject.AddComponent<UIPanel>();
	}

	static partial void PetsPages(MainSceneController main)
	{
		// The scene leaves empty the pages it makes and keeps (SetPetList reads the pet detail's).
		main.summonedList = main.nonSummonList = main.godList = main.godDetail = main.petDetail = null;
		PetList(Page<CharacterBackpackPage>(main.prefabPetBackPack));
		// The backpack the god list (and the unsummoned pets) comes from: the gods' banners.
		GodsPackPage gods = Page<GodsPackPage>(main.prefabBackPack);
		PetList(gods);
		Renew<UI2DSprite>(Cell<GodBannerController>(gods, "_godScrollModule", "GodBanner"), "godBanner");
		ScrollList(gods._godScrollModule);
		// A god's detail: its parts link back to it; it makes the god's body when it shows it.
		GodDetailPage_v2 god = Page<GodDetailPage_v2>(main.prefabGodDetail);
		Link(god.bottomUI, "detail", god);
		Link(god.middleUI, "detail", god);
		// Its bottom and middle parts slide in along their curves, as the pet detail's.
		god.bottomUI.curve = god.middleUI.curve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		Clear(god, "godShowing", "godSpine");
		Component<GodIcon>(god, "prefabIcon").gameObject.AddComponent<UI2DSprite>();
		// A god banner draws its god's banner sprite, the team editor's too (the player's god joins a team).
		foreach (GodBannerController banner in main.prefabTeamEditor.GetComponentsInChildren<GodBannerController>(true))
			if (!(Field(banner, "godBanner") is UI2DSprite)) Renew<UI2DSprite>(banner, "godBanner");
		// A pet's detail page and the pet icon it repeats.
		PetDetailPage_v2 detail = Page<PetDetailPage_v2>(main.prefabPetDetail);
		Link(detail.info, "detail", detail);
		Link(detail.bottomUI, "detail", detail);
		Link(detail.middleUI, "detail", detail);
		Link(detail.bottomUI, "viewer", detail.bottomScrollView);
		// Its bottom and middle parts slide in along their curves; the middle draws in a panel of its own.
		detail.bottomUI.curve = detail.middleUI.curve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		detail.middleUI.gameObject.AddComponent<UIPanel>();
		// The page makes the pet's body and background and the popups of its buttons when it shows them.
		Clear(detail, "petShowing", "PetSpine", "petBG", "PetBGSpine", "popupPotential", "popupQuality", "popupLevelUp", "kizuna");
		// The skill views (battle and PvP) and the full view draw in panels of their own.
		detail.pve.view.gameObject.AddComponent<UIPanel>();
		detail.pvp.view.gameObject.AddComponent<UIPanel>();
		detail.fullviewObj = Add<UIPanel>(detail.transform, "fullview").gameObject.AddComponent<TweenAlpha>();
		// Its buttons open their pages: buddies, quality up and level up.
		foreach (UIButton button in new[] { detail.btnL, detail.btnM, detail.btnR })
			button.gameObject.AddComponent<MenuButton>();
		PetQualityPage quality = Component<PetQualityPage>(detail.btnM.GetComponent<MenuButton>(), "connectPagePrefab");
		quality.name = "PetQualityPopup";
		Clear(quality, "parent");
		// Its pet icon, and the cells of the materials a quality asks (two), each an item icon.
		((Component)Field(quality, "petIcon")).gameObject.AddComponent<UIWidget>();
		var materials = (System.Collections.Generic.List<PetQualityMaterialCell>)Field(quality, "need_materialList");
		for (int i = 1; i <= 2; i++)
		{
			PetQualityMaterialCell cell = Add<PetQualityMaterialCell>(quality.transform, "material" + i);
			cell.itemController.gameObject.AddComponent<UI2DSprite>();
			materials.Add(cell);
		}
		// The popup of a quality gained: the pet's icon before and after.
		PetQualityUpSuccessPage success = Component<PetQualityUpSuccessPage>(quality, "successPopupPrefab");
		success.name = "PetQualitySuccessPopup";
		success.beforePetIcon.gameObject.AddComponent<UIWidget>();
		success.currentPetIcon.gameObject.AddComponent<UIWidget>();
		LevelUpPageController_v2 levelUp = Component<LevelUpPageController_v2>(detail.btnR.GetComponent<MenuButton>(), "connectPagePrefab");
		levelUp.name = "PetLevelUpPopup";
		Clear(levelUp, "parent");
		// The pet icon and the recovery bar are widgets.
		((Component)Field(levelUp, "targetPet")).gameObject.AddComponent<UIWidget>();
		((Component)Field(levelUp, "RHPBar")).gameObject.AddComponent<UIWidget>();
		// The full view's background buttons, one a star (max_star 6), each with its lock.
		PetDetailFullViewButton views = detail.fullViewBtnController;
		views.button = new UIButton[6];
		views.lockSprite = new UISprite[6];
		for (int i = 0; i < 6; i++)
		{
			views.button[i] = Add<UIButton>(views.transform, "star" + (i + 1));
			views.lockSprite[i] = Add<UISprite>(views.button[i].transform, "lock");
		}
		GameObject icon = detail.prefabIcon;
		if (icon.GetComponent<PetIcon2>() == null) icon.AddComponent<PetIcon2>();
		icon.AddComponent<UI2DSprite>();
		// The title bar's sort and filter button is the one pages hand their popup's callback to.
		NavBar nav = NavBar.Instance;
		if (nav.sortFilterButton != nav.navTitleBar.sortFilter)
		{
			Object.DestroyImmediate(nav.sortFilterButton.gameObject);
			nav.sortFilterButton = nav.navTitleBar.sortFilter;
		}
		// The title bar's sort button holds its label, as a button does: a page that hides the button
		// (the god list, back from a god's detail) hides the label with it.
		NavTitleBar.TitleButton sort = nav.navTitleBar.sortBtn;
		sort.btnLabel.transform.SetParent(sort.button.transform, false);
		// The team page's badge on its spirit shop button (the badge rows' badges: Icons).
		((Prompt)Field(main.pageTeam.GetComponent<CharacterMenuControllerPage>(), "shopPrompt")).gameObject.AddComponent<UISprite>();
		GodLevelUp(god);
		god.btn_skill.gameObject.AddComponent<MenuButton>();  // its click opens the skill's levels
	}

	// A pet list (CharacterBackpackPage): the pet icon its list repeats, laid out by the pet table's grid.
	static void PetList(CharacterBackpackPage page)
	{
		UIScrollModule list = (UIScrollModule)Field(page, "_petScrollModule");
		Cell<PetIcon2>(page, "_petScrollModule", "PetIcon");
		list._elePrefab.AddComponent<UI2DSprite>();
		Object.DestroyImmediate(list._listGrid.gameObject, true);
		list._listGrid = page.petTable.gameObject.AddComponent<UIBetterGrid>();
		list._scrollView = page.petScrollView;
		page.petScrollView.gameObject.AddComponent<UIPanel>();
		page.godScrollView.gameObject.AddComponent<UIPanel>();
		// The sort and filter popup the title bar's button opens: one sort at a time, filters by
		// element (codes 0-5) and by race (6-9), each button at the index of its code.
		SortingFilterController choices = Component<SummonedPetFilterPopup>(page, "sortFilterPrefab").sortingFilterController;
		choices.filterA = 6;
		choices.filterB = 4;
		foreach (SummonedPetFilterPopup.SortingEnum sort in new[] { SummonedPetFilterPopup.SortingEnum.CreateTime, SummonedPetFilterPopup.SortingEnum.Level, SummonedPetFilterPopup.SortingEnum.ATK, SummonedPetFilterPopup.SortingEnum.RHP })
			choices.sortButtonList.Add(Choice(choices, "sort" + sort, (int)sort));
		foreach (SummonedPetFilterPopup.FilterEnum filter in System.Enum.GetValues(typeof(SummonedPetFilterPopup.FilterEnum)))
			choices.filterButtonList.Add(Choice(choices, "filter_" + filter, (int)filter));
	}

	// What every badge row and reward icon of the prefabs and the scene draws, as their prefabs
	// hold it: a badge row's badge prefab (a pet icon's: a pet that can star up or be summoned) a
	// sprite; a reward icon an item's sprite on its root and a pet's on its pet icon. Each scene
	// load (the first after all prefabs are registered) gives it to those that lack it.
	static void Icons(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		foreach (PromptRoot badges in Resources.FindObjectsOfTypeAll<PromptRoot>())
		{
			Prompt badge = (Prompt)Field(badges, "promptPrefab");
			if (badge != null && badge.GetComponent<UISprite>() == null) badge.gameObject.AddComponent<UISprite>();
		}
		foreach (RewardIconController icon in Resources.FindObjectsOfTypeAll<RewardIconController>())
		{
			if (icon.GetComponent<UIWidget>() == null) icon.gameObject.AddComponent<UI2DSprite>();
			if (icon.petIcon != null && icon.petIcon.GetComponent<UIWidget>() == null) icon.petIcon.gameObject.AddComponent<UISprite>();
		}
	}

	static SortFilterOnOffButton Choice(SortingFilterController choices, string name, int code)
	{
		SortFilterOnOffButton button = Add<SortFilterOnOffButton>(choices.transform, name);
		button.EnumValue = code;
		button.lb_text.text = name;
		return button;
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

	// Fields the code fills at run time: the blanks the stand-in made for them go.
	static void Clear(Component owner, params string[] fields)
	{
		foreach (string field in fields)
		{
			Object.DestroyImmediate(((Component)Field(owner, field)).gameObject, true);
			FieldOf(owner, field).SetValue(owner, null);
		}
	}

	static object Field(object owner, string name)
	{
		System.Reflection.FieldInfo f = FieldOf(owner, name);  // Scenes.Shop.cs
		return f == null ? null : f.GetValue(owner);
	}

	// Gods: the page the god detail's level up button opens (GodLevelUpPage): its star board, one
	// node a level of an area (ten, the last its battle), and the icons of a node's materials.
	static void GodLevelUp(GodDetailPage_v2 god)
	{
		GodLevelUpPage page = Page<GodLevelUpPage>(god.btn_levelUp.gameObject.AddComponent<MenuButton>().connectPagePrefab);
		page.name = "GodLevelUpPage";
		page.curve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));  // its panels slide in
		for (int i = 1; i <= 10; i++)
			page.pointList.Add(Add<StarNode>(page.transform, "point" + i));
		var materials = (System.Collections.Generic.List<ItemIconController>)Field(page, "materialIconList");
		for (int i = 1; i <= 2; i++)
			materials.Add(Add<UI2DSprite>(page.transform, "material" + i).gameObject.AddComponent<ItemIconController>());
	}
}
