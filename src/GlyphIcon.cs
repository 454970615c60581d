using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A glyph's icon: its picture, stars and level, with selection, lock and dark masks. It can also
/// show a kind of glyph (settings, or shape and grade) or an empty cost slot waiting for a glyph.
/// </summary>
public class GlyphIcon : MonoBehaviour
{
	public UI2DSprite iconSprite;
	public List<UISprite> starList = new List<UISprite>();
	public UILabel levelLabel;
	public GameObject selectFrame;
	public GameObject lockIcon;
	public GameObject blackMask;
	public GameObject selectCostMark;

	public System.Action<GlyphIcon> onClick;

	/// <summary>
	/// The glyph shown; the default value when the icon shows no owned glyph.
	/// </summary>
	public UserGlyph glyph;

	/// <summary>
	/// The cost this slot asks for, in select-cost mode.
	/// </summary>
	public GlyphCost glyphCost;

	private bool _isSelect;
	private bool _isLocked;

	public bool isSelect
	{
		get { return _isSelect; }
		set
		{
			_isSelect = value;
			if (selectFrame != null)
				selectFrame.SetActive(value);
		}
	}

	public bool isLocked
	{
		get { return _isLocked; }
		set
		{
			_isLocked = value;
			if (lockIcon != null)
				lockIcon.SetActive(value);
		}
	}

	public void Setup(UserGlyph glyph, bool isSelect = false, bool isLocked = false)
	{
		this.glyph = glyph;
		ShowInfo(glyph.info, glyph.star);
		levelLabel.gameObject.SetActive(true);
		levelLabel.text = glyph.level.ToString();
		this.isSelect = isSelect;
		this.isLocked = isLocked;
		SetCostMark(false);
	}

	/// <summary>
	/// A kind of glyph, as a reward shows it: no level, no stars.
	/// </summary>
	public void Setup(GlyphInfo info)
	{
		this.glyph = default(UserGlyph);
		ShowInfo(info, 0);
		levelLabel.gameObject.SetActive(false);
		isSelect = false;
		isLocked = false;
		SetCostMark(false);
	}

	/// <summary>
	/// What a set bonus asks of one slot: a glyph of this shape and grade with the stars and level.
	/// </summary>
	public void Setup(GlyphShape shape, GlyphGrade grade, int star, int levelRequirement)
	{
		this.glyph = default(UserGlyph);
		ShowInfo(FindInfo(shape, grade), star);
		levelLabel.gameObject.SetActive(true);
		levelLabel.text = levelRequirement.ToString();
		isSelect = false;
		isLocked = false;
		SetCostMark(false);
	}

	/// <summary>
	/// An empty slot for a glyph given up as an upgrade cost; tapping it opens the picker.
	/// </summary>
	public void SetupSelectCostMode(GlyphShape shape, GlyphCost cost)
	{
		this.glyph = default(UserGlyph);
		this.glyphCost = cost;
		ShowInfo(FindInfo(shape, cost.grade), cost.star);
		isSelect = false;
		isLocked = false;
		SetCostMark(true);
	}

	/// <summary>
	/// Leaves select-cost mode once the slot is filled.
	/// </summary>
	public void DisableSelectCost()
	{
		SetCostMark(false);
	}

	/// <summary>
	/// Called by the button on the icon.
	/// </summary>
	public void OnClick()
	{
		if (onClick != null)
			onClick(this);
	}

	private void ShowInfo(GlyphInfo info, int star)
	{
		iconSprite.sprite2D = string.IsNullOrEmpty(info.iconPath) ? null : AssetsManager.CreateSpriteFromDocumentPath(info.iconPath);
		for (int i = 0; i < starList.Count; i++)
			starList[i].gameObject.SetActive(i < star);
		if (blackMask != null)
			blackMask.SetActive(false);
	}

	private void SetCostMark(bool show)
	{
		if (selectCostMark != null)
			selectCostMark.SetActive(show);
		if (show)
			levelLabel.gameObject.SetActive(false);
	}

	private static GlyphInfo FindInfo(GlyphShape shape, GlyphGrade grade)
	{
		foreach (GlyphInfo info in InfoManagerOf<GlyphInfo>.instance.InfoMap.Values)
		{
			if (info.shape == shape && info.glyphGrade == grade)
				return info;
		}
		return default(GlyphInfo);
	}
}
