/*
 * Provides extension methods for pet restrictions. They map a block colour to a localized target
 * description and parse a two-level JSON object into PetRestriction entries. They also test
 * whether a restriction targets a pet by its first property or first clan, and decide whether any
 * disabling restriction bars the pet.
 */
using System;
using System.Collections.Generic;

using GameEngine_Pet;

using SimpleJSON;

namespace GameEngine_Battle
{
	public static class PetRestrictionHelper
	{
		public static string getDescription(this BlockType propertyType)
		{
			switch (propertyType)
			{
				case BlockType.COLOR_RED:  return Localization.Get("pet_target_fire");
				case BlockType.COLOR_BLUE:   return Localization.Get("pet_target_water");
				case BlockType.COLOR_GREEN:     return Localization.Get("pet_target_wind");
				case BlockType.COLOR_YELLOW:    return Localization.Get("pet_target_storm");
				case BlockType.COLOR_DARK:   return Localization.Get("pet_target_dark");
				// Colours outside the five listed, and non-colour block types, return an empty
				// string.
				default:    return string.Empty;
			}
		}

		public static List<PetRestriction> toPetRestrictions(this JSONNode json)
		{
			List<PetRestriction> results = new List<PetRestriction>();
			try
			{
				// The outer key, inner key and inner value are each parsed as int and passed to
				// PetRestriction in that order; {"1":{"2":"3"}} gives PetRestriction(1, 2, 3).
				foreach (KeyValuePair<string, JSONNode> iter in json.JSONDict)
				{
					foreach (KeyValuePair<string, JSONNode> iter2 in iter.Value.JSONDict)
					{
						PetRestriction c = new PetRestriction(int.Parse(iter.Key), int.Parse(iter2.Key), int.Parse(iter2.Value));
						results.Add(c);
					}
				}
				return results;
			}
			catch (Exception)
			{
				return results;
			}
		}

		public static bool isAffectPet(this PetRestriction restriction, PetSerializedData_v2 pet)
		{
			switch (restriction.getRestrictionType())
			{
				case PetRestrictionType.ColorStatModify:
				case PetRestrictionType.ColorCDMOdify:
				// Only the pet's first property or first clan is compared, so the pet needs at
				// least one entry in that list.
				case PetRestrictionType.ColorDisable:           return pet.PropertyList[0].ID == restriction.value;

				case PetRestrictionType.ClanStatModify:
				case PetRestrictionType.ClanCDModify:
				case PetRestrictionType.ClanDisable:          return pet.ClanList[0].ID == restriction.value;

				default:                                                return false;
			}
		}

		public static PetRestrictionType getRestrictionType(this PetRestriction restriction)
		{
			return restriction.type;
		}
		
		public static bool isValidToUse(this List<PetRestriction> restrictions, PetSerializedData_v2 pet)
		{
			// Only the two Disable types can reject a pet; stat and cooldown modifiers never do.
			// An empty list returns true.
			foreach (PetRestriction restriction in restrictions)
			{
				if (restriction.getRestrictionType() == PetRestrictionType.ClanDisable
					|| restriction.getRestrictionType() == PetRestrictionType.ColorDisable)
				{
					if (restriction.isAffectPet(pet))
					{
						return false;
					}	
				}
			}
			return true;
		}
	}
}
