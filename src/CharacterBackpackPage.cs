/*
 * Declares the scene references, selection limits and state flags for a page class derived from
 * SharedPreloadPageLayer; this part of the partial class holds data only, with no methods.
 */
using GameEngine_Battle;
using UnityEngine;

public partial class CharacterBackpackPage : SharedPreloadPageLayer
{
	public ConfirmSelectionDelegate confirmSelection;

	public BattleObject battleObject;

	/// <summary>
	/// Private and without SerializeField, so Unity does not serialize it and it cannot be set in
	/// the inspector; code must assign it before use.
	/// </summary>
	private UILabel lb_noPet;

	public CharacterBackpackMode mode;

	/// <summary>
	/// Constants are fixed at compile time and not serialized, so the inspector cannot override
	/// these limits.
	/// </summary>
	private const int teamSelectedLimit = 4;

	private const float levelupSelectedLimit = 5f;

	private const int pvpTowerPetPoolSelectedLimit = 12;

	protected bool isPVPTeam;

	protected bool isExploreTeam;

	protected bool isPVPTowerTeam;

	public bool isDeathMatchMode;

	public ImageFromFile bgLoader;

	public TeamInfoContainer teaminfo;

	public GameObject petIconControllerPerfab;

	public GameObject godBannerControllerPerfab;

	/// <summary>
	/// SerializeField lets Unity serialize this non-public reference so it can be wired in the
	/// inspector.
	/// </summary>
	[SerializeField]
	protected SymeniaDragScrollView myDragScroll;

	public UIScrollView godScrollView;

	public UIScrollView petScrollView;

	public UIGrid petTable;

	public UIGrid godGrid;

	public UIPanel selectionBaseSprite;

	public UIPanel petSelectionBaseSprite;

	public UIPanel pvpTowerPetPoolSelectionBaseSprite;

	public UIGrid petSelectedGrid;

	public UIGrid pvpTowerPetPoolSelectedGrid;

	[SerializeField]
	protected UIGrid selectedGrid;

	[SerializeField]
	private GameObject sortFilterPrefab;

	[SerializeField]
	protected UIScrollModule _petScrollModule;

	protected const int petCellDisplatLimit = 35;

	private bool beforePageChatBtnIsON;

	protected GodBannerController _latestGodPetBanner;

	protected BossBannerController _latestBossPetBanner;

	protected bool skipFadeAnimation;

	/// <summary>
	/// Unity does not serialize internal fields, so this stays null until code assigns it.
	/// </summary>
	internal ProfileInfo profile;

	public bool isSelectLeader;

	public bool isPressBack;

	protected bool isTutorial;

	protected bool isLeaderTut;

	public bool hadCoopRoom;
}
