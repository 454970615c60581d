/*
 * Builds and drives a scrollable list of gods in one of two modes: browsing every god, where a tap
 * opens details or summons, or one-shot selection of a god for a team. The loading coroutine
 * copies the server catalogue into allGods, uses the player's own entry for each owned god, sorts
 * the list and hands it to the scroll module. The module's cell callback binds each pooled banner
 * to a god and attaches the click and long-press handlers. Taps go through ClickGod, which opens
 * the detail page, starts a summon request, or reports the chosen god through confirmSelection and
 * leaves the page. The static preSelectedGod is read once at load into selectedGod, which later
 * decides whether a tap changes anything.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class GodsPackPage : CharacterBackpackPage
{
	#region private Member
	/// <summary>
	/// Catalogue of gods keyed by pet_id, filled during loading; a successful summon refreshes its
	/// entry.
	/// </summary>
	public Dictionary<string,GameEngine_Pet.GodBaseInfo> allGods = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
	public Dictionary<string, GameEngine_Pet.GodBaseInfo> showGods = new Dictionary<string, GameEngine_Pet.GodBaseInfo>();
	#endregion
	
	#region public member
	public UIScrollModule _godScrollModule;
	public Transform bannerPool;
	/// <summary>
	/// Upper bound on pooled banners; loading pools the smaller of this and the catalogue size, so
	/// a catalogue of 2 gods pools 2 cells.
	/// </summary>
	protected const int displayLimit = 4;
	
	/// <summary>
	/// When true, loading and RefreshList skip gods the player does not own; loading sets it from
	/// the mode.
	/// </summary>
	public bool onlyOwned = false;
	/// <summary>
	/// Gates OnLongPress; it is set false whenever a CoopRoomWaitingNavPage is on the navigation
	/// stack.
	/// </summary>
	public bool canTapDetail = false;
	
	/// <summary>
	/// Zero-based here; the UpdateGodTeam request sends teamId + 1, so team 0 goes out as 1.
	/// </summary>
	public int teamId;
	#endregion
	
	//Page Common Method
	#region Page Common Method
	public static GameEngine_Pet.GodSerializedData preSelectedGod; // used to pass prefered selection to GodList
	/// <summary>
	/// ClickGod compares its pet_id with the tapped god and skips any update when the same god is
	/// tapped again.
	/// </summary>
	public static GameEngine_Pet.GodSerializedData selectedGod;
	
	/// <summary>
	/// When set, ClickGod refuses gods already on exploration and skips the server call; the exit
	/// action resets it.
	/// </summary>
	public bool isExploreTeamSelect = false;
	
	public bool isPVPTowerTeamSelect = false;
	
	public bool inCoopPage = false;
	
	public override void Start()
	{
		base.Start();
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
	}
	
	/// <summary>
	/// Sorts gods with SerialGodData before those without. When both have it, unlocked entries
	/// (starData.Id not -1) come before locked ones. Ties fall back to a string comparison of
	/// pet_id, so an owned "8020" precedes an unowned "8001".
	/// </summary>
	private int SortMethod(GameEngine_Pet.GodBaseInfo x, GameEngine_Pet.GodBaseInfo y)
	{
		if(x.SerialGodData == null || y.SerialGodData == null)
		{
			if(x.SerialGodData != null) return -1;
			else if(y.SerialGodData != null) return 1;
		}
		else
		{
			int xId = x.SerialGodData.starData.Id;
			int yId = y.SerialGodData.starData.Id;
			if(xId != -1 && yId == -1) return -1;
			else if(xId == -1 && yId != -1) return 1;			
		}
		return x.pet_id.CompareTo(y.pet_id);
	}
	
	/// <summary>
	/// Runs when the page is returned to. It checks the stack for a coop waiting page again, since
	/// the stack may have changed. It then reimports every banner so changes made on other pages
	/// show, and hides the sort button.
	/// </summary>
	public override void WillBeBack()
	{
		base.WillBeBack();
		
		hadCoopRoom = false;
		foreach (PageControllerBase pagebase in pageManager.navPagesList) {
			if(pagebase.GetType() == typeof(CoopRoomWaitingNavPage))
			{
				hadCoopRoom = true;
				break;
			}
		}
		canTapDetail = !hadCoopRoom;
		NavBar.Instance.ShowChatButton(true,!hadCoopRoom);

		foreach(GodBannerController g in _godScrollModule._listGrid.GetComponentsInChildren<GodBannerController>())
		g.Reimport();


		NavTitleBar _navTitleBar = NavBar.Instance.navTitleBar;
		_navTitleBar.sortBtn.button.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Title and onlyOwned are set only for the two known modes; any other mode keeps their
	/// previous values.
	/// </summary>
	protected override System.Collections.IEnumerator loading()
	{
		if (this.mode == CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack) 
		{
				this.title = Localization.Get ("god_backpack");
				onlyOwned = false;
		} else if (mode == CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection) {
				this.title = Localization.Get ("god_select");
				onlyOwned = true;
		}
		
		// Keys by the entry's own pet_id rather than the catalogue's key.
		foreach (KeyValuePair<string, GameEngine_Pet.GodBaseInfo> godInfo in ServerSettingManager.Instance.dict_AllGodBaseInfo)
		{
			string key = godInfo.Value.pet_id;
			allGods[key] = godInfo.Value;
		}
		
		selectedGod = preSelectedGod;
		preSelectedGod = null;
		PlayerData player = MainGameController.RunningGame.playerInfo;
		List<object> godList = new List<object>();
		foreach (string petId in allGods.Keys)
		{
			// A god counts as owned only if the player's entry has non-null starData with Id >= 0.
			// Owned gods are listed by the player's entry, all others by the catalogue entry.
			bool isOwned = player.GodPetList.ContainsKey(petId) && player.GodPetList[petId].starData != null && player.GodPetList[petId].starData.Id >= 0;
			if (onlyOwned && !isOwned) continue; 
			if (isOwned)
			{
				godList.Add(player.GodPetList[petId]);
			}
			else
			{
				godList.Add(allGods[petId]);
			}
		}
		godList.Sort((x, y) => SortMethod((GameEngine_Pet.GodBaseInfo)x, (GameEngine_Pet.GodBaseInfo)y));
		
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		// During the summon and add-to-team tutorial steps, god "8016" is moved to the front when
		// owned, so the tutorial banner comes first.
		if (step == TutorialStepID.GodPetSummon || step == TutorialStepID.GodPetAddTeam) {
			
			if (player.GodPetList.ContainsKey("8016") && player.GodPetList["8016"].starData != null && player.GodPetList["8016"].starData.Id >= 0)
			{
				//only first as current TPE god
				godList.Remove(player.GodPetList["8016"]);
				godList.Insert(0, player.GodPetList["8016"]);
			}
		}
		// Selection mode prepends a placeholder whose pet_id is "Remove"; the cell callback and
		// ClickGod recognise it by that id and use it to clear the slot.
		if (mode == CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection)
		{
			godList.Insert(0, new GameEngine_Pet.GodBaseInfo("Remove"));
		}
		
		_godScrollModule.poolObject = bannerPool;
		// The pool is built before SetDataList fills it with data.
		yield return StartCoroutine(_godScrollModule.initPool(Math.Min(allGods.Count, displayLimit), new UIScrollModule.OnCellUpdate(this.scrollingUpdate_GodCell), 1, 2));
		_godScrollModule.SetDataList(godList, false, 0);
		yield return new WaitForSeconds(0.05f);
		// The panel's alpha is zeroed so the fade-in that follows starts from invisible.
		this.godScrollView.GetComponent<UIPanel>().alpha = 0f;
		CommonMethod.faldInOut(this.godScrollView.gameObject, 1f, 0.3f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
		this.godScrollView.ResetPosition();
		
		// Points the drag area at the god scroll view and fits its collider.
		myDragScroll.TargetScrollView = godScrollView;
		myDragScroll.resizeCollisionBox();
		
		}
	
	/// <summary>
	/// Rebuilds the list from allGods, using the same ownership filter and Remove placeholder as
	/// loading. It always lists catalogue entries and does not apply the tutorial reordering.
	/// </summary>
	public void RefreshList()
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;	
		
		List<string> allGodList = new List<string>(allGods.Keys);
		allGodList.Sort((x, y)=> {
			return SortMethod(allGods[x], allGods[y]);
		});
		
		System.Collections.Generic.List<object> godList = new System.Collections.Generic.List<object>();
		
		foreach (string petId in allGodList)
		{
			if (onlyOwned)
			{
				if (!player.GodPetList.ContainsKey(petId)
				    || player.GodPetList[petId].starData == null || player.GodPetList[petId].starData.Id < 0)
					continue;	
			}
			godList.Add(allGods[petId]);
		}
		if (mode == CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection)
		{
			godList.Insert(0, new GameEngine_Pet.GodBaseInfo("Remove"));
		}
		
		_godScrollModule.SetDataList(godList, false, 0);
		
	}
	
	
	#region PageManagerDelegate
	/// <summary>
	/// Sets the title bar mode and looks for a coop waiting page on the stack. If one is found, it
	/// hides the bottom bar and disables long-press details. If pageManager is null, startupUIMode
	/// keeps its previous value.
	/// </summary>
	public override System.Collections.IEnumerator willAppear()
	{
		NavBar.Instance.TitleBarMode = startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		pageManager = MainGameController.RunningGame.pageManager;
		hadCoopRoom = false;
		if(pageManager != null)
		{
			foreach (PageControllerBase pagebase in pageManager.navPagesList) {
				if(pagebase.GetType() == typeof(CoopRoomWaitingNavPage))
				{
					hadCoopRoom = true;
					break;
				}
			}
			canTapDetail = !hadCoopRoom;
			NavBar.Instance.ShowChatButton(true,!hadCoopRoom);
			if(hadCoopRoom) startupUIMode = NavBar.NavBarMode._1HiddenBottomBar;
			else startupUIMode = NavBar.NavBarMode._0Normal;
		}	
		NavBar.Instance.SetUIMode(startupUIMode, true);
				
		return base.willAppear();
	}
	
	/// <summary>
	/// Handles a pending restore action. If its Info has a "god_id" the player owns, that god is
	/// opened through ClickGod with no banner. Otherwise RestorePageActionEnd is called; it is not
	/// called here when the god is found.
	/// </summary>
	public override void didAppear()
	{
		if (ContentPanel.canBeAnchored)
		{
			ContentPanel.ResetAndUpdateAnchors();	
			ContentPanel.SetAnchor((Transform)null);
		}
		NavTitleBar _navTitleBar = NavBar.Instance.navTitleBar;
		_navTitleBar.sortBtn.button.gameObject.SetActive(false);

		bool needRestore = false;
		
		RestorePageAction restore = MainGameController.RunningGame.RestorePageAction;
		if (restore.Info != null && restore.Info.ContainsKey("god_id"))
		{
			string godId = restore.Info["god_id"] as string;
			PlayerData player = MainGameController.RunningGame.playerInfo;
			if (player.GodPetList.ContainsKey(godId))
			{
				ClickGod(player.GodPetList[godId]);
			}
			else needRestore = true;
		}
		if (needRestore) MainGameController.RunningGame.RestorePageActionEnd();		
		
		tutorialCheck();
	}
	
	
	
	
	#endregion
	#endregion
	
	/// <summary>
	/// Called by the scroll module for each cell it shows. Banners default to NonSummoned display,
	/// or DeathMatch in death match mode, and the Remove placeholder uses Remove display. During
	/// the tutorial steps, the banner showing "8016" is stored in _latestGodPetBanner.
	/// </summary>
	protected void scrollingUpdate_GodCell (GameObject go, object data)
	{
		GameEngine_Pet.GodBaseInfo baseData = (GameEngine_Pet.GodBaseInfo)data;
		GodBannerController banner = go.GetComponent<GodBannerController>();
		
		GodBannerController.DisplayMode mode = GodBannerController.DisplayMode.NonSummoned;
		if(isDeathMatchMode) mode = GodBannerController.DisplayMode.DeathMatch;
		
		if (this.mode == CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection)
		{
			bool isRemoveButton = baseData.pet_id == "Remove";
			banner.importGodData(baseData, isRemoveButton ? GodBannerController.DisplayMode.Remove : mode, isPVPTowerTeamSelect);
			
			if (isRemoveButton)
			{
				banner.longPressed = null;
			}
			else
			{
				banner.longPressed = OnLongPress;	
			}
		}
		else
		{
			banner.importGodData(baseData, mode, isPVPTowerTeamSelect);
			banner.longPressed = OnLongPress;
		}
		// Handlers are reassigned on every update because pooled banners are reused for different
		// gods.
		banner.iconClicked = OnClick;
		banner.longPressed = OnLongPress;
		
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		if (step == TutorialStepID.GodPetSummon || step == TutorialStepID.GodPetAddTeam) {
			if (baseData.pet_id == "8016"){
				_latestGodPetBanner = banner;
			}
		}
		
	}
	
	protected virtual void OnClick (GodBannerController sender)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GameEngine_Pet.GodBaseInfo god = sender.GodData;
		ClickGod(god, sender);
	}
	
	/// <summary>
	/// banner is null when called from didAppear's restore path.
	/// </summary>
	private void ClickGod(GameEngine_Pet.GodBaseInfo god, GodBannerController banner=null)
	{
		if (this.mode == CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack)
		{
			// An owned but locked god (starData.Id -1) does nothing.
			if (god.SerialGodData != null) // owned
			{
				if (god.SerialGodData.starData.Id != -1) // not locked!
				{
					ShowDetail(god, banner);
				}
			}
			else if (god.GodBasicData != null)// not owned...
			{
				// Compares against the rarity entry stored under key -1. With a requirement of 50,
				// starSoul 60 starts a summon and starSoul 30 opens the detail page.
				int soulRequire = ServerSettingManager.Instance.dict_AllPetRaritySettings[god.rarity][-1].PetGodSpiritNeeded;
				if (god.starSoul >= soulRequire)
				{
					StartCoroutine(SummonGod(banner));
				}
				else
				{
					ShowDetail(god, banner);
				}
			}
		}
		else if (this.mode == CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection)
		{
			bool isRemoveGod = god.pet_id == "Remove";
			// PVP tower gods that cannot join and death match team gods are ignored silently. Gods
			// already exploring get a blocked sound and an alert.
			if(!isRemoveGod && isPVPTowerTeamSelect && god.SerialGodData != null && !PVPTowerManager.instance.GodCanJoinTeam(god.SerialGodData.pet_id)) 
				return;
				
			if(!isRemoveGod && isDeathMatchMode && god.SerialGodData != null && banner.isDeathMatchTeamGod) return;
				
			if(!isPVPTowerTeamSelect)
			{
				if(isExploreTeamSelect && !isRemoveGod && god.SerialGodData.IsExploreGod)
				{
					SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
					
					PopupAlert.ShowAlertMessage(Localization.Get("inUse"), 2f, "ff0000", 10002, false);
					return;
				}
			}
			
			
			// Shared by success, failure and no-change paths: it clears the selection flags, goes
			// back one page and hides the loading indicator.
			Action exit = ()=>{
				isExploreTeamSelect = false; // reset
				isPVPTowerTeamSelect = false;
				MainGameController.RunningGame.pageManager.OnBackButtonTapped();
				Utility.hideHalfLoadingIndicator();
			};
			// Acts only for the Remove placeholder, or for an owned god that differs from
			// selectedGod. Tapping the current god or an unowned god just exits.
			if (isRemoveGod || (god.SerialGodData != null && (selectedGod == null || selectedGod.pet_id != god.pet_id)))
			{
				List<GameEngine_Pet.CharacterBaseInfo_v2> selectedBasicData = new List<GameEngine_Pet.CharacterBaseInfo_v2>();
				// Holds one entry; null means the slot is cleared.
				selectedBasicData.Add(isRemoveGod ? null : god);
				// In coop, explore, PVP tower and death match contexts the choice is reported
				// locally without a server call.
				if(inCoopPage || isExploreTeamSelect || isPVPTowerTeamSelect || isDeathMatchMode)
				{
					selectedGod = god.SerialGodData;
					if(confirmSelection != null) confirmSelection(selectedBasicData);
					exit();
				}
				else
				{
					// Posts the team's god list, which is empty for Remove. selectedGod and
					// confirmSelection are updated only on success; on failure the page just
					// exits.
					List<string> serialIds = new List<string>();
					if (!isRemoveGod) serialIds.Add(god.SerialGodData.pet_id);
					Utility.showLoadingIndicator(false, 0.5f);
					Hashtable hashtable = new Hashtable();
					hashtable.Add("team_id", teamId + 1);
					hashtable.Add("pet_god_team", serialIds);
					
					APIRequest.APICall(APIPath.UpdateGodTeam, NetworkHandler.HTTP_METHOD_POST, hashtable, (response)=>{
						selectedGod = god.SerialGodData;
						if(confirmSelection != null) confirmSelection(selectedBasicData);
						exit();					
					}, exit, 10f, false, true, false, null);
				}
			}
			else exit();
		}
	}
	
	/// <summary>
	/// Coroutine that posts a summon request and yields one frame at a time until either callback
	/// clears wait. On a "pet_god_serial" node it builds the serialized god and copies skillConsum
	/// from the catalogue. It then inserts or replaces the god in the player's list, refreshes
	/// prompts and reimports the banner as Summoned. On failure node stays null, so only the
	/// indicator is hidden.
	/// </summary>
	private IEnumerator SummonGod(GodBannerController sender)
	{
		GameEngine_Pet.GodBaseInfo god = sender.GodData;
		Utility.Trace("Try to summon [" + god.pet_id + ". " + god.Name + "]");
		bool wait = true;
		SimpleJSON.JSONNode node = null;
		string error=string.Empty;
		
		Hashtable hashtable = new Hashtable();
		hashtable.Add("pet_god_id", god.pet_id);
		hashtable.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);
		
		
		APIRequest apiRequest = new APIRequest(APIPath.SummonGodNormal, NetworkHandler.HTTP_METHOD_POST, hashtable); 
		
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(SimpleJSON.JSONNode responseJSONNode) {
			node = responseJSONNode["pet_god_serial"];
			wait = false;
		}, delegate(WWW www, APIError apiError) {	
			Utility.Trace("[Star Up fail]!!!!!");
			wait = false;
			error = apiError.message;
		}, null, 10f, false);
		
		while (wait)
		{
			yield return null;
		}
		
		Utility.hideHalfLoadingIndicator();
		
		PlayerData player = MainGameController.RunningGame.playerInfo;
		
		if (node != null)
		{
			GameEngine_Pet.GodSerializedData godData = new GameEngine_Pet.GodSerializedData(node);
			godData.skillConsum = ServerSettingManager.Instance.dict_AllGodBaseInfo[godData.pet_id].skillConsum;
				
			if (player.GodPetList.ContainsKey(godData.pet_id)) player.GodPetList[godData.pet_id] = godData;
			else player.GodPetList.Add(godData.pet_id, godData);
			//add and refresh my list
			
			if (allGods.ContainsKey(godData.pet_id)) allGods[godData.pet_id] = ServerSettingManager.Instance.dict_AllGodBaseInfo[godData.pet_id];
			MainGameController.RunningGame.godInspector.checkSpecifyPrompt(godData.pet_id);
			
			MainSceneController.Instance.charPromptRoot.checkPrompt(false);
			
			
			sender.importGodData(godData, GodBannerController.DisplayMode.Summoned, false);
			
			SoundManger.PlaySound(SoundManger.SoundEffectType.func_summon_backpack);
			// Pops the banner to 1.3 scale over 0.2s, then back to 1 over 0.05s.
			CommonMethod.scaleTo(sender.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.2f, 0f, UITweener.Style.Once, UITweener.Method.Linear, () => {CommonMethod.scaleTo(sender.gameObject, new Vector3(1f, 1f, 1f), 0.05f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);} );
			
			// The level-up effect is parented to the banner and drawn at render order 205. It is
			// destroyed after 4s only when it contains a SkeletonAnimation.
			GameObject anim = (GameObject) (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Other/LvUp")));
			anim.transform.parent = sender.transform;
			anim.transform.Reset();
			Utility.ResetRenderOrder(anim, 205, true);
			SkeletonAnimation skel = anim.GetComponentInChildren<SkeletonAnimation>();
			if (skel != null)
			{
				skel.state.SetAnimation(0, "play", false);
				UnityEngine.MonoBehaviour.Destroy(anim, 4f);
			}
			
			if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.GodPetSummon)
			{
			}
		}
	}
	
	/// <summary>
	/// Does nothing while canTapDetail is false. Only selection mode opens details, and only for
	/// owned, unlocked gods.
	/// </summary>
	private void OnLongPress (GodBannerController sender)
	{
		if(!canTapDetail) return;
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (this.mode == CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection)
		{
			GameEngine_Pet.GodBaseInfo god = sender.GodData;
			if (god.SerialGodData != null && god.SerialGodData.starData.Id != -1) // owned
			{
				ShowDetail(god, sender);
			}
		}
	}
	
	/// <summary>
	/// Unloads every banner in the grid once the page is gone.
	/// </summary>
	public override void didDisappear ()
	{
		base.didDisappear ();

		foreach(GodBannerController g in godGrid.GetComponentsInChildren<GodBannerController>())
			g.Unload();
	}
	
	/// <summary>
	/// Pushes the detail page and registers its close callback. If no banner was given, the
	/// callback finds one by pet_id. When details changed, it reimports that banner as NonSummoned
	/// and rechecks prompts on the other banners. It always refreshes the banner's fragment data.
	/// </summary>
	private void ShowDetail(GameEngine_Pet.GodBaseInfo god, GodBannerController sender=null)
	{
		GameObject detail = MainSceneController.Instance.GetGodDetail();
		GodDetailPage_v2 godDetailData = detail.GetComponent<GodDetailPage_v2>();
		if (godDetailData != null)
		{
			godDetailData.importData(god);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(godDetailData, this.transform, true);
			godDetailData.onGodDetailClose = delegate(GameEngine_Pet.GodBaseInfo godData, bool hadUpdate)
			{
				if (sender == null)
				{
					foreach (GodBannerController banner in godGrid.GetComponentsInChildren<GodBannerController>())
					{
						if (banner.GodData.pet_id == godData.pet_id)
						{
							sender = banner;
							break;
						}
					}
				}
				
				if (hadUpdate && sender != null)
				{
					sender.importGodData(godData, GodBannerController.DisplayMode.NonSummoned, false);	
					foreach (GodBannerController banner in godGrid.GetComponentsInChildren<GodBannerController>())
					{
						if (banner != sender) banner.CheckPrompt(true);	
					}
				}
				
				if(sender != null)
				{
					if (hadUpdate && sender.GodData.pet_id == godData.pet_id)
					{
						MainGameController.RunningGame.godInspector.checkPrompts();
						sender.importGodData(godData, GodBannerController.DisplayMode.NonSummoned, false);
					}
					sender.SetFragmentData();
				}
			};
		}
	}
	
}
