using System;
using UnityEngine;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;

/// <summary>
/// Turns game values into what the pages show: coloured label text, names, icons, ranks and
/// level thresholds.
/// </summary>
public static class Converter
{
	/// <summary>The text in NGUI colour markup: "[rrggbb]text[-]".</summary>
	public static string ColorString(string text, string hexColor)
	{
		return "[" + hexColor + "]" + text + "[-]";
	}

	public static Color hexToColor(string hex)
	{
		return Utility.hexToColor(hex);
	}

	/// <summary>
	/// The PvP rank of an ELO score by the PvPData thresholds; a score of zero or less (never
	/// played) is NONE.
	/// </summary>
	public static PvPData.ERank EloScoreToRank(double score)
	{
		if (score <= 0)
			return PvPData.ERank.NONE;
		if (score < PvPData.RANK_SCORE_C)
			return PvPData.ERank.D;
		if (score < PvPData.RANK_SCORE_B)
			return PvPData.ERank.C;
		if (score < PvPData.RANK_SCORE_A)
			return PvPData.ERank.B;
		if (score < PvPData.RANK_SCORE_S)
			return PvPData.ERank.A;
		return PvPData.ERank.S;
	}

	/// <summary>The score that ends a rank (the next rank's threshold); S ends at its own.</summary>
	public static int GetRankMaxPoint(PvPData.ERank rank)
	{
		switch (rank)
		{
			case PvPData.ERank.C:
				return PvPData.RANK_SCORE_B;
			case PvPData.ERank.B:
				return PvPData.RANK_SCORE_A;
			case PvPData.ERank.A:
			case PvPData.ERank.S:
				return PvPData.RANK_SCORE_S;
			default:
				return PvPData.RANK_SCORE_C;
		}
	}

	/// <summary>The shown name of an asset, looked up as the reward icon's title is.</summary>
	public static string GetAssetName(RewardType type, string assetId)
	{
		switch (type)
		{
			case RewardType.Pet:
			case RewardType.PetFragment:
			{
				CharacterBaseInfo_v2 pet = RewardData.FindPetDataByRewardData(new RewardData { RewardType = type, AssetId = assetId });
				if (pet == null)
					return string.Empty;
				return type == RewardType.Pet ? pet.Name : string.Format(Localization.Get(type.ToString() + "_title"), pet.Name);
			}
			case RewardType.GodPet:
			case RewardType.GodFragment:
			{
				GodBaseInfo god = RewardData.FindGodDataByRewardData(new RewardData { RewardType = type, AssetId = assetId });
				if (god == null)
					return string.Empty;
				return type == RewardType.GodPet ? god.Name : string.Format(Localization.Get(type.ToString() + "_title"), god.Name);
			}
			case RewardType.Item:
			{
				ItemData item;
				return assetId != null && ServerSettingManager.Instance.dict_AllItemBaseInfo.TryGetValue(assetId, out item) ? item.ItemName : string.Empty;
			}
			case RewardType.GameCurrency:
			{
				GameCurrencySetting currency;
				return assetId != null && ServerSettingManager.Instance.dict_GameCurrencySetting.TryGetValue(assetId, out currency) ? currency.name : string.Empty;
			}
			case RewardType.Glyph:
			{
				GlyphInfo glyph;
				return assetId != null && InfoManagerOf<GlyphInfo>.instance.InfoMap.TryGetValue(assetId, out glyph) ? glyph.name : string.Empty;
			}
			case RewardType.Wheel_Chip:
				return Localization.Get("wheel_chip_title");
			case RewardType.Wheel_Coin:
				return Localization.Get("wheel_coin_title");
			case RewardType.Gold:
				return Localization.Get("Gold");
			case RewardType.WhatSex_Energy:
				return Localization.Get("WhatSex_EnergyItem_title");
			default:
				return Localization.Get(type.ToString() + "_title");
		}
	}

	/// <summary>The symbol put before real-money prices.</summary>
	public static string GetCurrency()
	{
		return Localization.Get("currency");
	}

	/// <summary>
	/// The icon of an event's point currency, kept in the documents folder per event stage id; an
	/// empty id, or an event without its own icon, gives the common event point icon.
	/// </summary>
	public static Sprite GetEventPointIcon(string stageId)
	{
		Sprite sprite = null;
		if (!string.IsNullOrEmpty(stageId))
		{
			sprite = AssetsManager.CreateSpriteFromDocumentPath("/event/event_point_" + stageId + ".png", true);
		}
		if (sprite == null)
		{
			sprite = AssetsManager.CreateSpriteFromDocumentPath("/event/event_point.png", true);
		}
		return sprite;
	}

	/// <summary>The sender name of a game system (mail from the system, the guild...).</summary>
	public static string GetGameSystemNameString(GameSystem system)
	{
		return Localization.Get("GameSystem_" + system.ToString());
	}

	/// <summary>
	/// Total experience a guild building needs to leave the given level: each level takes one
	/// step more than the one before, and leaving the last level below maxLevel takes maxExp.
	/// </summary>
	public static long GetGuildBuildingBaseExp(long maxExp, int level, int maxLevel)
	{
		long levels = Math.Max(1, maxLevel - 1);
		long lv = Math.Max(0, Math.Min(level, levels));
		return maxExp * lv * (lv + 1) / (levels * (levels + 1));
	}

	/// <summary>Tickets a guild building needs to upgrade from the given level, rising evenly to maxTicket.</summary>
	public static int GetGuildBuildingBaseTickect(int maxTicket, int level, int maxLevel)
	{
		int levels = Math.Max(1, maxLevel - 1);
		int lv = Math.Max(0, Math.Min(level, levels));
		return (int)Math.Ceiling((double)maxTicket * lv / levels);
	}

	public static string GetGuildRankName(GuildMemberData.GuildPos position)
	{
		return Localization.Get("GuildPos_" + position.ToString());
	}

	/// <summary>The rarity's name as sprite names use it (N, R, SR, SSR, SSR_Plus, Event).</summary>
	public static string GetRarityName(Rarity rarity)
	{
		return rarity.ToString();
	}

	public static string GetSkillTypeName(Skill.SkillType type)
	{
		return Localization.Get(type == Skill.SkillType.Active ? "activeSkill" : "passiveSkill");
	}

	/// <summary>Whole days in a number of seconds.</summary>
	public static int SecondsToDay(long seconds)
	{
		return (int)(seconds / 86400);
	}

	public static DateTime UnixtimeToDate(long unix, bool addTimezone)
	{
		return Utility.UnixtimeToDateTime(unix, addTimezone);
	}

	/// <summary>
	/// The key type a clock tower stage asks for: the stage's key_type number.
	/// </summary>
	public static ClockTowerKeyType ClockTowerKeyIDToKeyType(string keyId)
	{
		int id;
		int.TryParse(keyId, out id);
		return (ClockTowerKeyType)id;
	}

	// Gradient (top, bottom) of a pet quality's name, by quality id; ids past the table take the
	// last entry.
	private static readonly string[][] QualityColors =
	{
		new string[] { "FFFFFF", "C4C4C4" },
		new string[] { "B7FF00", "008300" },
		new string[] { "7FD7FF", "1E6FD9" },
		new string[] { "E8A6FF", "8E2BC4" },
		new string[] { "FAE671", "F3A020" },
		new string[] { "FF8C6B", "FF2B00" },
	};

	public static Color[] getQualityStringColor(int qualityId)
	{
		string[] pair = QualityColors[Mathf.Clamp(qualityId, 0, QualityColors.Length - 1)];
		return new Color[] { hexToColor(pair[0]), hexToColor(pair[1]) };
	}
}
