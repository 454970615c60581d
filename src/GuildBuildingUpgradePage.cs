/*
 * Runs the popup for upgrading a guild building, where players donate materials toward the next
 * level or confirm a level-up once enough EXP has built up. SetupData fills one material cell per
 * required item, and each cell reports quantity changes through onItemQTYChanged. That handler
 * keeps _selectedItems, which maps item id to chosen quantity, and both UpdateButton and
 * calculateTotalAddedExp turn that map into preview EXP. btn_confirmClicked either opens the
 * level-up popup or posts the donation. Both paths end in levelupResponse, which refreshes cached
 * building data and the material cells, plays an animation, and raises onQualityUp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using SimpleJSON;

public class GuildBuildingUpgradePage : PopupPageContainer
{
	public delegate void ClosePetQualityPageDelegate(GuildBuildingItem newData);
	/// <summary>
	/// Invoked at the end of levelupResponse with the building data this page was set up with.
	/// </summary>
	public ClosePetQualityPageDelegate onQualityUp;

	[SerializeField]
	private UILabel lb_Title;
	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]
	private UIButton btn_qualityUp;
	[SerializeField]
	private UIGrid _listGrid;
	[SerializeField]
	private UILabel lb_qualityBtn;
	[SerializeField]
	private UILabel lb_close;

	[SerializeField]
	private GameObject _listCellPrefab;
	[SerializeField]
	private GuildBuildingCell _buildingCell;
	public UILabel levelMaxLabel;

	public GameObject levelUpPopupPrefab;

	[SerializeField]
	protected List<GuildBuildingMaterialCell> need_materialList = new List<GuildBuildingMaterialCell>();

	protected GuildBuildingItem _buildingData;
	/// <summary>
	/// Set while a donation request is in flight, so that repeated confirm clicks return early.
	/// </summary>
	public bool isApi;
	/// <summary>
	/// Maps item id to the quantity currently chosen for donation; entries whose quantity drops to
	/// zero are removed.
	/// </summary>
	private Dictionary<string, int> _selectedItems = new Dictionary<string, int>();

	protected override void Awake()
	{
		base.Awake();

		lb_qualityBtn.text = Localization.Get("upgrade");
		lb_close.text = Localization.Get("close");
		lb_Title.text = Localization.Get("guildBuildingUpgrade");

		// Starts disabled until SetupData calls UpdateButton.
		btn_qualityUp.isEnabled = false;
	}

	protected override void Start()
	{
		base.Start();
		_scrollView.ResetPosition();
	}

	/// <summary>
	/// Runs as a coroutine, so callers must start it with StartCoroutine; the loading indicator
	/// shown here is hidden only when the coroutine finishes.
	/// </summary>
	public IEnumerator SetupData(GuildBuildingItem buildingData)
	{
		_buildingData = buildingData;
		_buildingCell.ImportData(buildingData);

		PlayerData _playerData = MainGameController.RunningGame.playerInfo;

		Utility.showLoadingIndicator(false,0.1f);

		// Material cells are built only while the building's level is below the cap from
		// GuildLevel; otherwise the max-level label is shown instead.
		if (_buildingData.Level < GuildLevel())
		{
			levelMaxLabel.gameObject.SetActive(false);

			_listGrid.gameObject.SetActive(true);
			for (int i = 0; i < buildingData.MaterialList.Count; i++)
			{
				GameObject newItem = Instantiate(_listCellPrefab);
				newItem.transform.parent = _listGrid.gameObject.transform;
				newItem.transform.localPosition = Vector3.zero;
				newItem.transform.localScale = Vector3.one;

				GuildBuildingMaterialCell materialCell = newItem.GetComponent<GuildBuildingMaterialCell>();
				ItemData material = buildingData.MaterialList[i];
				int itemQTY = 0;
				// Shows the player's stock for the item, and for each earlier list entry with the
				// same item id subtracts this entry's required quantity; an item the player
				// doesn't own shows zero.
				if(_playerData.itemDict.ContainsKey(material.Item_id)){
					itemQTY = _playerData.itemDict[material.Item_id].ItemQTY;
					for(int j = 0;j < i;j++){
						ItemData temp = buildingData.MaterialList[j];
						if(temp.Item_id.Equals(material.Item_id)){
							itemQTY = itemQTY - material.ItemQTY;
						}
					}
				}
				materialCell.setupItem(material,itemQTY,false);
				need_materialList.Add(materialCell);
				materialCell.OnItemQTYChanged += onItemQTYChanged;
				_listGrid.enabled = true;
				_listGrid.Reposition();
				// Yields a frame after every fifth cell (i = 5, 10, ...) so that long lists are
				// built across several frames.
				if (i % 5 == 0 && i > 0)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			_listGrid.enabled = true;
			_listGrid.Reposition();
		}
		else
		{
			_listGrid.gameObject.SetActive(false);
			levelMaxLabel.gameObject.SetActive(true);
		}

		UpdateButton();
		Utility.hideHalfLoadingIndicator();
	}

	/// <summary>
	/// Returns the level cap the building must stay below to be upgraded. The lobby's cached level
	/// is used, falling back to the guild rank when that level is 0. The lobby itself gets a cap of
	/// 999, and a building already at MaxLevel gets 1, so the level-below-cap check fails for any
	/// level of 1 or more.
	/// </summary>
	public int GuildLevel()
	{
		GuildBuildingItem guildBuildingSetup = ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID];


		int Level = guildBuildingSetup.Level != 0 ? guildBuildingSetup.Level : GuildPageCotorller.instance.guildData.GuildRank;

		if(_buildingData.ID == GuildBuildingItem.GUILD_BUILDING_LOBBY_ID)//if is lobby
		{
			Level = 999;
		}
		if(_buildingData.Level == _buildingData.MaxLevel)//if is max level 
		{
			Level = 1;
		}

		return Level;
	}

	public void UpdateButton()
	{
		// canLevelUp means the building already holds enough EXP for the next level, so the button
		// confirms a level-up rather than a donation.
		bool canLevelUp = _buildingCell.GuildBuildingData.EXP >= _buildingCell.NextLevelBaseExp();
		int value = 0;
		int count = 0;
		long newBuildingEXP = 0;
		foreach (KeyValuePair<string, int> item in _selectedItems)
		{
			// Each selected item adds the integer formed by the last three characters of its id,
			// times 5, times its quantity. For example, an id ending in "020" with quantity 2 adds
			// 20 * 5 * 2 = 200. TryParse leaves the value at 0 when those characters are not a
			// number.
			int.TryParse(item.Key.Substring(item.Key.Length-3,3), out value);
			count += (value * 5 * item.Value);
		}
		newBuildingEXP =  count;
		// Enabled when a level-up is ready or the selection adds positive EXP, and in both cases
		// only while the building is below its level cap.
		btn_qualityUp.isEnabled = ((canLevelUp || ((!canLevelUp) && newBuildingEXP > 0)) && _buildingData.Level < GuildLevel() );
		lb_qualityBtn.text = canLevelUp ? Localization.Get("upgrade") : Localization.Get("donate");
	}


	void onItemQTYChanged(GuildBuildingMaterialCell cell, int qty, bool skipExpChangeChecking, bool fromResponse)
	{
		// Uses the EXP already held plus the EXP from the current selection. Once that reaches the
		// next level, a new item or a higher quantity is undone through ReduceItem, and the
		// handler returns before recording it.
		bool canLevelUp = _buildingCell.GuildBuildingData.EXP+ calculateTotalAddedExp() >= _buildingCell.NextLevelBaseExp();
		if (canLevelUp)
		{
			if (!_selectedItems.ContainsKey(cell.ItemData.Item_id) ||
			   _selectedItems[cell.ItemData.Item_id] < qty)
			{
				cell.ReduceItem(true);
				return;
			}
		}
		_selectedItems[cell.ItemData.Item_id] = qty;
		if (_selectedItems[cell.ItemData.Item_id] == 0)
		{
			_selectedItems.Remove (cell.ItemData.Item_id);
		}

		if(!skipExpChangeChecking){
			// The preview shows no added EXP when the change came from a server response. If the
			// cell refuses the previewed amount, the item is reduced again.
			if (!_buildingCell.AddExpPreview(fromResponse ? 0 : calculateTotalAddedExp()))
			{
				cell.ReduceItem(true);
			}
		}

		UpdateButton ();
	}
	/// <summary>
	/// Computes the same EXP total as UpdateButton. It also sets the button's enabled state as a
	/// side effect, so calling it refreshes the button.
	/// </summary>
	long calculateTotalAddedExp()
	{
		int value = 0;
		int count = 0;
		long newBuildingEXP = 0;
		foreach (KeyValuePair<string, int> item in _selectedItems)
		{
			int.TryParse(item.Key.Substring(item.Key.Length-3,3), out value);
			count += (value * 5 * item.Value);
		}
		newBuildingEXP =  count;

		bool canLevelUp = _buildingCell.GuildBuildingData.EXP >= _buildingCell.NextLevelBaseExp();

		btn_qualityUp.isEnabled = ((canLevelUp || ((!canLevelUp) && newBuildingEXP > 0)) && _buildingData.Level < GuildLevel());

		return newBuildingEXP;
	}

	public void btn_confirmClicked()
	{
		if (isApi) return;

		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		// With enough EXP, the level-up is confirmed through a separate popup, whose callback
		// feeds the server response into levelupResponse.
		if (_buildingCell.GuildBuildingData.EXP >= _buildingCell.NextLevelBaseExp())
		{
			GameObject newPage = CommonMethod.ShowPopUpPage(levelUpPopupPrefab,false);
			if (newPage.GetComponent<GuildBuildingLevelUpPage>() != null)
			{
				newPage.GetComponent<GuildBuildingLevelUpPage>().Setup(_buildingData);
				newPage.GetComponent<GuildBuildingLevelUpPage>().onQualityUp = delegate(JSONNode responseObject)
				{
					StartCoroutine(levelupResponse(responseObject));
				};
			}
		}
		else
		{

			// Request body: building_id plus an items array holding one {item_id, value} object
			// per selected item.
			JSONNode parameter = JSON.Parse("{}");
			parameter.Add("building_id",new JSONData(_buildingData.ID));
		
			JSONNode itemsNode = JSON.Parse("[]");
			foreach(KeyValuePair<string, int> item in _selectedItems)
			{
				JSONNode itemNode = JSON.Parse("{}");
				itemNode.Add("item_id",new JSONData(item.Key));
				itemNode.Add("value",new JSONData(item.Value));
				itemsNode.Add(itemNode);
			}
			parameter.Add("items",itemsNode);
			
			Hashtable hash = new Hashtable();
			hash.Add("data", parameter);

			isApi = true;
			Utility.showLoadingIndicator();

			APIRequest request = new APIRequest(APIPath.GuildBuildingUpdate, NetworkHandler.HTTP_METHOD_POST, hash);
			// On success, the donation is logged, the refresh and animation coroutine starts, and
			// the in-flight flag clears. The two failure-side callbacks hide the loader and ask
			// the building navigation page to reload; the error path also closes all popups first.
			APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseObject)
			                                                 {
				// update ual
				UserActivityStream.Instance.GuildBuildingUp(
					_buildingData.ID, 
					_selectedItems
				);
				
				// show animation
				StartCoroutine(levelupResponse(responseObject));
				
				isApi = false;

			}, delegate(WWW www, APIError apiError)
			                                                 {
				Utility.hideHalfLoadingIndicator();
				MainGameController.RunningGame.pageManager.removeAllPopupPage();
				if (GuildBuildingNavPage.instance != null)
				{
					GuildBuildingNavPage.instance.getDetail();
				}
				
				isApi = false;

			}, delegate(JSONNode UpdatedObj)
			{
				Utility.hideHalfLoadingIndicator();
				if (GuildBuildingNavPage.instance != null)
				{
					GuildBuildingNavPage.instance.getDetail();
				}
				
				isApi = false;

			}, 10f);
		}
	}


	/// <summary>
	/// Applies the server response and replays the UI update, waiting a frame whenever refreshing
	/// cells has taken 10 ms or more.
	/// </summary>
	protected IEnumerator levelupResponse(JSONNode responseObject)
	{
		int origBuildingLevel = _buildingCell.GuildBuildingData.Level;

		// parse the response
		if (responseObject != null && responseObject["meta_value"] != null)
		{
			// Every key under meta_value that names a building in the cached settings updates that
			// building's meta data; unknown keys are ignored.
			foreach(string key in responseObject["meta_value"].Keys)
			{
				if (ServerSettingManager.Instance.dict_GuildBuildingsInfo.ContainsKey(key))
				{
					ServerSettingManager.Instance.dict_GuildBuildingsInfo[key].UpdateMeta(responseObject["meta_value"][key]);
				}
			}
		}

		// Reloads the shown building from the cache just updated, so the level read below reflects
		// the response.
		_buildingCell.ImportData(ServerSettingManager.Instance.dict_GuildBuildingsInfo[_buildingData.ID]);
		
		// remove the materials with update animation.
		Stopwatch frameWatch = new Stopwatch();
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		for (int i = 0; i < _buildingData.MaterialList.Count; i ++)
		{
			// Start resumes timing without zeroing it, so time adds up across cells until a yield
			// triggers Reset.
			frameWatch.Start();
			GuildBuildingMaterialCell materialCell = need_materialList[i];
			ItemData material = _buildingData.MaterialList[i];
			int itemQTY = 0;
			if (playerData.itemDict.ContainsKey(material.Item_id))
			{
				itemQTY = playerData.itemDict[material.Item_id].ItemQTY;
			}
			// Passing true lets the cell play its update animation while it shows the player's new
			// stock.
			materialCell.setupItem(material, itemQTY, true);

			if (frameWatch.ElapsedMilliseconds >= 10)
			{
				yield return new WaitForEndOfFrame();
				frameWatch.Reset();
			}
		}

		_buildingCell.ResetCurrentEXP();
		// Set the data
		if (onQualityUp != null)
		{
			onQualityUp(_buildingData);
		}

		//animation
		GameObject animation_object = null;
                
		string animation_str = string.Empty;

		int newBuildingLevel = _buildingCell.GuildBuildingData.Level;
		// A higher level after the update plays the burst effect and the level-up sound; otherwise
		// an EXP gain effect plays. The two prefabs use differently cased animation names.
		if(newBuildingLevel > origBuildingLevel)
		{
			animation_object = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp_Burst"));
			animation_str = "Play";
			
			SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
			
		}
		else
		{
			animation_object = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
			animation_str = "play";
			
			SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingEXP);
		}
		
		UpdateButton();
                
		animation_object.transform.parent = _buildingCell.IconSprite.gameObject.transform;
		animation_object.transform.localScale = Vector3.one;
		animation_object.transform.localPosition = Vector3.zero;
		
		// Sets the effect's render order to 211 after parenting it to the building icon.
		Utility.ResetRenderOrder(animation_object, 211);
		
		SkeletonAnimation skeletonAnim = animation_object.GetComponentInChildren<SkeletonAnimation>();
		if (skeletonAnim != null)
		{
			skeletonAnim.state.SetAnimation(0, animation_str, false);
			// The effect is destroyed after 4 seconds only when a skeleton animation was found in
			// it.
			Destroy(animation_object, 4f);
		}
		
		Utility.hideHalfLoadingIndicator();
	}
}
