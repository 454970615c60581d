/// <summary>
/// The page to reopen when the main scene loads again (after a battle, a summon or a redirect).
/// Off and Invalid are other names for None: no page to restore.
/// </summary>
public enum RestorePageId
{
	None,
	Off = None,
	Invalid = None,
	CoopEvent,
	DeathMatch,
	DeathMatch_Shop,
	Explore,
	GodDetail,
	GodLevelUp,
	GuildBoss,
	GuildBuilding,
	GuildShop,
	ItemBackpack,
	PVP,
	PVP_Shop,
	PVP_Tower,
	PVP_Tower_Shop,
	PetDetail_Summoned,
	PetDetail_nonSummoned,
	PetMenu,
	Pet_QualityUp,
	Pet_QualityUp_RedirectPopup,
	SpinBoard,
	Story,
	SubspaceBoss,
	SubspaceStage,
	Summon,
}
