/*
 * Shows the album page for one pet, which Setup must supply before Start runs. Start requests the
 * player's CG data and waits for the API; only then does it run base initialization, build a
 * scroll pool whose cells are filled by OnCellUpdate, and call InternalSetUp. InternalSetUp reads
 * the pet's CG config and, when that config has exactly one setting, makes one CginfoData per CG,
 * marking an entry unlocked when its id appears in the pet's cgArray. The detail panel is moved
 * under the nav title bar while the title bar is shown and is put back afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet;
using SimpleJSON;

public class EventAlbumPage : PageControllerBase {

	public UIScrollView scrollView;
	public UIScrollModule scrollModule;

	public UIPanel evemtDetailPanel;
	public ImageFromFile bg_loader;

	private Transform eventDetailPanelParent;
	private CharacterBaseInfo_v2 pet;

	public override void pageSignature()
	{
		signature = PageSignature.EventAlbumPage;
	}
	
	public override void Start()
	{
		StartCoroutine(GetPetCgData());
	}

	/// <summary>
	/// Base initialization and the album build are held back until the CG data request has
	/// finished.
	/// </summary>
	IEnumerator GetPetCgData()
	{
		MainGameController.GetPlayerPetCgData();
		
		yield return APIRequester.WaitAPIFinish();
		
		base.Start ();
		
		StartCoroutine(scrollModule.initPool(10, OnCellUpdate, 1, 2));
		
		scrollView.gameObject.GetComponent<UIPanel>().sortingOrder = 5;
		
		InternalSetUp();
	}

	public void DetailButtonClick() {
		Utility.ShowConfirmDialog(Localization.Get("event_album_rule_title"), Localization.Get("event_album_rule"), null, null, true, false);
	}
	
	void OnCellUpdate(GameObject go, object data)
	{
		var albumBox = go.GetComponent<EventAlbumBox>();
		CginfoData _data = (CginfoData)data;
		albumBox.Setup(_data.characterBaseInfo, _data.cgId, _data.itemType);
	}

	public override void TitleBarBeforeIn()
	{
		base.TitleBarBeforeIn();
		
		if (evemtDetailPanel != null) {
			// The original parent is saved so that TitleBarAfterOut can reattach the panel there;
			// the true flag keeps the panel's world position across both moves.
			eventDetailPanelParent = evemtDetailPanel.transform.parent;
			evemtDetailPanel.transform.SetParent(NavBar.Instance.navTitleBar.transform, true);
		}
	}
	
	public override void TitleBarAfterOut()
	{
		base.TitleBarAfterOut();
		
		evemtDetailPanel.transform.SetParent(eventDetailPanelParent, true);
	}

	public void Setup(CharacterBaseInfo_v2 pet)
	{
		this.pet = pet;
	}
	
	public void InternalSetUp()
	{
		Title = pet.Name.ToUpper () + "'S ALBUM";
		
		if (evemtDetailPanel != null) {
			evemtDetailPanel.sortingOrder = 101;
		}
		
		PetConfigData cgConfigData = PetConfigManager.instance.GetPetConfigData(pet.pet_id);
		if (cgConfigData == null) {
			return;
		}
		
		int cgSettingCount = cgConfigData.cgSettingList.Count;
		
		// Only a config with exactly one CG setting fills the list; any other count leaves the
		// scroll module without data.
		switch (cgSettingCount) {
		case 1:
			List<object> dataList = new List<object> ();
			PetCgData setting = cgConfigData.cgSettingList [0];
		
			List<PetCgInfo> cginfos=setting.cgInfoList;
			
			CginfoData cginfoData;
			foreach (PetCgInfo cg in cginfos)
			{
				cginfoData=new CginfoData();
				cginfoData.characterBaseInfo=pet;
				// Ids are list positions counted from 1, so the third entry gets "3". An unlocked
				// entry becomes Spine or CG according to that entry's isSpine flag.
				cginfoData.cgId=(dataList.Count+1).ToString();
				if(FindCgId(pet,cginfoData.cgId))
				{
					cginfoData.itemType=cg.isSpine?EventAlbumBox.AlbumItemType.Spine:EventAlbumBox.AlbumItemType.CG;
				}
				else
				{
					cginfoData.itemType=EventAlbumBox.AlbumItemType.UnClaimedCgOrSpine;
				}
				dataList.Add(cginfoData);
			}
			scrollModule.SetDataList (dataList, false);
			break;
		}
	}

	/// <summary>
	/// Does a linear search of the pet's owned CG ids by string equality; a null pet or a null
	/// array counts as not owned.
	/// </summary>
	bool FindCgId(CharacterBaseInfo_v2 serialData,string cgId)
	{
		if (serialData == null || serialData.cgArray == null)
			return false;
		
		for (int j = 0; j < serialData.cgArray.Length; j++) {
			if (serialData.cgArray [j].Equals(cgId)) {
				return true;
			}
		}
		return false;
	}

	public class CginfoData
	{
		public CharacterBaseInfo_v2 characterBaseInfo;
		public string cgId;
		public EventAlbumBox.AlbumItemType itemType;
	}
}
