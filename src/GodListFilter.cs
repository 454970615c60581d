/*
 * Combines GodFilterAction rules with AND. A pet passes only when every added action passes, and
 * an empty filter passes every pet.
 */
using System.Collections.Generic;
using UnityEngine;

public class GodListFilter{

	protected List<GodFilterAction> filterActionList;
	public GodListFilter(){
		filterActionList = new List<GodFilterAction> ();
	}

	// return false : fail the filter
	public virtual bool checkFilteringByPetData(GameEngine_Pet.PetSerializedData_v2 petData, PlayerBattleTeam teamData = null){
		// Stops at the first action that rejects the pet, checking actions in the order they were
		// added.
		foreach (GodFilterAction filter in filterActionList) {
			if(!filter.checkFilter(petData, teamData)){
				return false;
			}
		}

		return true;
	}

	public void addFilterAction(GodFilterAction action){
		filterActionList.Add (action);
	}

	public override string ToString ()
	{
		return string.Format ("[GodListFilter]: ");
	}
}
