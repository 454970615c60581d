/// <summary>
/// What a companion skill raises: attack, HP or recovery of one block colour or one clan. The
/// server's effect_type number is cast to it.
/// </summary>
public enum CompanionSkillEffectType
{
	BlueAtk = 1,
	BlueHP,
	BlueRHP,
	RedAtk,
	RedHP,
	RedRHP,
	GreenAtk,
	GreenHP,
	GreenRHP,
	YelloAtk,
	YellowHP,
	YelloRHP,
	ArtAtk,
	ArtHP,
	ArtRHP,
	PEAtk,
	PEHP,
	PERHP,
	LiteratureAtk,
	LiteratureHP,
	LiteratureRHP,
	ScienceAtk,
	ScienceHP,
	ScienceRHP
}
