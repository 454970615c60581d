/*
 * Shows one guild building as a list cell. ImportData binds a GuildBuildingItem and picks its icon
 * by ID. It then draws level, experience and description through updateEXPUI, and greys the cell
 * out while the lobby building's level is below the building's numeric ID. AddExpPreview and
 * ResetCurrentEXP redraw the same labels, either with a hypothetical experience total or with the
 * stored one. A click passes through the shared Utility.IS_CLICKED flag and a 0.2 second Invoke
 * before OnClicked fires, so any click arriving before the delayed call is ignored.
 */
using UnityEngine;
using System;


public class GuildBuildingCell : MonoBehaviour
{
    public delegate void OnClickedDelegate(GuildBuildingCell sender);
    
    
    public UILabel NameLabel;
    public UILabel DescriptionLabel;
    public UILabel LevelLabel;
    public UILabel ExpLabel;
    public UILabel LimiteLabel;
    public UISprite IconSprite;
    
    public UISprite EXPGuage;
    public UISprite ExpBarGroup;
    public UISprite board;
    
    public UIWidget DetailContainer;
    
    /// <summary>
    /// Set by ImportData and false only for a non-lobby building that the lobby's level has not
    /// unlocked yet; the nav page opens the upgrade popup only when this is true.
    /// </summary>
    public bool IsEnabled;
    
    /// <summary>
    /// Experience span of the displayed level (upper threshold minus lower threshold), recomputed
    /// by every updateEXPUI call.
    /// </summary>
    private long _nextLevelBaseExp;

