/*
 * Holds tuning values as a Unity ScriptableObject, so every public field is serialized into the
 * asset and the asset's stored values replace the initializers shown here. Nothing in the class
 * reads, checks or clamps a value. The ranges and units each field accepts are set by the code
 * that reads it, not here. Editing an initializer changes only assets made afterwards or fields
 * the asset has never stored.
 */
using UnityEngine;

/// <summary>
/// Game tuning kept in the ConfigData asset: default volumes and language, API retries, board and
/// pet animation timings, and co-op fallbacks. The values below are the defaults used when the
/// asset is missing.
/// </summary>
public class ConfigData : ScriptableObject
{
	/// <summary>
	/// Header only groups fields in the Unity Inspector and has no effect at runtime. Each header
	/// covers every field after it, up to the next header.
	/// </summary>
	[Header("Sound")]
	public float VolumeBgm = 1f;
	/// <summary>
	/// Unity matches serialized data by field name. Renaming any field here therefore drops its
	/// saved value from existing assets, and that field falls back to its initializer.
	/// </summary>
	public float VolumeSfx = 1f;
	public float VolumeVoice = 1f;

	[Header("Language")]
	public string LangDefault = "en";

	[Header("API")]
	public bool apiGetShouldRetry = true;
	public int apiGetRetry = 3;
	public bool apiPostShouldRetry = false;
	public int apiPostRetry = 0;

	[Header("Board")]
	public float dropInterval = 0.1f;
	public float comboPeriod = 1f;
	public float comboHideDelay = 1f;
	/// <summary>
	/// The three combo speed levels rise by default (1, 1.5, 2). Because they are separate fields,
	/// the asset can tune each level on its own.
	/// </summary>
	public float comboSpeedLv1 = 1f;
	public float comboSpeedLv2 = 1.5f;
	public float comboSpeedLv3 = 2f;
	/// <summary>
	/// The reload switch and the bonus count are separate fields. The count defaults to 0 whatever
	/// the switch holds.
	/// </summary>
	public bool reloadBlocksIfNoMoreMove = true;
	public int bonusBlocksIfNoMoreMove = 0;

	[Header("Pet")]
	public float petMoveTime = 0.3f;
	public float petRiseTime = 0.3f;
	public float petFallTime = 0.3f;
	public bool autoGodSkill = false;

