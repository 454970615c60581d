using SimpleJSON;

/// <summary>
/// A glyph the player owns: its settings id, level, star, lock and the pet (serial id) and slot it
/// is equipped in (slotIndex counts from 1). A value type, so a copy can be changed for a preview without touching the
/// stored glyph; the default value (no id) stands for no glyph.
/// </summary>
public struct UserGlyph : IStructWithKey
{
	public string id;
	public string setting_id;
	public int level;
	public int star;
	public bool is_locked;
	public bool is_equiped;
	public string equipedPetId;
	public int slotIndex;

	/// <summary>
	/// Read with the keys the glyph requests send: glyph_id, pet_serial_id, slot_id (1-based),
	/// is_equiped and is_locked.
	/// </summary>
	public UserGlyph(JSONNode node)
	{
		id = node["glyph_id"].Value;
		setting_id = node["setting_id"].Value;
		level = node["level"].AsInt;
		star = node["star"].AsInt;
		is_locked = node["is_locked"].AsBool;
		is_equiped = node["is_equiped"].AsBool;
		equipedPetId = node["pet_serial_id"] != null && node["pet_serial_id"].Value != "null" ? node["pet_serial_id"].Value : null;
		slotIndex = node["slot_id"].AsInt;
	}

	public GlyphInfo info
	{
		get { return InfoManagerOf<GlyphInfo>.instance.Get(setting_id); }
	}

	public string GenKey()
	{
		return id;
	}
}
