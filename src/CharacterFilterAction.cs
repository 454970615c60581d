/*
 * Pairs a FilterMode with an optional value, and checkFilter applies that filter to one pet at a
 * time. Only four modes are tested there; every other mode lets every pet through.
 */
using System;
using UnityEngine;

public class CharacterFilterAction
{
	public enum FilterMode
	{
		MaxLevel,
		nonMaxLevel,
		AssignedPet,
		TeamUp,
		PetLocked,
		PropertyLock,
		RarityLock,
		ClanLock,
		God_main,
		God_R1,
		God_R2
	}

    protected FilterMode mode;
    protected object filterValue;

	public CharacterFilterAction(FilterMode mode, object filterValue = null) {
        this.mode = mode;
        this.filterValue = filterValue;

		// AssignedPet needs a string id. Any other value, including null, is replaced by null and
		// traced.
		if (mode == FilterMode.AssignedPet && !(filterValue is string)) {
            this.filterValue = null;
            Utility.Trace("Input is not a string in AssignedPet mode");
        }
    }

	/// <summary>
	/// 若返回值是：trur，表示這隻寵物可以通過併去直行過濾後的動作，反之則表示這隻寵物要被移除
	/// </summary>
	/// <returns><c>true</c>, if filter was checked, <c>false</c> otherwise.</returns>
	/// <param name="petdata">Petdata.</param>
	public virtual bool checkFilter(GameEngine_Pet.PetSerializedData_v2 petdata, PlayerBattleTeam currentTeamData = null)
	{
        switch (mode) {
		// MaxLevel removes pets at their max level, and nonMaxLevel removes pets below it.
		// Example: currentLv 30 with maxLv 50 passes MaxLevel and fails nonMaxLevel.
		case FilterMode.MaxLevel:
			if (petdata.maxLv == petdata.currentLv) {
                return false;
            }
            break;
		case FilterMode.nonMaxLevel:
			if (petdata.currentLv < petdata.maxLv) {
                return false;
            }
            break;
		case FilterMode.AssignedPet:
			string petID = filterValue as string;
			// A null filter value here matches no pet.
			if (petID != null && petID.Equals(petdata.SerialId))
			{
				return false;
            }
            break;
		case FilterMode.TeamUp:
			// TeamUp removes pets whose TeamData equals the given team; when no team is passed,
			// every pet passes.
			if (currentTeamData != null && petdata.TeamData.Equals(currentTeamData))
			{
				return false;
            }
            break;
        }

        return true;
    }

	/// <summary>
	/// Produces text such as "[CharacterFilterAction] mode:MaxLevel, Filter Value:Null" for
	/// logging.
	/// </summary>
	public override string ToString() {
		return string.Format("[CharacterFilterAction] mode:" + mode.ToString()
			+ ", Filter Value:" + (filterValue != null ? filterValue.ToString() : "Null"));
    }
}
