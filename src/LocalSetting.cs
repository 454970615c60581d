/*
 * Keeps one player's settings in Unity PlayerPrefs behind a single shared instance. MyLocalSetting
 * builds that instance on the first call with a non-empty ID and returns it on later calls,
 * whatever ID they pass. The constructor runs load, which reads the stored team and tutorial
 * values, or writes defaults through save when the player's marker key is missing. Each property
 * setter writes its new value to PlayerPrefs and calls Save at once. Per-player keys are the enum
 * name followed by the player ID, while the sound and music keys are shared by all players on the
 * device.
 */
using UnityEngine;

public class PlayerMetaKey
{
    /// <summary>
    /// 紀錄玩家最大戰鬥進度關卡：
    /// 白 0 - 綠 100 - 藍 200 - 紫 300
    /// </summary>
    public static readonly string COMPLETED_BATTLE = "completed_battle_id";

    public static readonly string GACHA_DRAW_COUNT = "gachapon_gem_count";

	/// <summary>
	/// 紀錄玩家目前進度
	/// </summary>
	public static readonly string TUTORIAL_STEP_RECORD_KEY = "tutorial_step";
}

public class LocalSetting
{
    /// <summary>
    /// Member names become PlayerPrefs keys through ToString, so renaming a member changes its key
    /// and leaves values stored under the old name unread.
    /// </summary>
    protected enum SettingKey
    {
        playerID_,
        normalTeamID_,
        sevenDayTeamID_,
        soundEffect,    // 最後被 load 的值
        backgroundMusic,// 最後被 load 的值
        TutorialID_, // 最後被 loacd 的值
    };

    protected string playerID;
    protected int _normalTeamID;
    protected int _sevenDayTeamID;
    protected int _PVP_ATK_TeamID;
    protected int _PVP_DEF_TeamID;
    protected int currentTutorialId;
    protected bool _soundEffect;
    protected bool _backgroundMusic;

    /// <summary>
    /// Set once by MyLocalSetting and never replaced afterwards.
    /// </summary>
    protected static LocalSetting setting;

    protected LocalSetting(string playerID)
    {
        this.playerID = playerID;
        load(playerID);
    }

    public int NormalTeamID
    {
        get { return _normalTeamID; }
        set
        {
            if (_normalTeamID != value)
            {
                _normalTeamID = value;
                PlayerPrefs.SetInt(LocalSetting.SettingKey.normalTeamID_.ToString() + playerID, _normalTeamID);
                PlayerPrefs.Save();
            }
        }
    }

    public int CurrentTutorialID
    {
        get
        {
            return currentTutorialId;
        }
        set
        {
            // The tutorial step only moves forward, except for -1, which resets it: with the
            // current value at 3, setting 2 is ignored, setting 5 stores 5 and setting -1 stores
            // -1.
            if (currentTutorialId < value || value == -1) {
                currentTutorialId = value;
                PlayerPrefs.SetInt (SettingKey.TutorialID_.ToString () + playerID, currentTutorialId);
                PlayerPrefs.Save ();
            }
        }
    }

