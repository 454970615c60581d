using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameEngine_Pet;

/// <summary>
/// Glyph rules worked out from the glyph settings: effects and their values, the stats a glyph
/// gives, what upgrades cost, what decomposing gives, and which glyphs a pet carries.
/// </summary>
public static class GlyphHelper
{
	/// <summary>
	/// The default value (no id) stands for no glyph.
	/// </summary>
	public static bool IsNull(UserGlyph glyph)
	{
		return string.IsNullOrEmpty(glyph.id);
	}

	/// <summary>
	/// A glyph stays new until its page clears its "NewGlyphList.{id}" key.
	/// </summary>
	public static bool isNew(UserGlyph glyph)
	{
		return PlayerPrefs.HasKey("NewGlyphList." + glyph.id);
	}

	/// <summary>
	/// The name of the glyph settings with this shape and grade (empty when there is none).
	/// </summary>
	public static string GetGlyphNameByShape(GlyphShape shape, GlyphGrade grade)
	{
		foreach (GlyphInfo info in InfoManagerOf<GlyphInfo>.instance.InfoMap.Values)
		{
			if (info.shape == shape && info.glyphGrade == grade)
				return info.name;
		}
		return string.Empty;
	}

	/// <summary>
	/// The effects the glyph's stars have unlocked, in unlock order.
	/// </summary>
	public static IEnumerable<GlyphEffect> ListOfEffect(UserGlyph glyph)
	{
		GlyphInfo info = glyph.info;
		if (info.starEffects == null)
			yield break;
		foreach (KeyValuePair<string, int> effect in info.starEffects)
		{
			if (effect.Value <= glyph.star && InfoManagerOf<GlyphEffect>.instance.InfoMap.ContainsKey(effect.Key))
				yield return InfoManagerOf<GlyphEffect>.instance.Get(effect.Key);
		}
	}

	public static List<float> ListOfEffectCurrentValue(UserGlyph glyph)
	{
		return ListOfEffect(glyph).Select(x => EffectValue(glyph, x)).ToList();
	}

	/// <summary>
	/// The descriptions of the unlocked effects, each filled with the effect's value.
	/// </summary>
	public static List<string> ListOfEffectDesc(UserGlyph glyph)
	{
		return ListOfEffect(glyph).Select(x => Localization.Format(x.description, EffectValue(glyph, x))).ToList();
	}

	/// <summary>
	/// A stat effect adds its level stat-up per level and ten per star above the first on top of
	/// its base value; other effects give their base value.
	/// </summary>
	public static float EffectValue(UserGlyph glyph, GlyphEffect effect)
	{
		if (!effect.IsStat)
			return effect.baseValue;
		GlyphInfo info = glyph.info;
		int statsUp = InfoManagerOf<GlyphLevelStatSetting>.instance.Get(GlyphLevelStatSetting.GenKey(info.glyphGrade, glyph.star, info.pvp, effect.effectType)).statsUp;
		return glyph.level * statsUp + statsUp * (glyph.star - 1) * 10 + effect.baseValue;
	}

	/// <summary>
	/// The stats the glyph gives: its main effects and the unlocked stat effects.
	/// </summary>
	public static global::BattleAbility BattleAbility(this UserGlyph glyph)
	{
		global::BattleAbility ability = new global::BattleAbility();
		GlyphInfo info = glyph.info;
		List<GlyphEffect> effects = new List<GlyphEffect>();
		if (info.mainEffects != null)
		{
			foreach (string effectId in info.mainEffects)
			{
				if (InfoManagerOf<GlyphEffect>.instance.InfoMap.ContainsKey(effectId))
					effects.Add(InfoManagerOf<GlyphEffect>.instance.Get(effectId));
			}
		}
		effects.AddRange(ListOfEffect(glyph));
		foreach (GlyphEffect effect in effects)
		{
			float value = EffectValue(glyph, effect);
			switch (effect.effectType)
			{
				case GlyphEffectType.IncreaseAtk:
					ability.atk += value;
					break;
				case GlyphEffectType.IncHp:
					ability.hp += value;
					ability.hpMax += value;
					break;
				case GlyphEffectType.IncRHP:
					ability.rhp += value;
					break;
				case GlyphEffectType.IncSpeed:
					ability.speed += value;
					break;
				case GlyphEffectType.CriticalRate:
					ability.critRate += value;
					break;
				case GlyphEffectType.CriticalPercent:
					ability.critDamage += value;
					break;
				case GlyphEffectType.BlockPercent:
					ability.blockPercent += value;
					break;
				case GlyphEffectType.BlockRate:
					ability.blockRate += value;
					break;
				case GlyphEffectType.AdditionalAttack:
					ability.additionalDamage += value;
					break;
			}
		}
		return ability;
	}

