/// <summary>
/// Keys of the values the game keeps on the device: the server settings and their versions
/// (Config.CurrentSetting), and the account and guide flags of the user data (Config.CurrentUserData;
/// the account keys are those of the server's login answer, which is saved as the user data).
/// </summary>
public static class ConfigKey
{
	/// <summary>
	/// Each constant's text is the exact key a value is saved under. Changing a string leaves
	/// values already saved under the old text unread.
	/// </summary>
	public const string kAccountType = "account_type";
	/// <summary>
	/// The asset version key is stored beside the settings keys, with no data key of its own.
	/// </summary>
	public const string kAssetVersion = "asset_version";
	public const string kBossRaidGuide = "boss_raid_guide";
	public const string kChangeChapterGuide = "change_chapter_guide";
	/// <summary>
	/// The companion setting has only a version key in this class, with no matching data key.
	/// </summary>
	public const string kCompanionSettingVersion = "companion_setting_version";
	public const string kCoopRewardGuide = "coop_reward_guide";
	public const string kEditedGuide = "edited_guide";
	/// <summary>
	/// Most settings come in pairs: the data key, and the same text with "_version" added for its
	/// version.
	/// </summary>
	public const string kGachaSetting = "gacha_setting";
	public const string kGachaSettingVersion = "gacha_setting_version";
	public const string kGlyphSetting = "glyph_setting";
	public const string kGlyphSettingVersion = "glyph_setting_version";
	public const string kGodPetSkillPlayGuide = "god_pet_skill_play_guide";
	public const string kGuildIntroduceGuide = "guild_introduce_guide";
	public const string kItemSetting = "item_setting";
	public const string kItemSettingVersion = "item_setting_version";
	/// <summary>
	/// The language choice lives here, apart from the ConfigData default language.
	/// </summary>
	public const string kLanguage = "language";
	public const string kLevelUpedGuide = "level_uped_guide";
	/// <summary>
	/// CoreGameSystem reads kLocalSettingSFX from Config.CurrentSetting as a float, and uses it as
	/// the volume of the block destroy effect's sound.
	/// </summary>
	public const string kLocalSettingBGM = "local_setting_bgm";
	public const string kLocalSettingFPS = "local_setting_fps";
	public const string kLocalSettingSFX = "local_setting_sfx";
	public const string kLocalSettingVoice = "local_setting_voice";
	public const string kMainGodPetTeamUpGuide = "main_god_pet_team_up_guide";
	public const string kMaterialStagesGuide = "material_stages_guide";
	public const string kNormalCoopGuide = "normal_coop_guide";
	public const string kNotificationSetting = "notification_setting";
	public const string kPVPGuide = "pvp_guide";
	/// <summary>
	/// Password and username name two of the account fields of the saved login answer.
	/// </summary>
	public const string kPassword = "password";
	public const string kPetEventSetting = "pet_event_setting";
	public const string kPetEventSettingVersion = "pet_event_setting_version";
	public const string kPetGodSetting = "pet_god_setting";
	public const string kPetGodSettingVersion = "pet_god_setting_version";
	public const string kPetGodSkillUpGuide = "pet_god_skill_up_guide";
	public const string kPetSetting = "pet_setting";
	public const string kPetSettingVersion = "pet_setting_version";
	public const string kResonanceSkillPlayGuide = "resonance_skill_play_guide";
	public const string kRewardSetting = "reward_setting";
	public const string kRewardSettingVersion = "reward_setting_version";
	public const string kSecondaryGodPetTeamUpGuide = "secondary_god_pet_team_up_guide";
	/// <summary>
	/// This key is a device flag, not part of the server settings.
	/// </summary>
	public const string kShowTipsLog = "show_tips_log";
	public const string kSkillSetting = "skill_setting";
	public const string kSkillSettingVersion = "skill_setting_version";
	public const string kSysConfig = "sys_config";
	public const string kSysConfigVersion = "sys_config_version";
	/// <summary>
	/// Unlike the guide flags, the tutorial story stage holds a stage rather than a done flag.
	/// </summary>
	public const string kTutorialStoryStage = "tutorial_story_stage";
	public const string kUsername = "username";
}
