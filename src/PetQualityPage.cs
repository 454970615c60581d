/*
 * Drives the popup where a pet's quality is raised by spending materials and gold. setupPetData
 * fills the labels, material cells and button tint from the pet's quality data and the player's
 * inventory, and it is run again after each change. btn_confirmClicked checks materials, level and
 * gold, then posts the upgrade request. On a reply, HandleQualityUp reloads the pet, animates the
 * icon, notifies the owner page and listeners, and opens a success popup with the before and after
 * stats. tutorialCheck repeats the material and gold test to decide whether to show the quality-up
 * guide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class PetQualityPage : PopupPageContainer {

	public delegate void ClosePetQualityPageDelegate(JSONNode petNode, bool hadUpdate);
	/// <summary>
	/// Invoked from HandleQualityUp with the pet node from the server reply and true, after the
	/// page has been refreshed.
	/// </summary>
	public ClosePetQualityPageDelegate onQualityUp;

	// singleton for other class get informed
	public static PetQualityPage instance;

	// reference
	public PetDetailPage_v2 parent;

	// component
	public TweenAlpha popAlpha;
	public TweenScale popScale;

	// btn title label
	[SerializeField] UILabel lb_Title;
	[SerializeField] protected List<PetQualityMaterialCell> need_materialList;
	[SerializeField] UISprite btn_qualityUp, btn_close;
	[SerializeField] UILabel lb_qualityBtn, lb_close;

	protected GameEngine_Pet.PetSerializedData_v2 petData;

	public GameEngine_Pet.PetSerializedData_v2 PetData {
		get {
			return this.petData;
		}
	}

	// cache component
	[SerializeField] PetIconController_v2 petIcon;
	[SerializeField] UIWidget qualityUpBG, materialBlocker;
	public UISprite arrowSpprite;
	public UILabel lb_CurrentQuality, lb_AfterQuality, lb_cost, lb_petLevel;

	public GameObject successPopupPrefab;
	/// <summary>
	/// Counts setupPetData calls; the first one only fills the page, and every later one is treated
	/// as a change to the pet and flags the parent page.
	/// </summary>
	private int setupCount = 0;

	/// <summary>
	/// Each Awake overwrites the static instance, so it refers to the most recently awakened page.
	/// </summary>
	void Awake(){
		instance = this;
	}

	/// <summary>
	/// Shows the quality-up guide only while its tutorial step is unset and the pet could be
	/// upgraded right now: quality below the server limit, every material covered and enough gold
	/// for QualityRequirement[id][0].
	/// </summary>
	public void tutorialCheck() {
		if(TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetQualityUp).AsBool() == false) {
			bool isMaterialEnough = true;
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			if(petData.SerialPetData == null) return;
			if(petData.SerialPetData.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit) {
				for(int i = 0;i < petData.SerialPetData.QualityData.MaterialList.Count;i++) {
					ItemData item = petData.SerialPetData.QualityData.MaterialList[i];
					int hadQty = 0;
					if(playerData.itemDict.ContainsKey(item.Item_id)) {
						hadQty = playerData.itemDict[item.Item_id].ItemQTY;
						// Earlier entries in the list with the same item id already claim part of
						// the stock, so their quantities are taken off before comparing.
						for(int j = 0;j < i;j++) {
							ItemData beforeItem = petData.SerialPetData.QualityData.MaterialList[j];
							if(beforeItem.Item_id.Equals(item.Item_id)) {
								hadQty -= beforeItem.ItemQTY;
							}
						}
					}
					if(hadQty < item.ItemQTY) {
						isMaterialEnough = false;
					}
				}
				if(ServerSetingDefaultValue.QualityRequirement[petData.SerialPetData.QualityData.Id][0] > MainGameController.RunningGame.playerInfo.Gold.Value) {
					isMaterialEnough = false;
				}
				if(isMaterialEnough) {
					PagesManager pagesManager = MainGameController.RunningGame.pageManager;
					// The two guide texts are chained through callbacks; the step is saved as true
					// only after the second one closes, and the guide is dismissed once the save
					// reports back, whatever its success value.
					GuideDialog.ShowGuideText(Localization.Get("guide_msg_902.2"), GuideDialogPosition.Bottom, () => {
						GuideDialog.ShowGuideText(Localization.Get("guide_msg_902.3"), GuideDialogPosition.Bottom, () => {
							TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PetQualityUp, true.ToString(),
													delegate(bool success) {
														GuideDialog.DismissGuideText();
													});
						});
					});
				}
			}
		}
	}

	public void setupPetData(GameEngine_Pet.PetSerializedData_v2 petData){
		this.petData = petData;
		// when enter page, setup data , component Start()
		// also will call this function before UIPage_Star finish Start(),
		// so update the result, and if data changed, and notify UIPage_Star.
		// Support to update page when having editted Pet data.
		setupCount += 1;
		if(setupCount > 1) {
			parent.hadUpdate = true;
			parent.prompt_qualityUp.checkPrompt(true);
		}
		// Once the pet is at or above the limit the method stops here, leaving the labels and
		// cells as they were after the previous fill.
		if(petData.QualityData.Id >= ServerSettingManager.Instance.pet_quality_limit) return;
		if(petData.IsGodPet) {
			lb_Title.text = string.Empty;
		} else {
			lb_Title.text = Localization.Get("pet_qualityTitle");
		}
		// The icon is created once, under the same parent as the quality labels, and drawn 7
		// sorting orders above this page's panel so it stays in front of it.
		if(petIcon == null){
			petIcon = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"))).GetComponent<PetIconController_v2>();
			petIcon.transform.parent = lb_CurrentQuality.transform.parent;
			petIcon.transform.localPosition = new Vector3(0, 335, 0);
			petIcon.transform.localScale = Vector3.one;
			Utility.AddRenderOrder(petIcon.gameObject, this.GetComponent<UIPanel>().sortingOrder + 7, true);
		}
		petIcon.setupIcon(petData,PetIconController_v2.Mode.PetDetailIcon);
		
		petIcon.lb_level.gameObject.SetActive(true);
		// The stars and property badge of the shared icon prefab are hidden; only the level stays
		// visible among these extras.
		foreach(UISprite star in petIcon.starList){star.gameObject.SetActive(false);}
		petIcon.property.gameObject.SetActive(false);

		// Quality names and gradient colours are looked up by id, and the after label uses id + 1;
		// for example, id 2 shows quality2 and then quality3.
		this.lb_CurrentQuality.text = Localization.Get("quality" + petData.QualityData.Id);
		lb_CurrentQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id)[0];
		lb_CurrentQuality.gradientBottom = Converter.getQualityStringColor(petData.QualityData.Id)[1];
		if(petData.QualityData.Id >= ServerSettingManager.Instance.pet_quality_limit) {
			arrowSpprite.gameObject.SetActive(false);
			lb_AfterQuality.gameObject.SetActive(false);
			lb_CurrentQuality.transform.localPosition = new Vector3(0, lb_CurrentQuality.transform.localPosition.y, lb_CurrentQuality.transform.localPosition.z);
		}else {
			this.lb_AfterQuality.text = Localization.Get("quality" + (petData.QualityData.Id + 1));
			lb_AfterQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id + 1)[0];
			lb_AfterQuality.gradientBottom = Converter.getQualityStringColor(petData.QualityData.Id + 1)[1];
		}
		bool upOK = true;
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		int requireGold = ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][0];
		// Gold cost comes from QualityRequirement[id][0] and the required pet level from [id][1];
		// each turns red when the player falls short, and the level is green otherwise.
		this.lb_cost.text = playerData.Gold.Value < requireGold ? "[FF2B00FF]" + requireGold + "[-]" : requireGold.ToString();
		this.lb_petLevel.text = (petData.currentLv < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1] ? "[EB1310]" : "[4DBF31]") + "Lv." + ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1] + "[-]";

		// Cells are fixed slots: one per material entry, with the rest hidden. Owned stock is
		// shared across repeated item ids. For example, with the list [A x3, A x2] and 4 A owned,
		// cell 0 holds 4 and cell 1 holds max(0, 4 - 3) = 1, so cell 1 reports not enough.
		for(int i = 0; i < this.need_materialList.Count; i++){
			PetQualityMaterialCell cell = this.need_materialList[i];
			ItemData item = null;
			cell.gameObject.SetActive(true);
			if(i < petData.QualityData.MaterialList.Count){
				item = petData.QualityData.MaterialList[i];
				int hadQty = 0;
				if(playerData.itemDict.ContainsKey(item.Item_id)){
					hadQty = playerData.itemDict[item.Item_id].ItemQTY;
					for(int j = 0; j < i; j++){
						ItemData beforeItem = petData.QualityData.MaterialList[j];
						if(beforeItem.Item_id.Equals(item.Item_id)){
							hadQty = Mathf.Max(0, hadQty - beforeItem.ItemQTY);
						}
					}
				}
				cell.setupItem(item, petData.pet_id, hadQty);
				if(!cell.isEnough) {
					upOK = false;
				}
			}else {
				cell.gameObject.SetActive(false);
			}
		}
		if(petData.QualityData.Id >= ServerSettingManager.Instance.pet_quality_limit) {
			upOK = false;
			materialBlocker.gameObject.SetActive(true);
		} else {
			materialBlocker.gameObject.SetActive(false);
		}
		// Only the material cells and the limit decide the tint; gold and level are checked again
		// on click.
		this.btn_qualityUp.color = upOK ? Color.white : Color.gray;
		// Resumes a saved navigation. A plain return to this page ends the restore, while a return
		// from a redirect popup simulates a click on the icon of the cell whose item id matches
		// the saved item_data.
		if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp) {
			MainGameController.RunningGame.RestorePageActionEnd();
		} else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup) {
			if(MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("item_data")) {
				ItemData item = MainGameController.RunningGame.RestorePageAction.Info["item_data"] as ItemData;
				for(int i = 0; i < this.need_materialList.Count; i++) {
					PetQualityMaterialCell cell = this.need_materialList[i];
					if(cell.MyItemData.Item_id.Equals(item.Item_id)) {
						cell.itemController.iconClicked();
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects every blocking case before sending. A visible cell short of material blocks
	/// silently, while a low level, or otherwise low gold, also shows an alert. A blocked press
	/// plays the blocked sound.
	/// </summary>
	public void btn_confirmClicked(){
		//Check gold limit
		bool create = true;
		foreach(PetQualityMaterialCell cell in this.need_materialList){
			if(cell.gameObject.activeSelf && !cell.isEnough){
				create = false;
				break;
			}
		}
		if (petData.currentLv < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][1])
		{
			create = false;
			PopupAlert.ShowAlertMessage(Localization.Get("levelNotEnough"), 2f);
		}else if (MainGameController.RunningGame.playerInfo.Gold.Value < ServerSetingDefaultValue.QualityRequirement[petData.QualityData.Id][0])
		{
			create = false;
			PopupAlert.ShowAlertMessage(Localization.Get("goldNotEnough"), 2f);
		}
		if(create){
			if(this.petData != null){
				if(petData.QualityData.Id < ServerSettingManager.Instance.pet_quality_limit) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
	                PlayerData player = MainGameController.RunningGame.playerInfo;
	                // Stats and the material list are read before the request, so the success
	                // popup can show the change and the callback can deduct what was spent.
	                int beforeAtk = (int)this.petData.Attack;
	                int beforeHp = (int)this.petData.CurrentHP;
	                int beforeRecover = (int)this.petData.RecoveryHP;
					List<ItemData> currentItems = petData.QualityData.MaterialList;
					Hashtable param = new Hashtable();
					param.Add("target_pet", this.petData.SerialId);
					param.Add("quality", petData.QualityData.Id);
					APIRequest request = new APIRequest(APIPath.PetQualityUp, NetworkHandler.HTTP_METHOD_POST, param);
					Utility.showLoadingIndicator(false, 0.5f);
					// The success callback reads the pet from evolution_pet, then removes each
					// material's quantity from local inventory only where the stock covers it,
					// leaving smaller stacks unchanged. The failure callback only hides the
					// loader, so the page keeps its state.
					APIRequester.Instance.SendAPIRequestWithResponse(
						request,
						delegate(JSONNode responseJSONNode) {
							this.HandleQualityUp(responseJSONNode["evolution_pet"], beforeAtk, beforeHp, beforeRecover);
							GameEngine_Pet.PetSerializedData_v2 data = this.petData;
							foreach(ItemData item in currentItems) {
								if(player.itemDict.ContainsKey(item.Item_id) && player.itemDict[item.Item_id].ItemQTY - item.ItemQTY >= 0) {
									player.itemDict[item.Item_id].ItemQTY -= item.ItemQTY;
								}
							}
						},
						delegate(WWW www, APIError apiError) {
							Utility.Trace("[Star Up fail]!!!!!");
							Utility.hideHalfLoadingIndicator();
						},
						delegate(JSONNode updatedData) {
							// This third callback takes the pet from the pet_serial key and goes
							// through the same handler.
							this.HandleQualityUp(updatedData["pet_serial"], beforeAtk, beforeHp, beforeRecover);
						},
						10f, false
					);
				}else {
					SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				}
			}
		}else{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		}
	}

	/// <summary>
	/// A null node only hides the loader. Otherwise the pet is reloaded and the page refreshed,
	/// which flags the parent as a later setup. The animation then starts, listeners get the node,
	/// and the success popup is set to close this page too once the new quality has reached the
	/// limit.
	/// </summary>
	private void HandleQualityUp(JSONNode node, int beforeAtk, int beforeHp, int beforeRecover)
	{
		Utility.hideHalfLoadingIndicator();
		if(node != null){
			SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_qualityUp);
			petData.setupData(node);
			this.setupPetData(this.petData);
			MainGameController.RunningGame.petInspector.checkSpecifyPrompt(petData.pet_id);
			StartCoroutine(qualityUp(this.petData));
			if(onQualityUp != null) {
				onQualityUp(node, true);
			}
			GameObject page = CommonMethod.ShowPopUpPage(successPopupPrefab, false);
			PetQualityUpSuccessPage controller = page.GetComponent<PetQualityUpSuccessPage>();
			controller.setupPetData(this.petData, beforeAtk, beforeHp, beforeRecover);
			controller.onCloseDelegate = delegate() {
				if(petData.QualityData.Id >= ServerSettingManager.Instance.pet_quality_limit) {
					this.OnClose();
				}
			};
			PlayerData.UploadPvpDefKizuna();
			parent.setupPetData(true);
		}
	}

	/// <summary>
	/// Runs setup again with the same pet so owned counts and tints reflect items gained elsewhere.
	/// </summary>
	public void RefreshItemAfterExpedition() {
		setupPetData(PetData);
	}

	#region animation part
	/// <summary>
	/// Lasts about half a second. The background fades in and a level-up effect spawns over the
	/// icon. The icon swells to 1.3 and the page is refreshed at the peak, then it dips to 0.8 and
	/// settles at 1 before the background fades out.
	/// </summary>
	protected IEnumerator qualityUp(GameEngine_Pet.PetSerializedData_v2 petData)
	{
		CommonMethod.faldInOut(qualityUpBG.gameObject, 1, 0.2f);
		yield return new WaitForSeconds(0.15f);
		GameObject effect = ((GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp")));
		effect.transform.parent = petIcon.transform.parent;
		effect.transform.localScale = new Vector3(2, 2, 1);
		effect.transform.localPosition = petIcon.transform.localPosition;
		Utility.ResetRenderOrder(effect, 400);
		SkeletonAnimation spine = effect.GetComponentInChildren<SkeletonAnimation>();
		if(spine != null){
			spine.state.SetAnimation(0, "play", false);
			// The effect is destroyed after 4 seconds only when it carries a spine animation.
			Destroy(effect, 4);
		}
		CommonMethod.scaleTo(petIcon.gameObject, new Vector3(1.3f,1.3f,1.0f), 0.15f);
		yield return new WaitForSeconds(0.15f);
		this.setupPetData(petData);
		CommonMethod.scaleTo(petIcon.gameObject, new Vector3(0.8f,0.8f,1.0f), 0.1f);
		yield return new WaitForSeconds(0.1f);
		CommonMethod.scaleTo(petIcon.gameObject, new Vector3(1.0f,1.0f,1.0f), 0.05f);
		yield return new WaitForSeconds(0.1f);
		CommonMethod.faldInOut(qualityUpBG.gameObject, 0, 0.2f);
	}

    public void OnClick_Show()
    {
        this.gameObject.SetActive(true);
        Utility.ResetRenderOrder(this.gameObject, 100);
        StartCoroutine(PopupOpen());
    }

    public IEnumerator PopupOpen()
    {
        this.popScale.PlayForward();
        this.popAlpha.PlayForward();
        yield return new WaitForSeconds(0.15f);
    }

    public void OnClick_Hide()
    {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        StartCoroutine(PopupClose());
    }

    public IEnumerator PopupClose()
    {
        // The tweens run in reverse, and the object is deactivated only after their 0.15-second
        // span, so the closing animation is visible.
        this.popScale.PlayReverse();
        this.popAlpha.PlayReverse();
        yield return new WaitForSeconds(0.15f);
        this.gameObject.SetActive(false);
    }
    #endregion

	public void ShowInstruction() {
        Utility.ShowScrollAlertMessageBox(Localization.Get("qualityUp"), Localization.Get("qualityUpInstruction"),string.Empty,null,NGUIText.Alignment.Left);
    }
}
