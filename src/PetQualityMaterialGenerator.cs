/*
 * Builds the material list for a pet's quality advance from the pet setting config, walking
 * pet_setting, pet_quality_advance_materials, the pet id, the current quality id and then items.
 * If any of these levels is missing, the result is an empty list. Each entry with both item_id and
 * value becomes a clone of the matching base item, with ItemQTY set to value.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet;

public class PetQualityMaterialGenerator {

	public static List<ItemData> GeneratePetQualityMaterials(PetSerializedData_v2 petData)
	{
		List<ItemData> itemlst = new List<ItemData>();

		JSONNode json_setting = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];
		if(json_setting != null)
		{
			JSONNode json_common_materials = json_setting["pet_quality_advance_materials"];
			if(json_common_materials != null)
			{
				json_common_materials = json_common_materials[petData.pet_id];
				if(json_common_materials != null)
				{
					json_common_materials = json_common_materials[petData.QualityData.Id];
					if(json_common_materials != null)
					{
						json_common_materials = json_common_materials["items"];
						if(json_common_materials != null)
						{
							// Entries lacking item_id or value are skipped without a trace, and
							// ids absent from dict_AllItemBaseInfo are traced and skipped, so the
							// list can be shorter than the config array.
							foreach(JSONNode j_item in json_common_materials.AsArray)
							{
								if(j_item["item_id"] != null && j_item["value"] != null)
								{
									if(ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(j_item["item_id"].Value))
									{
										ItemData item = ServerSettingManager.Instance.dict_AllItemBaseInfo[j_item["item_id"].Value].Clone();
										// The required count comes from the config value through
										// AsInt; for example, a value of 5 gives ItemQTY 5 on this
										// clone.
										item.ItemQTY = j_item["value"].AsInt;
										itemlst.Add(item);
									}
									else{
										Utility.Trace("[Data Error] Item data ("+j_item["item_id"].Value+") not found in \" pet_quality_advance_common_materials \"");
									}
								}
							}
						}
					}
				}
			}
		}
		return itemlst;
	}
}
