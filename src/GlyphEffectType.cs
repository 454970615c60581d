/// <summary>
/// What a glyph effect does to the pet carrying it; the server's effect type number is cast to it.
/// </summary>
public enum GlyphEffectType
{
	IncreaseAtk = 1,
	IncHp = 2,
	IncRHP = 3,
	ReduceCD = 4,
	IncSpeed = 5,
	CriticalRate = 6,
	CriticalPercent = 7,
	BlockPercent = 8,
	BlockRate = 9,
	AdditionalAttack = 10,
	PropertyIncAtk = 11,
	ClanIncAttack = 12,
	AllDamage = 13,
	DmgReduction = 14,
	DmgReductionFromClan = 15,
	DmgReductionFromProperty = 16
}
