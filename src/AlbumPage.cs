/*
 * Shows an album with a character tab and a companion tab, plus a count of how many entries the
 * player has unlocked. Start sets up the scroll pool and selects the first tab. Each tab handler
 * rebuilds a mixed list and hands it to the scroll module: owned records stand for unlocked
 * entries and strings stand for locked ones. The module calls OnCellUpdate for each cell.
 */
using UnityEngine;
using System.Linq;
using GameEngine_Pet;
using System.Collections.Generic;
using System;

public class AlbumPage : PageControllerBase {

	int unlockNum;
	int totalNum;

	public UILabel numLabel;
	public UIScrollView scrollView;
	public UIScrollModule scrollModule;
	public UIPanel countPanel;
	public TabBar buttonBar;
	public GameObject charactersButton;
	public GameObject monstersButton;
	public GameObject albumBox;

	GameEngine_Pet.PetSerializedData_v2 petSerializedData;
	public ImageFromFile bg_loader;
	/// <summary>
	/// 0 for the character tab, 1 for the companion tab; read by OnDetailButtonClick.
	/// </summary>
	int mode;

	public override void pageSignature () {
		signature = PageSignature.TeamArrangementPage;
	}

	public override void Start() 
	{
		base.Start();
		StartCoroutine(scrollModule.initPool(10, OnCellUpdate, 1, 2));
		countPanel.sortingOrder = 101;
		// Assigned before the first tab is clicked, so a selection raised by that click can reach
		// onTabBarSelected and fill the list.
		buttonBar.OnTabBarSelected = onTabBarSelected;
		buttonBar.ButtonDidClick(buttonBar.TabBtns[0]);
		scrollView.gameObject.GetComponent<UIPanel>().sortingOrder = 5;
	}

	void OnCellUpdate(GameObject go, object data)  {
		AlbumBox albumBox = go.GetComponent<AlbumBox> ();

		// Types are matched exactly, so an entry of any other type, including a subclass, leaves
		// the cell unchanged.
		if (data.GetType () == typeof(PetSerializedData_v2)) {
			albumBox.Setup ((CharacterBaseInfo_v2)data);
		} else if (data.GetType () == typeof(string)){
			albumBox.Setup ((string)data);
		} else if (data.GetType () == typeof(UserCompanionRecord)){
			albumBox.Setup ((UserCompanionRecord)data);
		}
	}

	protected void onTabBarSelected(int selectedIndex)
	{
		switch (selectedIndex) {
		case 0:
			OnCharactersButtonClick ();
			break;
		case 1:
			OnMonstersButtonClick ();
			break;
		}
	}

	public void OnCharactersButtonClick()
    {
        mode = 0;
		Title = Localization.Get("album_title");
		bg_loader.Unload ();
		bg_loader.LoadTex ("/menu/album_bg.png");
		
		this.unlockNum = 0;
		this.totalNum = 0;
        // OrderBy is stable, so the second sort groups by rarity while keeping pet_id order inside
        // each rarity.
        var petList = PetConfigManager.instance.petConfigMap.Values
                          .OrderBy(pet => pet.pet_id)
                          .OrderBy(pet => pet.rarity);

		List<object> dataList = new List<object>();
        foreach (var petConfig in petList)
		{
			if (!petConfig.is_enemy)
			{
				this.totalNum += 1;
				try
				{
                    // First throws when the player owns no pet with this id; the catch turns that
                    // into null, meaning locked.
                    petSerializedData = MainGameController.RunningGame.playerInfo.PetList.Values.First(x => x.pet_id == petConfig.pet_id);
				}
				catch (Exception)
				{
					petSerializedData = null;
				}
				if (petSerializedData != null) {
					this.unlockNum++;
					dataList.Add (petSerializedData);
				} else {
					// Locked characters appear as their lowercase rarity name instead of a record.
					dataList.Add (petConfig.rarity.ToString().ToLower());
				}
			}
		}

        scrollModule.SetDataList(dataList, false);
		// For example, 3 owned out of 10 non-enemy pets shows 3/10.
		numLabel.text = this.unlockNum + "/" + this.totalNum;

	}

	public void OnMonstersButtonClick()
	{
        mode = 1;
		Title = Localization.Get("album_boss_title");
		bg_loader.Unload ();
		bg_loader.LoadTex ("/menu/album_bg2.png");
        
		this.unlockNum = 0;
        this.totalNum = 0;
		List<object> dataList = new List<object>();
		foreach(var value in CompanionManager.Instance.CompanionSettings)
		{
			// Stays an empty string when no user record matches, marking the companion as locked.
			object data = string.Empty;
			this.totalNum += 1;
			foreach (var userCompanionRecord in CompanionManager.Instance.UserCompanions) {
				if (userCompanionRecord.Value.id == value.Value.id) {
					this.unlockNum++;
					data = userCompanionRecord.Value;
					break;
				}
			}
			dataList.Add (data);
		}
        scrollModule.SetDataList(dataList, false);
        numLabel.text = this.unlockNum + "/" + this.totalNum;
	}

	public void OnDetailButtonClick()
	{
		switch (this.mode) {
		default:
			Utility.ShowConfirmDialog(Localization.Get("album_rule_title"), Localization.Get("album_rule"));
			break;
		case 1:
			Utility.ShowConfirmDialog (Localization.Get ("album_boss_rule_title"), Localization.Get ("album_boss_rule"));
			break;
		}
	}

}
