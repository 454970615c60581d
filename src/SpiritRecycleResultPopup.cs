/*
 * Popup that lists the pets to be recycled by rarity, along with their point value and the total,
 * then submits the exchange to the server. SetupData must run first: it stores the currency type,
 * fills the labels and builds a row for each rarity in the summon list while adding up totalPoint.
 * ExchangeConfirm posts that total to the endpoint for the type. The success callback and the
 * modified-data callback each raise their delegate and close the popup; the error callback only
 * hides the loading indicator.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using GameEngine_Pet;

public class SpiritRecycleResultPopup : PopupPageContainer {


	/// <summary>
	/// Raised with the server response after a successful exchange. It is optional and checked for
	/// null.
	/// </summary>
	public delegate void ExchangeCompleteDelegate(JSONNode responseJSONNode);
	public ExchangeCompleteDelegate ExchangeCompleted;

	/// <summary>
	/// Raised with the modified-data node from the request. It is optional and checked for null.
	/// </summary>
	public delegate void ModifiedPetDataDelegate(JSONNode responseJSONNode);
	public ModifiedPetDataDelegate ModifiedPetData;

	public UISprite pointSprite;
	public UILabel contentLabel;
	public UILabel summonPetTitleLabel;
	public UILabel eventPetTitleLabel;
	public UILabel rewardNameLabel;
	public UILabel currentLabel;

	public UILabel summonEmptyLabel;
	public UILabel eventEmptyLabel;

	/// <summary>
	/// Starts at 0 and is only ever added to by SetupData. ExchangeConfirm sends this value.
	/// </summary>
	private int totalPoint = 0;

	public UILabel totalLabel;

	public UIGrid SummonExchangeGrid;
	public UIGrid EventExchangeGrid;

	public GameObject ExchangePrefab;

	private SpiritRecyclePage.SpiritShopType shopType;

	public void SetupData(Dictionary<GameEngine_Pet.Rarity, int> SummonPetList,Dictionary<GameEngine_Pet.Rarity, int> EventPetList,SpiritRecyclePage.SpiritShopType shopType)
	{
		this.shopType = shopType;

		SetupLabel ();

		if(SummonPetList.Count != 0)
		{
			foreach (Rarity rarity in SummonPetList.Keys)
			{
				int amount = SummonPetList[rarity];
				// The per-pet value comes from the server's rarity table, and the indexer throws
				// if the rarity is missing. For example, 3 pets at 20 points add 60 to the total.
				int point = ServerSettingManager.Instance.dict_SummonPetSpiritRecycle[rarity];
				SpiritExchangeElement ele = Instantiate(ExchangePrefab).GetComponent<SpiritExchangeElement>();
				ele.Setup(rarity,amount,point);
				// Reassigning the parent keeps world scale, so the local scale is reset to one
				// under the grid.
				ele.transform.parent = SummonExchangeGrid.transform;
				ele.transform.localScale = Vector3.one;

				totalPoint += amount*point;
			}

			// Lays out the newly added rows in the grid.
			SummonExchangeGrid.Reposition();
		}




		totalLabel.text = totalPoint.ToString();


	}

	public void ExchangeConfirm()
	{
		// Each of the three callbacks below hides this indicator.
		Utility.showLoadingIndicator(false, 0.5f);

		Hashtable hash = new Hashtable();
		string path = string.Empty;
		// The request key and the endpoint both depend on the currency type set in SetupData.
		if(shopType == SpiritRecyclePage.SpiritShopType.Pet)
		{
			hash.Add("target_pet_spirit_point",totalPoint);
			path = APIPath.RecyclePetSpirit;
		}
		else
		{
			hash.Add("target_pet_god_spirit_point",totalPoint);
			path = APIPath.RecycleGodSpirit;
		}
		
		APIRequest request = new APIRequest(path, NetworkHandler.HTTP_METHOD_POST,
		                                    hash
		                                    );
		
		// The second callback handles errors and leaves the popup open. The third receives
		// modified data and closes it as success does. The timeout is 10.
		APIRequester.Instance.SendAPIRequestWithResponse(
			request,
			(JSONNode responseJSONNode) => {
			Utility.hideHalfLoadingIndicator();
			
			if(ExchangeCompleted != null)
			{
				ExchangeCompleted(responseJSONNode);
			}
			
			this.OnClose();
		},(WWW www, APIError apiError) => {
			Utility.hideHalfLoadingIndicator();	
		},(JSONNode modifiedDataNode) => {
			Utility.hideHalfLoadingIndicator();
			
			if(ModifiedPetData != null)
			{
				ModifiedPetData(modifiedDataNode);
			}
			
			this.OnClose();
		},
		timeout:10
			);
	}

	/// <summary>
	/// Fills the localized texts and the current balance for the type. Only the God case changes
	/// the point sprite; Pet keeps the sprite already assigned.
	/// </summary>
	public void SetupLabel()
	{
		switch(shopType)
		{
		case SpiritRecyclePage.SpiritShopType.Pet:
			contentLabel.text = Localization.Get("SpiritExchangeContent");
			summonPetTitleLabel.text = Localization.Get("ExchangeType_Summon");
			eventPetTitleLabel.text = Localization.Get("ExchangeType_Event"); ;
			rewardNameLabel.text = Localization.Get("ExchangeResultCoin");
			summonEmptyLabel.text = Localization.Get("Exchange_Summon_Empty");
			eventEmptyLabel.text = Localization.Get("Exchange_Event_Empty");

			currentLabel.text = MainGameController.RunningGame.playerInfo.SpiritPoint.ToString();
			break;
		case SpiritRecyclePage.SpiritShopType.God:
			pointSprite.spriteName = "UI_SHOP_celestials";
			contentLabel.text = Localization.Get("GodSpiritExchangeContent");
			summonPetTitleLabel.text = Localization.Get("GodExchangeType_Summon");
			eventPetTitleLabel.text = Localization.Get("GodExchangeType_Event"); ;
			rewardNameLabel.text = Localization.Get("GodExchangeResultCoin");
			summonEmptyLabel.text = Localization.Get("GodExchange_Summon_Empty");
			eventEmptyLabel.text = Localization.Get("GodExchange_Event_Empty");

			currentLabel.text = MainGameController.RunningGame.playerInfo.GodSpiritPoint.ToString();
			break;
		}
	}
}