    private GuildBuildingItem _guildBuildingItem;
    public GuildBuildingItem GuildBuildingData { get { return _guildBuildingItem; } }
    
    
    public OnClickedDelegate OnClicked;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Must run before any other method here, because updateEXPUI, AddExpPreview and
    /// NextLevelBaseExp all read _guildBuildingItem.
    /// </summary>
    public void ImportData(GuildBuildingItem data)
    {
        _guildBuildingItem = data;

        NameLabel.text = Localization.Get(data.Name);
        // IDs outside 1 to 11 leave IconSprite's previous sprite in place.
        if (data.ID == "1")
        {
            IconSprite.spriteName = "Guild_Building_Mall";
        }
        else if (data.ID == "2")
        {
            IconSprite.spriteName = "Guild_Building_Trade";
        }
        else if (data.ID == "3")
        {
            IconSprite.spriteName = "Guild_Building_Gym";
        }
        else if (data.ID == "4")
        {
            IconSprite.spriteName = "Guild_Building_Hospital";
        }
        else if (data.ID == "5")
        {
            IconSprite.spriteName = "Guild_Building_CombatTrainning";
        }
        else if (data.ID == "6")
        {
            IconSprite.spriteName = "Guild_Building_Lucky";
        }
        else if (data.ID == "7")
        {
            IconSprite.spriteName = "Guild_Building_Fire";
        }
        else if (data.ID == "8")
        {
            IconSprite.spriteName = "Guild_Building_Water";
        }
        else if (data.ID == "9")
        {
            IconSprite.spriteName = "Guild_Building_Wood";
        }
        else if (data.ID == "10")
        {
            IconSprite.spriteName = "Guild_Building_electric";
        }
        else if (data.ID == "11")
        {
            IconSprite.spriteName = "Guild_Building_Dark";
        }

        // Draws with the stored experience and level, so nothing is highlighted as a preview.
        updateEXPUI(data.EXP, data.Level);
        
        if (data.ID != "1")
        {
            // The lock check uses whatever level the shared lobby entry last received through
            // UpdateMeta.
            GuildBuildingItem lobbyBuilding = ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID];
            int lobbyUnlockLv = 999999;
            // The building's own ID is its unlock level, so building "5" opens once the lobby
            // reaches level 5. TryParse overwrites the 999999 start value and writes 0 for a
            // non-numeric ID, which then counts as unlocked.
            Int32.TryParse(data.ID, out lobbyUnlockLv);
            DetailContainer.gameObject.SetActive (true);
            if (lobbyBuilding.Level >= lobbyUnlockLv)
            {
                LimiteLabel.gameObject.SetActive(false);
                
                if (ExpBarGroup != null)
                    ExpBarGroup.gameObject.SetActive(true);

                Color co = Color.white;
                IconSprite.color = co;
                board.color = co;
                IsEnabled = true;
            }
            else
            {
                LimiteLabel.gameObject.SetActive(true);
                
                if (ExpBarGroup != null)
                    ExpBarGroup.gameObject.SetActive(false);
                
                // The lock message is given the lobby's name and the building ID, which is the
                // required lobby level.
                UILocalize.Set(LimiteLabel, "guild_build_openby", lobbyBuilding.Name, data.ID);
                // Locked cells tint icon and board to half brightness; unlocked ones restore
                // white.
                Color co = new Color (0.5f,0.5f,0.5f);
                IconSprite.color = co;
                board.color = co;
                IsEnabled = false;
            }
        }
        else
        {
            // The lobby is never locked, and its DetailContainer and LimiteLabel are left as the
            // prefab set them.
            IsEnabled = true;
        }
    }

    /// <summary>
    /// Draws for a given experience total and level, which may differ from the stored ones during a
    /// preview. Example: if GetGuildBuildingBaseExp returns 400 for level-1 and 900 for level, then
    /// exp 650 shows 250 / 500 and a gauge of 0.5.
    /// </summary>
    void updateEXPUI(long exp, int level)
    {
        long currentLevelBaseExp = Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, level-1, _guildBuildingItem.MaxLevel);
        _nextLevelBaseExp = Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, level, _guildBuildingItem.MaxLevel) - currentLevelBaseExp;
        GuildBuildingItem lobbyBuilding = ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID];
        
        // A building at its cap, or a non-lobby building already at the lobby's level, cannot
        // grow, so progress shows as zero. The inequality compares references; the lobby's own
        // cell holds the dictionary instance, so it takes the lobby path.
        if (level == _guildBuildingItem.MaxLevel || (_guildBuildingItem != lobbyBuilding && level == lobbyBuilding.Level))
        {
            ExpLabel.text = "0 / " + _nextLevelBaseExp;
        }
        else if (exp > _guildBuildingItem.EXP) 
        {
            // Only an exp above the stored EXP, as AddExpPreview passes, gets the highlight colour
            // tag.
            ExpLabel.text = "[AEFF00FF]" + (exp - currentLevelBaseExp) + "[-] / " + _nextLevelBaseExp;
        }
        else
        {
            ExpLabel.text = (exp - currentLevelBaseExp) + " / " + _nextLevelBaseExp;
        }

        // A level above the stored one is highlighted; Description(level) applies the same rule to
        // its bonus text.
        if (level > _guildBuildingItem.Level)
        {
            LevelLabel.text = "Lv. [AEFF00FF]" + level + "[-]";
        }
        else
        {
            LevelLabel.text = "Lv. " + level;
        }

        
        if (level == _guildBuildingItem.MaxLevel || (_guildBuildingItem != lobbyBuilding && level == lobbyBuilding.Level))
        {
            EXPGuage.fillAmount = 0;
        }
        else
        {
            EXPGuage.fillAmount = (float)((double)(exp - currentLevelBaseExp) / (double)_nextLevelBaseExp);
        }

        DescriptionLabel.text = _guildBuildingItem.Description(level);
    }
    
    
    /// <summary>
    /// Drops any preview and redraws from the stored EXP and Level.
    /// </summary>
    public void ResetCurrentEXP() {
        updateEXPUI(_guildBuildingItem.EXP, _guildBuildingItem.Level);
    }
    
    /// <summary>
    /// Returns the cumulative threshold for the stored Level, not the per-level span kept in
    /// _nextLevelBaseExp.
    /// </summary>
    public long NextLevelBaseExp()
    {
        return Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, _guildBuildingItem.Level, _guildBuildingItem.MaxLevel);
    }
    
    
    /// <summary>
    /// Previews stored EXP plus addedEXP without changing the item. Returns true when the preview
    /// was drawn and false when the building cannot grow. The level drawn stays the stored one,
    /// even if the total passes the next threshold.
    /// </summary>
    public bool AddExpPreview(long addedEXP)
    {
        if (addedEXP > 0)
        {
            int lv                            = _guildBuildingItem.Level;
            // current lv base exp
            long currentLevelBaseExp          = Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, lv, _guildBuildingItem.MaxLevel);
            long totalEXP                     = _guildBuildingItem.EXP + addedEXP;

            lv = Math.Min(lv, _guildBuildingItem.MaxLevel);
            if (lv < _guildBuildingItem.MaxLevel)
            {
                // The lobby is limited only by MaxLevel; every other building must also stay below
                // the lobby's current level.
                if (_guildBuildingItem.ID == "1" || lv < ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID].Level)
                {
                    updateEXPUI(totalEXP, lv);
                    return true;
                }
            }

            if (lv == _guildBuildingItem.MaxLevel)
            {
                // Passing the level-1 threshold as the experience draws zero progress before the
                // max-level alert.
                updateEXPUI(Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, lv-1, _guildBuildingItem.MaxLevel), lv);
                PopupAlert.ShowAlertMessage(Localization.Get("popup_build_max"), renderOrder: 10002);
                return false;
            }
            else if (lv == ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID].Level)
            {
                // Same zero-progress redraw, but here the lobby's level holds the building back
                // rather than its own cap.
                updateEXPUI(Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, lv-1, _guildBuildingItem.MaxLevel), lv);
                PopupAlert.ShowAlertMessage(Localization.Get("popup_build_over"), renderOrder: 10002);
                
                return false;
            }
            
            // Reached when the level is above the lobby's; nothing is redrawn and only the alert
            // shows.
            PopupAlert.ShowAlertMessage(Localization.Get("popup_build_over"), renderOrder: 10002);
            
            return false;
        }
        else
        {
            // Zero or negative additions clear the preview and count as success.
            updateEXPUI(_guildBuildingItem.EXP, _guildBuildingItem.Level);
            return true;
        }
    }

    public void OnCellClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // IS_CLICKED is shared through Utility, so while any delayed click is pending, further
        // clicks only play the sound.
        if(Utility.IS_CLICKED == false)
        {
            Utility.IS_CLICKED = true;
            Invoke("DelayOnCellClicked", 0.2f);
        }
    }
    
    /// <summary>
    /// Invoke finds this method by its name string, so the name must stay exactly as written.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void DelayOnCellClicked()
    {
        if (OnClicked != null)
            OnClicked(this);
        // The flag is cleared only after the handler returns, which keeps new clicks out while the
        // handler runs.
        Utility.IS_CLICKED = false;
    }
}
