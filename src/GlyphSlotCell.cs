using UnityEngine;

/// <summary>
/// One glyph slot of a pet: its shape, whether it is open (the server's slot count and the pet's
/// quality), and the glyph equipped in it.
/// </summary>
public class GlyphSlotCell : MonoBehaviour
{
	public delegate void ClickedDelegate(GlyphSlotCell cell);
	public ClickedDelegate clicked;

	public GlyphIcon glyphIcon;
	public UILabel shapeLabel;
	public GameObject lockObj;
	public GameObject selectFrame;

	public GlyphShape SlotShape { get; private set; }

	/// <summary>
	/// Counts from 0; the server counts slots from 1.
	/// </summary>
	public int SlotIndex { get; private set; }

	public bool IsUnlocked { get; private set; }

	/// <summary>
	/// The default value while the slot is empty.
	/// </summary>
	public UserGlyph EquipedGlyph { get; private set; }

	public bool HasGlyph
	{
		get { return !GlyphHelper.IsNull(EquipedGlyph); }
	}

	private bool _isSelect;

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

	/// <summary>
	/// A slot is open when its index is below the server's slot count; sortDepth and the grid's
	/// depth raise every widget of the cell above the grid it sits in.
	/// </summary>
	public void Setup(GlyphShape shape, int slotIndex, int petQuality, int sortDepth, bool isOpen, int depth)
	{
		SlotShape = shape;
		SlotIndex = slotIndex;
		IsUnlocked = isOpen;
		EquipedGlyph = default(UserGlyph);

		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
			widget.depth += depth + sortDepth;

		shapeLabel.text = GlyphHelper.GetGlyphNameByShape(shape, GlyphGrade.Common);
		lockObj.SetActive(!IsUnlocked);
		glyphIcon.gameObject.SetActive(false);
		isSelect = false;
	}

	public void SetupEquipedData(UserGlyph glyph)
	{
		EquipedGlyph = glyph;
		glyphIcon.gameObject.SetActive(true);
		glyphIcon.Setup(glyph, false, glyph.is_locked);
	}

	public void ClearEquipedData()
	{
		EquipedGlyph = default(UserGlyph);
		glyphIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Called by the button on the cell.
	/// </summary>
	public void OnClick()
	{
		if (clicked != null)
			clicked(this);
	}
}
