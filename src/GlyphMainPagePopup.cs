/*
 * Shows a pet's glyph page: two slot grids (PVE and PVP), ability bonus labels, the set skill
 * name, and a scrolling list of owned glyphs that fit the selected slot. SetUpPetData must be
 * called first. It stores the pet, starts the scroll pool, fills the ability labels, builds both
 * grids, loads the equipped glyphs and selects the first PVE slot. Selecting a slot rebuilds
 * currentGlyphlist, which SortDataList filters, orders by currentSort and hands to the scroll,
 * where GlyphCellUpdate binds each visible icon. A sell mode reuses the same icons to fill
 * sellList for decomposition, and the tab bar swaps mode, labels and the visible grid.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GlyphMainPagePopup : PopupPageContainer {
	public delegate void UpdatePetDetailDelegate ();
	public UpdatePetDetailDelegate updatePetDetail = null;

	public PetIconController_v2 petIcon;
	public UILabel atkLabel;
	public UILabel hpLabel;
	public UILabel rhpLabel;
	/// <summary>
	/// Shown only in PVP mode, where it carries the speed icon; SetupAbility hides it in PVE.
	/// </summary>
	public UISprite specialSprite;
	public UILabel specialLabel;

	/// <summary>
	/// SetupAbility (via InitSlotData) instantiates one copy per equipable shape in each grid.
	/// </summary>
	public GameObject slotPrefab;
	
	public UIGrid pveSlotGrid;
	public UIGrid pvpSlotGrid;

	public GlyphDetailPage glyphDetail;

	public UILabel sortingLabel;
	public GameObject sortingBG;
	/// <summary>
	/// ShowSortingOption animates these open and shut; SortBackPack reads the clicked sender's name
	/// to pick a criterion.
	/// </summary>
	public UIButton[] sortingButton;

	public GlyphSellingPage sellingPage;

	/// <summary>
	/// Its pool binds each cell through GlyphCellUpdate.
	/// </summary>
	public UIScrollModule glyhpScroll;
	public TabBar tabBar;
	/// <summary>
	/// onTabBarSelected casts the tab index straight to this enum, so tab 0 must be PVE and tab 1
	/// PVP.
	/// </summary>
	public enum GlyphPageMode{
		PVE,
		PVP
	};

	public UILabel skillNameLabel;
	public UIButton showSkillButton;

	public GameEngine_Pet.PetSerializedData_v2 petData;

	/// <summary>
	/// Rebuilt by SlotSelected; SortDataList keeps only glyphs whose id appears here.
	/// </summary>
	protected List<UserGlyph> currentGlyphlist = new List<UserGlyph>();

	public GlyphSlotCell currentSlot;
	/// <summary>
	/// Tracks the compare selection outside sell mode; GlyphCellUpdate repoints it to whichever
	/// pooled cell currently shows selectedglyph.
	/// </summary>
	public GlyphIcon selectedIcon;
	public UserGlyph selectedglyph;

	/// <summary>
	/// SortDataList calls SetDataList while this is false and RefreshDataList otherwise.
	/// </summary>
	bool poolReady =  false;
	bool sortOptionShow =  false;
	/// <summary>
	/// Switches GlyphSelected and GlyphCellUpdate between compare selection and building the sell
	/// list.
	/// </summary>
	bool selectForSell =  false;

	public GlyphPageMode mode = GlyphPageMode.PVE;

	/// <summary>
	/// Each criterion has a descending and an ascending form; SortBackPack flips between the two
	/// for a repeated criterion.
	/// </summary>
	public enum SortingType{
		Star_desc,
		Star_asc,
		Level_desc,
		Level_asc,
		Grade_desc,
		Grade_asc
	};

	/// <summary>
	/// Matches the "GlyphSort_Star" label that InitSlotData shows at start.
	/// </summary>
	SortingType currentSort = SortingType.Star_desc;

	/// <summary>
	/// Glyphs picked for decomposition, capped at maxGlyphDecompose and emptied by CloseSellPage.
	/// </summary>
	protected List<UserGlyph> sellList = new List<UserGlyph>();

	protected override void Start ()
	{
		base.Start ();
		tabBar.OnTabBarSelected = onTabBarSelected;
		TitleLabel.text = Localization.Get("Glyph_PVE_Title");
	}

	void OnDestroy () {
		// Clears the new-glyph markers for the shape of the slot that was last selected.
		ClearNewGlyphKey ();

		// if has parent page, update parent page's pet detail
		if (updatePetDetail != null) {
			updatePetDetail ();
				
		}
	}

	/// <summary>
	/// Entry point. The steps after the pool start depend on petData, so it is stored before
	/// anything else.
	/// </summary>
	public void SetUpPetData(GameEngine_Pet.PetSerializedData_v2 petData){
		this.petData = petData;
		petIcon.setupIcon (petData, PetIconController_v2.Mode.Normal, false, false);
		for (int i = 0; i < petIcon.starList.Count; i++) {
			// Moves every star by the same offset, so their order relative to each other is kept
			// while they shift above the popup's widgets.
			petIcon.starList [i].depth = petIcon.starList [i].depth + 41;
		}
		// This runs as a coroutine, so pool setup can still be in progress when SetupAbility and
		// InitSlotData below run.
		StartCoroutine(glyhpScroll.initPool(20, GlyphCellUpdate,2,2));

		SetupAbility();
		InitSlotData ();
	}

	/// <summary>
	/// isPVP picks the PVP or PVE bonus totals and set skill. The labels are prefixed with "+" for
	/// display.
	/// </summary>
	public void SetupAbility(bool isPVP = false){
		BattleAbility battleAbility = GlyphHelper.PetGlyphBattleAbility (petData, isPVP);

		atkLabel.text = "+" + battleAbility.atk;
		hpLabel.text = "+" + battleAbility.hp;
		rhpLabel.text = "+" + battleAbility.rhp;

		PetGlyphSetting petGlyphSetting = InfoManagerOf<PetGlyphSetting>.instance.Get (petData.pet_id);

		// The dash placeholder stays when the pet has no set level or the skill config cannot be
		// loaded.
		skillNameLabel.text = "－－－－－";
		if (isPVP) {
			specialSprite.gameObject.SetActive (true);
			specialSprite.spriteName = "Icon_Speed";
			specialLabel.text = "+" + battleAbility.speed;
			// The set level is 1-based. For example, pvp_glyph_set_lv 2 with three skills reads
			// pvp_skills[1]. Level 0, or a level beyond the array, keeps the placeholder.
			if (petData.pvp_glyph_set_lv > 0 && petGlyphSetting.pvp_skills.Length >= petData.pvp_glyph_set_lv) {
				var config_data = GameEngine_Pet.PetSerializedData_v2.SkillFromFile (petGlyphSetting.pvp_skills [petData.pvp_glyph_set_lv - 1]);
				if (config_data != null) {
					skillNameLabel.text = new GameEngine_Pet.Skill.SkillInfo_v2 (config_data).Name;
				}
			}
			if (petGlyphSetting.pvp_skills.Length == 0) {
				showSkillButton.gameObject.SetActive(false);
			}
		} else {
			specialSprite.gameObject.SetActive (false);
			specialLabel.text = string.Empty;
			if (petData.pve_glyph_set_lv > 0 && petGlyphSetting.pve_skills.Length >= petData.pve_glyph_set_lv) {
				var config_data = GameEngine_Pet.PetSerializedData_v2.SkillFromFile (petGlyphSetting.pve_skills [petData.pve_glyph_set_lv - 1]);
				if (config_data != null) {
					skillNameLabel.text = new GameEngine_Pet.Skill.SkillInfo_v2 (config_data).Name;
				}
			}
			if (petGlyphSetting.pve_skills.Length == 0) {
				showSkillButton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Builds one cell per equipable shape for each mode. For the unlock flag, the check i &lt;
	/// maxSlot means that with maxSlot 3, cells 0–2 receive true and later cells receive false.
	/// </summary>
	public void InitSlotData(){
		int maxSlot = ServerSettingManager.Instance.maxGlyphSlot;
		GlyphShape[] isPVEGlyphList = GlyphHelper.GetPetEquipableGlyphs (GameEngine_Pet.PetConfigDataHelper.toPetConfig (petData.pet_id));
		for (int i = 0; i < isPVEGlyphList.Length; i++) {
			GlyphSlotCell newCell = Object.Instantiate (slotPrefab).GetComponent<GlyphSlotCell> ();
			newCell.Setup (isPVEGlyphList [i], i, petData.qualityId, i + 5, i < maxSlot, pveSlotGrid.GetComponent<UIWidget>().depth);
			newCell.transform.parent = pveSlotGrid.transform;
			newCell.transform.localScale = Vector3.one;
			newCell.clicked = SlotSelected;
		}
		pveSlotGrid.Reposition ();
		// With fewer than five slots, the grid is moved half a cell right and its y set to 265.
		// The two-argument Vector3 sets z to 0.
		if (isPVEGlyphList.Length < 5) {
			pveSlotGrid.transform.localPosition = new Vector3 (pveSlotGrid.transform.localPosition.x + pveSlotGrid.cellWidth/2, 265);
		}

		GlyphShape[] isPVPGlyphList = GlyphHelper.GetPetEquipableGlyphs (GameEngine_Pet.PetConfigDataHelper.toPetConfig (petData.pet_id), true);
		for (int i = 0; i < isPVPGlyphList.Length; i++) {
			GlyphSlotCell newCell = Object.Instantiate (slotPrefab).GetComponent<GlyphSlotCell> ();
			newCell.Setup (isPVPGlyphList [i], i, petData.qualityId, i + 5, i < maxSlot, pvpSlotGrid.GetComponent<UIWidget>().depth);
			newCell.transform.parent = pvpSlotGrid.transform;
			newCell.transform.localScale = Vector3.one;
			newCell.clicked = SlotSelected;
		}
		pvpSlotGrid.Reposition ();
		if (isPVPGlyphList.Length < 5) {
			pvpSlotGrid.transform.localPosition = new Vector3 (pvpSlotGrid.transform.localPosition.x + pvpSlotGrid.cellWidth / 2, 265);
		}
		// Must follow both grid builds, because it looks up cells by child index.
		ImportEquipedGlyph ();

		// GetChild(0) requires at least one PVE slot. This initial selection also fills the glyph
		// list.
		SlotSelected (pveSlotGrid.GetChild(0).GetComponent<GlyphSlotCell> ());

		sortingLabel.text = Localization.Get ("GlyphSort_Star");
	}

	/// <summary>
	/// The slotIndex of an equipped glyph is 1-based, so slotIndex 1 maps to grid child 0.
	/// </summary>
	public void ImportEquipedGlyph(){
		List<UserGlyph> equipedGlyphs = GlyphHelper.GetEquipedGlyph (petData, false);
		for (int i = 0; i < equipedGlyphs.Count; i++) {
			GlyphSlotCell cell = pveSlotGrid.GetChild(equipedGlyphs [i].slotIndex - 1).GetComponent<GlyphSlotCell> ();
			cell.SetupEquipedData (equipedGlyphs [i]);
		}

		List<UserGlyph> equipedPvpGlyphs = GlyphHelper.GetEquipedGlyph (petData, true);
		for (int i = 0; i < equipedPvpGlyphs.Count; i++) {
			GlyphSlotCell cell = pvpSlotGrid.GetChild(equipedPvpGlyphs [i].slotIndex - 1).GetComponent<GlyphSlotCell> ();
			cell.SetupEquipedData (equipedPvpGlyphs [i]);
		}

		// Hides the PVP grid so the page opens on PVE, matching the default mode.
		pvpSlotGrid.gameObject.SetActive (false);
	}

	/// <summary>
	/// The previous slot is deselected and its shape's new markers cleared before currentSlot
	/// changes, because ClearNewGlyphKey reads currentSlot.
	/// </summary>
	public void SlotSelected(GlyphSlotCell clickedCell){
		if (currentSlot != null)
		{
			currentSlot.isSelect = false;
			ClearNewGlyphKey ();
		}

		currentSlot = clickedCell;
		currentSlot.isSelect = true;
		glyphDetail.Setup (currentSlot);

		// Special-shape glyphs pass only when their setting_id equals the pet's own special glyph
		// for that glyph's mode. All other glyphs pass by matching the slot's shape.
		currentGlyphlist = InfoManagerOf<UserGlyph>.instance.InfoMap.Values.Where (x => {
			if (x.info.shape == GlyphShape.Special) {
				if (x.info.pvp) {
					return x.setting_id == GameEngine_Pet.PetConfigDataHelper.toPetConfig (petData.pet_id).pvp_glpyhId;
				} else {
					return x.setting_id == GameEngine_Pet.PetConfigDataHelper.toPetConfig (petData.pet_id).pve_glyphId;
				}
			}
			return x.info.shape == currentSlot.SlotShape;
		}).ToList ();

		// Only the compare panel is closed here; selectedIcon keeps its value.
		if (selectedIcon != null) {
			glyphDetail.CloseCompareDetail();
		}
		// SortDataList shows the unequipped glyphs of the list built just above that match the
		// slot shape and, for special glyphs, the current mode.
		SortDataList ();
	}

	/// <summary>
	/// In sell mode a click toggles the glyph in sellList, skipping locked glyphs. In compare mode
	/// a click on a new glyph selects it and opens the compare panel. A click on the already
	/// selected glyph closes the panel but leaves the icon highlighted.
	/// </summary>
	public void GlyphSelected(GlyphIcon glyphIcon)
	{
		UserGlyph glyph = InfoManagerOf<UserGlyph>.instance.Get (glyphIcon.glyph.id);

		if (selectForSell) {
			if (glyph.is_locked) {
				return;
			}
			if (!sellList.Contains(glyph)) {
				// The cap is checked only when adding, so removing a glyph works even when the
				// list is full.
				if (sellList.Count >= ServerSettingManager.Instance.maxGlyphDecompose) {
					return;
				}
				glyphIcon.isSelect = true;
				sellList.Add (glyph);
				// Each add and each remove passes the glyph's reward, so the selling page totals
				// follow sellList.
				sellingPage.AddSellItem (GlyphHelper.GetDecomposeReward (glyph));
			} else {
				glyphIcon.isSelect = false;
				sellList.Remove (glyph);
				sellingPage.RemoveSellItem (GlyphHelper.GetDecomposeReward (glyph));
			}

		} else {
			glyphIcon.isSelect = true;
			if (selectedIcon == null || selectedglyph.id != glyphIcon.glyph.id) {
				if (selectedIcon != null && selectedIcon != glyphIcon) {
					selectedIcon.isSelect = false;
				}
				selectedIcon = glyphIcon;
				selectedglyph = InfoManagerOf<UserGlyph>.instance.Get (selectedIcon.glyph.id);
				glyphDetail.ShowCompareDetail (glyph);
			} else {
				glyphDetail.CloseCompareDetail ();
			}
		}
	}

	/// <summary>
	/// When opening, each button slides to y = -45 × (index + 1), so button 0 lands at -45 and
	/// button 1 at -90, over 0.1 s while fading in. When closing, each button slides back to the
	/// origin and fades out.
	/// </summary>
	public void ShowSortingOption(){
		if (!sortOptionShow) {
			for (int i = 0; i < sortingButton.Length; i++) {
				sortingButton [i].gameObject.SetActive (true);
				CommonMethod.moveTo (sortingButton [i].gameObject, new Vector3(0, (-45) * (i + 1), 0), 0.1f, 0f);
				CommonMethod.faldInOut (sortingButton [i].gameObject, 1, 0.1f, 0f);
			}
			sortOptionShow = true;
			sortingBG.SetActive (true);
		} else {
			for (int i = 0; i < sortingButton.Length; i++) {
				// Declared inside the loop so that each completion callback deactivates its own
				// button.
				GameObject buttonObj = sortingButton [i].gameObject;
				CommonMethod.moveTo(buttonObj, new Vector3(0, 0, 0), 0.1f, 0f, UITweener.Style.Once, UITweener.Method.Linear, delegate () {
					buttonObj.SetActive(false);
				});
				CommonMethod.faldInOut (buttonObj, 0, 0.1f, 0f);
			}
			sortOptionShow = false;
			sortingBG.SetActive (false);
		}

	}

	/// <summary>
	/// A repeated criterion flips its direction; a new criterion starts descending. For example,
	/// Star_desc becomes Star_asc, and Level_asc becomes Star_desc when Star is pressed. An unknown
	/// name leaves the sort unchanged but still toggles the menu and re-sorts.
	/// </summary>
	public void SortBackPack (GameObject sender)
	{
		if (sender.name == "Star") {
			if (currentSort == SortingType.Star_desc) {
				currentSort = SortingType.Star_asc;
			} else {
				currentSort = SortingType.Star_desc;
			}
			sortingLabel.text = Localization.Get("GlyphSort_Star");
		} else if (sender.name == "Level") {
			if (currentSort == SortingType.Level_desc) {
				currentSort = SortingType.Level_asc;
			} else {
				currentSort = SortingType.Level_desc;
			}
			sortingLabel.text = Localization.Get("GlyphSort_Level");
		} else if (sender.name == "Grade") {
			if (currentSort == SortingType.Grade_desc) {
				currentSort = SortingType.Grade_asc;
			} else {
				currentSort = SortingType.Grade_desc;
			}
			sortingLabel.text = Localization.Get("GlyphSort_Grade");
		}
		// ShowSortingOption toggles, so here it closes the menu when it was open.
		ShowSortingOption ();
		SortDataList ();
	}

	public void SortDataList(){
		// Cast to object because the scroll module takes a list of object.
		var glyphList = InfoManagerOf<UserGlyph>.instance.InfoMap.Values.Where(x => x.info.shape == currentSlot.SlotShape && !x.is_equiped && currentGlyphlist.Any(c => c.id == x.id) && (x.info.shape != GlyphShape.Special || x.info.pvp == (mode == GlyphPageMode.PVP))).Cast<object>().ToList();
		switch (currentSort) {
		case SortingType.Star_desc:
			// A weighted sum of CompareTo results. When each result is -1, 0 or 1, the primary
			// term dominates. For example, if y has more stars (10) and x has the higher grade
			// (-1), the sum is 9, so y sorts first. Grade breaks ties, descending, in both star
			// directions.
			glyphList.Sort ((x, y) => {
				return ((UserGlyph)y).star.CompareTo (((UserGlyph)x).star) * 10 
					+ ((UserGlyph)y).info.glyphGrade.CompareTo (((UserGlyph)x).info.glyphGrade);
			});
			break;
		case SortingType.Star_asc:
			glyphList.Sort ((x, y) => {
				return ((UserGlyph)x).star.CompareTo (((UserGlyph)y).star) * 10 
					+ ((UserGlyph)y).info.glyphGrade.CompareTo (((UserGlyph)x).info.glyphGrade);
			});
			break;
		case SortingType.Level_desc:
			// Same weighting as the star sorts. Grade is always the descending tie-break.
			glyphList.Sort ((x, y) => {
				return ((UserGlyph)y).level.CompareTo (((UserGlyph)x).level) * 10
					+ ((UserGlyph)y).info.glyphGrade.CompareTo (((UserGlyph)x).info.glyphGrade);
			});
			break;
		case SortingType.Level_asc:
			glyphList.Sort ((x, y) => {
				return ((UserGlyph)x).level.CompareTo (((UserGlyph)y).level) * 10
					+ ((UserGlyph)y).info.glyphGrade.CompareTo (((UserGlyph)x).info.glyphGrade);
			});
			break;
		case SortingType.Grade_desc:
			// Grade is weighted 100, star 10 and level 1, so star and level only order glyphs of
			// equal grade. Both break ties in descending order.
			glyphList.Sort ((x, y) => {
				return ((UserGlyph)y).info.glyphGrade.CompareTo (((UserGlyph)x).info.glyphGrade) * 100
					+ ((UserGlyph)y).star.CompareTo (((UserGlyph)x).star) * 10
					+ ((UserGlyph)y).level.CompareTo (((UserGlyph)x).level);
			});
			break;
		case SortingType.Grade_asc:
			glyphList.Sort ((x, y) => {
				return ((UserGlyph)x).info.glyphGrade.CompareTo (((UserGlyph)y).info.glyphGrade) * 100
					+ ((UserGlyph)y).star.CompareTo (((UserGlyph)x).star) * 10
					+ ((UserGlyph)y).level.CompareTo (((UserGlyph)x).level);
			});
			break;
		}

		if (!poolReady) {
			glyhpScroll.SetDataList (glyphList);
		} else {
			glyhpScroll.RefreshDataList (glyphList);
		}
	}

	/// <summary>
	/// Clearing the compare selection first keeps a highlighted icon from carrying into sell mode.
	/// UpdateAllItems rebinds the visible icons through GlyphCellUpdate with selectForSell set.
	/// </summary>
	public void OpenSellPage(){
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		ClearSelectedIcon ();
		glyphDetail.gameObject.SetActive (false);
		glyphDetail.CloseCompareDetail ();
		selectForSell = true;
		glyhpScroll._listGrid.UpdateAllItems ();
		sellingPage.Setup ();
	}

	public void ClearSelectedIcon(){
		if (selectedIcon != null) {
			selectedIcon.isSelect = false;
			// A blank UserGlyph is used here instead of null, so the id reads in GlyphCellUpdate
			// and GlyphSelected still work.
			selectedglyph = new UserGlyph ();
			selectedIcon = null;
		}
	}

	/// <summary>
	/// selectForSell is cleared before UpdateAllItems so the icons rebind in compare mode. sellList
	/// is emptied afterwards.
	/// </summary>
	public void CloseSellPage(){
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
		glyphDetail.gameObject.SetActive (true);
		selectForSell = false;
		glyhpScroll._listGrid.UpdateAllItems ();
		sellList.Clear ();
		sellingPage.Close ();
	}

	/// <summary>
	/// Runs only after the dialog is confirmed. The reward list is rebuilt from the selling page's
	/// totals, not from sellList.
	/// </summary>
	public void ConfirmSell () {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		Utility.ShowConfirmDialog (Localization.Get ("GlyphSell_Title"), Localization.Get ("GlyphSell_Confirm"), () => {
			List<RewardData> rList = new List<RewardData> ();
			foreach (KeyValuePair<string,GlyphSellEle> drop in sellingPage.totalRewardList) {
				rList.Add (drop.Value.currentReward);
			}
			// The first and last callbacks do the same thing: re-read the inventory through
			// SortDataList, then leave sell mode.
			MainGameController.glyphService.DecomposeGlyph (sellList, rList, () => {
				SortDataList ();
				CloseSellPage ();
			}, null, () => {
				SortDataList ();
				CloseSellPage ();
			});
		});
	}

	/// <summary>
	/// Reselecting the active tab does nothing. Otherwise, mode is set before SlotSelected, because
	/// SortDataList filters special glyphs by mode.
	/// </summary>
	protected void onTabBarSelected(int selectedIndex)
	{
		if ((GlyphPageMode)selectedIndex == mode)
		{
			return;
		}
		switch ((GlyphPageMode)selectedIndex)
		{
		case GlyphPageMode.PVE:
			mode = GlyphPageMode.PVE;
			TitleLabel.text = Localization.Get ("Glyph_PVE_Title");
			SetupAbility (false);
			pveSlotGrid.gameObject.SetActive (true);
			pvpSlotGrid.gameObject.SetActive (false);
			SlotSelected(pveSlotGrid.GetChild(0).GetComponent<GlyphSlotCell> ());
			break;
		case GlyphPageMode.PVP:
			mode = GlyphPageMode.PVP;
			TitleLabel.text = Localization.Get ("Glyph_PVP_Title");
			SetupAbility (true);
			pveSlotGrid.gameObject.SetActive (false);
			pvpSlotGrid.gameObject.SetActive (true);
			SlotSelected(pvpSlotGrid.GetChild(0).GetComponent<GlyphSlotCell> ());
			break;
		}
	}

	public void ShowAbilitySumPopup(){
		// The popup is set up only when the loaded prefab carries the expected component.
		var popupPage = CommonMethod.ShowPopUpPage (Resources.Load ("Prefabs/Pages UI/Glyph/GlyphAbilitySumPopup") as GameObject);
		var glyphSumPopup = popupPage.GetComponent<GlyphAbilitySumPopup> ();
		if (glyphSumPopup != null) {
			glyphSumPopup.Setup (petData, mode == GlyphPageMode.PVP);
		}
	}

	public void ShowSkillPopup(){
		var popupPage = CommonMethod.ShowPopUpPage (Resources.Load ("Prefabs/Glyph/GlyphSetSkillPopup") as GameObject);
		var glyphSetBonusPopup = popupPage.GetComponent<GlyphSetBonusPopup> ();
		if (glyphSetBonusPopup != null) {
			glyphSetBonusPopup.Setup (petData, mode == GlyphPageMode.PVP);
		}
	}

	/// <summary>
	/// Re-reads the glyph by id from the manager, so the icon shows the current lock and stats for
	/// that id.
	/// </summary>
	protected void GlyphCellUpdate(GameObject go, object data)
	{
		UserGlyph glyphData = InfoManagerOf<UserGlyph>.instance.Get (((UserGlyph)data).id);
		GlyphIcon targetIcon = go.GetComponent<GlyphIcon> ();
		bool isSelect = false;
		if (selectForSell) {
			isSelect = sellList.Contains (glyphData);
		} else {
			isSelect = selectedIcon != null && selectedglyph.id == glyphData.id;
			// Pooled cells are reused for different glyphs, so selectedIcon follows whichever cell
			// now shows the selected glyph.
			if (selectedglyph.id == glyphData.id) {
				selectedIcon = targetIcon;
			}
		}
		targetIcon.Setup (glyphData, isSelect, glyphData.is_locked);
		targetIcon.onClick = GlyphSelected;
	}

	/// <summary>
	/// For each glyph that GlyphHelper reports as new and that has the current slot's shape,
	/// deletes its PlayerPrefs key. For example, id 42 maps to "NewGlyphList.42". Other shapes keep
	/// their markers.
	/// </summary>
	public void ClearNewGlyphKey () {
		foreach(var glyph in InfoManagerOf<UserGlyph>.instance.InfoMap) {
			if (GlyphHelper.isNew (glyph.Value)) {
				var data = glyph.Value;
				if (data.info.shape == currentSlot.SlotShape) {
					PlayerPrefs.DeleteKey ("NewGlyphList." + glyph.Value.id);
				}
			}
		}
	}
}
