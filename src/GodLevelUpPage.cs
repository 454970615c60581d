/*
 * Shows a god's star board, where each node is one level step, and levels the god up through the
 * server. Ordinary steps cost materials, and steps whose level is a multiple of ten need every
 * mission of an area battle cleared. importGodData is the entry point: it lays out the board once,
 * fills every node through SetPoint, then fetches the area battle and refreshes only the last node
 * when the battle arrives. setupDataByPoint fills the info panel for the next-level node and
 * stores it in currentPoint, which onConfirmClicked reads. Both server-reply handlers update
 * godData and run importGodData again, and willDisappear reports godData and hadUpdate through
 * pageIsClosed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet;
using Newtonsoft.Json.Linq;
using System.IO;
using SimpleJSON;

public class GodLevelUpPage : PageControllerBase
{
	public delegate void PageCloseDelegate (GodSerializedData godData, bool hadUpdate);
	
	/// <summary>
	/// Invoked from willDisappear; hadUpdate is true only after at least one ordinary level-up
	/// reply in this page's lifetime.
	/// </summary>
	public PageCloseDelegate pageIsClosed;
	
	public ImageFromFile bgLoader;
	public GodIcon godIcon;
	public Transform godIconContainer;
	
	public Transform infoTop;
	public Transform infoBtm;
	public AnimationCurve curve;
	
	/// <summary>
	/// Nodes in board order: index i stands for level AreaData.FromLevel + i, and only the last
	/// node carries the area battle id.
	/// </summary>
	public List<StarNode> pointList;
	
	// Info panel
	public UILabel nameLabel;
	[SerializeField]
	private UILabel lb_atk;
	[SerializeField]
	private UILabel lb_hp;
	[SerializeField]
	private UILabel lb_rhp;
	[SerializeField]
	private UILabel lb_aSkill;
	[SerializeField]
	private UILabel lb_rSkill;
	[SerializeField]
	private UILabel lb_pSkill;
	[SerializeField]
	private UILabel lb_aSkill_lv;
	[SerializeField]
	private UILabel lb_rSkill_lv;
	[SerializeField]
	private UILabel lb_pSkill_lv;
	[SerializeField]
	private UILabel lb_level;
	[SerializeField]
	private UILabel pointDetailTitle;
	[SerializeField]
	private UILabel lb_confirmButton;
	
	[SerializeField]
	private UILabel lb_godLevel;
	[SerializeField]
	private UILabel lb_godMaxLevel;
	
	[SerializeField]
	private UIWidget normalPointInfoContainer;
	
	
	[SerializeField]
	private UIWidget starPanel;
	public UIWidget battleDetailContainer;
	[SerializeField]
	private List<ItemIconController> materialIconList;
	
	[SerializeField]
	private List<UISprite> Crowns;
	
	[SerializeField]
	private List<UILabel> MissionDescLabels;
	[SerializeField]
	private UI2DSprite battleIcon;
	
	[SerializeField]
	private GameObject friendSelectionPrefab;
	[SerializeField]
	private GameObject levelUpResultPopupPerfab;
	
	public UIButton battleBtn;
	
	
	/// <summary>
	/// Set by setupDataByPoint, and read by onConfirmClicked and handleGodLevelUpNormal.
	/// </summary>
	private StarNode currentPoint;
	
	private GodSerializedData godData;
	/// <summary>
	/// Stays null until the GetBattleObj reply arrives, and is reset on every full (non-easy)
	/// import, so the mission panel stays hidden while a request is pending.
	/// </summary>
	private BattleObject battleObj;
	
	/// <summary>
	/// Counted by setupDataByPoint and compared with the mission count in onConfirmClicked to
	/// choose between claiming the level and starting the battle.
	/// </summary>
	private int crownCount;
	
	private bool hadUpdate = false;
	/// <summary>
	/// Makes SetupBoard run only once per page instance, even when importGodData is called again
	/// after each level-up.
	/// </summary>
	private bool boardReady = false;
	
	private bool canEnterBattle = true;
	
	public override void pageSignature() {
		signature = PageSignature.GodLevelUpPage;
	}
	
	public override void Awake() {
		
		// If any GodLevelUpPage is already in the navigation list, this page may not start a
		// battle. The button's normal, hover and pressed colours all take its disabled colour, and
		// enterBattle checks the same flag.
		int godLevelUpPageCount = 0;
		foreach( PageControllerBase page in MainGameController.RunningGame.pageManager.navPagesList) {
			if( page is GodLevelUpPage) {
				godLevelUpPageCount++;
			}
		}
		
		canEnterBattle = godLevelUpPageCount < 1;
		
		if(!canEnterBattle) {
			battleBtn.defaultColor = battleBtn.hover = battleBtn.pressed = battleBtn.disabledColor;
		}
		 
		base.Awake();
	}
	
	public override void TitleBarBeforeIn()
	{
		
		Title = Localization.Get("god_levelup");
		
		base.TitleBarBeforeIn();
	}
	public override IEnumerator willAppear ()
	{
		
		// The panels are hidden here so they don't show at their final place before didAppear
		// slides them in.
		infoTop.gameObject.SetActive(false);
		infoBtm.gameObject.SetActive(false);
		
		return base.willAppear ();
	}
	
	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null) {
		base.willDisappear(isPageIn, nextPage);
		if(pageIsClosed != null) {
			pageIsClosed(godData, hadUpdate);
		}
	}
	
	public override void WillBeBack()
	{
		base.WillBeBack ();
		
		// Rebuilds the board from the current godData whenever another page that was pushed on top
		// is popped.
		importGodData(godData);
	}
	
	public override void didAppear ()
	{
		base.didAppear ();
		
		// When a restore action is pending, it is ended here, and the loading indicator is shown
		// until the GetBattleObj reply hides it, unless the battle is already loaded.
		if(MainGameController.RunningGame.RestorePageAction.PageId != RestorePageId.Invalid || MainGameController.RunningGame.RestorePageAction.Info != null) {
			MainGameController.RunningGame.RestorePageActionEnd();
		
			if(battleObj == null)
				Utility.showLoadingIndicator(false, 0.5f);
		}
		
		// The top panel slides from y 666 to 333 and the bottom panel from y -725 to -425 over
		// 0.35 s, with the timer value remapped through curve before each Lerp.
		Vector2 topA = new Vector2(0.0f, 666.0f);
		Vector2 topB = new Vector2(0.0f, 333.0f);
		Vector2 btmA = new Vector2(0.0f, -725.0f);
		Vector2 btmB = new Vector2(0.0f, -425.0f);
		
		infoTop.localPosition = topA;
		infoBtm.localPosition = btmA;
		 
		this.StartCoroutine(Utility.Timer(0.35f, (t) => {
			t = curve.Evaluate(t);
			infoTop.localPosition = Vector2.Lerp(topA, topB, t);
			infoBtm.localPosition = Vector2.Lerp(btmA, btmB, t);
		}));
		
		infoTop.gameObject.SetActive(true);
		infoBtm.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Signed angle in degrees from the +x axis to b - a, negative when b lies below a; for example
	/// a (0,0) and b (1,-1) give 45 flipped to -45.
	/// </summary>
	float Angle(Vector2 a, Vector2 b) {
		return Vector2.Angle(Vector2.right, b - a) * (b.y < a.y ? -1f : 1f);
	}
	
	void SetupBoard() {
		// The board image and its node layout share one name; ChangeExtension swaps .png for
		// .json, so pet_id 7 reads PetGod7/StarBoard.json under the persistent assets directory.
		string relativePath = string.Format("/pet_gods/PetGod{0}/StarBoard.png", godData.pet_id);
		string starBoardPath = Config.PersistentAssetsDirectory + relativePath;
		
		bgLoader.LoadTex(relativePath);
		
		starBoardPath = Path.ChangeExtension(starBoardPath, "json");
		
		string json = AssetsManager.LoadJson(starBoardPath);
		if(!string.IsNullOrEmpty(json)) {
			JSONArray arr_json = JSONNode.Parse(json) as JSONArray;
			
			Vector3 a = Vector3.zero, b = Vector3.zero;
			
			// Each array entry gives the local x and y of the node with the same index.
			for(int i=0; i<arr_json.Count; i++) {
				JSONNode node = arr_json[i];
				
				float x = node["x"].AsFloat;
				float y = node["y"].AsFloat;
				if(i < pointList.Count)
					pointList[i].transform.localPosition = new Vector3(x, y, 0.0f);
				
				// Each node after the first owns the link from the previous node. It is centred
				// halfway between the two nodes in world space and turned to face from the
				// previous node to this one, because Angle(b, a) points back toward a and adding
				// 180 flips it.
				if(i > 0) {
					Transform trans = pointList[i].linkAni.transform;
					
					a = pointList[i-1].point.transform.position;
					b = pointList[i].point.transform.position;
					
					trans.position = Vector3.Lerp(a, b, 0.5f);
					trans.rotation = Quaternion.Euler(0.0f, 0.0f, Angle(b, a) + 180.0f);
					
					a = pointList[i-1].transform.localPosition;
					b = pointList[i].transform.localPosition;
					UISprite linkOff = pointList[i].linkOff;
					
					// The length is measured in local positions so that it matches sprite widths
					// in the nodes' parent space; both link sprites get that width and a fixed
					// height of 36.
					int width = Mathf.RoundToInt(Vector3.Distance(b, a));
					pointList[i].linkOn.width = width;
					linkOff.width = width;
					
					UISprite linkOn = pointList[i].linkOff;
					int height = 36;
					
					pointList[i].linkOn.height = height;
					linkOn.height = height;
				}
				
			}
		}
		
		// Set even when the JSON is missing, so a missing layout is not retried on later imports.
		boardReady = true;
	}
	
	public void importGodData(GodSerializedData godData, bool easyMode = false)
	{
		this.godData = godData;
		
		if(!boardReady) {
			SetupBoard();
		}
		
		// After an ordinary level-up, with the battle already loaded, this only moves the panel to
		// the node for the new currentLv + 1 without refetching. If no node has that level, it
		// falls through to a full rebuild.
		if(easyMode && battleObj != null) {
			int currentLevel = godData.currentLv + 1;
			foreach(StarNode pointStar in pointList) {
				if(pointStar.pointLevel == currentLevel) {
					setupDataByPoint(pointStar);
					return;
				}
			}
		}
		
		// At or above maxLv, only an alert is shown, and its button goes back to the previous
		// page.
		if((int)godData.currentLv < godData.maxLv)
		{
			GodLevelUpAreaData areaData = godData.AreaData;
			
			battleObj = null;
			
			// SetPoint reads FromLevel from areaData, so it runs only when AreaData is present.
			if(areaData != null)
				SetPoint(false);
			
			if(areaData != null) {
				
				Hashtable param = new Hashtable();
				
				param.Add("battle_id", areaData.AreaBattleID);
				
				APIRequest request = new APIRequest(APIPath.GetBattleObj, NetworkHandler.HTTP_METHOD_GET, param);
				
				Utility.showLoadingIndicator(false, 0.5f);
				
				// On success, SetPoint(true) refreshes only the last node, which re-runs
				// setupDataByPoint only if that node is the next level, now with battleObj set. On
				// failure, only the indicator is hidden and the battle node keeps no mission data.
				APIRequester.Instance.SendAPIRequestWithResponse(request, 
					(responseJSONNode) => {
						Utility.hideHalfLoadingIndicator();
						
						if(responseJSONNode["battle"] != null) {
							battleObj = new BattleObject(responseJSONNode["battle"]);
							SetPoint(true);
						}
						
					},
					(www, apiError) => {
						Utility.hideHalfLoadingIndicator();
					}
				);
			}
			
			
			// The icon prefab is created once, under godIconContainer at its origin with unit
			// scale, and reused on later imports.
			if(godIcon == null) {
				godIcon = (Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab")) as GameObject).GetComponent<GodIcon>();
				godIcon.transform.parent = godIconContainer;
				godIcon.transform.localPosition = Vector3.zero;
				godIcon.transform.localScale = Vector3.one;
			}
			godIcon.SetGodIcon(godData, false, 1, false);
		}
		else {
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("god_levelup_max"), string.Empty, () => {
				PagesManager.TapBackButton();
			});
		}
	}
	
	/// <summary>
	/// Fills node data, bonus badge and stage for every node, or only the last one when the battle
	/// arrives. It also calls setupDataByPoint for the node at currentLv + 1.
	/// </summary>
	public void SetPoint(bool isLastPointOnly = false) {
		GodLevelUpAreaData areaData = godData.AreaData;
		
		List<int> ability_atk, ability_hp, ability_rhp;
		godData.CalcAbilityTable(out ability_atk, out ability_hp, out ability_rhp);
		
		// The lists from Utility.ValueGap are indexed by level minus one, and each entry is shown
		// as that node's +bonus.
		List<int> atkGap = Utility.ValueGap(ability_atk);
		List<int> hpGap = Utility.ValueGap(ability_hp);
		List<int> rhpGap = Utility.ValueGap(ability_rhp);
		
		int nextLevel = godData.currentLv + 1;
		
		// Setup data
		for(int i = (isLastPointOnly ? (pointList.Count - 1) : 0); i < pointList.Count; i++) {
			StarNode point = pointList[i];
			// Example: with FromLevel 11, node 0 gets starIndex 10 and level 11, and with ten
			// nodes the last gets level 20, a battle node because 20 % 10 == 0.
			int starIndex = areaData.FromLevel + i - 1;
			
			point.pointLevel = starIndex + 1;
			point.nextNode = (i >= pointList.Count - 1) ? null : pointList[i + 1];
			
			point.materialList = new List<ItemData>();
			// Requested items are cloned so that a node's list doesn't share ItemData objects with
			// the level material settings.
			GodLevelMaterialData gLData = godData.LevelUpMaterialTypeSetting.getMaterialData(point.pointLevel);
			if(gLData != null) {
				foreach(ItemData requestItemData in gLData.RequestItemDataList) {
					point.materialList.Add(requestItemData.Clone());
				}
			}
			
			if(i == pointList.Count - 1) {
				point.battleID = areaData.AreaBattleID;
			}
			else {
				point.battleID = string.Empty;
			}
			
			point.atkValue = atkGap[starIndex];
			point.hpValue = hpGap[starIndex];
			point.rhpValue = rhpGap[starIndex];
			
			// Only the first positive bonus, checked in the order attack, HP, recovery, is shown;
			// a node with none has its badge hidden.
			if(atkGap[starIndex] > 0) {
				point.value_base.gameObject.SetActive(true);
				point.icon.spriteName = "Icon_Attack";
				point.lb_value.text = string.Format("+{0}", atkGap[starIndex]);
			}
			else if(hpGap[starIndex] > 0) {
				point.value_base.gameObject.SetActive(true);
				point.icon.spriteName = "Icon_HP";
				point.lb_value.text = string.Format("+{0}", hpGap[starIndex]);
			}
			else if(rhpGap[starIndex] > 0) {
				point.value_base.gameObject.SetActive(true);
				point.icon.spriteName = "Icon_Recovery";
				point.lb_value.text = string.Format("+{0}", rhpGap[starIndex]);
			}
			else {
				point.value_base.gameObject.SetActive(false);
			}
			
			
			// Levels below currentLv + 1 are activated, that exact level can be activated, and
			// later levels stay locked.
			if(point.pointLevel < nextLevel) {
				point.changeStage(StarNode.PointStage.Activated);
			}
			else if(point.pointLevel == nextLevel) {
				point.changeStage(StarNode.PointStage.CanActive);
			}
			else {
				point.changeStage(StarNode.PointStage.Locked);
			}
			
			if(point.pointLevel == nextLevel) {
				setupDataByPoint(point);
			}
		}
	}
	
	/// <summary>
	/// Fills the left panel and the detail area for sender: a material list for most levels, or
	/// battle missions for multiples of ten once battleObj is loaded.
	/// </summary>
	protected void setupDataByPoint(StarNode sender) {
		currentPoint = sender;
		
		if(sender != null) {
			
			string highlightColorStr = "01DF3A";
			string noHighlightColorStr = "FF0000";
			
			// Left panel
			lb_level.text = currentPoint.pointLevel.ToString();
			
			nameLabel.text = godData.Name;
			
			lb_atk.text = godData.Attack.ToString();
			lb_hp.text = godData.FullHP.ToString();
			lb_rhp.text = godData.RecoveryHP.ToString();
			
			lb_godLevel.text = godData.currentLv.ToString();
			lb_godMaxLevel.text = "/" + godData.maxLv.ToString();
			
			int pointActiveSkillLevel = 0;
			int myActiveSkillLevel = 0;
			
			// Keeps the last key, in enumeration order, not above the god's level and the last not
			// above the node's level. With keys 0, 10, 20, currentLv 14 and node level 20, the
			// god's key is 10 and the node's key is 20; if no key fits, key 0 is used.
			foreach(int activeSkillLevel in ServerSetingDefaultValue.GodSkillActiveDataMapping.Keys) {
				if(activeSkillLevel <= godData.currentLv) {
					myActiveSkillLevel = activeSkillLevel;
				}
				
				if(activeSkillLevel <= sender.pointLevel) {
					pointActiveSkillLevel = activeSkillLevel;
				}
				
			}
			GodSkillActiveData myGodSkillActiveData = ServerSetingDefaultValue.GodSkillActiveDataMapping[myActiveSkillLevel];
			GodSkillActiveData pointGodSkillActiveData = ServerSetingDefaultValue.GodSkillActiveDataMapping[pointActiveSkillLevel];
			
			if(godData.ActiveSkills != null && godData.ActiveSkills.Count > 0) {
				lb_aSkill.text = godData.ActiveSkills[0].Name;
				
				// The level is white when the node brings no higher skill level than the god has
				// now, and green when reaching this node raises it.
				lb_aSkill_lv.text = string.Format("[{0}]Lv.{1}[-]", pointGodSkillActiveData.activeSkillLevel <= myGodSkillActiveData.activeSkillLevel ? "FFFFFFFF" : highlightColorStr, pointGodSkillActiveData.activeSkillLevel);
			}
			else {
				lb_aSkill_lv.text = lb_aSkill.text = string.Empty;
			}
			if(godData.PassiveSkill != null) {
				lb_pSkill.text = godData.PassiveSkill.Name;
				lb_pSkill_lv.text = string.Format("[{0}]Lv.{1}[-]", pointGodSkillActiveData.passiveSkillLevel <= myGodSkillActiveData.passiveSkillLevel ? "FFFFFFFF" : highlightColorStr, pointGodSkillActiveData.passiveSkillLevel);
				
			}
			else {
				lb_pSkill_lv.text = lb_pSkill.text = string.Empty;
			}
			
			// Node levels that are not multiples of ten show materials; multiples of ten show
			// missions, but only after the battle has loaded.
			if(currentPoint.pointLevel % 10 != 0) {
				normalPointInfoContainer.gameObject.SetActive(true);
				battleDetailContainer.gameObject.SetActive(false);
				UILocalize.Set(pointDetailTitle, "god_levelup_items");
				UILocalize.Set(lb_confirmButton, "god_levelup_btn");
				
				int mIdx = 0;
				ItemData materialData;
				// Icons beyond the node's material count are hidden. Each shown quantity reads
				// owned/needed, in green when enough is owned and red otherwise, and an item
				// missing from itemDict counts as 0.
				foreach(ItemIconController iconController in materialIconList) {
					if(mIdx < currentPoint.materialList.Count) {
						
						materialData = currentPoint.materialList[mIdx];
						
						iconController.gameObject.SetActive(true);
						
						Utility.Trace("[Level Up material list] " + materialData.ToString());
						
						iconController.setupItemData(materialData, RestorePageId.GodLevelUp, godData.pet_id);
						
							
						PlayerData playerData = MainGameController.RunningGame.playerInfo;
						int userItemAmount = 0; // 소유하는 물품의 양
						int needItemAmount = materialData.ItemQTY; // 필요한 물품의 양
						
						if(playerData.itemDict.ContainsKey(materialData.Item_id)) {
							userItemAmount = playerData.itemDict[materialData.Item_id].ItemQTY;
						}
						
						iconController.lb_QTY.text = string.Format("[{0}]{1}[-][735D3F]/{2}[-]", userItemAmount >= needItemAmount ? highlightColorStr : noHighlightColorStr, userItemAmount, needItemAmount);
						iconController.SetAmountRequest(needItemAmount);
					}
					else {
						iconController.gameObject.SetActive(false);
					}
				
					mIdx++;
				}
			}
			else {
				if(battleObj!= null) {
					normalPointInfoContainer.gameObject.SetActive(false);
					battleDetailContainer.gameObject.SetActive(true);
					
					UILocalize.Set(pointDetailTitle, "god_levelup_mission");
					
					int mIdx = 0;
					crownCount = 0;
					
					PlayerData playerData = MainGameController.RunningGame.playerInfo;
					
					// Cleared missions are read from MetaNode event_battle_mission, under key "1",
					// then under this battle's id, as an array of mission serial ids.
					JArray proof = null;
					foreach(KeyValuePair<string, JToken> req in playerData.MetaNode["event_battle_mission"] as JObject) {
						if(req.Key == "1") {
							foreach(KeyValuePair<string, JToken> proofDetail in req.Value as JObject) {
								if(proofDetail.Key == battleObj.BattleId) {
									proof = proofDetail.Value.ToObject<JArray>();
								}
							}
						}
					}
					
					foreach (GameEngine_Battle.BattleMission mission in battleObj.Meta.Missions) {
						
						if(proof != null) {
							// A matching serial turns the crown on and stops the scan, and each
							// entry scanned before a match turns it off. With a null or empty
							// proof, the crown keeps its previous sprite.
							foreach(JToken jMission in proof.ToObject<JArray>()) {
								if(jMission.ToString() == mission.SerialId) {
									Crowns[mIdx].spriteName = "Crown_On";
									crownCount++;
									break;
								}
								
								Crowns[mIdx].spriteName = "Crown_Off";
							}
						}
							
						// Crowns and MissionDescLabels are indexed in mission order; the text
						// comes from the battle_mission_setting description for that mission id.
						MissionDescLabels[mIdx].text = Localization.Get(Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"][mission.MissionId]["description"].Value);
						
						mIdx++;
					}
					
					// With every mission cleared, the battle node counts as activated and the
					// button changes from challenge to claiming the level.
					if(crownCount == battleObj.Meta.Missions.Count) {
						pointList[pointList.Count - 1].changeStage(StarNode.PointStage.Activated);
						UILocalize.Set(lb_confirmButton, "god_levelup_final");
					}
					else {
						UILocalize.Set(lb_confirmButton, "god_levelup_challenge");
					}
				}
			}
			
			
		}
	}
	
	public void pointClicked(StarNode sender) {
		if(sender != null) {
			Utility.Trace("pointClicked : " + sender);
		}
	}
	
	/// <summary>
	/// Ordinary nodes send a GodLevelUp POST only if every material is owned in full. Battle nodes
	/// send it once all crowns are on, and otherwise start the battle unless the player is in a
	/// co-op room.
	/// </summary>
	public void onConfirmClicked() {
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		
		if(currentPoint.pointLevel % 10 != 0) {
			bool canLevelUp = true;
			
			foreach(ItemData requestMaterial in currentPoint.materialList) {
				int userItemAmount = 0; // 소유하는 물품의 양
				int needItemAmount = requestMaterial.ItemQTY; // 필요한 물품의 양
				
				if(playerData.itemDict.ContainsKey(requestMaterial.Item_id)) {
					userItemAmount = playerData.itemDict[requestMaterial.Item_id].ItemQTY;
				}
				
				if(userItemAmount < needItemAmount) {
					canLevelUp = false;
					
				}
			}
			
			if(canLevelUp) {
				
				Hashtable hashtable = new Hashtable();
				hashtable.Add("pet_god_id", godData.pet_id);
				hashtable.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);
			    hashtable.Add("pet_god_level", godData.currentLv);
				
				APIRequest request = new APIRequest(APIPath.GodLevelUp, NetworkHandler.HTTP_METHOD_POST, hashtable);
				
				Utility.showLoadingIndicator(false, 0.5f);
				
				SoundManger.PlaySound(SoundManger.SoundEffectType.func_god_levelUp_normal);
				// The success callback and the third callback both pass pet_god_serial to the same
				// handler.
				APIRequester.Instance.SendAPIRequestWithResponse(request, 
					(responseJSONNode) => {
						handleGodLevelUpNormal(responseJSONNode["pet_god_serial"]);
					},
					(www, apiError) => {
						Utility.hideHalfLoadingIndicator();
					}, 
					(UpdatedObj) => {
						handleGodLevelUpNormal(UpdatedObj["pet_god_serial"]);
					}
				);
			}
			else {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
				Utility.ShowAlertMessageBox(Localization.Get("God_levelUp_Material_not_enough_title"), Localization.Get("God_levelUp_Material_not_enough_message"));
			}
		}
		else {
			if(battleObj == null)
				return;
			if(crownCount == battleObj.Meta.Missions.Count) {
				Hashtable hashtable = new Hashtable();
				hashtable.Add("pet_god_id", godData.pet_id);
				hashtable.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);
			    hashtable.Add("pet_god_level", godData.currentLv);
				
				APIRequest request = new APIRequest(APIPath.GodLevelUp, NetworkHandler.HTTP_METHOD_POST, hashtable);
				
				Utility.showLoadingIndicator(false, 0.5f);
				
				APIRequester.Instance.SendAPIRequestWithResponse(request, 
					(responseJSONNode) => {
						handleGodLevelUpWithBattle(responseJSONNode["pet_god_serial"]);
					},
					(www, apiError) => {
						Utility.hideHalfLoadingIndicator();
					}, 
					(UpdatedObj) => {
						handleGodLevelUpWithBattle(UpdatedObj["pet_god_serial"]);
					}
				);
			}
			else {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);

				if(CoopLobbySocket.Instance.isInRoom)
					return;
				
				enterBattle(battleObj);
			}
		}
	}
	
	// 보스&여신 레벨업
	private void handleGodLevelUpWithBattle(JSONNode updateObj) {
		Utility.hideHalfLoadingIndicator();
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_god_levelUp_bigPoint);
		if( updateObj != null) {
			godData.setupData(updateObj);
			
			MainGameController.RunningGame.godInspector.checkSpecifyPrompt(godData.pet_id);
			
			GameObject particlePrefab = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
			
			particlePrefab.transform.parent = starPanel.transform;
			particlePrefab.transform.localScale = new Vector3(5f, 5f, 1.0f);
			particlePrefab.transform.localPosition = Vector3.zero;
			
			Utility.ResetRenderOrder(particlePrefab, 205, true);
			
			SkeletonAnimation particleAni = particlePrefab.GetComponentInChildren<SkeletonAnimation>();
			if(particleAni != null) {
				particleAni.state.SetAnimation(0, "play", false);
				Destroy(particlePrefab, 4.0f);
			}
			
			// All crowns are reset because the next battle node has its own missions; a full
			// import follows, since the board now covers a new level range.
			foreach(UISprite crown in Crowns) {
				crown.spriteName = "Crown_Off";
			}
			
			importGodData(godData);
		}
	}
	
	// 일반레벨업
	private void handleGodLevelUpNormal(JSONNode updateObj) {
		// Stats are saved before setupData so that the first stat that grew can be shown. For
		// example, attack 120 to 135 pops "+15" after the localized name, and with no growth the
		// type stays empty and shows +0.
		if(updateObj != null) {
			hadUpdate = true;
			int beforeAtk = (int)godData.Attack;
			int beforeHp =(int) godData.FullHP;
			int beforeRHp = (int)godData.RecoveryHP;
			
			currentPoint.changeStage(StarNode.PointStage.Activated);
			
			godData.setupData(updateObj);
			
			// The easy import moves currentPoint to the next node, so the setupDataByPoint call
			// below fills the panel for that node.
			importGodData(godData, true);
			
			MainGameController.RunningGame.godInspector.checkSpecifyPrompt(godData.pet_id);

			
			
			string type = string.Empty;
			int afterPoint = 0;
			int beforePoint = 0;
			if((int)godData.Attack > beforeAtk) {
				type = "attackPower";
				beforePoint = beforeAtk;
				afterPoint = (int)godData.Attack;
			}
			else if((int)godData.FullHP > beforeHp) {
				type = "hp";
				beforePoint = beforeHp;
				afterPoint = (int)godData.FullHP;
			}
			else if((int)godData.RecoveryHP > beforeRHp) {
				type = "recoverHp";
				beforePoint = beforeRHp;
				afterPoint = (int)godData.RecoveryHP;
			}
			
			
			PopupAlert.ShowAlertMessage( Localization.Get(type) + "+"+(afterPoint-beforePoint), 2.0f, "08FC1C", PopSortOrder.Notice);
			
			setupDataByPoint(currentPoint);
			
			Utility.hideHalfLoadingIndicator();
		}
	}
	
	private void enterBattle(GameEngine_Battle.BattleObject battleObject) {
		
		// Entering is blocked with a sound when another GodLevelUpPage was in the navigation list
		// at Awake.
		if(!canEnterBattle) {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			return;
		}
		
		
		int needAP = battleObject.Meta.ApCost;
		
		// The component is added once and reused. AP is checked again inside the callback, and the
		// battle request carries the god id and the god_level_up flag before the friend selection
		// page is pushed.
		CheckAPBeforeBattle checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
		checkAP.CheckAP(needAP, () => {
			// 체크AP안에서만 호출하세요.
			 
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			if(playerData.APAmount >= needAP) {
				
				Hashtable req = new Hashtable();
				
				req.Add("god_id", godData.pet_id);
				req.Add("god_level_up", true);
				
				BattleManager.PrepareBattle(battleObject, req);
				
				FriendSelectionPage.PushPage(battleObject);
			}
		});
	}
	
	
}
