/*
 * Sends glyph actions to the server and mirrors each result into client state: refreshing the
 * glyph list, levelling up, starring up, equipping, toggling the lock, and decomposing. Each
 * request body is a Hashtable, with costs written as SimpleJSON nodes whose asset type and amount
 * are strings. Each success handler changes the shared state: item counts in the running game's
 * player info, pet abilities, and the InfoManagerOf<UserGlyph> store. The state-changing calls
 * show a loading indicator before sending and hide it in every callback. Most of them also take a
 * modified-data callback, which updates the store and reports through onModified with a false flag
 * instead of through onUpdate.
 */
using LitJson;
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class GlyphService
{
	/// <summary>
	/// Marks the request as background and shows no loading indicator. It turns each value of the
	/// "user_glyph_list" object into a UserGlyph and passes the list to onUpdate without writing it
	/// to the InfoManager store, so the caller decides what to keep. If the key is absent, onUpdate
	/// gets an empty list rather than an error.
	/// </summary>
	public void RefreshUserGlyph(Action<List<UserGlyph>> onUpdate, Action<string> onError)
	{
		APIRequest request = new APIRequest(APIPath.RefreshUserGlyphList, NetworkHandler.HTTP_METHOD_GET);
		request.isBackground = true;
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
		{
			if (responseJSONNode["user_glyph_list"] != null)
			{
				// The dictionary keys are dropped and only the values are parsed, in the order
				// JSONDict enumerates them.
				onUpdate((from x in responseJSONNode["user_glyph_list"].JSONDict
				select new UserGlyph(x.Value) into x
				select x).ToList());
			}
			else
			{
				onUpdate(new List<UserGlyph>());
			}
		}, delegate(WWW www, APIError apiError)
		{
			onError(apiError.message);
		}, null, 10f, false);
	}

	/// <summary>
	/// Asks for one level above the current one; a glyph at level 4 sends target_level 5. The cost
	/// array comes from GlyphHelper.LevelUpCost and is captured by the success handler, so the
	/// amounts deducted locally are the same ones sent to the server. The glyphs in glyphCosts are
	/// consumed: their ids are sent, and on success they are removed from the store.
	/// </summary>
	public void LevelUpGlyph(UserGlyph userGlyph, List<UserGlyph> glyphCosts, Action<UserGlyph, bool, int> onUpdate, Action<string> onError = null, Action<UserGlyph, bool, int> onModified = null)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("glyph_id", userGlyph.id);
		hashtable.Add("target_level", userGlyph.level + 1);
		JSONNode costArray = JSON.Parse("[]");
		GlyphUpgradeCost[] costs = GlyphHelper.LevelUpCost(userGlyph);
		for (int i = 0; i < costs.Length; i++)
		{
			JSONNode costNode = JSON.Parse("{}");
			// The enum is cast to int and then sent as text, and the amount is sent as text too;
			// an amount of 300 goes out as "300".
			costNode.Add("asset_type", ((int)costs[i].assetType).ToString());
			costNode.Add("asset_id", costs[i].itemId);
			costNode.Add("value", costs[i].amount.ToString());
			costArray.Add(costNode);
		}
		hashtable.Add("cost", costArray);
		// The id list key is left out entirely when no glyphs are consumed. StarUpGlyph instead
		// always sends the key, even when the array is empty.
		if (glyphCosts.Count > 0)
		{
			JSONNode glyphCostIdArray = JSON.Parse("[]");
			for (int j = 0; j < glyphCosts.Count; j++)
			{
				glyphCostIdArray.Add(glyphCosts[j].id);
			}
			hashtable.Add("glyph_cost_id_list", glyphCostIdArray);
		}
		APIRequest request = new APIRequest(APIPath.LevelUpGlyph, NetworkHandler.HTTP_METHOD_POST, hashtable);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
		{
			Utility.hideHalfLoadingIndicator();
			// Items are deducted only after the server accepts the request. The itemDict indexer
			// requires each cost item to already be present.
			for (int k = 0; k < costs.Length; k++)
			{
				MainGameController.RunningGame.playerInfo.itemDict[costs[k].itemId].ItemQTY -= costs[k].amount;
			}
			if (glyphCosts.Count > 0)
			{
				for (int l = 0; l < glyphCosts.Count; l++)
				{
					InfoManagerOf<UserGlyph>.instance.Remove(glyphCosts[l].id);
				}
			}
			if (responseJSONNode["glyph"] != null)
			{
				UserGlyph upgradedGlyph = new UserGlyph(responseJSONNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(upgradedGlyph);
				// A value of -1 tells the callback that the response carried no set level.
				int glyphSetLevel = -1;
				if (responseJSONNode["glyph_set_lv"] != null)
				{
					glyphSetLevel = responseJSONNode["glyph_set_lv"].AsInt;
				}
				// The true flag separates this normal response from the modified-data path, which
				// passes false. A response without "glyph" still deducts costs and removes
				// consumed glyphs but never calls onUpdate.
				onUpdate(upgradedGlyph, true, glyphSetLevel);
			}
		}, delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
			if (onError != null)
			{
				onError(apiError.message);
			}
		}, delegate(JSONNode modifiedDataNode)
		{
			// This path only stores the returned glyph. It does not deduct items or remove
			// consumed glyphs.
			Utility.hideHalfLoadingIndicator();
			if (modifiedDataNode["glyph"] != null)
			{
				UserGlyph upgradedGlyph = new UserGlyph(modifiedDataNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(upgradedGlyph);
				int glyphSetLevel = -1;
				if (modifiedDataNode["glyph_set_lv"] != null)
				{
					glyphSetLevel = modifiedDataNode["glyph_set_lv"].AsInt;
				}
				if (onModified != null)
				{
					onModified(upgradedGlyph, false, glyphSetLevel);
				}
			}
		}, 10f, false);
	}

	/// <summary>
	/// Follows the same steps as LevelUpGlyph, but uses target_star and the star-up costs, and it
	/// reports no set level. The response may also carry a pet, and that pet's pvp_might replaces
	/// the ability of the matching local pet.
	/// </summary>
	public void StarUpGlyph(UserGlyph userGlyph, List<UserGlyph> glyphCosts, Action<UserGlyph, bool> onUpdate, Action<string> onError = null, Action<UserGlyph, bool> onModified = null)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("glyph_id", userGlyph.id);
		hashtable.Add("target_star", userGlyph.star + 1);
		JSONNode costArray = JSON.Parse("[]");
		GlyphUpgradeCost[] costs = GlyphHelper.StarUPCost(userGlyph);
		for (int i = 0; i < costs.Length; i++)
		{
			JSONNode costNode = JSON.Parse("{}");
			costNode.Add("asset_type", ((int)costs[i].assetType).ToString());
			costNode.Add("asset_id", costs[i].itemId);
			costNode.Add("value", costs[i].amount.ToString());
			costArray.Add(costNode);
		}
		hashtable.Add("cost", costArray);
		// Always sent, as an empty array when no glyphs are consumed.
		JSONNode glyphCostIdArray = JSON.Parse("[]");
		if (glyphCosts.Count > 0)
		{
			for (int j = 0; j < glyphCosts.Count; j++)
			{
				glyphCostIdArray.Add(glyphCosts[j].id);
			}
		}
		hashtable.Add("glyph_cost_id_list", glyphCostIdArray);
		APIRequest request = new APIRequest(APIPath.StarUpGlyph, NetworkHandler.HTTP_METHOD_POST, hashtable);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
		{
			Utility.hideHalfLoadingIndicator();
			for (int k = 0; k < costs.Length; k++)
			{
				MainGameController.RunningGame.playerInfo.itemDict[costs[k].itemId].ItemQTY -= costs[k].amount;
			}
			if (glyphCosts.Count > 0)
			{
				for (int l = 0; l < glyphCosts.Count; l++)
				{
					InfoManagerOf<UserGlyph>.instance.Remove(glyphCosts[l].id);
				}
			}
			if (responseJSONNode["glyph"] != null)
			{
				UserGlyph upgradedGlyph = new UserGlyph(responseJSONNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(upgradedGlyph);
				onUpdate(upgradedGlyph, true);
			}
			if (responseJSONNode["pet"] != null)
			{
				// The pet is matched by pet_serial_id; a pet missing from PetList is ignored.
				if (MainGameController.RunningGame.playerInfo.PetList.ContainsKey(responseJSONNode["pet"]["pet_serial_id"]))
				{
					MainGameController.RunningGame.playerInfo.PetList[responseJSONNode["pet"]["pet_serial_id"]].ability = responseJSONNode["pet"]["pvp_might"].AsInt;
				}
			}
		}, delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
			if (onError != null)
			{
				onError(apiError.message);
			}
		}, delegate(JSONNode modifiedDataNode)
		{
			Utility.hideHalfLoadingIndicator();
			if (modifiedDataNode["glyph"] != null)
			{
				UserGlyph upgradedGlyph = new UserGlyph(modifiedDataNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(upgradedGlyph);
				if (onModified != null)
				{
					onModified(upgradedGlyph, false);
				}
			}
			if (modifiedDataNode["pet"] != null && MainGameController.RunningGame.playerInfo.PetList.ContainsKey(modifiedDataNode["pet"]["pet_serial_id"]))
			{
				MainGameController.RunningGame.playerInfo.PetList[modifiedDataNode["pet"]["pet_serial_id"]].ability = modifiedDataNode["pet"]["pvp_might"].AsInt;
			}
		}, 10f, false);
	}

	/// <summary>
	/// Equips when equip is true and unequips otherwise, sent as is_equiped 1 or 0. Only a free
	/// equip (equip true, equipWithCost false) sends an empty string as the cost. Unequipping, or a
	/// paid equip, serialises equipCost. The same condition decides the local deduction after
	/// success.
	/// </summary>
	public void EquipGlyph(string petSerialId, int slotId, string glyphID, int isPVP, bool equip, bool equipWithCost, RewardData equipCost, Action<UserGlyph, int> onUpdate, Action<string> onError = null)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("pet_serial_id", petSerialId);
		hashtable.Add("glyph_id", glyphID);
		// The server receives slotId + 1, so slot 0 is sent as 1.
		hashtable.Add("slot_id", slotId + 1);
		hashtable.Add("is_pvp", isPVP);
		if (equip && !equipWithCost)
		{
			hashtable.Add("cost", string.Empty);
		}
		else
		{
			JSONNode costNode = JSON.Parse("{}");
			costNode.Add("asset_type", ((int)equipCost.RewardType).ToString());
			costNode.Add("asset_id", equipCost.AssetId);
			costNode.Add("value", equipCost.Value.ToString());
			hashtable.Add("cost", costNode);
		}
		hashtable.Add("is_equiped", (!equip) ? 0 : 1);
		APIRequest request = new APIRequest(APIPath.EquipGlyph, NetworkHandler.HTTP_METHOD_POST, hashtable);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
		{
			Utility.hideHalfLoadingIndicator();
			// A glyph pushed out of its slot comes back as disarmed_glyph and is stored first,
			// before the equipped glyph.
			if (responseJSONNode["disarmed_glyph"] != null)
			{
				UserGlyph disarmedGlyph = new UserGlyph(responseJSONNode["disarmed_glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(disarmedGlyph);
			}
			if (responseJSONNode["glyph"] != null)
			{
				UserGlyph equippedGlyph = new UserGlyph(responseJSONNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(equippedGlyph);
				int glyphSetLevel = -1;
				if (responseJSONNode["glyph_set_lv"] != null)
				{
					glyphSetLevel = responseJSONNode["glyph_set_lv"].AsInt;
				}
				onUpdate(equippedGlyph, glyphSetLevel);
			}
			if (responseJSONNode["pet"] != null)
			{
				if (MainGameController.RunningGame.playerInfo.PetList.ContainsKey(responseJSONNode["pet"]["pet_serial_id"]))
				{
					MainGameController.RunningGame.playerInfo.PetList[responseJSONNode["pet"]["pet_serial_id"]].ability = responseJSONNode["pet"]["pvp_might"].AsInt;
				}
			}
			// Mirrors the cost branch above, but only item costs are deducted locally; other
			// reward types are left to the server's reply.
			if ((!equip || equipWithCost) && equipCost.RewardType == RewardType.Item)
			{
				MainGameController.RunningGame.playerInfo.itemDict[equipCost.AssetId].ItemQTY -= equipCost.Value;
			}
		}, delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
			if (onError != null)
			{
				onError(apiError.message);
			}
		}, null, 10f, false);
	}

	/// <summary>
	/// Sends the opposite of the current lock state, so a locked glyph sends 0. The store is
	/// updated from the server's glyph, not from a local flip.
	/// </summary>
	public void LockGlyph(UserGlyph userGlyph, Action<UserGlyph> onUpdate, Action<string> onError = null, Action<UserGlyph> onModified = null)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("glyph_id", userGlyph.id);
		hashtable.Add("is_locked", (!userGlyph.is_locked) ? 1 : 0);
		APIRequest request = new APIRequest(APIPath.LockUserGlyph, NetworkHandler.HTTP_METHOD_POST, hashtable);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
		{
			Utility.hideHalfLoadingIndicator();
			if (responseJSONNode["glyph"] != null)
			{
				UserGlyph updatedGlyph = new UserGlyph(responseJSONNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(updatedGlyph);
				onUpdate(updatedGlyph);
			}
		}, delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
			if (onError != null)
			{
				onError(apiError.message);
			}
		}, delegate(JSONNode modifiedDataNode)
		{
			Utility.hideHalfLoadingIndicator();
			if (modifiedDataNode["glyph"] != null)
			{
				UserGlyph updatedGlyph = new UserGlyph(modifiedDataNode["glyph"]);
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(updatedGlyph);
				if (onModified != null)
				{
					onModified(updatedGlyph);
				}
			}
		}, 10f, false);
	}

	/// <summary>
	/// Sends the ids of every glyph to decompose, together with the rewards the caller expects. On
	/// success, each returned reward that is a known item is added to the player's items, and then
	/// all the listed glyphs are removed from the store.
	/// </summary>
	public void DecomposeGlyph(List<UserGlyph> glyphList, List<RewardData> exceptRewardList, Action onUpdate, Action<string> onError = null, Action onModified = null)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		Hashtable hashtable = new Hashtable();
		JSONNode glyphIdArray = JSON.Parse("[]");
		for (int i = 0; i < glyphList.Count; i++)
		{
			glyphIdArray.Add(glyphList[i].id);
		}
		hashtable.Add("glyph_id", glyphIdArray);
		JSONNode targetRewardArray = JSON.Parse("[]");
		// Sorts the caller's list in place by AssetId, so the caller also sees the new order.
		exceptRewardList.Sort((RewardData x, RewardData y) => x.AssetId.CompareTo(y.AssetId));
		for (int j = 0; j < exceptRewardList.Count; j++)
		{
			// Rewards with a value of zero or less are left out of the request.
			if (exceptRewardList[j].Value > 0)
			{
				JSONNode targetReward = JSON.Parse("{}");
				targetReward.Add("asset_type", ((int)exceptRewardList[j].RewardType).ToString());
				targetReward.Add("asset_id", exceptRewardList[j].AssetId);
				targetReward.Add("value", exceptRewardList[j].Value.ToString());
				targetRewardArray.Add(targetReward);
			}
		}
		hashtable.Add("target_reward_list", targetRewardArray);
		APIRequest request = new APIRequest(APIPath.DecomposeGlyph, NetworkHandler.HTTP_METHOD_POST, hashtable);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
		{
			Utility.hideHalfLoadingIndicator();
			foreach (JSONNode rewardNode in responseJSONNode["reward_list"].AsArray)
			{
				string assetId = (string)rewardNode["asset_id"];
				int amount = rewardNode["value"].AsInt;
				// Rewards whose asset id has no base item info are skipped.
				if (ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(assetId))
				{
					ItemData itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[assetId].Clone();
					itemData.ItemQTY = amount;
					// An owned item gains the amount, so 5 owned plus a reward of 3 gives 8.
					// Otherwise the object from Clone, with its quantity set to the amount,
					// becomes a new entry.
					if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(itemData.Item_id))
					{
						MainGameController.RunningGame.playerInfo.itemDict[itemData.Item_id].ItemQTY += itemData.ItemQTY;
					}
					else
					{
						MainGameController.RunningGame.playerInfo.itemDict[itemData.Item_id] = itemData;
					}
				}
			}
			InfoManagerOf<UserGlyph>.instance.Remove(glyphList);
			onUpdate();
		}, delegate(WWW www, APIError apiError)
		{
			Utility.hideHalfLoadingIndicator();
			if (onError != null)
			{
				onError(apiError.message);
			}
		}, delegate(JSONNode modifiedDataNode)
		{
			Utility.hideHalfLoadingIndicator();
			if (modifiedDataNode["user_glyph_list"] != null)
			{
				// The modified-data path replaces the whole store with the server's list instead
				// of removing the decomposed glyphs. onModified runs only when that list is
				// present.
				InfoManagerOf<UserGlyph>.instance.Clear();
				InfoManagerOf<UserGlyph>.instance.AddOrUpdate(from x in modifiedDataNode["user_glyph_list"].JSONDict
				select new UserGlyph(x.Value) into x
				select x);
				if (onModified != null)
				{
					onModified();
				}
			}
		}, 10f, false);
	}
}