    /// <summary>
    /// The flag's key is TutorialID_, then the player ID, then the system name; a missing key
    /// counts as not finished.
    /// </summary>
    public bool isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType key)
    {
        if (PlayerPrefs.HasKey (SettingKey.TutorialID_.ToString () + playerID + key.ToString ())) {
            bool result = PlayerPrefsX.GetBool (SettingKey.TutorialID_.ToString () + playerID + key.ToString ());
            Utility.Trace ("[isSystemTutorialFinished] " + SettingKey.TutorialID_.ToString () + playerID + key.ToString () + ": " + result);
            return result;
        }
        return false;

    }

    /// <summary>
    /// Writes the same three-part key that isSystemTutorialFinished reads; the default argument
    /// marks the system as finished.
    /// </summary>
    public void setTutorialID(GameSystemBlocker.BlockedSystemType key, bool _value = true)
    {
        
        PlayerPrefsX.SetBool(SettingKey.TutorialID_.ToString() + playerID + key.ToString(), _value);
        PlayerPrefs.Save();
    }

    public int SevenDayTeamID
    {
        get
        {
            return _sevenDayTeamID;
        }
        set
        {
            if (_sevenDayTeamID != value)
            {
                _sevenDayTeamID = value;
                PlayerPrefs.SetInt(LocalSetting.SettingKey.sevenDayTeamID_.ToString() + playerID, _sevenDayTeamID);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Returns the fixed slot 5 and reads nothing from PlayerPrefs; PVP_DEF_TeamID likewise returns
    /// 6.
    /// </summary>
    public int PVP_ATK_TeamID
    {
        get { return 5; }
    }

    public int PVP_DEF_TeamID
    {
        get { return 6; }
    }

    public bool SoundEffect
    {
        get
        {
            return _soundEffect;
        }
        set
        {
            if (_soundEffect != value)
            {
                _soundEffect = value;
                // This key has no player ID in it, so every player on the device shares this
                // setting, and BGM works the same way.
                PlayerPrefsX.SetBool(SettingKey.soundEffect.ToString(), _soundEffect);
                PlayerPrefs.Save();
            }
        }
    }

    public bool BGM
    {
        get
        {
            return _backgroundMusic;
        }

        set
        {
            if (_backgroundMusic != value)
            {
                _backgroundMusic = value;
                PlayerPrefsX.SetBool(SettingKey.backgroundMusic.ToString(), _backgroundMusic);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Returns null for a null or empty ID; otherwise it returns the instance created on the first
    /// call, even when a different ID is passed later.
    /// </summary>
    public static LocalSetting MyLocalSetting(string playerID)
    {
        if (!string.IsNullOrEmpty(playerID))
        {
            if (setting == null)
            {
                setting = new LocalSetting(playerID);
            }
            return setting;
        }

        return null;
    }

    protected void load(string playerID)
    {
        LocalSetting.SettingKey tmp = LocalSetting.SettingKey.playerID_;

        // The playerID_ key marks that this player's data exists; only save writes it.
        if (PlayerPrefs.HasKey(tmp.ToString() + playerID))
        {
            _normalTeamID = PlayerPrefs.GetInt(LocalSetting.SettingKey.normalTeamID_.ToString() + playerID);
            _sevenDayTeamID = PlayerPrefs.GetInt(LocalSetting.SettingKey.sevenDayTeamID_.ToString() + playerID);
            currentTutorialId = PlayerPrefs.GetInt(SettingKey.TutorialID_.ToString() + playerID);
        }
        else
        {
            // create
            _normalTeamID = _sevenDayTeamID = 0;
            // For a new player, defaults are set and written at once, so the next load takes the
            // first branch; the tutorial step starts at -1, so any later step counts as progress.
            _PVP_ATK_TeamID = 5;
            _PVP_DEF_TeamID = 6;
            currentTutorialId = -1;
            save();
        }


        // Both branches read the sound flags, from keys that carry no player ID.
        _soundEffect = PlayerPrefsX.GetBool(LocalSetting.SettingKey.soundEffect.ToString());
        _backgroundMusic = PlayerPrefsX.GetBool(LocalSetting.SettingKey.backgroundMusic.ToString());
    }

    protected void save()
    {
        SettingKey tmp = SettingKey.playerID_;
        // Writes the marker key that load checks.
        PlayerPrefs.SetString(tmp.ToString() + playerID, playerID);

        tmp = SettingKey.normalTeamID_;
        PlayerPrefs.SetInt(tmp.ToString() + playerID, _normalTeamID);

        tmp = SettingKey.sevenDayTeamID_;
        PlayerPrefs.SetInt(tmp.ToString() + playerID, _sevenDayTeamID);

        tmp = SettingKey.soundEffect;
        PlayerPrefsX.SetBool(tmp.ToString(), _soundEffect);

        tmp = SettingKey.backgroundMusic;
        PlayerPrefsX.SetBool(tmp.ToString(), _backgroundMusic);

        PlayerPrefs.SetInt (SettingKey.TutorialID_.ToString () + playerID, currentTutorialId);
        // A single Save flushes all the writes above.
        PlayerPrefs.Save();
    }

    protected void saveChatTamplate()
    {
    }
}