	[Header("Co-op")]
	public int coopLostToSingle = 10;
	public bool coopInfinteWhenSingle = true;
	public bool kickSelfSwitchSingle = true;
	/// <summary>
	/// This header has no header after it, so in the Inspector it covers every remaining field:
	/// language switches, app ids, version strings, battle, co-op, download and chat values.
	/// </summary>
	[Header("Game rules")]
	public bool LangAbleChange = true;
	public bool LangEveryStart = false;
	/// <summary>
	/// The id and key strings default to empty, so an asset that never sets them stores empty
	/// strings.
	/// </summary>
	public string TalkingDataAppID = string.Empty;
	public string TalkingDataChannel = string.Empty;
	public string OneSignalAppID = string.Empty;
	/// <summary>
	/// Both version strings are stored as text and are not parsed or compared here.
	/// </summary>
	public string AppVersion = "1.0.0";
	public string BuildVersion = "1";
	public string appsFlyerDevKey = string.Empty;
	public string appsFlyerAndroidPackageName = string.Empty;
	public string appsflyerIOSAppID = string.Empty;
	public int renameCost = 0;
	public int noticeDays = 7;
	public bool godHPInTeam = true;
	public bool godATKInTeam = true;
	public bool godRecoverInTeam = true;
	public bool bossBattleOpened = false;
	public int bossBattleShowRank = 3;
	public bool bossBattleShowZeroScore = false;
	/// <summary>
	/// The PvP stat multipliers all default to 1, and the block damage reduction defaults to 0.
	/// </summary>
	public float pvpHpMultiple = 1f;
	public float pvpAtkMultiple = 1f;
	public float pvpRhpMultiple = 1f;
	public float pvpCritMultiplier = 1f;
	public float pvpBlockDamageReduction = 0f;
	public bool autoEnable = false;
	public bool autoTagetBattleClear = false;
	/// <summary>
	/// passRoundEnable and passRound further down are two separate fields, each with its own
	/// serialized value.
	/// </summary>
	public bool passRoundEnable = false;
	public bool damageShowTotal = false;
	public bool damageShowZeroInsteadMiss = false;
	public bool damageShowOnPlayer = false;
	public bool damageShowOnEnemy = false;
	public bool showWarningIfWillDead = false;
	public bool battleMultiTargeting = false;
	public float blockHeal1Multiple = 1f;
	public float blockHeal2Multiple = 1f;
	public float blockHeal3Multiple = 1f;
	public float comboHealMultiple = 1f;
	public bool passRound = false;
	public float petDieFadeout = 1f;
	public bool teamEditorEffect = false;
	public bool teamEditorReEffect = false;
	public bool teamEditorStarJump = false;
	public float teamEditorStarScale = 1f;
	public float teamEditorStarDura = 0.2f;
	public float teamEditorStarIntv = 0.1f;
	public bool teamEditorPvp = false;
	public bool battlePetMoveIn = false;
	public float battlePetMoveInTime = 0.5f;
	public float battlePetMoveInIdle = 0f;
	public int specialPerBlocks = 1;
	public int specialPerCombo = 1;
	public float DamageFactorInc = 0f;
	public float DamageFactorDec = 0f;
	public float PVPDamageFactorInc = 0f;
	public float PVPDamageFactorDec = 0f;
	public bool ChainBlockDestroy = false;
	public float FlyParticleOffset = 0f;
	public int FlyParticleSize = 1;
	public float FlyParticleChain = 1f;
	public float FlyParticleFadeIn = 0f;
	public float FlyParticleDelay = 0f;
	public float FlyParticleTime = 0.3f;
	public float FlyParticleTail = 0f;
	public bool poolBlocks = true;
	public bool poolParticle = true;
	public bool balanceBlocks = true;
	public int bonusBlocks = 0;
	public float blockDamageOver3 = 1f;
	public float comboDamageMultiple = 1f;
	public int moveDefault = 1;
	public bool healBlockContinueLinks = false;
	public bool attackShareDamage = false;
	public float thornsDamage = 0f;
	public float trapBombDamage = 0f;
	public bool coopRoomConfirmWhenLeave = false;
	public bool coopRoomAutoReady = false;
	public int coopRoomAutoWait = 30;
	public int coopStartWait = 30;
	public bool coopFailJoinAndCreate = false;
	public int coopRoomRankNear = 10;
	public bool coopTimeCouting = false;
	public int coopTimeLimit = 300;
	public int coopOverWait = 10;
	public bool coopHasBot = false;
	public bool coopShowLinking = false;
	public bool botWouldSkill = false;
	public bool coopHasEaster = false;
	public bool coopAskAllReborn = false;
	public float coopAskRebornTime = 10f;
	public int coopWaitHost = 10;
	public int coopWaitMember = 10;
	public bool coopTakeOverHost = false;
	public bool singlePlayIfDisconnected = false;
	public bool ChangeHostIfDisconnected = false;
	public int kickSelfAfterNoAction = 60;
	public bool kickSelfIfContinue = false;
	public bool hasEaster = false;
	/// <summary>
	/// UseSimpleEncrypt is only a stored flag here. This class does no encryption itself.
	/// </summary>
	public bool UseSimpleEncrypt = false;
	public float navUpDownDuration = 0.3f;
	public float navLeftRightDuration = 0.3f;
	public bool showHasCoopRoom = false;
	public int mailBoxHowMany = 100;
	public bool redirectShowSummonIfNoWay = false;
	public bool redirectHideSummonIfHasWay = false;
	public bool worldShowLastIfNotReach = false;
	public int kizunaOpenRank = 0;
	public bool dlAllInLanding = false;
	public bool dlInSceneLoading = false;
	public bool dlKeepSession = false;
	public int dlMulti = 1;
	public bool dlOneBarOneFile = false;
	public bool dlTwoBar = false;
	public bool dlWarning = false;
	public bool dlPreviewSize = false;
	public bool dlAllUnzip = false;
	public int dlZipGroup = 1;
	public bool dlSelfClose = false;
	public bool dlInPercent = false;
	/// <summary>
	/// The chat limit defaults to 50. The class sets no lower or upper bound on it.
	/// </summary>
	public int chatRoomMaxMessage = 50;
}
