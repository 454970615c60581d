/*
 * Tracks which owned pets can be summoned, starred up or quality-upgraded and reports the matching
 * prompt badge types. checkPrompts rebuilds the three pet_id-keyed dictionaries from every pet in
 * PetList and then has the base class refresh every cached prompt root; checkSpecifyPrompt
 * re-evaluates one pet found through the server pet table. checkPetData does the evaluation,
 * drawing on rarity settings, star and quality limits, gold, level and held items.
 * getPromptSpriteNameList answers in the same four modes as the god inspector, with quality-up in
 * place of level-up.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Pet;

public class PetInspector : PromptInspector {

	public Dictionary<string, CharacterBaseInfo_v2> canSummonDict = new Dictionary<string, CharacterBaseInfo_v2>();
	public Dictionary<string, CharacterBaseInfo_v2> canStarUpDict = new Dictionary<string, CharacterBaseInfo_v2>();
	public Dictionary<string, CharacterBaseInfo_v2> canQualityUpDict = new Dictionary<string, CharacterBaseInfo_v2>();

	public override void checkPrompts()
	{
		refreshVersion++;
		// New dictionaries drop pets that left PetList, since checkPetData only sees pets still
		// present.
		canSummonDict = new Dictionary<string, CharacterBaseInfo_v2>();
		canStarUpDict = new Dictionary<string, CharacterBaseInfo_v2>();
		canQualityUpDict = new Dictionary<string, CharacterBaseInfo_v2>();

		foreach(PetSerializedData_v2 petData in MainGameController.RunningGame.playerInfo.PetList.Values)
		{
			checkPetData(petData);
		}

		broadcastToAllPrompt();
	}

	public override void checkSpecifyPrompt(string key)
	{
		// The pet is evaluated only when its server entry carries SerialPetData; only that pet's
		// entries change and no broadcast follows.
		if(ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(key))
		{
			CharacterBaseInfo_v2 petBase = ServerSettingManager.Instance.dict_AllPetBaseInfo[key] as CharacterBaseInfo_v2;
			if(petBase.SerialPetData != null)
			{
				refreshVersion++;
				if(canSummonDict == null ) canSummonDict = new Dictionary<string, CharacterBaseInfo_v2>();
				if(canStarUpDict == null ) canStarUpDict = new Dictionary<string, CharacterBaseInfo_v2>();
				if(canQualityUpDict == null ) canQualityUpDict = new Dictionary<string, CharacterBaseInfo_v2>();
				checkPetData(petBase.SerialPetData);
			}
		}
	}

	
	/// <summary>
	/// A null prompt gets an empty list and is not cached. NavBarPrompt folds all three sets into
	/// one GeneralAlert, MultiTargetPrompt lists each non-empty set, SingleTargetPrompt tests the
	/// key against all sets, and OwnedPrompt tests it only against the set named by promptType.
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
					if(canSummonDict.Count > 0 || canStarUpDict.Count > 0 || canQualityUpDict.Count > 0)
					{
						spriteNameList.Add(PromptType.GeneralAlert);
					}
				}
				break;
				case PromptRoot.PromptRootType.MultiTargetPrompt:
				{
					// Badges are listed in quality, star, summon order.
					if(canQualityUpDict.Count > 0)
					{
						spriteNameList.Add(PromptType.Pet_CanQualityUp);
					}

					if(canStarUpDict.Count > 0)
					{
						spriteNameList.Add(PromptType.Pet_CanStartUp);
					}
					
					if(canSummonDict.Count > 0)
					{
						spriteNameList.Add(PromptType.Pet_CanSummon);
					}
				}
				break;
				case PromptRoot.PromptRootType.SingleTargetPrompt:
				{
					if(!string.IsNullOrEmpty(key))
					{
						
						if(canQualityUpDict.ContainsKey(key))
						{
							spriteNameList.Add(PromptType.Pet_CanQualityUp);
						}
						if(canStarUpDict.ContainsKey(key))
						{
							spriteNameList.Add(PromptType.Pet_CanStartUp);
						}
						if(canSummonDict.ContainsKey(key))
						{
							spriteNameList.Add(PromptType.Pet_CanSummon);
						}
					}
				}
				break;
				// petType: pet_id ( Pet_xxx )
				case PromptRoot.PromptRootType.OwnedPrompt:
				{
					// Any promptType other than the three pet types adds nothing; a null key would
					// make ContainsKey throw.
					switch(promptType)
					{
						case PromptType.Pet_CanQualityUp:
						{
							if(canQualityUpDict.ContainsKey(key))
							{
								spriteNameList.Add(PromptType.Pet_CanQualityUp);
							}
						}
						break;
						case PromptType.Pet_CanStartUp:
						{
							if(canStarUpDict.ContainsKey(key))
							{
								spriteNameList.Add(PromptType.Pet_CanStartUp);
							}
						}
						break;
						case PromptType.Pet_CanSummon:
						{
							if(canSummonDict.ContainsKey(key))
							{
								spriteNameList.Add(PromptType.Pet_CanSummon);
							}
						}
						break;
					}
				}
				break;
			}
		
						
			// Caching the prompt lets broadcastToAllPrompt reach it after the next full check.
			if(!catchedPromptList.Contains(prompt)) 
				catchedPromptList.Add(prompt);
		}
		return spriteNameList;
	}

	/// <summary>
	/// The pet is first removed from all three sets and then re-added only where it qualifies, so
	/// no stale entry survives a failed condition, and each Add below cannot hit a duplicate key.
	/// </summary>
	protected void checkPetData(PetSerializedData_v2 petData)
	{
		if( canSummonDict.ContainsKey(petData.pet_id) ) {
			canSummonDict.Remove( petData.pet_id );
		}
		if( canStarUpDict.ContainsKey(petData.pet_id) ) {
			canStarUpDict.Remove( petData.pet_id );
		}
		if( canQualityUpDict.ContainsKey(petData.pet_id) ) {
			canQualityUpDict.Remove( petData.pet_id );
		}

		//---- Summon 
		if( petData.starData.ID == -1 )
		{
			// ID -1 takes only the summon path, with the threshold read at star id -1 in the
			// rarity table; that entry must exist or the indexer throws.
			if(petData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[ petData.rarity ][ -1 ].PetSpiritNeeded )
			{
				canSummonDict.Add(petData.pet_id, petData);
			}
		}
		else
		{
			//---- StarUp check
			bool hasCheckStarUp = ServerSettingManager.Instance.dict_AllPetRaritySettings.ContainsKey(petData.rarity) && ServerSettingManager.Instance.dict_AllPetRaritySettings[petData.rarity].ContainsKey(petData.starData.ID);
			// Unlike the summon path, star-up first checks that the rarity table holds this rarity
			// and star id, so a missing setting means no badge instead of an exception. Then ID
			// must be under pet_star_limit and starSoul at least PetSpiritNeeded.
			if(hasCheckStarUp && petData.starData.ID < ServerSettingManager.Instance.pet_star_limit )
			{
				if(petData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[ petData.rarity ][ petData.starData.ID ].PetSpiritNeeded ){
					canStarUpDict.Add(petData.pet_id, petData);
				}
			}
			
			//---- QualityUp check
			bool material_lack = true;
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			// Quality-up is checked only below pet_quality_limit; material_lack starts true and
			// the pet is eligible only if it stays true.
			if(petData.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit)
			{
				// The QualityRequirement row for the current quality id is compared at index 1
				// against level and at index 0 against gold; e.g. a row of {5000, 30} fails a
				// level 25 pet, or any pet holding 4000 gold.
				if( petData.currentLv < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1] || MainGameController.RunningGame.playerInfo.Gold.Value < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][0] )
				{
					material_lack = false;
				}
				
				if(material_lack)
				{
					// Materials are checked only when level and gold pass, and the loop stops at
					// the first item held in smaller quantity than required, counting items absent
					// from itemDict as zero.
					for(int i=0; i<petData.QualityData.MaterialList.Count; i++){
						ItemData dataItem = petData.QualityData.MaterialList[i];
						int ownedAmount = 0;
						if (playerData.itemDict.ContainsKey(dataItem.Item_id)) {
							ownedAmount = playerData.itemDict[dataItem.Item_id].ItemQTY;
						}
						if( ownedAmount < dataItem.ItemQTY ){
							material_lack = false;
							break;
						}
					}
				}

				if(material_lack)
				{
					// Gold and items are only compared here, never deducted.
					canQualityUpDict.Add(petData.pet_id, petData);
				}
			}
		}
	}
}
