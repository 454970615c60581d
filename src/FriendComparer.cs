/*
 * Orders friend rows for list sorting by applying a list of sort keys in turn, where the first key
 * that tells two rows apart decides their order. Pet-based keys compare each row's leader pet
 * through PetComparer. Player-based keys use the static helpers below, which read the row's
 * teammate data. The constructor fixes the key list, and Compare walks it on every call.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GameEngine_Pet;

public class FriendComparer : System.Collections.Generic.IComparer<FriendSelectionBase>
{
	/// <summary>
	/// Sort keys in priority order, never null and never empty after construction.
	/// </summary>
	private List<SummonedPetFilterPopup.SortingEnum> sorts;
    public FriendComparer( List<SummonedPetFilterPopup.SortingEnum> sortList )
    {
        // A null list becomes an empty one, and an empty list gets Property as its only key. So
        // Compare always has at least one key to try.
        sorts = sortList ?? new List<SummonedPetFilterPopup.SortingEnum>();
        if (sorts.Count <= 0) sorts.Add(SummonedPetFilterPopup.SortingEnum.Property);
    }
    /// <summary>
    /// Tries each key in order and returns as soon as one gives a non-zero result. For example,
    /// with keys [Level, HP], two rows whose pets are both level 30 give 0 for Level, so their HP
    /// comparison decides. If every key ties, the result is 0.
    /// </summary>
    public int Compare( FriendSelectionBase x, FriendSelectionBase y) 
    {
        int num = 0;
        foreach (var sort in sorts)
        {
			// Both leader pets are read for every key, including the player-based keys that don't
			// use them.
			var DataX = x.teamateData.LeaderPetData;
			var DataY = y.teamateData.LeaderPetData;
            switch (sort)
            {
                case SummonedPetFilterPopup.SortingEnum.CreateTime:
					num = PetComparer.CompareCreateTime( DataX, DataY );
					break;

                case SummonedPetFilterPopup.SortingEnum.Property:
					num = PetComparer.CompareProperty( DataX, DataY );
					break;

                case SummonedPetFilterPopup.SortingEnum.Level:
					num = PetComparer.CompareLevel( DataX, DataY );
					break;

                case SummonedPetFilterPopup.SortingEnum.HP:
                    num = PetComparer.CompareHP(DataX, DataY, false);
					break;

				case SummonedPetFilterPopup.SortingEnum.ATK:
                    num = PetComparer.CompareATK(DataX, DataY, false);
					break;

				case SummonedPetFilterPopup.SortingEnum.RHP:
                    num = PetComparer.CompareRHP(DataX, DataY, false);
                    break;

                case SummonedPetFilterPopup.SortingEnum.Star:
                    num = PetComparer.CompareStar(DataX, DataY);
					break;

                case SummonedPetFilterPopup.SortingEnum.Quality:
                    num = PetComparer.CompareQuality(DataX, DataY);
					break;

                case SummonedPetFilterPopup.SortingEnum.CharacterRanking:
					num = PetComparer.CompareRare( DataX, DataY );
					break;

                case SummonedPetFilterPopup.SortingEnum.JoinDate:
                    num = ComparecreateTime(x, y);
                    break;

				// Any enum value not matched by a case below falls back to last-login order.
				default:
					num = CompareLoginTime(x,y);
					break;
				
				case SummonedPetFilterPopup.SortingEnum.Distribution:
					num = CompareDistribution(x, y);
					break;

                case SummonedPetFilterPopup.SortingEnum.PVPRank:
                    num = ComparePVPRank(x, y);
                    break;

                case SummonedPetFilterPopup.SortingEnum.Rank:
                    num = CompareRank(x, y);
                    break;

                case SummonedPetFilterPopup.SortingEnum.BossRaid:
                    num = CompareBossRaid(x, y);
                    break;

                case SummonedPetFilterPopup.SortingEnum.PetID:
					num = PetComparer.CompareID(DataX, DataY);
					break;

                case SummonedPetFilterPopup.SortingEnum.BuildPoint:
                    num = CompareBuildPoint(x,y);
                    break;
            }
            if (num != 0)
            {
                break;
            }
        }
        return num;
    }
	
	/// <summary>
	/// Higher player level sorts first, because the result is negated.
	/// </summary>
	public static int CompareRank(FriendSelectionBase x, FriendSelectionBase y)
    {
		return x.teamateData.Level.CompareTo(y.teamateData.Level) * -1;
    }

    /// <summary>
    /// Ascending, so the earliest-created teammate comes first.
    /// </summary>
    public static int ComparecreateTime(FriendSelectionBase x, FriendSelectionBase y)
    {
        return x.teamateData.createTime.CompareTo(y.teamateData.createTime);
    }

    public static int CompareLoginTime(FriendSelectionBase x, FriendSelectionBase y)
    {
        return x.teamateData.LastLoginTime.CompareTo(y.teamateData.LastLoginTime) * -1; //DESC;
    }

    /// <summary>
    /// A row without PvP info sorts before a row with it, and two such rows tie. Otherwise the
    /// ranking number sorts ascending, so ranking 1 comes before ranking 5.
    /// </summary>
    public static int ComparePVPRank(FriendSelectionBase x, FriendSelectionBase y)
    {
        PvPData infoX = x.teamateData.PvPInfo;
        PvPData infoY = y.teamateData.PvPInfo;
        bool nullX = infoX == null;
        bool nullY = infoY == null;
        if (nullX && nullY) return 0;
        if (nullX) return -1;
        if (nullY) return 1;
        return infoX.PVPRanking.CompareTo(infoY.PVPRanking);
	}
	
	/// <summary>
	/// Largest donation amount first, because the result is negated.
	/// </summary>
	public static int CompareDistribution(FriendSelectionBase x, FriendSelectionBase y)
    {
		return x.teamateData.DataGuildMember.DonateAmount.CompareTo(y.teamateData.DataGuildMember.DonateAmount) * -1;
	}

    /// <summary>
    /// Largest build amount first, because the result is negated.
    /// </summary>
    public static int CompareBuildPoint(FriendSelectionBase x, FriendSelectionBase y)
    {
        return x.teamateData.DataGuildMember.BuildAmount.CompareTo(y.teamateData.DataGuildMember.BuildAmount) * -1;
    }

    /// <summary>
    /// Largest co-op contribution first, because the result is negated.
    /// </summary>
    public static int CompareBossRaid(FriendSelectionBase x, FriendSelectionBase y)
    {
        return x.teamateData.CoopContribution.CompareTo(y.teamateData.CoopContribution) * -1;
    }
}
