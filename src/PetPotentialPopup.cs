/*
 * Shows a pet's potential skills in one solid slot and two succinct slots. setUpTargetPetSkillInfo
 * locks all three containers, routes clicks on the succinct ones to succinctPSkill, and fills the
 * solid slot and the stone count from the pet's data. A succinct click opens a confirmation popup
 * whose minimum value depends on the replace mode. OnClick_Show and OnClick_Hide run matching open
 * and close tweens, each followed by a 0.15 second wait.
 */
using System.Collections;
using UnityEngine;

public class PetPotentialPopup : PopupPageContainer
{
    public enum ReplayerSkillMode
    {
        WholeSkill,
        ValueOnly,
    }

    /// <summary>
    /// Falls back to 0 while the running game has no playerInfo.
    /// </summary>
    protected int PlayerSuccinctStone
    {
        get
        {
            return null != MainGameController.RunningGame.playerInfo ?
                            MainGameController.RunningGame.playerInfo.SuccinctStoneAmount :
                            0;
        }
    }
    [SerializeField]
    protected UILabel lb_SuccinctStoneAmount;
    [SerializeField]
    protected UITable pSkill_table;
    [SerializeField]
    protected PetPotentialSkillContainer solidPSkill;
    [SerializeField]
    protected PetPotentialSkillContainer _1stSuccinctPSkill;
    [SerializeField]
    protected PetPotentialSkillContainer _2ndSuccinctPSkill;

    [SerializeField]
    protected GameObject succinctSkillConfirmPrefab;

    public PetDetailPage_v2 parent;

	public TweenAlpha popAlpha;

    public TweenScale popScale;

    protected GameEngine_Pet.PetSerializedData_v2 petData = null;

    /// <summary>
    /// With null petData the containers are still locked and wired, but the stored data and the
    /// stone label keep their earlier values.
    /// </summary>
    public void setUpTargetPetSkillInfo(GameEngine_Pet.PetSerializedData_v2 petData)
    {
        solidPSkill.IsLock = true;
        _1stSuccinctPSkill.IsLock = true;
        _2ndSuccinctPSkill.IsLock = true;

        _1stSuccinctPSkill.sccinctSkillClicked = succinctPSkill;
        _2ndSuccinctPSkill.sccinctSkillClicked = succinctPSkill;

        if (null != petData)
        {
            this.petData = petData;
            // Only the first solid skill is shown, and only once the pet's star data opens the
            // solid skill slot.
            if (petData.starData.IsSolidSkillOpen && petData.SolidSkill.Count > 0)
            {
                solidPSkill.importSkill(petData.SolidSkill[0]);
            }

            lb_SuccinctStoneAmount.text = PlayerSuccinctStone.ToString();

        }
    }
    /// <summary>
    /// Chooses the minimum value handed to the confirmation popup by mode: 16 for ValueOnly, 8 for
    /// WholeSkill, 0 for any other value.
    /// </summary>
    protected void succinctPSkill(PetPotentialSkillContainer sender, ReplayerSkillMode mode)
    {
        if (sender != null)
        {
            Utility.Trace("[" + sender.name + "] clicked in " + mode.ToString());
            int replaceMinValue = 0;
            if (mode == ReplayerSkillMode.ValueOnly)
            {
                replaceMinValue = 16;
            }
            else if (mode == ReplayerSkillMode.WholeSkill)
            {
                replaceMinValue = 8;
            }
            GameObject SuccinctSkillConfirmPopup_ = CommonMethod.ShowPopUpPage(succinctSkillConfirmPrefab);
            SuccinctSkillConfirmPopup succinctSkillConfirm = SuccinctSkillConfirmPopup_.GetComponent<SuccinctSkillConfirmPopup>();
            succinctSkillConfirm.Reorder(220);
            if (succinctSkillConfirm != null)
            {
                succinctSkillConfirm.setupConfirmInfo(sender.MySkillInfo, replaceMinValue, mode, sender.skillTypeSprite.spriteName);
                succinctSkillConfirm.onConfirmed = onConfirmSuccinctSkill;
            }
        }
    }
    protected void onConfirmSuccinctSkill(GameEngine_Pet.Skill.SkillInfo_v2 targetSkill, ReplayerSkillMode mode)
    {

    }


    /// <summary>
    /// Activates the object first, because Unity cannot start a coroutine on an inactive
    /// GameObject.
    /// </summary>
    public void OnClick_Show()
    {
		this.gameObject.SetActive(true);
		Utility.ResetRenderOrder(this.gameObject, 100);
		StartCoroutine(PopupOpen());
    }

    public IEnumerator PopupOpen()
    {
		popScale.PlayForward();
		popAlpha.PlayForward();
		yield return new WaitForSeconds(0.15f);
        // Runs only after the 0.15 second wait that began with the open tweens.
        pSkill_table.Reposition();
	}

    public void OnClick_Hide()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        StartCoroutine(PopupClose());
    }

	public IEnumerator PopupClose()
	{
		popScale.PlayReverse();
		popAlpha.PlayReverse();
		yield return new WaitForSeconds(0.15f);
		// Deactivation waits 0.15 seconds for the reverse tweens; deactivating at once would cut
		// them off and stop this coroutine.
		this.gameObject.SetActive(false);
	}
}
