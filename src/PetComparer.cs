/*
 * Orders characters for the pet list by the sort keys chosen in SummonedPetFilterPopup. Compare
 * tries each key in list order and maps it to one static comparison; keys the switch does not name
 * fall back to pet_id. Level, star, quality, HP, attack and recovery read PetData through
 * Descending, so higher values come first. Create time and property id run lowest first, while
 * rarity and soul run highest first. The static comparisons are public and can also be called on
 * their own.
 */
using System.Collections.Generic;
using GameEngine_Pet;

/// <summary>
/// Sorts characters by a chain of keys: the first key that gives a non-zero result decides the
/// order. Characters without pet data (not summoned) come last on the pet's own values.
/// </summary>
public class PetComparer : IComparer<CharacterBaseInfo_v2>
{
	private List<SummonedPetFilterPopup.SortingEnum> sorts;

	public PetComparer(List<SummonedPetFilterPopup.SortingEnum> sortList)
	{
		// The given list is kept by reference, so adding the default Property key when it is empty
		// also adds it to the caller's list.
		sorts = sortList ?? new List<SummonedPetFilterPopup.SortingEnum>();
		if (sorts.Count <= 0) sorts.Add(SummonedPetFilterPopup.SortingEnum.Property);
	}

	public int Compare(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		int result = 0;
		foreach (var sort in sorts)
		{
			switch (sort)
			{
				case SummonedPetFilterPopup.SortingEnum.CreateTime: result = CompareCreateTime(x, y); break;
				case SummonedPetFilterPopup.SortingEnum.Property: result = CompareProperty(x, y); break;
				case SummonedPetFilterPopup.SortingEnum.Level: result = CompareLevel(x, y); break;
				case SummonedPetFilterPopup.SortingEnum.HP: result = CompareHP(x, y, false); break;
				case SummonedPetFilterPopup.SortingEnum.ATK: result = CompareATK(x, y, false); break;
				case SummonedPetFilterPopup.SortingEnum.RHP: result = CompareRHP(x, y, false); break;
				case SummonedPetFilterPopup.SortingEnum.Star: result = CompareStar(x, y); break;
				case SummonedPetFilterPopup.SortingEnum.Quality: result = CompareQuality(x, y); break;
				case SummonedPetFilterPopup.SortingEnum.CharacterRanking: result = CompareRare(x, y); break;
				case SummonedPetFilterPopup.SortingEnum.Soul: result = y.starSoul.CompareTo(x.starSoul); break;
				// Any key without its own case compares pet_id in ordinal string order.
				default: result = CompareID(x, y); break;
			}
			// A tie on this key moves on to the next one.
			if (result != 0)
				break;
		}
		// Zero when every key ties; no further key breaks the tie.
		return result;
	}

	// Highest first; a character without pet data counts as lowest.
	static int Descending(PetSerializedData_v2 x, PetSerializedData_v2 y, System.Func<PetSerializedData_v2, int> value)
	{
		// A missing PetData becomes int.MinValue, so it ties with another missing one and sorts
		// after any real value. Example: levels 10 and 30 give 30.CompareTo(10) = 1, so y comes
		// before x.
		int vx = x == null ? int.MinValue : value(x);
		int vy = y == null ? int.MinValue : value(y);
		return vy.CompareTo(vx);
	}

	static int Order(PetSerializedData_v2 x, PetSerializedData_v2 y, System.Func<PetSerializedData_v2, int> value, bool ascending)
	{
		int result = Descending(x, y, value);
		// Ascending flips the whole result, so it also moves characters without pet data to the
		// front.
		return ascending ? -result : result;
	}

	/// <summary>Oldest first.</summary>
	public static int CompareCreateTime(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		return x.create_time.CompareTo(y.create_time);
	}

	/// <summary>By the first property's id, lowest first.</summary>
	public static int CompareProperty(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		// A character with no properties counts as int.MaxValue and goes last.
		int px = x.PropertyList.Count > 0 ? x.PropertyList[0].ID : int.MaxValue;
		int py = y.PropertyList.Count > 0 ? y.PropertyList[0].ID : int.MaxValue;
		return px.CompareTo(py);
	}

	public static int CompareLevel(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		return Descending(x.PetData, y.PetData, p => p.currentLv);
	}

	public static int CompareHP(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y, bool ascending)
	{
		return Order(x.PetData, y.PetData, p => p.FullHP, ascending);
	}

	public static int CompareATK(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y, bool ascending)
	{
		return Order(x.PetData, y.PetData, p => p.Attack, ascending);
	}

	public static int CompareRHP(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y, bool ascending)
	{
		return Order(x.PetData, y.PetData, p => p.RecoveryHP, ascending);
	}

	public static int CompareStar(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		return Descending(x.PetData, y.PetData, p => p.starId);
	}

	public static int CompareQuality(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		return Descending(x.PetData, y.PetData, p => p.qualityId);
	}

	/// <summary>Rarest first.</summary>
	public static int CompareRare(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		return ((int)y.rarity).CompareTo((int)x.rarity);
	}

	public static int CompareID(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
	{
		return string.CompareOrdinal(x.pet_id, y.pet_id);
	}
}
