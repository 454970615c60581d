/*
 * Fills one row of a death-match display, either as a team slot (team label, battle power, pets,
 * god) or as a replay record (record number, win/lose sprite, pets). Each public SetupBattleDetail
 * overload turns on only its own label and then hands the team to SetupPetIcon, which shows one
 * icon per pet and, when present, the first god.
 */
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;

public class DeathMatchBattleCell : MonoBehaviour
{
	public UILabel replayIndexLabel;
	public UISprite battleResultSprite;
	
	public UILabel teamIndexLabel;
	public TeamPropertyIcon teamBattlePower;
	public PetIconController_v2[] teamPetArray;
	public GodIcon teamGod;
	
	public void SetupBattleDetail(int index, int battlePower, PlayerBattleTeam teamdata)
	{
		teamIndexLabel.gameObject.SetActive(true);
		// The index is zero-based, so index 0 looks up the key "DeathMatch_Team1".
		teamIndexLabel.text = Localization.Get("DeathMatch_Team" + (index + 1));
		teamBattlePower.Show(TeamPropertyType.Speed, battlePower);
		SetupPetIcon(teamdata);
	}
	
	public void SetupBattleDetail(DeathMatchBattle battleRecord)
	{
		replayIndexLabel.gameObject.SetActive(true);
		replayIndexLabel.text = Localization.Format("DeathMatch_Record", battleRecord.index + 1);
		if(battleRecord.stauts == BattleResultStatus.Win)
		{
			battleResultSprite.spriteName = "win_text";
		}
		else if(battleRecord.stauts == BattleResultStatus.Lose)
		{
			battleResultSprite.spriteName = "lose_text";
		}
		else
		{
			// Any status other than Win or Lose hides the result sprite instead of setting a
			// sprite name.
			battleResultSprite.gameObject.SetActive(false);
		}
		SetupPetIcon(battleRecord.teamData);
	}
	
	void SetupPetIcon(PlayerBattleTeam teamdata)
	{
	    	// All slots are hidden first, so a team smaller than the one shown before leaves no
	    	// stale icons behind.
	    	for(int x =0; x < teamPetArray.Length; x++)
	    	{
	    		teamPetArray[x].gameObject.SetActive(false);
	    	}
	
	    	// PetList must not hold more pets than teamPetArray has slots, or the indexing here
	    	// throws.
	    	for(int i = 0; i < teamdata.PetList.Count; i++)
	    	{
	    		teamPetArray[i].gameObject.SetActive(true);
	    		teamPetArray[i].setupIcon(teamdata.PetList[i], PetIconController_v2.Mode.Normal, false, true, false);
				teamPetArray[i]._isInUseLabel.gameObject.SetActive(false); 
	      		Utility.AddRenderOrder(teamPetArray[i].gameObject, 30, true);
	    	}
	
			// Only the first god is shown; a null or empty GodList hides the god icon.
			if(teamdata.GodList != null && teamdata.GodList.Count > 0)
			{
				teamGod.gameObject.SetActive(true);
				teamGod.SetGodIcon(teamdata.GodList[0], false, 1, false);
	      		Utility.AddRenderOrder(teamGod.gameObject, 30, true);
			}
			else
			{
				teamGod.gameObject.SetActive(false);
			}
	}
}
