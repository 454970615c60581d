/*
 * Lets the player pick one glyph from a supplied list as the material for a cost icon, with a
 * detail panel for the current pick. Setup must run first: it stores the shape, cost icon and
 * preselected glyph, fills the label and detail, then sorts the list and gives it to the scroll.
 * IconClicked toggles a single selection. OnClickConfirm reports the pick and the cost icon's
 * previous glyph through glyphSelected, updates the icon and closes. glyphDetail receives a
 * reference to this popup, and UpdateGlyphIconLock and CheckUnlock take lock changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GlyphSelectCostPopup : PopupPageContainer {

	public delegate void GlyphSelectedDelegate(UserGlyph addGlyphData, UserGlyph removeGlyphData);
	public GlyphSelectedDelegate glyphSelected;

	public UILabel costNameLabel;
	public GlyphDetailPage glyphDetail;
	public UIScrollModule glyhpScroll;
	public UIButton confirmButton;
	public UILabel noSuitableLabel;
	GlyphShape targetShape;
	GlyphIcon costIcon;

	GlyphIcon selectedIcon;
	UserGlyph selectedGlyph;

	public void Setup (GlyphShape targetShape, GlyphIcon requireGlyphIcon, UserGlyph selectedGlyph, List<UserGlyph> glyphList) {
		this.targetShape = targetShape;
		costIcon = requireGlyphIcon;
		this.selectedGlyph = selectedGlyph;
		GlyphCost costInfo = requireGlyphIcon.glyphCost;
		costNameLabel.text = Localization.Format ("Glyph_CostName", GlyphHelper.GetGlyphNameByShape (targetShape, costInfo.grade), costInfo.star);
		List<object> list = glyphList.Cast<object>().ToList();
		// The preselected glyph is added to the list so it appears as a choice, but it is not
		// counted when enabling confirm.
		if (GlyphHelper.IsNull (selectedGlyph)) {
			glyphDetail.SetEmpty (targetShape);
		} else {
			glyphDetail.Setup (selectedGlyph);
			list.Add (selectedGlyph);
		}
		glyphDetail.SelectCostPopup = this;

		confirmButton.isEnabled = glyphList.Count > 0;
		noSuitableLabel.gameObject.SetActive (list.Count == 0);
		StartCoroutine(glyhpScroll.initPool(20, GlyphCellUpdate,2,2));
		// Sorts by star ascending (weight 100), then level ascending (weight 10), then higher id
		// first. For example, two 3-star, level-5 glyphs with ids 7 and 9 order as 9, then 7.
		list.Sort ((x, y) => 
			((UserGlyph)x).star.CompareTo(((UserGlyph)y).star) * 100 + 
			((UserGlyph)x).level.CompareTo(((UserGlyph)y).level) * 10 + 
			((UserGlyph)y).id.CompareTo(((UserGlyph)x).id) );
		glyhpScroll.SetDataList (list);
	}

	protected void GlyphCellUpdate(GameObject go, object data)
	{
		UserGlyph glyphData = InfoManagerOf<UserGlyph>.instance.Get (((UserGlyph)data).id);
		GlyphIcon targetIcon = go.GetComponent<GlyphIcon> ();
		// Pooled cells move between glyphs, so selectedIcon is repointed to the cell now showing
		// the selected glyph.
		if (selectedGlyph.id == glyphData.id) {
			selectedIcon = targetIcon;
		}
		bool isSelect = selectedIcon != null && selectedGlyph.id == glyphData.id;
		targetIcon.Setup (glyphData, isSelect, glyphData.is_locked);
		targetIcon.onClick = IconClicked;
	}

	/// <summary>
	/// A click on a different glyph selects it; confirm is enabled only when that glyph is
	/// unlocked. A click on the selected glyph clears the pick and empties the detail.
	/// </summary>
	public void IconClicked(GlyphIcon glyphIcon) {
		UserGlyph glyph = InfoManagerOf<UserGlyph>.instance.Get (glyphIcon.glyph.id);
		glyphIcon.isSelect = true;
		if (selectedIcon == null || selectedGlyph.id != glyphIcon.glyph.id) {
			if (selectedIcon != null && selectedIcon != glyphIcon) {
				selectedIcon.isSelect = false;
			}
			selectedIcon = glyphIcon;
			selectedGlyph = InfoManagerOf<UserGlyph>.instance.Get (glyph.id);
			glyphDetail.Setup (glyph);
			confirmButton.isEnabled =  !selectedGlyph.is_locked;
		} else {
			selectedIcon.isSelect = false;
			selectedIcon = null;
			selectedGlyph = new UserGlyph ();
			glyphDetail.SetEmpty (targetShape);
			confirmButton.isEnabled = false;
		}
	}
		
	public void OnClickConfirm () {
		// Acts only when a glyph is picked. The popup closes either way.
		if (selectedIcon != null && !GlyphHelper.IsNull(selectedGlyph)) {
			if (glyphSelected != null) {
				glyphSelected (selectedGlyph, costIcon.glyph);
			}
			costIcon.DisableSelectCost ();
			costIcon.Setup (InfoManagerOf<UserGlyph>.instance.Get (selectedGlyph.id), false, false);
		}
		OnClose ();
	}

	/// <summary>
	/// Applies only when the updated glyph is the current pick; confirm then follows its lock
	/// state.
	/// </summary>
	public void UpdateGlyphIconLock (UserGlyph updatedGlyph) {
		if (selectedIcon != null && selectedGlyph.id == updatedGlyph.id) {
			selectedGlyph = updatedGlyph;
			selectedIcon.isLocked = updatedGlyph.is_locked;
			confirmButton.isEnabled = !updatedGlyph.is_locked;
		}
	}

	/// <summary>
	/// Returns false only when the target is the glyph already in the cost icon and the current
	/// pick is unlocked; otherwise returns true.
	/// </summary>
	public bool CheckUnlock (UserGlyph lockTarget) {
		if (!GlyphHelper.IsNull (costIcon.glyph) && costIcon.glyph.id == lockTarget.id) {
			if (!selectedGlyph.is_locked) {
				return false;
			}
		}
		return true;
	}
}
