/*
 * Shows a limit-break result by placing the old unit's icon at the left and the upgraded one at
 * the right of the content panel, with two skill containers comparing old and new skills. One
 * setUpTargetPetInfo overload handles pets and another handles gods. Each creates its icons only
 * on the first call and then reuses them, and gives both containers the same action, which opens
 * the skill detail popup for the new data. Show and hide only activate or deactivate the object
 * around a 0.15-second wait.
 */
using System.Collections;
using UnityEngine;

public class PetLimitBreakResultPopup : PopupPageContainer
{
	public UIPanel contentPanel;

	public PetIconController_v2 oldTargetPet;
	public PetIconController_v2 targetPet;

	public GodIcon oldTargetGod;
	public GodIcon targetGod;

	public SkillLevelUpContainer activeSkillContainer;
	public SkillLevelUpContainer pvpSkillContainer;

	public void setUpTargetPetInfo(GameEngine_Pet.PetSerializedData_v2 oldPetdata, GameEngine_Pet.PetSerializedData_v2 petdata)
	{
		TitleLabel.text = Localization.Get("limitBreak");

		// old pet icon
		if (oldTargetPet == null)
		{
			oldTargetPet = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"))).GetComponent<PetIconController_v2>();
			oldTargetPet.transform.parent = contentPanel.transform;
			oldTargetPet.transform.localPosition = new Vector3(-150, 190, 0);
			oldTargetPet.transform.localScale = Vector3.one;
		}
		oldTargetPet.setupIcon(oldPetdata, PetIconController_v2.Mode.PetDetailIcon, false);
		// Only the old icon gets its stars drawn from the old star ID here; the new icon keeps
		// whatever setupIcon shows.
		oldTargetPet.createStar(oldPetdata.starId);
		oldTargetPet.setDepth(400);

		// new pet icon
		if (targetPet == null)
		{
			targetPet = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"))).GetComponent<PetIconController_v2>();
			targetPet.transform.parent = contentPanel.transform;
			targetPet.transform.localPosition = new Vector3(150, 190, 0);
			targetPet.transform.localScale = Vector3.one;
		}

		targetPet.setupIcon(petdata, PetIconController_v2.Mode.PetDetailIcon, false);
		targetPet.setDepth(400);

		// Compares only the first active skill and the first PvP skill, so both pets need at least
		// one of each; the level passed is the new star ID plus one.
		activeSkillContainer.SetPetData(petdata.starData.ID + 1, oldPetdata.ActiveSkills[0], petdata.ActiveSkills[0], Localization.Get("normalActiveSkill"));
		pvpSkillContainer.SetPetData(petdata.starData.ID + 1, oldPetdata.PvpSkills[0], petdata.PvpSkills[0], Localization.Get("pvpSkill"));

		// The closure captures the new pet data, so the popup it opens lists that pet's skills.
		System.Action showAllLevelAction = () =>
		{
			var popupObj = CommonMethod.ShowPopUpPage(
				Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject,
				false
			);

			SkillDetailPopupPage popup = popupObj.GetComponent<SkillDetailPopupPage>();
			popup.SetPetData(petdata, string.Empty);
		};

		activeSkillContainer.showAkillAllLevel = pvpSkillContainer.showAkillAllLevel = showAllLevelAction;
	}

	public void setUpTargetPetInfo(GameEngine_Pet.GodBaseInfo oldGodData, GameEngine_Pet.GodBaseInfo godData)
	{
		TitleLabel.text = Localization.Get("limitBreak");

		// old god icon
		if (oldTargetGod == null)
		{
			oldTargetGod = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab"))).GetComponent<GodIcon>();
			oldTargetGod.transform.parent = contentPanel.transform;
			oldTargetGod.transform.localPosition = new Vector3(-150, 190, 0);
			oldTargetGod.transform.localScale = Vector3.one;
		}
		oldTargetGod.SetGodIcon(oldGodData, false, 1, false);
		oldTargetGod.SetDepth(300);
		// The old god's star count is set from its own star data, plus one.
		oldTargetGod.SetStar(oldGodData.SerialGodData.starData.Id + 1);

		// new god icon
		if (targetGod == null)
		{
			targetGod = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab"))).GetComponent<GodIcon>();
			targetGod.transform.parent = contentPanel.transform;
			targetGod.transform.localPosition = new Vector3(150, 190, 0);
			targetGod.transform.localScale = Vector3.one;
		}

		targetGod.SetGodIcon(godData, false, 1, false);
		targetGod.SetDepth(300);

		activeSkillContainer.SetGodData(godData.SerialGodData, oldGodData.SerialGodData.ActiveSkills[0], godData.SerialGodData.ActiveSkills[0], Localization.Get("activeSkill"));
		// For gods, the second container shows the passive skill rather than a PvP skill.
		pvpSkillContainer.SetGodData(godData.SerialGodData, oldGodData.SerialGodData.PassiveSkill, godData.SerialGodData.PassiveSkill, Localization.Get("passiveSkill"));
		System.Action showAllLevelAction = () =>
		{
			var popupObj = CommonMethod.ShowPopUpPage(
				Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject,
				false
			);

			SkillDetailPopupPage popup = popupObj.GetComponent<SkillDetailPopupPage>();
			popup.SetGodData(godData.SerialGodData);
		};

		activeSkillContainer.showAkillAllLevel = pvpSkillContainer.showAkillAllLevel = showAllLevelAction;
	}

	public void OnClick_Show()
	{
		this.gameObject.SetActive(true);
		Utility.ResetRenderOrder(this.gameObject, 100, true);

		StartCoroutine(PopupOpen());
	}

	/// <summary>
	/// Unlike the level-up popup, this plays no tweens and only waits.
	/// </summary>
	public IEnumerator PopupOpen()
	{
		yield return new WaitForSeconds(0.15f);
	}

	public void OnClick_Hide()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);

		StartCoroutine(PopupClose());
	}

	/// <summary>
	/// Deactivates the popup 0.15 seconds after the cancel sound starts.
	/// </summary>
	public IEnumerator PopupClose()
	{
		yield return new WaitForSeconds(0.15f);
		gameObject.SetActive(false);
	}
}
