/*
 * Decides whether a pet passes one filter rule. The constructor fixes a mode and an optional
 * value, and checkFilter returns false to exclude the pet. GodListFilter combines several of these
 * rules.
 */
using System;

public class GodFilterAction {

	public enum FilterMode{
		MaxLevel, nonMaxLevel , AssignedPet, TeamUp, PetLocked, PropertyLock, RarityLock, ClanLock,
		God_main , God_R1 , God_R2
	}

	protected GodFilterAction.FilterMode mode;
	protected object filterValue;

	public GodFilterAction(GodFilterAction.FilterMode mode,object filterValue = null){
		this.mode = mode;
		this.filterValue = filterValue;

		// AssignedPet compares against a serial id string. Any other value is dropped to null,
		// which makes that mode pass every pet.
		if(mode == GodFilterAction.FilterMode.AssignedPet && !(filterValue is string) ){
			this.filterValue = null;
			Utility.Trace("Input is not a string in AssignedPet mode");
		}
	}

	// return true : pass the filter
	public virtual bool checkFilter(GameEngine_Pet.PetSerializedData_v2 petdata, PlayerBattleTeam currentTeamData = null){
		// Modes without a case here fall through and pass. MaxLevel excludes pets already at
		// maxLv, while nonMaxLevel excludes pets below it.
		switch(mode){
		case GodFilterAction.FilterMode.MaxLevel:
			if (petdata.maxLv == petdata.currentLv) return false;
			break;
		case GodFilterAction.FilterMode.nonMaxLevel:
			if (petdata.currentLv < petdata.maxLv) return false;
			break;
		case GodFilterAction.FilterMode.AssignedPet:
			string serialId = filterValue as string;
			
			if(serialId != null && serialId.Equals(petdata.SerialId)) return false;
			break;
		case GodFilterAction.FilterMode.TeamUp:
			if (currentTeamData != null && petdata.TeamData.Equals(currentTeamData)) return false;
			break;
		}
		return true;
	}

	public override string ToString ()
	{
		return string.Format ("[CharacterFilterAction] mode:" + mode.ToString() + ", Filter Value:" + (filterValue != null ? filterValue.ToString() : "Null"));
	}
}
