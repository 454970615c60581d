/*
 * Lets the player choose how many of one held item to give a companion, then sends the gift.
 * SetUpItemData must run first. It stores the item and the companion, reads the held count into
 * giftQuantity and sizes the slider to match. The step buttons and Max/Min only move the slider.
 * SliderChange turns the slider position into giveQuantity, and SetUpGiveMultiItemData redraws the
 * count, the skill point gain and the button states. OnSendGiftClick sends giveQuantity and closes
 * the popup once the request succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Linq;
using UniRx;
using SkillLevel = System.Collections.Generic.KeyValuePair<int, CompanionSkillValueSetting>;
using EventType = UniRx.Diagnostics.EventType;

public class CompanionGiveMultiItemPopup : PopupPageContainer
{

	
	public delegate void UpdateCellDelegate (int sweepCount);
	public UpdateCellDelegate updateBattleCell;

	public UILabel itemNameLabel;
	public UILabel itemNumLabel;
	public UISlider slider;
	public UISprite barSprite;
	public UISprite thumbSprite;
	public UIButton addBtn;
	public UIButton prevBtn;
	public UILabel SkillPointLabel;
	public UILabel AddPointLabel;

	protected int itemEffectValue;
	protected int giveQuantity;
	protected int giftQuantity;
	public UIButton maxBtn;
	public UIButton minBtn;
	public UIButton giveBtn;
	private int sweepItemPurchaseLimit;
	private CompanionItemSetting itemSetting;
	private string companionId;

	protected override void Start()
	{
		base.Start();
	}

	void OnEnable()
	{
		
		SetUpGiveMultiItemData ();
	}

	public void SetUpItemData(CompanionItemSetting itemSetting,string companionId)
	{
		this.itemSetting = itemSetting;
		this.companionId = companionId;
		TitleLabel.text = Localization.Get("SentGiftTo")+CompanionManager.Instance.CompanionSettings[companionId].name;
		
		ItemData itemData;
		// The item is looked up in the player's inventory first, then in the server's base item
		// list. A missing key in that list throws, which shows an alert and stops setup.
		if (!MainGameController.RunningGame.playerInfo.itemDict.TryGetValue (itemSetting.id, out itemData)) 
		{
			try
			{
		 		itemData=ServerSettingManager.Instance.dict_AllItemBaseInfo[itemSetting.id];
			}
			catch
			{
				PopupAlert.ShowAlertMessage("No Item "+ itemSetting.id, 2f, "ff0000", 10002, false);
				return;
			}
		}

		UserCompanionRecord userCompanionInfo;
		if (!CompanionManager.Instance.UserCompanions.TryGetValue (companionId, out userCompanionInfo))
		{
			//  No such companion, DO NOTHING
			return;
		}

		itemNameLabel.text = itemData.ItemName;

		itemEffectValue = itemSetting.skillPoinReward;

		giftQuantity = itemData.ItemQTY;
		SkillPointLabel.text = userCompanionInfo.skillPoint.ToString();
		// With one held item there is nothing to choose, so the slider sits at its end and is
		// disabled below. numberOfSteps is kept at 2 or more so that the step size in SliderChange
		// never divides by zero.
		slider.value =  giftQuantity != 1 ? 0: 1;
		slider.numberOfSteps = giftQuantity <= 2 ? 2 : giftQuantity ;

		if (giftQuantity == 1) { 
			slider.enabled = false;
		}
		CheckTutorial();


	}
	public void SetUpGiveMultiItemData(){
		
		itemNumLabel.text = giveQuantity.ToString("00")+" / "+giftQuantity.ToString("00");
		AddPointLabel.text = "+"+(giveQuantity * itemEffectValue).ToString();
		
		// The increase buttons turn off at the held count and the decrease buttons at one,
		// matching the two ends of the slider.
		addBtn.isEnabled = maxBtn.isEnabled  = !(this.giveQuantity == this.giftQuantity);
		prevBtn.isEnabled = minBtn.isEnabled = !(giveQuantity ==1);


	}
	public void SliderChange(){

		//Convert to from 1-10 from stepValue 
		if (this.giftQuantity > 1) {

			float stepValue = 1.0f / (slider.numberOfSteps - 1);

			// Example with 5 held items: 5 steps give a stepValue of 0.25, and a slider value of
			// 0.5 gives floor(2 + 0.025) = 2, so giveQuantity is 3. Adding a tenth of a step keeps
			// a value a hair under an exact step from landing one step short.
			int sliderStepIndex = Mathf.FloorToInt (slider.value / stepValue + stepValue / 10);

			giveQuantity = sliderStepIndex + 1;
		} else {
			giveQuantity = 1;
		}


		SetUpGiveMultiItemData();


	}
	public void AddGiveQuantity(){
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);
		if (this.giveQuantity < this.giftQuantity) {
			
			// This moves the slider one step. giveQuantity itself is recomputed from the slider
			// value in SliderChange.
			slider.value = slider.value + (1.0f/(slider.numberOfSteps-1) );
		}
	}

	public void PrevGiveQuantity(){
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);
		if (this.giveQuantity > 1)
		{
		
			slider.value = slider.value - (1.0f/(slider.numberOfSteps-1));
		}
	}

	public void MaxQuantity(){
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);
		slider.value = 1.0f;
	}

	public void MinQuantity(){
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);
		slider.value = 0.0f;
	}

	public void OnSendGiftClick()
	{
		
	    // Errors are swallowed, so a failed request leaves the popup open. It closes only when the
	    // request emits.
	    CompanionManager.Instance.SentGift(companionId, itemSetting.id, giveQuantity) 
			.CatchIgnore().
			Subscribe(x => {
				base.OnClose();
			});

	}



	public override void OnClose ()
	{
		base.OnClose ();
	}

	public void CheckTutorial()
	{
        var ShowMaskPageControl = MainGameController.RunningGame.pageManager.TutorialControl;

		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
		// The finger prompt appears only at the tutorial step for using a training item. Its
		// callback advances the tutorial to CompanionGiftSent.
		if(step != TutorialStepID.CompanionTrainItemUsed)
		{
			return;
		}
		ShowMaskPageControl.ShowFingerOnTarget(giveBtn.GetComponent<UIWidget> (),TutorialManager.TutorialMode.Forcibly,delegate 
		{ 
		  TutorialManager.CurrentTutorial.UpdateTutorialStep (TutorialStepID.CompanionGiftSent);
		});
	}

}
