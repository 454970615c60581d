using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The detail panel of the glyph pages: the glyph of the selected slot (or a picked glyph) with its
/// stats and effects, a second panel comparing a glyph from the list, and the equip, unequip, lock,
/// level-up and star-up buttons. In the cost picker (SelectCostPopup set) only locking is offered.
/// </summary>
public class GlyphDetailPage : MonoBehaviour
{
	public GlyphIcon mainIcon;
	public UILabel nameLabel;
	public UILabel effectLabel;
	public GameObject emptyObj;
	public UILabel emptyLabel;
	public UIButton equipButton;
	public UIButton unequipButton;
	public UIButton levelUpButton;
	public UIButton starUpButton;
	public UIButton lockButton;
	public UISprite lockSprite;

	public GameObject compareRoot;
	public GlyphIcon compareIcon;
	public UILabel compareNameLabel;
	public UILabel compareEffectLabel;

	/// <summary>
	/// Set by the cost picker that holds this panel.
	/// </summary>
	public GlyphSelectCostPopup SelectCostPopup;

	private GlyphSlotCell currentSlot;
	private UserGlyph currentGlyph;
	private UserGlyph compareGlyph;

	private GlyphMainPagePopup MainPage
	{
		get { return GetComponentInParent<GlyphMainPagePopup>(); }
	}

