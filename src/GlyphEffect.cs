using SimpleJSON;

/// <summary>
/// One glyph effect: its type, base value, parameter (a block type or clan for the typed effects)
/// and the description text, which takes the effect's value.
/// </summary>
public struct GlyphEffect : IStructWithKey
{
	public string id;
	public GlyphEffectType effectType;
	public float baseValue;
	public float effectParam;
	public string description;

	public GlyphEffect(JSONNode node)
	{
		id = node["id"].Value;
		effectType = (GlyphEffectType)node["effect_type"].AsInt;
		baseValue = node["base_value"].AsFloat;
		effectParam = node["effect_param"].AsFloat;
		description = node["description"].Value;
	}

	/// <summary>
	/// Stat effects grow with the glyph's level and star; the others keep their base value.
	/// </summary>
	public bool IsStat
	{
		get
		{
			switch (effectType)
			{
				case GlyphEffectType.IncreaseAtk:
				case GlyphEffectType.IncHp:
				case GlyphEffectType.IncRHP:
				case GlyphEffectType.IncSpeed:
				case GlyphEffectType.CriticalRate:
				case GlyphEffectType.CriticalPercent:
				case GlyphEffectType.BlockPercent:
				case GlyphEffectType.BlockRate:
				case GlyphEffectType.AdditionalAttack:
					return true;
			}
			return false;
		}
	}

	public string GenKey()
	{
		return id;
	}
}