	/// <summary>
	/// The player's glyphs equipped on the pet for PVP or PVE, in slot order; includeSpecial false
	/// leaves out the pet's own Special glyph.
	/// </summary>
	public static List<UserGlyph> GetEquipedGlyph(PetSerializedData_v2 pet, bool isPVP = true, bool includeSpecial = true)
	{
		List<UserGlyph> list = new List<UserGlyph>();
		if (pet == null || string.IsNullOrEmpty(pet.SerialId))
			return list;
		foreach (UserGlyph glyph in InfoManagerOf<UserGlyph>.instance.InfoMap.Values)
		{
			if (glyph.is_equiped && glyph.equipedPetId == pet.SerialId && glyph.info.pvp == isPVP
				&& (includeSpecial || glyph.info.shape != GlyphShape.Special))
			{
				list.Add(glyph);
			}
		}
		list.Sort((x, y) => x.slotIndex.CompareTo(y.slotIndex));
		return list;
	}

	/// <summary>
	/// The sum of the stats of every glyph equipped on the pet.
	/// </summary>
	public static global::BattleAbility PetGlyphBattleAbility(PetSerializedData_v2 pet, bool isPVP = true)
	{
		global::BattleAbility ability = new global::BattleAbility();
		foreach (UserGlyph glyph in GetEquipedGlyph(pet, isPVP))
		{
			ability = ability + glyph.BattleAbility();
		}
		return ability;
	}

	/// <summary>
	/// The shapes of the pet's PVE or PVP glyph slots (none when it has no glyph settings).
	/// </summary>
	public static GlyphShape[] GetPetEquipableGlyphs(PetConfigData config, bool isPVP = false)
	{
		if (config == null || !InfoManagerOf<PetGlyphSetting>.instance.InfoMap.ContainsKey(config.pet_id))
			return new GlyphShape[0];
		PetGlyphSetting setting = InfoManagerOf<PetGlyphSetting>.instance.Get(config.pet_id);
		GlyphShape[] slots = isPVP ? setting.pvp_slots : setting.pve_slots;
		return slots ?? new GlyphShape[0];
	}

	public static GlyphUpgradeCost[] LevelUpCost(UserGlyph glyph)
	{
		GlyphLevelUpCostSetting setting = InfoManagerOf<GlyphLevelUpCostSetting>.instance.Get(GlyphLevelUpCostSetting.GenKey(glyph.info.glyphGrade, glyph.star, glyph.level));
		return setting.costs ?? new GlyphUpgradeCost[0];
	}

	public static GlyphCost[] LevelUpGlyphCost(UserGlyph glyph)
	{
		GlyphLevelUpCostSetting setting = InfoManagerOf<GlyphLevelUpCostSetting>.instance.Get(GlyphLevelUpCostSetting.GenKey(glyph.info.glyphGrade, glyph.star, glyph.level));
		return setting.glyphCosts ?? new GlyphCost[0];
	}

	public static GlyphUpgradeCost[] StarUPCost(UserGlyph glyph)
	{
		GlyphStarUpSetting setting = InfoManagerOf<GlyphStarUpSetting>.instance.Get(GlyphStarUpSetting.GenKey(glyph.info.glyphGrade, glyph.star));
		return setting.costs ?? new GlyphUpgradeCost[0];
	}

	public static GlyphCost[] StarUPGlyphCost(UserGlyph glyph)
	{
		GlyphStarUpSetting setting = InfoManagerOf<GlyphStarUpSetting>.instance.Get(GlyphStarUpSetting.GenKey(glyph.info.glyphGrade, glyph.star));
		return setting.glyphCosts ?? new GlyphCost[0];
	}

	/// <summary>
	/// What decomposing the glyph gives back (nothing when there is no setting for it).
	/// </summary>
	public static List<RewardData> GetDecomposeReward(UserGlyph glyph)
	{
		GlyphDecomposeSetting setting = InfoManagerOf<GlyphDecomposeSetting>.instance.Get(GlyphDecomposeSetting.GenKey(glyph.info.glyphGrade, glyph.star, glyph.level));
		return setting.rewards ?? new List<RewardData>();
	}
}