	/// <summary>
	/// Shows the slot's glyph, or the empty slot.
	/// </summary>
	public void Setup(GlyphSlotCell slot)
	{
		currentSlot = slot;
		if (slot.HasGlyph)
		{
			Show(InfoManagerOf<UserGlyph>.instance.Get(slot.EquipedGlyph.id));
		}
		else
		{
			SetEmpty(slot.SlotShape);
		}
		unequipButton.gameObject.SetActive(slot.HasGlyph);
		levelUpButton.gameObject.SetActive(slot.HasGlyph);
		starUpButton.gameObject.SetActive(slot.HasGlyph);
		equipButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows one glyph with only the lock button, as the cost picker does.
	/// </summary>
	public void Setup(UserGlyph glyph)
	{
		currentSlot = null;
		Show(glyph);
		unequipButton.gameObject.SetActive(false);
		levelUpButton.gameObject.SetActive(false);
		starUpButton.gameObject.SetActive(false);
		equipButton.gameObject.SetActive(false);
	}

	public void SetEmpty(GlyphShape shape)
	{
		currentGlyph = default(UserGlyph);
		emptyObj.SetActive(true);
		emptyLabel.text = GlyphHelper.GetGlyphNameByShape(shape, GlyphGrade.Common);
		mainIcon.gameObject.SetActive(false);
		nameLabel.text = string.Empty;
		effectLabel.text = string.Empty;
		lockButton.gameObject.SetActive(false);
		unequipButton.gameObject.SetActive(false);
		levelUpButton.gameObject.SetActive(false);
		starUpButton.gameObject.SetActive(false);
		equipButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows a glyph from the list beside the slot's; it can be equipped when the slot is open.
	/// </summary>
	public void ShowCompareDetail(UserGlyph glyph)
	{
		compareGlyph = glyph;
		compareRoot.SetActive(true);
		compareIcon.Setup(glyph, false, glyph.is_locked);
		compareNameLabel.text = glyph.info.name;
		compareEffectLabel.text = EffectText(glyph);
		equipButton.gameObject.SetActive(currentSlot != null && currentSlot.IsUnlocked);
	}

	public void CloseCompareDetail()
	{
		compareGlyph = default(UserGlyph);
		compareRoot.SetActive(false);
		equipButton.gameObject.SetActive(false);
	}

	private void Show(UserGlyph glyph)
	{
		currentGlyph = glyph;
		emptyObj.SetActive(false);
		mainIcon.gameObject.SetActive(true);
		mainIcon.Setup(glyph, false, glyph.is_locked);
		nameLabel.text = glyph.info.name;
		effectLabel.text = EffectText(glyph);
		lockButton.gameObject.SetActive(true);
		UpdateLockSprite();
	}

	private void UpdateLockSprite()
	{
		lockSprite.spriteName = currentGlyph.is_locked ? "Icon_Lock" : "Icon_Unlock";
	}

	/// <summary>
	/// The glyph's stats, then one line per unlocked effect.
	/// </summary>
	private static string EffectText(UserGlyph glyph)
	{
		List<string> lines = new List<string>();
		BattleAbility ability = GlyphHelper.BattleAbility(glyph);
		if (ability.atk > 0)
			lines.Add(Localization.Get("attack") + " +" + ability.atk);
		if (ability.hp > 0)
			lines.Add(Localization.Get("hp") + " +" + ability.hp);
		if (ability.rhp > 0)
			lines.Add(Localization.Get("recovery") + " +" + ability.rhp);
		if (ability.speed > 0)
			lines.Add(Localization.Get("speed") + " +" + ability.speed);
		lines.AddRange(GlyphHelper.ListOfEffectDesc(glyph));
		return string.Join("\n", lines.ToArray());
	}

	/// <summary>
	/// Taking a glyph out costs the disarm item, or gems when the player has too few items.
	/// </summary>
	private static RewardData DisarmCost()
	{
		RewardData itemCost = ServerSettingManager.Instance.glyphDisarmCostItem;
		if (itemCost != null && MainGameController.RunningGame.playerInfo.GetAssetCount(itemCost.RewardType, itemCost.AssetId) >= itemCost.Value)
			return itemCost;
		return ServerSettingManager.Instance.glyphDisarmCostGem;
	}

	/// <summary>
	/// Equips the compared glyph in the slot; a glyph already there is taken out for the disarm
	/// cost.
	/// </summary>
	public void OnClickEquip()
	{
		GlyphMainPagePopup mainPage = MainPage;
		if (mainPage == null || currentSlot == null || GlyphHelper.IsNull(compareGlyph))
			return;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		bool withCost = currentSlot.HasGlyph;
		bool isPVP = mainPage.mode == GlyphMainPagePopup.GlyphPageMode.PVP;
		MainGameController.glyphService.EquipGlyph(mainPage.petData.SerialId, currentSlot.SlotIndex, compareGlyph.id, isPVP ? 1 : 0,
			true, withCost, withCost ? DisarmCost() : null, (glyph, setLevel) =>
		{
			currentSlot.SetupEquipedData(glyph);
			AfterEquipChange(mainPage, isPVP, setLevel);
		});
	}

	/// <summary>
	/// Takes the slot's glyph out for the disarm cost.
	/// </summary>
	public void OnClickUnequip()
	{
		GlyphMainPagePopup mainPage = MainPage;
		if (mainPage == null || currentSlot == null || !currentSlot.HasGlyph)
			return;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		bool isPVP = mainPage.mode == GlyphMainPagePopup.GlyphPageMode.PVP;
		MainGameController.glyphService.EquipGlyph(mainPage.petData.SerialId, currentSlot.SlotIndex, currentSlot.EquipedGlyph.id, isPVP ? 1 : 0,
			false, false, DisarmCost(), (glyph, setLevel) =>
		{
			currentSlot.ClearEquipedData();
			AfterEquipChange(mainPage, isPVP, setLevel);
		});
	}

	private void AfterEquipChange(GlyphMainPagePopup mainPage, bool isPVP, int setLevel)
	{
		// -1 means the reply carried no set level.
		if (setLevel != -1)
		{
			if (isPVP)
				mainPage.petData.pvp_glyph_set_lv = setLevel;
			else
				mainPage.petData.pve_glyph_set_lv = setLevel;
		}
		CloseCompareDetail();
		mainPage.ClearSelectedIcon();
		Setup(currentSlot);
		mainPage.SetupAbility(isPVP);
		mainPage.SortDataList();
	}

	/// <summary>
	/// Toggles the lock of the shown glyph; the cost picker may refuse to unlock the glyph it is
	/// choosing for.
	/// </summary>
	public void OnClickLock()
	{
		if (GlyphHelper.IsNull(currentGlyph))
			return;
		if (SelectCostPopup != null && !SelectCostPopup.CheckUnlock(currentGlyph))
			return;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		MainGameController.glyphService.LockGlyph(currentGlyph, OnLocked, null, OnLocked);
	}

	private void OnLocked(UserGlyph glyph)
	{
		currentGlyph = glyph;
		mainIcon.isLocked = glyph.is_locked;
		UpdateLockSprite();
		if (SelectCostPopup != null)
			SelectCostPopup.UpdateGlyphIconLock(glyph);
		if (currentSlot != null && currentSlot.HasGlyph && currentSlot.EquipedGlyph.id == glyph.id)
			currentSlot.SetupEquipedData(glyph);
	}

	public void OnClickLevelUp()
	{
		OpenLevelUpPopup(GlyphLevelUpPopup.LevelUpMode.LevelUp);
	}

	public void OnClickStarUp()
	{
		OpenLevelUpPopup(GlyphLevelUpPopup.LevelUpMode.StarUp);
	}

	private void OpenLevelUpPopup(GlyphLevelUpPopup.LevelUpMode mode)
	{
		if (GlyphHelper.IsNull(currentGlyph))
			return;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GameObject popupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Glyph/GlyphLevelUpPopup") as GameObject);
		GlyphLevelUpPopup popup = popupObj.GetComponent<GlyphLevelUpPopup>();
		if (popup != null)
		{
			popup.Setup(mode, currentGlyph);
			popup.updateDeatil = OnGlyphUpgraded;
		}
	}

	private void OnGlyphUpgraded(UserGlyph glyph, bool updateGlyphBackpack)
	{
		Show(glyph);
		if (currentSlot != null && currentSlot.HasGlyph && currentSlot.EquipedGlyph.id == glyph.id)
			currentSlot.SetupEquipedData(glyph);
		GlyphMainPagePopup mainPage = MainPage;
		if (mainPage != null)
		{
			mainPage.SetupAbility(mainPage.mode == GlyphMainPagePopup.GlyphPageMode.PVP);
			if (updateGlyphBackpack)
				mainPage.SortDataList();
		}
	}
}
