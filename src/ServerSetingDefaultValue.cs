using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet;

/// <summary>
/// Value tables used before and beside the server settings. APIRequester replaces most of them
/// when the pet, god and item settings arrive; the fixed ones give the defaults a pet falls back
/// to (property 1, the default experience curve).
/// </summary>
public static class ServerSetingDefaultValue
{
	// Property id (the BlockType colour number) to the property.
	public static Dictionary<int, CharacterProperty> CharacterPropertyMapping = new Dictionary<int, CharacterProperty>
	{
		{ (int)BlockType.COLOR_RED, new CharacterProperty((int)BlockType.COLOR_RED, BlockType.COLOR_RED.ToString()) },
		{ (int)BlockType.COLOR_BLUE, new CharacterProperty((int)BlockType.COLOR_BLUE, BlockType.COLOR_BLUE.ToString()) },
		{ (int)BlockType.COLOR_GREEN, new CharacterProperty((int)BlockType.COLOR_GREEN, BlockType.COLOR_GREEN.ToString()) },
		{ (int)BlockType.COLOR_YELLOW, new CharacterProperty((int)BlockType.COLOR_YELLOW, BlockType.COLOR_YELLOW.ToString()) },
		{ (int)BlockType.COLOR_DARK, new CharacterProperty((int)BlockType.COLOR_DARK, BlockType.COLOR_DARK.ToString()) },
	};

	// Clan id to clan, filled by PetClan.Get as clans are asked for.
	public static Dictionary<int, PetClan> PetClanMapping = new Dictionary<int, PetClan>();

	public static PetExpType PetDefaultExpType = new PetExpType(1, "default", 0);

	// Quality id to its ability addition and active skill level.
	public static Dictionary<int, PetQualityData> PetQualityDataMapping = new Dictionary<int, PetQualityData>();

	// By quality id: { gold required, level required } to advance from it.
	public static List<int[]> QualityRequirement = new List<int[]>();

	// Rarity to the extra ability values added per quality.
	public static Dictionary<Rarity, int[]> PetQualityExtraValueMapping = new Dictionary<Rarity, int[]>();

	// Clan id to the share of the extra value going to hp, atk and rhp.
	public static Dictionary<int, Vector3> PetQualityExtraValueProportionMapping = new Dictionary<int, Vector3>();

	public static Dictionary<int, GodStarData> GodStarDataMapping = new Dictionary<int, GodStarData>();

	// God level to the skill levels it opens.
	public static Dictionary<int, GodSkillActiveData> GodSkillActiveDataMapping = new Dictionary<int, GodSkillActiveData>();

	// Minimum god level to the aura effect (a fraction).
	public static Dictionary<int, float> GodAbilityMapping = new Dictionary<int, float>();

	// Currency type id to its name.
	public static Dictionary<int, string> CurrencyTypeMapping = new Dictionary<int, string>();
}
