/*
 * Tracks which of the player's owned gods can be summoned, starred up or levelled up, and turns
 * that into prompt badge types for the UI. checkPrompts rebuilds all three sets from every entry
 * in GodPetList and then has the base class refresh every cached prompt root, while
 * checkSpecifyPrompt re-evaluates one owned god in place. Both go through checkGodData, which
 * compares star soul against the rarity table and held items against the next level's material
 * list. getPromptSpriteNameList reads the three pet_id-keyed dictionaries and caches each asking
 * prompt so later broadcasts reach it.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Pet;

public class GodInspector : PromptInspector {

	/// <summary>
	/// Each dictionary maps a god's pet_id to its data while that god qualifies for the action;
	/// getPromptSpriteNameList only tests counts and keys, never the stored values.
	/// </summary>
	public Dictionary<string, GodBaseInfo> canSummonDict = new Dictionary<string, GodBaseInfo>();
	public Dictionary<string, GodBaseInfo> canStarUpDict = new Dictionary<string, GodBaseInfo>();
	public Dictionary<string, GodBaseInfo> canLevelUpDict = new Dictionary<string, GodBaseInfo>();

	public override void checkPrompts()
	{
		refreshVersion++;
		// Replacing rather than updating the sets means gods no longer in GodPetList lose their
		// entries, since checkGodData only visits gods still present.
		canSummonDict = new Dictionary<string, GodBaseInfo>();
		canStarUpDict = new Dictionary<string, GodBaseInfo>();
		canLevelUpDict = new Dictionary<string, GodBaseInfo>();
		foreach(GodSerializedData godData in MainGameController.RunningGame.playerInfo.GodPetList.Values)
		{
			checkGodData(godData);
		}
		// Cached prompts are asked to re-check only after every god has been evaluated, so none of
		// them reads a half-built set.
		broadcastToAllPrompt();
	}

	public override void checkSpecifyPrompt(string key)
	{
		// Keys missing from the server god table, or not owned by the player, are ignored. Only
		// this god's entries change, and no broadcast follows.
		if(ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(key))
		{
			GodBaseInfo godbase = ServerSettingManager.Instance.dict_AllGodBaseInfo[key];
			GodSerializedData godData = MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(key) ? MainGameController.RunningGame.playerInfo.GodPetList[key]  : null;
			if(godData != null)
			{
				refreshVersion++;
				// The fields are public and assignable, so they are re-created if null before
				// checkGodData writes to them.
				if (canSummonDict == null) canSummonDict = new Dictionary<string, GodBaseInfo>();
				if (canStarUpDict == null) canStarUpDict = new Dictionary<string, GodBaseInfo>();
				if (canLevelUpDict == null) canLevelUpDict = new Dictionary<string, GodBaseInfo>();
				checkGodData(godData);
			}
		}
	}

	/// <summary>
	/// A null prompt yields an empty list and is not cached. NavBarPrompt gets one GeneralAlert if
	/// any set is non-empty, MultiTargetPrompt lists each non-empty set in level, star, summon
	/// order, SingleTargetPrompt tests the key against all three sets, and OwnedPrompt tests it
	/// only against the set named by promptType.
	/// </summary>
	public override List<PromptType> getPromptSpriteNameList (PromptRoot prompt, PromptRoot.PromptRootType rootType, string key = "", PromptType promptType = PromptType.None)
	{
		List<PromptType> spriteNameList = new List<PromptType>();
		if( prompt != null )
		{
			switch(rootType)
			{
				case PromptRoot.PromptRootType.NavBarPrompt:
				{
					if(canSummonDict.Count > 0 || canStarUpDict.Count > 0 || canLevelUpDict.Count > 0)
					{
						spriteNameList.Add(PromptType.GeneralAlert);
					}
				}
				break;
				case PromptRoot.PromptRootType.MultiTargetPrompt:
				{
					if(canLevelUpDict.Count > 0)
					{
						spriteNameList.Add(PromptType.God_CanLevelUp);
					}
					if(canStarUpDict.Count > 0)
					{
						spriteNameList.Add(PromptType.God_CanStartUp);
					}
					
					if(canSummonDict.Count > 0)
					{
						spriteNameList.Add(PromptType.God_CanSummon);
					}
				}
				break;
				case PromptRoot.PromptRootType.SingleTargetPrompt:
				{
					// An empty key adds nothing here; the OwnedPrompt case passes the key straight
					// to ContainsKey, where a null key throws.
					if(!string.IsNullOrEmpty(key))
					{
						if(canLevelUpDict.ContainsKey(key))
						{
							spriteNameList.Add(PromptType.God_CanLevelUp);
						}
						if(canStarUpDict.ContainsKey(key))
						{
							spriteNameList.Add(PromptType.God_CanStartUp);
						}
						if(canSummonDict.ContainsKey(key))
						{
							spriteNameList.Add(PromptType.God_CanSummon);
						}
					}
				}
				break;
				// petType: pet_id ( Pet_xxx )
				case PromptRoot.PromptRootType.OwnedPrompt:
				{
					// Any promptType outside the three god types, including the default None, adds
					// nothing.
					switch(promptType)
					{
						case PromptType.God_CanLevelUp:
						{
							if(canLevelUpDict.ContainsKey(key))
							{
								spriteNameList.Add(PromptType.God_CanLevelUp);
							}
						}
						break;
						case PromptType.God_CanStartUp:
						{
							if(canStarUpDict.ContainsKey(key))
							{
								spriteNameList.Add(PromptType.God_CanStartUp);
							}
						}
						break;
						case PromptType.God_CanSummon:
						{
							if(canSummonDict.ContainsKey(key))
							{
								spriteNameList.Add(PromptType.God_CanSummon);
							}
						}
						break;
					}
				}
				break;
			}
			
			
			// Caching here is how a prompt joins the broadcast list; the Contains check keeps one
			// entry per prompt however often it asks.
			if(!catchedPromptList.Contains(prompt)) 
				catchedPromptList.Add(prompt);
		}
		return spriteNameList;
	}


	/// <summary>
	/// Reads the rarity table and star limit from ServerSettingManager and item counts from the
	/// player's itemDict, then adds or removes this god's pet_id in each set.
	/// </summary>
	protected void checkGodData(GodSerializedData godData)
	{
		GodSerializedData godSer = godData;
		//---- Summon 
		if( godSer.starData.Id == -1 )
		{
			// A star Id of -1 takes only the summon check, so star-up and level-up entries are
			// left untouched. The threshold is read at star id -1, and that rarity and id must
			// both exist in the table or the indexer throws.
			if(godSer.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[ godSer.rarity ][ godSer.starData.Id ].PetGodSpiritNeeded )
			{
				if(!canSummonDict.ContainsKey(godSer.pet_id))
				{
					canSummonDict.Add(godSer.pet_id, godSer);
				}
			}
		}
		else
		{
			// Any other Id means the god is already summoned, so it leaves the summon set before
			// the star-up and level-up checks.
			if(canSummonDict.ContainsKey(godSer.pet_id))
			{
				canSummonDict.Remove(godSer.pet_id);
			}
			//---- StarUp check
			if(godSer.starData.Id < ServerSettingManager.Instance.god_star_limit)
			{
				// Star-up needs Id below god_star_limit and star soul at least PetGodSpiritNeeded
				// for the current Id; e.g. Id 2 with 30 needed adds the god at starSoul 40 and
				// removes it at starSoul 25.
				if(godSer.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[ godSer.rarity ][ godSer.starData.Id ].PetGodSpiritNeeded )
				{
					if(!canStarUpDict.ContainsKey(godSer.pet_id))
					{
						canStarUpDict.Add(godSer.pet_id, godSer);
					}
				}
				else
				{
					if(canStarUpDict.ContainsKey(godSer.pet_id))
					{
						canStarUpDict.Remove(godSer.pet_id);
					}
				}
			}
			else
			{
				// At or above the star limit the god leaves the star-up set whatever its star
				// soul.
				if(canStarUpDict.ContainsKey(godSer.pet_id))
				{
					canStarUpDict.Remove(godSer.pet_id);
				}
			}
	
			//---- LevelUp check
			if(godSer.currentLv < godSer.maxLv)
			{
				// material_lack starts true and stays true unless a required item falls short;
				// true is what makes the god eligible below.
				bool material_lack = true;
				GodLevelUpAreaData areaData = godSer.AreaData;
				// Min caps the target at maxLv, though the enclosing check already keeps
				// currentLv+1 at or below it.
				int nextLevel = Mathf.Min(godSer.currentLv+1, godSer.maxLv);
				PlayerData playerData = MainGameController.RunningGame.playerInfo;
				// Targets that are multiples of ten skip the material check and count as eligible:
				// currentLv 9 gives nextLevel 10 and the god is added, while currentLv 10 gives 11
				// and the items for level 11 are checked.
				if( nextLevel%10 != 0)
				{
					GodLevelMaterialData materialData = godSer.LevelUpMaterialTypeSetting.getMaterialData(nextLevel);
					// The loop does not stop at the first shortfall, but any one item held below
					// its required quantity clears the flag; an item absent from itemDict counts
					// as zero held.
					for(int w=0; w<materialData.RequestItemDataList.Count; w++)
					{
						ItemData dataItem2 = materialData.RequestItemDataList[w];
						int ownedAmount2 = 0;
						if (playerData.itemDict.ContainsKey(dataItem2.Item_id)) {
							ownedAmount2 = playerData.itemDict[dataItem2.Item_id].ItemQTY;
						}
						if(ownedAmount2 < dataItem2.ItemQTY)
							material_lack = false;
					}
				}
				
	
				if(material_lack)
				{
					if(!canLevelUpDict.ContainsKey(godSer.pet_id))
					{
						canLevelUpDict.Add(godSer.pet_id, godSer);
					}
				}
				else
				{
					if(canLevelUpDict.ContainsKey(godSer.pet_id))
					{
						canLevelUpDict.Remove(godSer.pet_id);
					}
				}
			}
			else
			{
				// At maxLv the god leaves the level-up set.
				if(canLevelUpDict.ContainsKey(godSer.pet_id))
				{
					canLevelUpDict.Remove(godSer.pet_id);
				}
			}
		}
	}
}
