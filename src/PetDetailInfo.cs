/*
 * Fills the pet info panel: level, stats with guild-building and Kizuna bonuses, the star row,
 * fragment progress, race, and a stripped-down icon. Owned pets show real values. Unowned pets
 * show question marks and look up fragment needs under star key -1. Set also subscribes to
 * petInfoChange so the fragment text refreshes later, reusing values captured in this call.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using static Kizuna;
using SimpleJSON;
using UniRx;
using UnityEngine;

public class PetDetailInfo : MonoBehaviour
{
	public PetDetailPage_v2 detail;

	public UIWidget pet;

	public UIWidget icon;

	public UILabel levelCur;

	public UILabel levelMax;

	public UISprite raceIcon;

	public UILabel raceLabel;

	public UILabel atk;

	public UILabel hp;

	public UILabel rhp;

	public UIGrid starsGrid;

	public List<UISprite> stars;

	public UILabel fragmentCount;

	public UIProgressBar fragmentBar;

	public UIButton btnStarUp;

	/// <summary>
	/// Kept so ShowPetAllSkillLevel can open the skill popup for the pet last passed to Set.
	/// </summary>
	private CharacterBaseInfo_v2 _pet;

	public void Set(CharacterBaseInfo_v2 pet)
	{
		PetSerializedData_v2 serialPetData = pet.SerialPetData;
		_pet = pet;
		// A pet counts as owned only with serial data and a non-negative star ID.
		bool owned = serialPetData != null && serialPetData.starData.ID >= 0;
		int starLimit = ServerSettingManager.Instance.pet_star_limit;
		PetStarData starData = null;
		bool canStarUp = false;
		if (owned)
		{
			levelCur.text = serialPetData.currentLv.ToString();
			levelMax.text = serialPetData.maxLv.ToString();
			// Stats are truncated to int first, and every bonus is computed from these bases
			// without compounding. Base HP 1000 with a building addition of 10 gives 1000 + 100 =
			// 1100.
			float attack = (int)serialPetData.Attack;
			float fullHP = (int)serialPetData.FullHP;
			float recoveryHP = (int)serialPetData.RecoveryHP;
			foreach (KeyValuePair<string, GuildBuildingItem> item in ServerSettingManager.Instance.dict_GuildBuildingsInfo)
			{
				// Building keys "3", "4" and "5" add a percentage to full HP, recovery HP and
				// attack; other keys are ignored.
				switch (item.Key)
				{
				case "3":
					fullHP += (float)(int)serialPetData.FullHP * (float)item.Value.Addition / 100f;
					break;
				case "4":
					recoveryHP += (float)(int)serialPetData.RecoveryHP * (float)item.Value.Addition / 100f;
					break;
				case "5":
					attack += (float)(int)serialPetData.Attack * (float)item.Value.Addition / 100f;
					break;
				}
			}
			if (KizunaManager.Opened && KizunaManager.Has(serialPetData.pet_id))
			{
				foreach (Battle item2 in KizunaManager.GetActive(serialPetData.pet_id))
				{
					if (item2.affect is KizunaAffect.AffectATK)
					{
						attack += KizunaAffect.AffectATK.GetAffect((int)serialPetData.Attack, item2.value);
					}
					else if (item2.affect is KizunaAffect.AffectHP)
					{
						fullHP += KizunaAffect.AffectHP.GetAffect((int)serialPetData.FullHP, item2.value);
					}
					else if (item2.affect is KizunaAffect.AffectRHP)
					{
						recoveryHP += KizunaAffect.AffectRHP.GetAffect((int)serialPetData.RecoveryHP, item2.value);
					}
					else if (item2.affect is KizunaAffect.Affect3Wei)
					{
						fullHP += KizunaAffect.Affect3Wei.GetAffect((int)serialPetData.FullHP, item2.value);
						attack += KizunaAffect.Affect3Wei.GetAffect((int)serialPetData.Attack, item2.value);
						recoveryHP += KizunaAffect.Affect3Wei.GetAffect((int)serialPetData.RecoveryHP, item2.value);
					}
				}
			}
			// Fractional bonuses are floored only when displayed.
			atk.text = Mathf.FloorToInt(attack).ToString();
			hp.text = Mathf.FloorToInt(fullHP).ToString();
			rhp.text = Mathf.FloorToInt(recoveryHP).ToString();
			starData = serialPetData.starData;
			// At or above the server star limit, the bar is full and star-up is unavailable.
			if (starData.ID >= starLimit)
			{
				fragmentCount.text = Localization.Get("pet_starmax_tips");
				fragmentBar.value = 1f;
				canStarUp = false;
			}
			else
			{
				int spiritNeeded = ServerSettingManager.Instance.dict_AllPetRaritySettings[pet.rarity][starData.ID].PetSpiritNeeded;
				// During a multi-draw, both the fragment count and the added count show as 0.
				int fragments = ((!detail.isMultiDraw) ? pet.starSoul : 0);
				int addedFragments = ((!detail.isMultiDraw) ? detail._addedFragments : 0);
				string text = $"{fragments}/{spiritNeeded}";
				if (addedFragments > 0)
				{
					// Appends the added count in NGUI colour markup, for example "12/50(+5)" with
					// the 5 coloured.
					text += $"(+[AEFF00]{addedFragments}[-])";
				}
				fragmentCount.text = text;
				// Clamp01 caps the bar, so 60/50 still shows full.
				fragmentBar.value = Mathf.Clamp01((float)fragments / (float)spiritNeeded);
				canStarUp = true;
			}
		}
		else
		{
			levelCur.text = "??";
			levelMax.text = "??";
			atk.text = "???";
			hp.text = "???";
			rhp.text = "???";
			int spiritNeeded = ServerSettingManager.Instance.dict_AllPetRaritySettings[pet.rarity][-1].PetSpiritNeeded;
			int starSoul = pet.starSoul;
			string text = $"{starSoul}/{spiritNeeded}";
			fragmentCount.text = text;
			fragmentBar.value = Mathf.Clamp01((float)starSoul / (float)spiritNeeded);
		}
		// The callback updates only the fragment text, not the bar, using owned and starData from
		// this call. AddTo ties the subscription to this component, and each Set adds another one.
		ObservableExtensions.Subscribe(CharacterBaseInfo_v2.petInfoChange, delegate
		{
			if (owned)
			{
				if (starData.ID >= starLimit)
				{
					fragmentCount.text = Localization.Get("pet_starmax_tips");
				}
				else
				{
					int spiritNeeded = ServerSettingManager.Instance.dict_AllPetRaritySettings[pet.rarity][starData.ID].PetSpiritNeeded;
					int fragments = ((!detail.isMultiDraw) ? pet.starSoul : 0);
					int addedFragments = ((!detail.isMultiDraw) ? detail._addedFragments : 0);
					string text = $"{fragments}/{spiritNeeded}";
					if (addedFragments > 0)
					{
						text += $"(+[AEFF00]{addedFragments}[-])";
					}
					fragmentCount.text = text;
				}
			}
			else
			{
				int spiritNeeded = ServerSettingManager.Instance.dict_AllPetRaritySettings[pet.rarity][-1].PetSpiritNeeded;
				int starSoul = pet.starSoul;
				string text = $"{starSoul}/{spiritNeeded}";
				fragmentCount.text = text;
			}
		}).AddTo(this);
		PetClan petClan = pet.ClanList.At(0, PetClan.Get(0));
		raceIcon.spriteName = Utility.getClanSpriteName(petClan.ID);
		raceLabel.text = petClan.Clan;
		for (int i = 0; i < stars.Count; i++)
		{
			UISprite starSprite = stars[i];
			if (starSprite != null)
			{
				// starLimit + 1 stars are shown, one for each star ID from 0 to the limit. With ID
				// 2 the first three are lit; unowned pets have no starData, so all stay off.
				starSprite.gameObject.SetActive(i < starLimit + 1);
				starSprite.spriteName = ((starData != null && i <= starData.ID) ? "Star" : "Star_Off");
			}
		}
		starsGrid.Reposition();
		starsGrid.repositionNow = true;
		// Star-up also needs the pet to be in the player's own pet list.
		btnStarUp.gameObject.SetActive(owned && canStarUp && MainGameController.RunningGame.playerInfo.PetList.ContainsKey(pet.SerialPetData.SerialId));
		// The previous icon is destroyed first, so repeated Set calls do not stack icons.
		Utility.DestroyChildren(icon.transform);
		GameObject iconObj = Object.Instantiate(detail.prefabIcon);
		iconObj.transform.parent = icon.transform;
		iconObj.transform.Reset();
		PetIconController_v2 iconController = iconObj.GetComponent<PetIconController_v2>();
		iconController.setupIcon(pet, PetIconController_v2.Mode.Normal, false, true, false);
		// The icon's rarity, in-use label, prompt, level and stars are hidden because the panel
		// shows level and stars itself.
		iconController.rarity.gameObject.SetActive(false);
		iconController._isInUseLabel.gameObject.SetActive(false);
		iconController.promptRoot.gameObject.SetActive(false);
		iconController.lb_level.gameObject.SetActive(false);
		foreach (UISprite star in iconController.starList)
		{
			star.gameObject.SetActive(false);
		}
		Utility.AddRenderOrder(iconObj, 20);
	}

	public void OnClick_StarUp()
	{
	}

	public void ShowPetAllSkillLevel()
	{
		GameObject gameObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject);
		SkillDetailPopupPage component = gameObject.GetComponent<SkillDetailPopupPage>();
		// Relies on Set having been called first to fill _pet.
		component.SetPetData(_pet.SerialPetData, _pet.pet_id);
	}

	public void ShowStarUpInstruction()
	{
		Utility.ShowScrollAlertMessageBox(Localization.Get("limitBreak"), Localization.Get("limitBreakInstruction"), Localization.Get("cancel"));
	}
}
