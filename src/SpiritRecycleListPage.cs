/*
 * Lists the player's pets or gods that pass the server star limit and still hold star soul, and
 * opens a popup that totals that soul by rarity. Setup records the mode and toggles the groups
 * through switchList, then rebuilds the matching list. SetupPetList and SetupGodList refill both
 * the scroll data and the showPetList/showGodList copies that later counts and totals read.
 * ShowExchangePopUp passes two rarity totals to the result popup and registers two callbacks.
 * Those callbacks apply server soul updates to the player's stored entries, rebuild the list and
 * refresh the parent page's points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet;
using SimpleJSON;

public class SpiritRecycleListPage : PageControllerBase
{
	public SpiritRecyclePage RecycleMainPage;

	//pet
	public GameObject petGroup;
	public UIScrollModule petScroll;

	//god
	public GameObject godGroup;
	public UIScrollModule godScroll;

	//exchange
	public UIButton exchangeButton;
	public UILabel exchangeLabel;

	/// <summary>
	/// Filtered copies of the entries now shown; their counts drive the exchange button and
	/// prompts, and ShowExchangePopUp totals them.
	/// </summary>
	List<PetSerializedData_v2> showPetList = new List<PetSerializedData_v2>();
	List<GodSerializedData> showGodList = new List<GodSerializedData>();
	
	//first flag
	public bool firstIn = true;

	/// <summary>
	/// Cleared after the first pet-mode switchList that rebuilds the list while the component is
	/// active and enabled; later switches reuse the existing list.
	/// </summary>
	public bool firstSwitchPet = true;

	public bool firstSwitchGod = true;

	//mode flag
	private SpiritRecyclePage.SpiritShopType shopType;

    public override void pageSignature()
    {
        signature = PageSignature.SpiritRecyclePage;
    }// end signature update

	/// <summary>
	/// Starts both scroll pools as coroutines, then applies the stored mode through Setup, which is
	/// the enum's default value if no Setup call has set it yet.
	/// </summary>
	public override void Start ()
	{
		//init the scroll view
		StartCoroutine (petScroll.initPool (35, PetCellUpdate, 5, 2));
		StartCoroutine (godScroll.initPool (10, GodCellUpdate, 1, 2));

		firstIn = false;

		Setup (shopType);

		// Shows the parent's change-button prompt once any entry of the other kind passes its star
		// limit with positive star soul; break stops at the first match.
		switch (shopType) 
		{
		case SpiritRecyclePage.SpiritShopType.Pet:
		{
			foreach (KeyValuePair<string, GodSerializedData> item in MainGameController.RunningGame.playerInfo.GodPetList)
			{
				if (item.Value.starData.Id >= ServerSettingManager.Instance.god_star_limit && item.Value.starSoul > 0)
				{
					RecycleMainPage.ShowChangeButtonPrompt(true);
					break;
				}
			}
		}
			break;
		case SpiritRecyclePage.SpiritShopType.God:
		{
			foreach (KeyValuePair<string, PetSerializedData_v2> item in MainGameController.RunningGame.playerInfo.PetList)
			{
				if (item.Value.starData.ID >= ServerSettingManager.Instance.pet_star_limit && item.Value.starSoul > 0)
				{
					RecycleMainPage.ShowChangeButtonPrompt(true);
					break;
				}
			}
		}
			break;
		}
	}
	
	public void Setup (SpiritRecyclePage.SpiritShopType mode)
	{	
		shopType = mode;
		
		switchList (mode);

		switch (mode) 
		{
		case SpiritRecyclePage.SpiritShopType.Pet:
		{
			SetupPetList();
		}
			break;
		case SpiritRecyclePage.SpiritShopType.God:
		{
			SetupGodList();
		}
			break;
		}

	}
	
	/// <summary>
	/// Can be called alone to flip tabs; it rebuilds a list only the first time that mode is shown,
	/// otherwise the button and prompts reflect the last built lists.
	/// </summary>
	public void switchList (SpiritRecyclePage.SpiritShopType mode)
	{
		shopType = mode;
		
		switch (mode) 
		{
		case SpiritRecyclePage.SpiritShopType.Pet:
			{
				petGroup.SetActive (true);
				godGroup.SetActive (false);
				exchangeButton.isEnabled = (showPetList.Count > 0);
				exchangeLabel.text = Localization.Get("SpiritExchangeButton");

				if (firstSwitchPet && isActiveAndEnabled)
				{
					this.SetupPetList();

					this.firstSwitchPet = false;
				}

				// The list prompt follows this mode's list, while the change-button prompt follows
				// the other kind's list and changes only while the component is active and
				// enabled.
				RecycleMainPage.ShowPetListPrompt((showPetList.Count > 0));
				if (isActiveAndEnabled)
				{
					RecycleMainPage.ShowChangeButtonPrompt((showGodList.Count > 0));
				}
			} break;
			case SpiritRecyclePage.SpiritShopType.God:
			{
				petGroup.SetActive (false);
				godGroup.SetActive (true);
				exchangeButton.isEnabled = (showGodList.Count > 0);
				exchangeLabel.text = Localization.Get("GodSpiritExchangeButton");

				if(firstSwitchGod && isActiveAndEnabled)
				{
					this.SetupGodList();

					this.firstSwitchGod = false;
				}

				RecycleMainPage.ShowPetListPrompt((showGodList.Count > 0));
				if (isActiveAndEnabled)
				{
					RecycleMainPage.ShowChangeButtonPrompt((showPetList.Count > 0));
				}
			} break;
		}
	}
	
	public void SetupPetList ()
	{
		List<object> petDataList = new List<object>();
		showPetList.Clear();
		
		// Keeps pets whose star data ID is at or above pet_star_limit and whose starSoul is
		// positive; e.g. with a limit of 5, ID 5 with soul 3 is listed, ID 5 with soul 0 is not.
		foreach (KeyValuePair<string, PetSerializedData_v2> item in MainGameController.RunningGame.playerInfo.PetList){
			//Filter pets that can be unsealed
			if (item.Value.starData.ID >= ServerSettingManager.Instance.pet_star_limit && item.Value.starSoul > 0)
			{
				showPetList.Add(item.Value);
				petDataList.Add(item.Value);
			}
		}

        petScroll.SetDataList(petDataList);
				
		// An empty result disables the exchange button.
		exchangeButton.isEnabled = (petDataList.Count > 0);
	}
	public void SetupGodList ()
	{
		List<object> godDataList = new List<object>();
		showGodList.Clear();

		// Same filter as SetupPetList, using starData.Id and god_star_limit.
		foreach (var item in MainGameController.RunningGame.playerInfo.GodPetList)
		{
			//Filter gods that can be unsealed
			if (item.Value.starData.Id >= ServerSettingManager.Instance.god_star_limit && item.Value.starSoul > 0)
			{
				showGodList.Add(item.Value);
				godDataList.Add(item.Value);
			}
			
		}

        godScroll.SetDataList(godDataList);

		exchangeButton.isEnabled = (godDataList.Count > 0);

	}

	//set UI data here
	protected void PetCellUpdate (GameObject go, object data)
	{
		// The scroll pool's data is cast to the pet type, so only pet entries may reach this
		// callback; a null entry leaves the icon as it was.
		var _data = (PetSerializedData_v2)data;

        PetIconController_v2 _icon = go.GetComponent<PetIconController_v2>();

        if (_data != null)
        {
            _icon.setupIcon(_data, PetIconController_v2.Mode.SpiritExchange);
        }
		
	}//end update cell
	
	protected void GodCellUpdate (GameObject go, object data)
	{
		// Same pattern for god cells, drawn in the SpiritExchange display mode.
		var _data = (GodSerializedData)data;
		
		GodBannerController controller = go.GetComponent<GodBannerController>();

		if (_data != null)
		{
			controller.importGodData(_data, GodBannerController.DisplayMode.SpiritExchange);
		}
		
	}//end update cell

	/// <summary>
	/// Sorts the shown list by descending rarity and sums starSoul per rarity; e.g. two SR entries
	/// with 4 and 6 soul give SR = 10.
	/// </summary>
	public void ShowExchangePopUp()
	{
		Dictionary<GameEngine_Pet.Rarity, int> petExchangeInfo = new Dictionary<GameEngine_Pet.Rarity, int>();
		Dictionary<GameEngine_Pet.Rarity, int> childGodExchangeInfo  = new Dictionary<GameEngine_Pet.Rarity, int>();

		switch (this.shopType) 
		{
		case SpiritRecyclePage.SpiritShopType.Pet:
		{
			showPetList.Sort((PetSerializedData_v2 x, PetSerializedData_v2 y) => y.rarity.CompareTo(x.rarity));
			
			foreach (var item in showPetList)
			{
				if(!petExchangeInfo.ContainsKey(item.rarity))
				{
					petExchangeInfo[item.rarity] = item.starSoul;
				}
				else
				{
					petExchangeInfo[item.rarity] = petExchangeInfo[item.rarity] +  item.starSoul;
				}
			}	
		}
			break;
		case SpiritRecyclePage.SpiritShopType.God:
		{
			showGodList.Sort((GodSerializedData x, GodSerializedData y) => y.rarity.CompareTo(x.rarity));
			
			foreach (var item in showGodList)
			{
				// Summon-collected gods are totaled in the same dictionary used for pets; every
				// other collect type goes into childGodExchangeInfo.
				if (item.collectType == CollectType.Summon)
				{
					if(!petExchangeInfo.ContainsKey(item.rarity))
					{
						petExchangeInfo[item.rarity] = item.starSoul;
					}
					else
					{
						petExchangeInfo[item.rarity] = petExchangeInfo[item.rarity] +  item.starSoul;
					}
				}
				else 
				{
					if(!childGodExchangeInfo.ContainsKey(item.rarity))
					{
						childGodExchangeInfo[item.rarity] = item.starSoul;
					}
					else
					{
						childGodExchangeInfo[item.rarity] =  childGodExchangeInfo[item.rarity] +  item.starSoul;
					}
				}
			}
		}
			break;
		}
		
		// If the popup or its component is missing, no data or callbacks are set.
		GameObject page = Resources.Load("Prefabs/Pages UI/SpiritRecycle/SpiritRecycleResultPopup") as GameObject;
		GameObject popup = CommonMethod.ShowPopUpPage(page, false);
		if (popup != null)
		{
			SpiritRecycleResultPopup component = popup.GetComponent<SpiritRecycleResultPopup>();
			if (component != null)
			{
				component.SetupData(petExchangeInfo, childGodExchangeInfo, this.shopType);
				// Both callbacks take a server JSON node; they differ only in that
				// ExchangeSucessCallback also hides the parent's list prompt.
				component.ExchangeCompleted = new SpiritRecycleResultPopup.ExchangeCompleteDelegate(this.ExchangeSucessCallback);
				component.ModifiedPetData = new SpiritRecycleResultPopup.ModifiedPetDataDelegate(this.ModifiedPetDataCallback);
			}
		}
	}
	
	/// <summary>
	/// Reads pet_serial or pet_god_serial entries by mode, updates only IDs already keyed in the
	/// player's list, then rebuilds the filtered list so the list and button reflect the new
	/// values.
	/// </summary>
	public void ExchangeSucessCallback(SimpleJSON.JSONNode petNode)
	{
		if (shopType == SpiritRecyclePage.SpiritShopType.Pet)
		{
			// A missing array key skips the updates but the list is still rebuilt.
			if (petNode["pet_serial"] != null)
			{
				foreach (SimpleJSON.JSONNode item in petNode["pet_serial"].AsArray)
				{
					if (MainGameController.RunningGame.playerInfo.PetList.ContainsKey(item["pet_serial_id"]))
					{
						MainGameController.RunningGame.playerInfo.PetList[item["pet_serial_id"]].UpdateSoulAfterRecycle(item);
					}
				}
			}
			
			
			this.SetupPetList();
			
		}
		else
		{
			if (petNode["pet_god_serial"] != null)
			{
				foreach (SimpleJSON.JSONNode item in petNode["pet_god_serial"].AsArray)
				{
					if (MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(item["pet_god_id"]))
					{
						MainGameController.RunningGame.playerInfo.GodPetList[item["pet_god_id"]].UpdateSoulAfterRecycle(item);
					}
				}
			}
			
			this.SetupGodList();
		}
		
		// Runs whatever number of entries remain after the rebuild.
		RecycleMainPage.UpdateCurrentPoint();
		RecycleMainPage.ShowPetListPrompt(false);
	}
	
	/// <summary>
	/// Same update as ExchangeSucessCallback, but the parent's list prompt is left unchanged.
	/// </summary>
	public void ModifiedPetDataCallback(SimpleJSON.JSONNode petNode)
	{
		if (shopType == SpiritRecyclePage.SpiritShopType.Pet)
		{
			if (petNode["pet_serial"] != null)
			{
				foreach (SimpleJSON.JSONNode item in petNode["pet_serial"].AsArray)
				{
					if (MainGameController.RunningGame.playerInfo.PetList.ContainsKey(item["pet_serial_id"]))
					{
						MainGameController.RunningGame.playerInfo.PetList[item["pet_serial_id"]].UpdateSoulAfterRecycle(item);
					}
				}
			}
			
			this.SetupPetList();
		}
		else
		{
			if (petNode["pet_god_serial"] != null)
			{
				foreach (SimpleJSON.JSONNode item in petNode["pet_god_serial"].AsArray)
				{
					if (MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(item["pet_god_id"]))
					{
						MainGameController.RunningGame.playerInfo.GodPetList[item["pet_god_id"]].UpdateSoulAfterRecycle(item);
					}
				}
			}
			
			this.SetupGodList();
		}
		
		RecycleMainPage.UpdateCurrentPoint();
		
	}
}
