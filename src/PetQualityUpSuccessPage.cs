/*
 * Shows the result of a quality-up or, with isStarUp, a limit break: two icons of the same updated
 * pet side by side, the before and after quality names, and the old stats next to the new ones
 * with their gains. The caller passes the stats captured before the upgrade, and the pet data must
 * already hold the new values, since every gain is computed from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetQualityUpSuccessPage : PopupPageContainer {

	// button
	[SerializeField] UISprite btn_qualityUp, btn_close;
	[SerializeField] UILabel lb_qualityBtn, lb_close;

	protected GameEngine_Pet.PetSerializedData_v2 petData;

	// cache component
	public PetIconController_v2 beforePetIcon, currentPetIcon;
	public UILabel lb_BeforeQuality, lb_CurrentQuality;
	public UILabel beforeAttackLabel, beforeHpLabel, beforeRecoverLabel,attackLabel, hpLabel, recoverLabel;

	/// <summary>
	/// Icons are created on first use at x -150 and 150 under the quality labels' parents, and both
	/// are set up from the updated pet. The left one is then adjusted, with stars from starId for a
	/// limit break or otherwise a border sprite named from the quality id.
	/// </summary>
	public void setupPetData(GameEngine_Pet.PetSerializedData_v2 petData, int beforeAtk, int beforeHp, int beforeRecover, bool isStarUp = false){

		TitleLabel.text = (isStarUp ? Localization.Get("limitBreak") : Localization.Get("qualityUpSuccess"));

		if(this.beforePetIcon == null){
			this.beforePetIcon = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"))).GetComponent<PetIconController_v2>();
			this.beforePetIcon.transform.parent = this.lb_BeforeQuality.transform.parent;
			this.beforePetIcon.transform.localPosition = new Vector3(-150, 180, 0);
			this.beforePetIcon.transform.localScale = Vector3.one;
		}
		if(this.currentPetIcon == null){
			this.currentPetIcon = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"))).GetComponent<PetIconController_v2>();
			this.currentPetIcon.transform.parent = this.lb_CurrentQuality.transform.parent;
			this.currentPetIcon.transform.localPosition = new Vector3(150, 180, 0);
			this.currentPetIcon.transform.localScale = Vector3.one;
		}

		if(this.beforePetIcon != null){
			beforePetIcon.setupIcon(petData ,PetIconController_v2.Mode.PetDetailIcon);
			if(isStarUp) {
				this.beforePetIcon.createStar(petData.starId);
			} else {
				this.beforePetIcon.bound.spriteName = "CharacterIcon_Border_Lv" + petData.QualityData.Id;
			}
		}
		if(this.currentPetIcon != null){
			this.currentPetIcon.setupIcon(petData ,PetIconController_v2.Mode.PetDetailIcon);
		}

		if(isStarUp) {
			this.lb_BeforeQuality.gameObject.SetActive(false);
			this.lb_CurrentQuality.gameObject.SetActive(false);
		} else {
			this.lb_BeforeQuality.gameObject.SetActive(true);
			this.lb_CurrentQuality.gameObject.SetActive(true);
			// The before label assumes a single quality step and shows id - 1; for example, a new
			// id of 3 shows quality2 and then quality3.
			this.lb_BeforeQuality.text = Localization.Get("quality" + (petData.QualityData.Id - 1));
			this.lb_BeforeQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id - 1)[0];       
			this.lb_BeforeQuality.gradientBottom = Converter.getQualityStringColor(petData.QualityData.Id - 1)[1]; 
			this.lb_CurrentQuality.text = Localization.Get("quality" + petData.QualityData.Id);
			this.lb_CurrentQuality.gradientTop = Converter.getQualityStringColor(petData.QualityData.Id)[0];       
			this.lb_CurrentQuality.gradientBottom = Converter.getQualityStringColor(petData.QualityData.Id)[1]; 
		}

		beforeAttackLabel.text = beforeAtk.ToString();
		beforeHpLabel.text = beforeHp.ToString();
		beforeRecoverLabel.text = beforeRecover.ToString();

		// New values are gold, with the gain in green brackets; for example, an attack of 120
		// before and 150 now gives 150 (+30).
		string colorString = "[F3D140]{0}[-][B0FF00](+{1})[-]";
		attackLabel.text = string.Format(colorString, petData.Attack.Value, (petData.Attack.Value - beforeAtk));
		hpLabel.text = string.Format(colorString, petData.FullHP.Value, petData.FullHP.Value - beforeHp);
		recoverLabel.text = string.Format(colorString, petData.RecoveryHP.Value, petData.RecoveryHP.Value - beforeRecover);
	}

    public void OnClick_Show()
    {
        this.gameObject.SetActive(true);
        Utility.ResetRenderOrder(this.gameObject, 150);
        StartCoroutine(PopupOpen());
    }

    /// <summary>
    /// Opening only waits 0.15 seconds and plays no tweens.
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
    /// Hiding waits the same 0.15 seconds before deactivating the object.
    /// </summary>
    public IEnumerator PopupClose()
    {
        yield return new WaitForSeconds(0.15f);
        this.gameObject.SetActive(false);
    }
}
