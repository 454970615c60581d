/*
 * Central static holder for client settings, local save files and text filtering. Tuning values
 * are copied once from a ConfigData asset into static fields when the class's statics initialize,
 * and the device id is read through Android JNI calls at that same moment. The path getters create
 * their JSON files under persistentDataPath on demand. The cached nodes for user data, local
 * settings and the track record load lazily and reach disk only through their save methods, while
 * logout deletes and resets this state. Player names and chat messages are cut to a UTF-8 byte
 * budget and then masked against a ban-word table.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using SimpleJSON;

#region CSharpと各プラットフォーム(Android,iOS,Windows)を繋ぐためのグルーコード
public class Config
{ // config
    #region Getter and Setter
    // データ設定(serverdata)
    public static ConfigData configData = null;
    /// <summary>
    /// Lazily resolves the shared ConfigData, so every static initializer below can read from it.
    /// The result is never null, and the same instance is cached for later calls.
    /// </summary>
    public static ConfigData Data { get {
            if (configData == null) 
            {
                // Resources.Load yields null when no asset named ConfigData exists in a Resources
                // folder, which leads to the fallback below.
                configData = Resources.Load<ConfigData>("ConfigData");
            }
            if (configData == null) 
            {
                // The fallback instance carries only ConfigData's own field defaults, and it is
                // cached, so the asset is not searched for again.
                configData = ScriptableObject.CreateInstance<ConfigData>();
            }
            return configData;
        }
    }
    #endregion

    #region InitUserData
    /// <summary>
    /// Builds the device id from Android's Settings.Secure ANDROID_ID, read through the current
    /// activity's content resolver. If that id is null or empty, it uses the wlan0 hardware address
    /// with its colons removed, so "aa:bb:cc:dd:ee:ff" becomes "aabbccddeeff". Any exception in the
    /// outer block returns the literal text "null", so callers never get a null reference.
    /// </summary>
    public static string GenerateDeviceUniqueIdentifier()
    {
        try {
            
            string deviceUniqueIdentifier = string.Empty;
            
            // Settings.Secure.getString needs a ContentResolver, and that comes from the Unity
            // player's running activity.
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); var currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass Secure = new AndroidJavaClass("android.provider.Settings$Secure");
            // The static ANDROID_ID field holds the setting's key name, which is then passed to
            // getString.
            var android_Id = Secure.GetStatic<string>("ANDROID_ID");
            var contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
            deviceUniqueIdentifier = Secure.CallStatic<string>("getString", contentResolver, android_Id);
            // Turning null into empty lets the single empty check below handle both cases.
            if (deviceUniqueIdentifier == null) { deviceUniqueIdentifier = string.Empty; }
            if (deviceUniqueIdentifier == string.Empty)
            {
                // This placeholder is what remains if the sysfs read below fails.
                var data = "00000000000000000000000000000000";
                try
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader("/sys/class/net/wlan0/address");
                    data = sr.ReadLine();
                    sr.Close();
                }
                catch (Exception e)
                {
                    // A read failure is logged but does not abort. The code falls through and
                    // strips colons from the placeholder instead.
                    Debug.LogException(e);
                }                
                deviceUniqueIdentifier = data.Replace(":", string.Empty);
            }
            return deviceUniqueIdentifier;
        } catch (Exception e) {
            // Returns the four-character string "null" instead of throwing, because the DeviceID
            // field initializer calls this method.
            Debug.LogException(e); return "null";
        }
    }

    // 部隊功能角色基礎數值
    public static float godInTeamPercent(int level)
    {
        // Threshold lookup: each mapping entry whose key is at or below the level overwrites the
        // result, and the first larger key stops the loop. This only works if the mapping
        // enumerates its keys in ascending order. With {1: 0.1, 10: 0.2, 20: 0.3}, level 15 gives
        // 0.2, and level 0 gives the initial 0.
        float percent = 0f;
        foreach(KeyValuePair<int, float> item in ServerSetingDefaultValue.GodAbilityMapping)
        {
            if (level >= item.Key)
            {
                percent = item.Value;
            }
            else
            {
                break;
            }
        }
        return percent;
    }
    #endregion InitUserData

    public static string AssetsBundleExtetion { get { return "unity3d"; } }

    /// <summary>
    /// Asks GoogleApiAvailability whether Play Services can be used by the current activity. Only
    /// an exact result of 0 counts as available. Nothing here catches exceptions from the JNI
    /// calls, so they reach the caller.
    /// </summary>
    public static bool IsPlayServicesAvailable()
    {
        AndroidJavaClass clsAGM = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject objAGM = clsAGM.CallStatic<AndroidJavaObject>("getInstance");
        AndroidJavaClass clsUP = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
        AndroidJavaObject objActivity = clsUP.GetStatic<AndroidJavaObject>("currentActivity");
        int result = objAGM.Call<int>("isGooglePlayServicesAvailable", objActivity);
        //ConnectionResult.SUCCESS
        return result == 0;
    }
    #region Language
    public static Dictionary<string, string> Languages = new Dictionary<string, string>();
    /// <summary>
    /// Set as a side effect when CurrentSetting first loads a stored language. Logout does not
    /// touch it.
    /// </summary>
    public static string Language = string.Empty;
    public static string LanguageLast = string.Empty;
    /// <summary>
    /// Like every field below that is initialized from Data, this is read once during static
    /// initialization. Later changes to the asset do not reach it, and assigning to the field does
    /// not write back to the asset.
    /// </summary>
    public static string LangDefault = Data.LangDefault;
    public static bool LangAbleChange = Data.LangAbleChange;
    public static bool LangEveryStart = Data.LangEveryStart;
    #endregion Language

    public static string TalkingDataAppID = Data.TalkingDataAppID;
    public static string TalkingDataChannel = Data.TalkingDataChannel;    
    public static string OneSignalAppID = Data.OneSignalAppID;

    public static bool UI_DEBUG_MODE = false;

    #region COMMON
    public readonly static float GAME_SIZE_WIDTH = 640;         // from UIRoot in Unity
    public readonly static float GAME_SIZE_HEIGHT = 1136;       // from UIRoot in Unity
    /// <summary>
    /// The bounds center the 640 x 1136 design size on the origin: x runs from -320 to 320 and y
    /// from -568 to 568.
    /// </summary>
    public readonly static float GAME_RIGHT_BOUND = GAME_SIZE_WIDTH / 2;
    public readonly static float GAME_LEFT_BOUND = -(GAME_SIZE_WIDTH / 2);
    public readonly static float GAME_BOTTOM_BOUND = -(GAME_SIZE_HEIGHT / 2);
    public readonly static float GAME_TOP_BOUND = GAME_SIZE_HEIGHT / 2;
    #endregion

    #region USER_DATA
    private static string _resourceAssetsDirectory = "Native/Assets";
    public static bool IsKenTest = false;
    public static bool RuntimeDebug = false;

    public static string AppVersion = Data.AppVersion;
    public static string BuildVersion = Data.BuildVersion;
    /// <summary>
    /// Evaluated during static initialization, so the Android lookups in
    /// GenerateDeviceUniqueIdentifier run as soon as Config's statics are first initialized.
    /// SaveLoginData stamps this value into the user file.
    /// </summary>
    public static string DeviceID = GenerateDeviceUniqueIdentifier();
    
    #region AppsFlyer
    public static string appsFlyerDevKey = Data.appsFlyerDevKey;
    public static string appsFlyerAndroidPackageName = Data.appsFlyerAndroidPackageName;
    public static string appsflyerIOSAppID = Data.appsflyerIOSAppID;
    #endregion
    #endregion USER_DATA

    #region DEFINE VALUES
    public static int renameCost = Data.renameCost;
    public static int noticeDays = Data.noticeDays;

    public static bool godHPInTeam = Data.godHPInTeam;
    public static bool godATKInTeam = Data.godATKInTeam;
    public static bool godRecoverInTeam = Data.godRecoverInTeam;

    public static bool bossBattleOpened = Data.bossBattleOpened;
    public static int bossBattleShowRank = Data.bossBattleShowRank;
    public static bool bossBattleShowZeroScore = Data.bossBattleShowZeroScore;

    public static float pvpHpMultiple = Data.pvpHpMultiple;
    public static float pvpAtkMultiple = Data.pvpAtkMultiple;
    public static float pvpRhpMultiple = Data.pvpRhpMultiple;

    public static float pvpCritMultiplier = Data.pvpCritMultiplier;
    public static float pvpBlockDamageReduction = Data.pvpBlockDamageReduction;

    public static bool autoEnable = Data.autoEnable;    // battle: auto start or move useSkill
    public static bool autoTagetBattleClear = Data.autoTagetBattleClear;    // battle: auto start or move useSkill

    public static bool passRoundEnable = Data.passRoundEnable;   //battle: socre sleep round

    public static bool damageShowTotal = Data.damageShowTotal;    // battle: show double = fx + addon
    public static bool damageShowZeroInsteadMiss = Data.damageShowZeroInsteadMiss;
    public static bool damageShowOnPlayer = Data.damageShowOnPlayer;
    public static bool damageShowOnEnemy = Data.damageShowOnEnemy;

    public static bool showWarningIfWillDead = Data.showWarningIfWillDead;
    public static bool battleMultiTargeting = Data.battleMultiTargeting;      // battle: TargetingManager magnt to all selected
    public static float blockHeal1Multiple = Data.blockHeal1Multiple;       // battle: heal3 加倍
    public static float blockHeal2Multiple = Data.blockHeal2Multiple;        // battle: heal4 加倍
    public static float blockHeal3Multiple = Data.blockHeal3Multiple;          // battle: heal5 加倍
    public static float comboHealMultiple = Data.comboHealMultiple;

    public static bool passRound = Data.passRound;                  // battle: TriggerGameEvent skip damage
    public static float petDieFadeout = Data.petDieFadeout;

    public static bool teamEditorEffect = Data.teamEditorEffect;
    public static bool teamEditorReEffect = Data.teamEditorReEffect;
    public static bool teamEditorStarJump = Data.teamEditorStarJump;
    public static float teamEditorStarScale = Data.teamEditorStarScale;
    public static float teamEditorStarDura = Data.teamEditorStarDura;
    public static float teamEditorStarIntv = Data.teamEditorStarIntv;
    public static bool teamEditorPvp = Data.teamEditorPvp;
    
    public static bool battlePetMoveIn = Data.battlePetMoveIn;
    public static float battlePetMoveInTime = Data.battlePetMoveInTime;
    public static float battlePetMoveInIdle = Data.battlePetMoveInIdle;
    

    public static int specialPerBlocks = Data.specialPerBlocks;     // SP by block
    public static int specialPerCombo = Data.specialPerCombo;       // SP by combo [count-limit]       

    public static float DamageFactorInc = Data.DamageFactorInc;
    public static float DamageFactorDec = Data.DamageFactorDec;
    public static float PVPDamageFactorInc = Data.PVPDamageFactorInc;
    public static float PVPDamageFactorDec = Data.PVPDamageFactorDec;

    // battle: BattleBlock SpriteMorph Fly.EffectResource.Particle
    public static bool ChainBlockDestroy = Data.ChainBlockDestroy;
    public static float FlyParticleOffset = Data.FlyParticleOffset;     // SRC, DEST　圖片的偏移量
    public static int FlyParticleSize = Data.FlyParticleSize;           // 圖片大小調整幾倍
    public static float FlyParticleChain = Data.FlyParticleChain;       // 連鎖圖片的大小比例
    public static float FlyParticleFadeIn = Data.FlyParticleFadeIn;     // 圖片出現的時間
    public static float FlyParticleDelay = Data.FlyParticleDelay;       // 等待下落的時間，應該踩結束時間再加15/30秒
    public static float FlyParticleTime = Data.FlyParticleTime;         // 移動所需的時間秒數
    public static float FlyParticleTail = Data.FlyParticleTail;         // 到達時閃爍的時間
    // battle: BattleBlock MorphBlock, Settings
    public static bool poolBlocks = Data.poolBlocks;                    // 把已移動的精靈利用池子好回收再利用
    public static bool poolParticle = Data.poolParticle;                // 消除特效用池子回收再利用
    public const float SPEED_ATTACK_MOVE_BASE = 1f;                     // held attack particles start with the acceleration a new particle has
    public static bool balanceBlocks = Data.balanceBlocks;              // 關閉寶石平均分布機率
    public static int bonusBlocks = Data.bonusBlocks;                   // 額外的方塊配置次數
    public static int bonusBlocksIfNoMoreMove = Data.bonusBlocksIfNoMoreMove;  // 方塊配置時如果牽引不到連線可以額外嘗試幾次
    public static bool reloadBlocksIfNoMoreMove = Data.reloadBlocksIfNoMoreMove; // 剩餘方塊沒有可連線方塊則刷新重置

    public static float blockDamageOver3 = Data.blockDamageOver3;       // BlockCount > 3 damage bouns multiple
    public static float comboDamageMultiple = Data.comboDamageMultiple;     // ComboCount amplifier amout
    public static int moveDefault = Data.moveDefault;
    public static bool healBlockContinueLinks = Data.healBlockContinueLinks;
    public static bool attackShareDamage = Data.attackShareDamage;      // 血量共享時，先到先扣血量
    public static float thornsDamage = Data.thornsDamage;
    public static float trapBombDamage = Data.trapBombDamage;

    // coop: share
    public static bool coopRoomConfirmWhenLeave = Data.coopRoomConfirmWhenLeave;

    /// <summary>
    /// Hard-coded rather than read from Data, so the asset cannot switch it on.
    /// </summary>
    public static bool coopEnable = false;     // coop option: NOT ready                      
    public static bool coopRoomAutoReady = Data.coopRoomAutoReady;

    public static int coopRoomAutoWait = Data.coopRoomAutoWait;
    public static int coopStartWait = Data.coopStartWait;

    public static bool coopFailJoinAndCreate = Data.coopFailJoinAndCreate;
    public static int coopRoomRankNear = Data.coopRoomRankNear;

    public static bool coopTimeCouting = Data.coopTimeCouting;
    public static int coopTimeLimit = Data.coopTimeLimit;
    public static int coopOverWait = Data.coopOverWait;
    public static bool coopHasBot = Data.coopHasBot;
    public static bool coopShowLinking = Data.coopShowLinking;

    // coop: auto
    public static bool botWouldSkill = Data.botWouldSkill;
    public static bool coopHasEaster = Data.coopHasEaster;
    public static bool coopAskAllReborn = Data.coopAskAllReborn;
    public static float coopAskRebornTime = Data.coopAskRebornTime;
    // coop: play coop skill while Ask Reborn
    public static int coopWaitHost = Data.coopWaitHost;
    public static int coopWaitMember = Data.coopWaitMember;
    public static bool coopTakeOverHost = Data.coopTakeOverHost;
    // coop: disconnect auto sinlgle or change host
    public static bool singlePlayIfDisconnected = Data.singlePlayIfDisconnected;
    public static bool ChangeHostIfDisconnected = Data.ChangeHostIfDisconnected;
    // coop: kickself when no action
    public static int kickSelfAfterNoAction = Data.kickSelfAfterNoAction;
    public static bool kickSelfIfContinue = Data.kickSelfIfContinue;
    public static bool hasEaster = Data.hasEaster;

    // use simple code
    public static bool UseSimpleEncrypt = Data.UseSimpleEncrypt;

    // nav double speed option
    public static float navUpDownDuration = Data.navUpDownDuration;
    public static float navLeftRightDuration = Data.navLeftRightDuration;

    // nav and doors
    public static bool showHasCoopRoom = Data.showHasCoopRoom;
    public static int mailBoxHowMany = Data.mailBoxHowMany;
    public static bool redirectShowSummonIfNoWay = Data.redirectShowSummonIfNoWay;
    public static bool redirectHideSummonIfHasWay = Data.redirectHideSummonIfHasWay;

    
    // world map lock event rule
    public static bool worldShowLastIfNotReach = Data.worldShowLastIfNotReach;
    // Guide
    // "[col_kizuna] 為重要劇情 開啟部隊功能教學 (完成此劇情後強制安排教學關)",
    public static int kizunaOpenRank = Data.kizunaOpenRank;
    /// <summary>
    /// These guide thresholds are fixed constants and not taken from ConfigData, unlike most
    /// neighbouring values.
    /// </summary>
    public static int RankUpgradeGuideOnBattleCount = 10;
    public static int LevelUpGuideOnBattleCount = 2;
    public static int SummonGuideOnBattleCount = 3;
    public static int PetGodGuideOnBattleCount = 4;
    public static int ResonanceSkillGuideOnBattleCount = 5;
    public static int PetGodSkillUpGuideOnBattleCount = 6;

    // download
    public static bool dlDisable = false;
    public static bool dlAllInLanding = Data.dlAllInLanding;
    public static bool dlInSceneLoading = Data.dlInSceneLoading;
    public static bool dlKeepSession = Data.dlKeepSession;
    public static int dlMulti = Data.dlMulti;
    public static bool dlOneBarOneFile = Data.dlOneBarOneFile;
    public static bool dlTwoBar = Data.dlTwoBar;
    public static bool dlWarning = Data.dlWarning;
    public static bool dlPreviewSize = Data.dlPreviewSize;
    public static bool dlWithCover = true;
    public static bool dlAllUnzip = Data.dlAllUnzip;
    public static int dlZipGroup = Data.dlZipGroup;
    public static bool dlSelfClose = Data.dlSelfClose;
    public static bool dlInPercent = Data.dlInPercent;

    // chat
    public static int chatRoomMaxMessage = Data.chatRoomMaxMessage;
    public static bool targetFPS60 = true;
    #endregion DEFINE VALUES

    /// <summary>
    /// Created on first use inside ResetAccount and reused after that. It removes a key from the
    /// cached settings only when the settings are already loaded and the key exists.
    /// </summary>
    static Action<string> removeSettingKey;

    #region login / user data

    /// <summary>
    /// Every access checks the disk and writes an empty JSON object if user.data is missing, so the
    /// getter has a write side effect. After ResetAccount deletes the file, the next access
    /// recreates it empty.
    /// </summary>
    public static string PersistentUserDataPath { get { 
        var userFile = Application.persistentDataPath + "/" + "user.data"; 
        if (!File.Exists(userFile)) 
        { 
            var data = JSON.Parse("{}");
            data.SaveToFile(userFile);
        }
        return userFile; 
    } }

    /// <summary>
    /// Returns the stored node only when it holds a user_id, otherwise null. A missing key works
    /// here because SimpleJSON's indexer returns a placeholder node that compares equal to null.
    /// The path getter creates the file first, so the user_id test is what actually decides the
    /// result.
    /// </summary>
    public static JSONNode loadLoginData()
    {
        if (File.Exists(PersistentUserDataPath))
        {
            var data = JSONNode.LoadFromFile(PersistentUserDataPath);
            if (data["user_id"] != null)
            {
                Utility.Log("loaded user = " + (string)data["user_id"]);
                return data;
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Modifies the caller's node. It removes the token so that it is never written to disk and
    /// stamps the device id. Then it saves the node and makes it the cached CurrentUserData, so
    /// later guide-flag setters write into this same object.
    /// </summary>
    public static void SaveLoginData(JSONNode loginData)
    {

        loginData.Remove("token");
        loginData["device_id"] = DeviceID;
        loginData.SaveToFile(PersistentUserDataPath);
        _currentUserData = loginData;
        Utility.Log("Saved file: " + PersistentUserDataPath);
    }

    static JSONNode _currentUserData = null;
    /// <summary>
    /// Loads user.data once and keeps the node cached until ResetAccount clears it or SaveLoginData
    /// replaces it. Because the path getter creates the file, a fresh install yields an empty
    /// object rather than null.
    /// </summary>
    public static JSONNode CurrentUserData
    {
        get
        {
            if (_currentUserData == null)
            {
                if (File.Exists(PersistentUserDataPath))
                {
                    _currentUserData = JSONNode.LoadFromFile(PersistentUserDataPath);
                }
            }
            return _currentUserData;
        }
    }
    /// <summary>
    /// Writes the cached node as it is. It needs the cache to be filled first, either by reading
    /// CurrentUserData or by calling SaveLoginData. The guide-flag setters meet this by reading
    /// CurrentUserData just before they call it.
    /// </summary>
    public static void UpdateCurrentUserData()
    {
        _currentUserData.SaveToFile(PersistentUserDataPath);
    }
    #endregion login / user data

    #region assets
    /// <summary>
    /// A newly created config.data starts with the asset version key set to 0, so readers always
    /// find that key.
    /// </summary>
    public static string PersistentConfigPath { get { 
        var configFile = Application.persistentDataPath + "/" + "config.data"; 
        if (!File.Exists(configFile)) 
        { 
            var data = JSON.Parse("{\"" + ConfigKey.kAssetVersion + "\" : 0}"); 
            data.SaveToFile(configFile); 
        } 
        return configFile; 
    } }
    /// <summary>
    /// 防止誤接機制記錄機率
    /// </summary>
    public static string PersistentRNTrackRecordPath
    {
        get
        {
            // Seeded the same way as config.data, with the asset version key at 0, when the file
            // is absent.
            var configFile = Application.persistentDataPath + "/r2cnTrackRecord.data";
            if (!File.Exists(configFile))
            {
                var data = JSON.Parse("{\"" + ConfigKey.kAssetVersion + "\" : 0}");
                data.SaveToFile(configFile);
            }
            return configFile;
        }
    }

    public static string ResourceAssetsDirectory { get {
            return _resourceAssetsDirectory;
        } }

    static string _PersistentAssetsDirectory;
    /// <summary>
    /// The path is cached after the first call, so the directory existence check and creation run
    /// only on that first access.
    /// </summary>
    public static string PersistentAssetsDirectory { get {
            if(string.IsNullOrEmpty(_PersistentAssetsDirectory)) {
                _PersistentAssetsDirectory = Application.persistentDataPath + "/Assets";
                if(!Directory.Exists(_PersistentAssetsDirectory)) {
                    Directory.CreateDirectory(_PersistentAssetsDirectory);
                }
            }
            return _PersistentAssetsDirectory;
        } }

    // 音量設定，必須離開後才會儲存到硬碟裡。
    static JSONNode _currentSetting = null;
    /// <summary>
    /// Loads config.data once. It fills in missing BGM, SFX and voice volumes from ConfigData and a
    /// missing FPS entry with 1. These defaults exist only in memory until saveCurrentSetting
    /// writes the node. Later reads return the cached node without rechecking the file.
    /// </summary>
    public static JSONNode CurrentSetting { get { 
            if (_currentSetting == null)
            {
                _currentSetting = JSONNode.LoadFromFile(PersistentConfigPath); 
                if (_currentSetting[ConfigKey.kLocalSettingBGM] == null)
                {
                    _currentSetting.Add(ConfigKey.kLocalSettingBGM, new JSONData(Data.VolumeBgm));
                }
                if (_currentSetting[ConfigKey.kLocalSettingSFX] == null)
                {
                    _currentSetting.Add(ConfigKey.kLocalSettingSFX, new JSONData(Data.VolumeSfx));
                }
                if (_currentSetting[ConfigKey.kLocalSettingVoice] == null)
                {
                    _currentSetting.Add(ConfigKey.kLocalSettingVoice, new JSONData(Data.VolumeVoice));
                }
                if (_currentSetting[ConfigKey.kLocalSettingFPS] == null)
                {
                    _currentSetting.Add(ConfigKey.kLocalSettingFPS, new JSONData(1));
                }
                if (_currentSetting[ConfigKey.kLanguage] != null)
                {
                    // Side effect on first load: a stored language overrides Config.Language.
                    Language = _currentSetting[ConfigKey.kLanguage].Value;
                }
            }            
            return _currentSetting;
        } 
    }

    /// <summary>
    /// 防止誤接機制記錄機率
    /// </summary>
    static JSONNode _rnTrackRecord = null;
    /// <summary>
    /// Loaded once from its file and cached. Changes persist only when SaveRNTrackRecord is called.
    /// </summary>
    public static JSONNode RnTrackRecord
    {
        get
        {
            if (_rnTrackRecord == null)
            {
                _rnTrackRecord = JSONNode.LoadFromFile(PersistentRNTrackRecordPath);
            }
            return _rnTrackRecord;
        }
    }

    /// <summary>
    /// Overwrites the three volume entries in the cached settings with the asset defaults and
    /// returns the same node. Nothing is written to disk; the caller must call saveCurrentSetting,
    /// as ResetAccount does.
    /// </summary>
    public static JSONNode ResetVolumn()
    { // save
        ConfigData CD = Data;
        JSONNode CONFIG = CurrentSetting;
        CONFIG[ConfigKey.kLocalSettingBGM] = new JSONData(CD.VolumeBgm);
        CONFIG[ConfigKey.kLocalSettingSFX] = new JSONData(CD.VolumeSfx);
        CONFIG[ConfigKey.kLocalSettingVoice] = new JSONData(CD.VolumeVoice);
        return CONFIG;
    }

    /// <summary>
    /// 登出帳號
    /// </summary>
    public static void ResetAccount(bool showAlert)
    {
        // Logout sequence. It deletes user.data and drops its cache, strips the credential and
        // guide keys from the cached settings, and restores the default volumes and skill or story
        // toggles. It then saves the settings and clears companion and gacha records. PlayerPrefs
        // is wiped except for one preserved flag. Running game, PVP tower and event state are
        // reset last, and an alert is shown if requested. The language key is not in the removal
        // list, so it survives logout.
        var userFile = Application.persistentDataPath + "/" + "user.data";
        var configFile = Application.persistentDataPath + "/" + "config.data";
        var currentLanguage = Config.Language;

        #region User data
        // sweep
        if (File.Exists(userFile))
        {
            File.Delete(userFile);
        }
        // Clearing the cache makes the next CurrentUserData read reload from the freshly recreated
        // empty file instead of serving the logged-out user's data.
        _currentUserData = null;

        // system
        if (removeSettingKey == null) {
            removeSettingKey = (key) => { 
                if(_currentSetting != null && _currentSetting[key] != null)
                {
                    _currentSetting.Remove(key);
                }
            };
        }
        // These removals work only on settings that are already loaded. Nothing is written to disk
        // until saveCurrentSetting runs below.
        removeSettingKey(ConfigKey.kUsername);
        removeSettingKey(ConfigKey.kPassword);
        removeSettingKey(ConfigKey.kAccountType);

        #region Guide key list
        removeSettingKey(ConfigKey.kEditedGuide);
        removeSettingKey(ConfigKey.kLevelUpedGuide);
        removeSettingKey(ConfigKey.kMainGodPetTeamUpGuide);
        removeSettingKey(ConfigKey.kGodPetSkillPlayGuide);
        removeSettingKey(ConfigKey.kSecondaryGodPetTeamUpGuide);
        removeSettingKey(ConfigKey.kResonanceSkillPlayGuide);
        removeSettingKey(ConfigKey.kPetGodSkillUpGuide);
        removeSettingKey(ConfigKey.kChangeChapterGuide);
        removeSettingKey(ConfigKey.kGuildIntroduceGuide);
        removeSettingKey(ConfigKey.kNormalCoopGuide);
        removeSettingKey(ConfigKey.kCoopRewardGuide);
        removeSettingKey(ConfigKey.kPVPGuide);
        removeSettingKey(ConfigKey.kMaterialStagesGuide);
        removeSettingKey(ConfigKey.kBossRaidGuide);
        removeSettingKey(ConfigKey.kShowTipsLog);
        removeSettingKey(ConfigKey.kTutorialStoryStage);
        #endregion

        // The notification setters write into CurrentSetting and load it if needed, so these
        // defaults join the removals above in the single save that follows.
        ResetVolumn();
        Notification_PLAY_STORY = true;
        Notification_SKILL_CONFIRM = true;
        Notification_SHOW_PET_SKILL_ANI = true;
        Notification_SHOW_GOD_SKILL_ANI = true;
        Notification_AUTO_NORMAL_SPEED = true;
        
        // One write persists the key removals, the volume reset and the restored toggles together.
        saveCurrentSetting();
        CompanionManager.Instance.UserCompanions = new Dictionary<string, UserCompanionRecord>();
        GachaManager.Instance.resetRecord();


        // playerpres
        bool willKeepLogin = false;
        // PlayerPrefs.DeleteAll would erase this flag too, so its value is read first and written
        // back only if it parsed as true.
        if (PlayerPrefs.HasKey("NotLoginGoogleGame"))
        {
            willKeepLogin = bool.Parse(PlayerPrefs.GetString("NotLoginGoogleGame", "false"));
        }
        PlayerPrefs.DeleteAll();
        if(willKeepLogin)
        {
            PlayerPrefs.SetString("NotLoginGoogleGame", "true");
        }
        PlayerPrefs.Save();
        #endregion

        #region Clean game
        // Game-side state is reset only after local storage has been cleared.
        MainGameController.ResetRunningGame();
        PVPTowerManager.Reset();
        EventManager.Reset();
        #endregion

        if (showAlert)
        {
            Utility.ShowAlertMessageBox(Localization.Get("logout_acc"), Localization.Get("logout_acc_success"));
        }
    }   

    public static void saveCurrentSetting()
    {
        CurrentSetting.SaveToFile(PersistentConfigPath);
    }

    /// <summary>
    /// 防止誤接機制記錄機率
    /// </summary>
    public static void SaveRNTrackRecord()
    {
        RnTrackRecord.SaveToFile(PersistentRNTrackRecordPath);
    }
    #endregion assets

    #region PVP PartyID
    private static string _pvpBattleNumber = null;
    public const string PVPTowerBattleNumber = "9998";

    /// <summary>
    /// A 20-character lowercase alphanumeric id, generated on first read and then reused for the
    /// rest of the process.
    /// </summary>
    public static string PVPBattleNumber
    {
        get 
        {
            if (_pvpBattleNumber == null)
            {
                _pvpBattleNumber = RandomString(20);
            }
            return _pvpBattleNumber;
        }
    }
    private static string RandomString(int Size)
    {
        // The seed comes from server time taken modulo 2147483647, which keeps it within int
        // range. For example, 2147483650 becomes 3. Equal server times produce the same string.
        System.Random _rng = new System.Random((int)(GameTime.Instance.ServerUnixForCountDown % 2147483647L));
        string _chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        StringBuilder randomStr = new StringBuilder();
        for (int i = 0; i < Size; i++)
        {
            // Next(0, 36) returns an index from 0 to 35, so every one of the 36 characters can be
            // picked.
            char c = _chars[_rng.Next(0, _chars.Length)];
            randomStr.Append(c);
        }
        return randomStr.ToString();
    }
    #endregion

    #region Indroduction
    #region Guide event trigger check
    /// <summary>
    /// Budget in UTF-8 bytes, not characters, shared by NameRule and isOverSize: 24 ASCII letters
    /// or 8 three-byte CJK characters fit.
    /// </summary>
    private const int NameLimited = 24;
    /// <summary>
    /// Each of these requirements checks whether one fixed stage id is complete in the running
    /// game's player info. MainGameController.RunningGame and its playerInfo must therefore be set
    /// before they are read.
    /// </summary>
    public static bool RequiredFinishStageIdForGuild { 
        get { return MainGameController.RunningGame.playerInfo.IsCompleteBattle("67"); }
        
    }

    public static bool RequiredFinishStageIdForNormalCoop {
        get { return MainGameController.RunningGame.playerInfo.IsCompleteBattle("23"); }
        
    }

    public static bool RequiredFinishStageIdForPVP {
        get { return MainGameController.RunningGame.playerInfo.IsCompleteBattle("68"); }
        
    }

    public static bool RequiredFinishStageIdForMaterialStage {
        // Unlike the others, this also needs the normal coop intro flag stored in user data.
        get { return MainGameController.RunningGame.playerInfo.IsCompleteBattle("23") && Config.NormalCoopIntroduced; }
        
    }

    public static bool RequiredFinishStageIdForBossRaid {
        get { return MainGameController.RunningGame.playerInfo.IsCompleteBattle("11175"); }
        
    }

    public static bool isGuideMode { get {
            return false;
        } }
    /// <summary>
    /// Counts how many of the eleven listed stage ids the player has completed, giving a result
    /// from 0 to 11. It returns 0 when the player's MetaNode is null.
    /// </summary>
    public static int FinishedBattleCount { get
        {
            var player = MainGameController.RunningGame.playerInfo;
            if ((player.MetaNode) != null)
            {
                int FinishedBattleCount = 0;
                if ((player.IsCompleteBattle("8")))//8  story
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("19")))//19  挑戰迷宮
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("20")))//20 special
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("21")))//21 競技場
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("22")))//22  pvp
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("10")))//10 normal
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("23")))//23  coop
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("24")))//24  coop約束材料
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("25")))//25 easter
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("27")))//27 Event
                {
                    FinishedBattleCount++;
                }
                if ((player.IsCompleteBattle("28")))//28 bossraid
                {
                    FinishedBattleCount++;
                }
                return FinishedBattleCount;
            }
            return 0;
        } }
    #endregion


    /// <summary>
    /// Each intro flag here reads a key from the cached user data and treats a missing key as
    /// false. Setting a flag stores it and immediately rewrites the whole user file. Because the
    /// flags live in user.data, deleting that file on logout resets them all.
    /// </summary>
    public static bool PVPIntroduced
    {
        get
        {
            if(CurrentUserData[ConfigKey.kPVPGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kPVPGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kPVPGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool GuildIntroduced
    {
        get
        {
            if (CurrentUserData[ConfigKey.kGuildIntroduceGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kGuildIntroduceGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kGuildIntroduceGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool MaterialStageIntroduced
    {
        get
        {
            if (CurrentUserData[ConfigKey.kMaterialStagesGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kMaterialStagesGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kMaterialStagesGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool ChangeChapterIntroduced
    {
        get
        {
            if (CurrentUserData[ConfigKey.kChangeChapterGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kChangeChapterGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kChangeChapterGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool CoopRewardIntroduced
    {
        get
        {
            if (CurrentUserData[ConfigKey.kCoopRewardGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kCoopRewardGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kCoopRewardGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool NormalCoopIntroduced
    {
        get
        {
            if (CurrentUserData[ConfigKey.kNormalCoopGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kNormalCoopGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kNormalCoopGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool MainGodPetTeamUped
    {
        get
        {
            if (CurrentUserData[ConfigKey.kMainGodPetTeamUpGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kMainGodPetTeamUpGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kMainGodPetTeamUpGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool GodPetSkillPlayed
    {
        get
        {
            if (CurrentUserData[ConfigKey.kGodPetSkillPlayGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kGodPetSkillPlayGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kGodPetSkillPlayGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool SecondaryGodPetTeamUped
    {
        get
        {
            if (CurrentUserData[ConfigKey.kSecondaryGodPetTeamUpGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kSecondaryGodPetTeamUpGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kSecondaryGodPetTeamUpGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool ResonanceSkillPlayed
    {
        get
        {
            if (CurrentUserData[ConfigKey.kResonanceSkillPlayGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kResonanceSkillPlayGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kResonanceSkillPlayGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool PetTeamEdited
    {
        get
        {
            if (CurrentUserData[ConfigKey.kEditedGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kEditedGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kEditedGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool PetGodSkillUpped
    {
        get
        {
            if (CurrentUserData[ConfigKey.kPetGodSkillUpGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kPetGodSkillUpGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kPetGodSkillUpGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    public static bool PetLevelUped
    {
        get
        {
            if (CurrentUserData[ConfigKey.kLevelUpedGuide] == null)
            {
                return false;
            }
            return (CurrentUserData[ConfigKey.kLevelUpedGuide].AsBool);
        }
        set
        {
            CurrentUserData[ConfigKey.kLevelUpedGuide] = new JSONData(value);
            UpdateCurrentUserData();
        }
    }

    /// <summary>
    /// Not stored: derived from the live pet list. It returns true at the first owned pet whose
    /// pet_id matches one of three fixed ids, and false when none match or the list is empty.
    /// </summary>
    public static bool PetRankUpped
    {
        get
        {
            var player = MainGameController.RunningGame.playerInfo;
            foreach (var p in player.PetList)
            {
                if (p.Value.pet_id == "1501" || p.Value.pet_id == "1504" || p.Value.pet_id == "1507")
                {
                    return true;
                }
            }
            return false;
        }
    }
    #endregion Indroduction

    #region Notification
    // 推播設定
    public static JSONNode GetNotificationSetting(string Key, string defaultValue = "true")
    {
        // Looks up a notification entry in the cached settings and writes defaultValue there first
        // if it is missing. The first read therefore fixes the default, which then persists on the
        // next saveCurrentSetting. The returned node is live, so setting AsBool on it changes the
        // settings in memory.
        if (CurrentSetting[ConfigKey.kNotificationSetting][Key] == null)
        {
            CurrentSetting[ConfigKey.kNotificationSetting][Key] = new JSONData(defaultValue);
        }
        return CurrentSetting[ConfigKey.kNotificationSetting][Key];
    }
    /// <summary>
    /// Every toggle below reads or writes through GetNotificationSetting, so changes stay in memory
    /// until saveCurrentSetting runs. In the setters the default argument does not matter, because
    /// the value is overwritten right away.
    /// </summary>
    public static bool Notification_FULL_AP { 
        get
        {
            return GetNotificationSetting(ENotification.FULL_AP).AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.FULL_AP).AsBool = value;
        }
    }
    public static bool Notification_DAILY_LOGIN { 
        get {
            return GetNotificationSetting(ENotification.DAILY_LOGIN).AsBool;
        }
        set {
            GetNotificationSetting(ENotification.DAILY_LOGIN).AsBool = value;
        }
    }
    public static bool Notification_GUILD_BOSS {
        get
        {
            // The getter passes "false", so guild boss notifications start off when the entry is
            // first created by a read.
            return GetNotificationSetting(ENotification.GUILD_BOSS, "false").AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.GUILD_BOSS).AsBool = value;
        }
    }
    public static bool Notification_FREE_GACHA
    {
        get
        {
            return GetNotificationSetting(ENotification.FREE_GACHA).AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.FREE_GACHA).AsBool = value;
        }
    }
    public static bool Notification_COOP_FD {
        get {
            return GetNotificationSetting(ENotification.COOP_FD).AsBool;
        }
        set {
            GetNotificationSetting(ENotification.COOP_FD).AsBool = value;
        }
    }
    public static bool Notification_COOP_GUILD {
        get {
            return GetNotificationSetting(ENotification.COOP_GUILD).AsBool;
        }
        set {
            GetNotificationSetting(ENotification.COOP_GUILD).AsBool = value;
        }
    }
    public static bool Notification_PLAY_STORY
    {
        get
        {
            return GetNotificationSetting(ENotification.PLAY_STORY).AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.PLAY_STORY).AsBool = value;
        }
    }
    public static bool Notification_SKILL_CONFIRM
    {
        get
        {
            return GetNotificationSetting(ENotification.SKILL_CONFIRM).AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.SKILL_CONFIRM).AsBool = value;
        }
    }
    public static bool Notification_SHOW_PET_SKILL_ANI
    {
        get
        {
            return GetNotificationSetting(ENotification.SKIP_PET_SKILL_ANI).AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.SKIP_PET_SKILL_ANI).AsBool = value;
        }
    }
    public static bool Notification_SHOW_GOD_SKILL_ANI
    {
        get
        {
            // The getter passes "false", so this toggle starts off the first time it is read
            // before being set.
            return GetNotificationSetting(ENotification.SKIP_GOD_SKILL_ANI, "false").AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.SKIP_GOD_SKILL_ANI).AsBool = value;
        }
    }
    public static bool Notification_AUTO_NORMAL_SPEED
    {
        get
        {
            return GetNotificationSetting(ENotification.SPEED_UP_AUTO_CONNECT).AsBool;
        }
        set
        {
            GetNotificationSetting(ENotification.SPEED_UP_AUTO_CONNECT).AsBool = value;
        }
    }
    public static bool Notification_END_EXPEDITION { 
        get {
            return GetNotificationSetting(ENotification.END_EXPEDITON).AsBool;
        }
        set {
            GetNotificationSetting(ENotification.END_EXPEDITON).AsBool = value;
        }
    }
    public static bool Notification_END_EXPLORE {
        get {
            return GetNotificationSetting(ENotification.END_EXPLORE).AsBool;
        }
        set {
            GetNotificationSetting(ENotification.END_EXPLORE).AsBool = value;
        }
    }
    #endregion Notification

    #region Check String Length, Ban word

    /// <summary>
    /// Sanitizes a player name. After ReplaceNewLine, it keeps letters, digits and other characters
    /// that are not control, symbol, punctuation, separator or surrogate, plus '*' and inner
    /// whitespace. It stops before the first character that would take the UTF-8 total past 24
    /// bytes, then applies ban masking. For example, "  Bob!" becomes "Bob".
    /// </summary>
    public static string NameRule(string input)
    {
        input = input.ReplaceNewLine();
        var s = string.Empty;
        int t = 0;
        var whitespace = false;
        foreach (var c in input)
        {
            whitespace = char.IsWhiteSpace(c);
            // Whitespace only counts as allowed once something has been kept (t > 0), so leading
            // spaces are dropped. Spaces need this flag because char.IsSeparator is true for them.
            whitespace &= t > 0;
            // The explicit '*' test is needed because '*' is punctuation and would otherwise be
            // filtered out.
            if (whitespace || c.Equals('*') || !(char.IsControl(c) || char.IsSymbol(c) || char.IsPunctuation(c) || char.IsSeparator(c) || char.IsSurrogate(c)))
            {
                // Counting UTF-8 bytes makes a CJK character cost 3 against the budget, while an
                // ASCII letter costs 1.
                var l = HowManyBytes(c);
                if (l > 0)
                {
                    t += l;
                    if (t > NameLimited)
                    {
                        break;
                    }
                    s += c;
                }
            }
        }
        s = BanRule(s);
        return s;
    }
    /// <summary>
    /// Sanitizes a chat message. Null or empty input returns an empty string, and the exact text
    /// "Welcome to join" passes through unfiltered. Otherwise it removes surrogates, leading
    /// whitespace and symbol characters, cuts at the limit in UTF-8 bytes (150 by default), and
    /// then masks banned words. Punctuation is kept, unlike in NameRule.
    /// </summary>
    public static string MessageRule(string input, int limit = 150)
    {
        var s = string.Empty;
        if (!string.IsNullOrEmpty(input))
        {
            if (input.Equals("Welcome to join")) return input;
            input = RemoveEmoji(input);
            int t = 0;
            foreach (var c in input)
            {
                // Whitespace is skipped only while nothing has been kept yet; spaces between words
                // stay.
                if (t == 0 && char.IsWhiteSpace(c)) continue;
                if (char.IsSymbol(c)) continue;
                var l = HowManyBytes(c);
                if (l > 0)
                {
                    t += l;
                    // The character that would cross the limit is excluded: with limit 150 and 149
                    // bytes used, a 3-byte character stops the loop.
                    if (t > limit)
                    {
                        break;
                    }
                    s += c;
                }
            }
            s = BanRule(s);
        }
        return s;
    }

    // 移除 emoji 圖案
    public static  string RemoveEmoji(string message)
    {
        // \p{Cs} matches UTF-16 surrogate code units, so both halves of every character above
        // U+FFFF are removed. Emoji in the Basic Multilingual Plane, such as U+263A, remain.
        return Regex.Replace(message, "\\p{Cs}", "");
    }

    protected static Dictionary<string, string> banRule = new Dictionary<string, string>();
    /// <summary>
    /// Fills the ban table from either shape of JSON. An object maps each word to its own
    /// replacement text. An array bans each word with a '*' run whose length is the word's
    /// character count, for example "ab" gives "**" and a single CJK character gives "*". Keys
    /// are lowercased only in the array form. Repeated words overwrite earlier ones, and a null
    /// node is ignored.
    /// </summary>
    public static void BanRule(JSONNode json)
    {
        if (json == null) return;
        if (json is JSONClass)
        {
            foreach (string key in json.Keys)
            {
                banRule[key] = json[key].Value;
            }
        }
        else if (json is JSONArray)
        {
            foreach (JSONNode item in json.AsArray)
            {
                var key = item.Value.ToLower();
                // The mask length is in characters, so the string length that the copy-back in
                // BanRule(string) indexes against stays the same.
                banRule[key] = new string('*', key.Length);
            }
        }
    }
    /// <summary>
    /// Masks banned words in the input while keeping the caller's original casing. Matching runs on
    /// a lowercased copy, and only the positions that became '*' are taken from that copy; every
    /// other character comes from the original input. This relies on the lowercased string and the
    /// replacements keeping the same length as the input, which holds for the '*'-runs built from
    /// JSON arrays, since each run is as long as the word. When the length changes, the
    /// lowercased, masked copy is returned as is.
    /// </summary>
    public static string BanRule(string input)
    {
        // The table is loaded lazily from ban.txt in the assets directory, but only while it is
        // empty. If the file is absent, the table stays empty and nothing gets masked.
        if (banRule == null || banRule.Count <= 0)
        {
            var banFile = Config.PersistentAssetsDirectory + "/ban.txt";
            if (File.Exists(banFile))
            {
                var json = File.ReadAllText(banFile);
                Config.BanRule(JSON.Parse(json));
            }
        }
        var inputString = input.ToLower();
        // 檢查文字
        var T = inputString.Split(new char[] { ' ', ',', ':', ';', '\r', '\n', '\t', '.', '#', '$', '%' , '&', '(', ')', '{', '}', '@', '?', '<', '>', '+' , '-' , '!' , '~', '`' });
        if (banRule != null) {
            try
            {
                // Each token that is a ban key replaces every occurrence of that text in the whole
                // lowercased string, including inside longer words. With "ab" mapped to "**", "ab
                // cab" splits into "ab" and "cab". Replacing "ab" gives "** c**", and "cab" is not
                // a key.
                foreach (String t in T)
                {
                    if (banRule.ContainsKey(t))
                    {
                        inputString = inputString.Replace(t, banRule[t]);
                    }
                }
            }
            catch { }           
        }
        var s = string.Empty;
        // Walks the original input index by index and reads the same index in inputString. If a
        // replacement changed the length, the masked copy is returned instead.
        if (inputString.Length != input.Length) return inputString;
        // Worked case: with "ab" mapped to "**", input "Ab X" lowercases to "ab x" and masks to
        // "** x". The copy-back yields "** X", so the unmasked letter keeps its original case.
        for (int i = 0; i < input.Length; i++) 
        {
            if (inputString[i] == '*')
            {
                s += inputString[i];
            } else {
                s += input[i];
            }
        }
        return s;
    }
    /// <summary>
    /// UTF-8 size of one UTF-16 unit: 'a' is 1, 'é' is 2 and '中' is 3.
    /// </summary>
    public static int HowManyBytes(char c)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(new[] { c });
        if (bytes == null) return 0;
        return bytes.Length;
    }

    /// <summary>
    /// Sums the per-character counts, so the result matches what NameRule and MessageRule add up
    /// one character at a time.
    /// </summary>
    public static int HowManyBytes(string s)
    {
        int t = 0;
        foreach (var c in s)
        {
            t += HowManyBytes(c);
        }
        return t;
    }




    /// <summary>
    /// Uses the same 24-byte budget as NameRule: eight CJK characters make 24 bytes and are not
    /// over size, while nine make 27 and are.
    /// </summary>
    public static bool isOverSize(string inputString)
    {
        int _num = 0;
        foreach (var c in inputString)
        {
            _num += HowManyBytes(c);
        }
        return _num > NameLimited;
    }
    #endregion Check String Length
}
#endregion
