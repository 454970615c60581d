/*
 * Asks the player to confirm a skill replace. setupConfirmInfo stores the skill and mode, shows
 * the stone cost and skill type sprite, fills the embedded PetPotentialSkillContainer and picks
 * the confirm text by mode. confirmClicked plays a sound, passes the stored skill and mode to
 * onConfirmed if one is set, then closes the popup through the base class. If setupConfirmInfo was
 * never called, the callback gets a null skill and the ValueOnly default.
 */
using UnityEngine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public class SuccinctSkillConfirmPopup : PopupPageContainer {

	public delegate void ConfirmDelegate (SkillInfo_v2 skillData, PetPotentialPopup.ReplayerSkillMode mode);
	public ConfirmDelegate onConfirmed = null;


	[SerializeField] protected UILabel lb_question;
	[SerializeField] protected UILabel lb_stoneTitle;
	[SerializeField] protected UILabel lb_stoneAmount;
	[SerializeField] protected UILabel lb_close;
	[SerializeField] protected UILabel lb_confirm;
	[SerializeField] protected PetPotentialSkillContainer skillInfo;
	[SerializeField] protected UIButton btn_close;
	[SerializeField] protected UIButton btn_confirm;
	[SerializeField] protected UISprite skillTypeSprite;

	protected GameEngine_Pet.Skill.SkillInfo_v2 skillData = null;
	protected PetPotentialPopup.ReplayerSkillMode mode = PetPotentialPopup.ReplayerSkillMode.ValueOnly;

	/// <summary>
	/// Start and Update forward to PopupPageContainer's versions, so the base popup behavior still
	/// runs.
	/// </summary>
	void Start () 
	{
		base.Start ();
	}

	void Update () 
	{
		base.Update();
	}

	public void setupConfirmInfo(SkillInfo_v2 skillData, int stoneAmount, PetPotentialPopup.ReplayerSkillMode mode, string skillTypeSpriteName)
	{
		this.skillData = skillData;
		this.mode = mode;
		// stoneAmount is displayed as given; this popup doesn't compare it with the stones the
		// player holds.
		this.lb_stoneAmount.text = stoneAmount.ToString();
		this.skillTypeSprite.spriteName = skillTypeSpriteName;
		// importSkill unlocks the embedded slot for a non-null skill; a null skillData leaves the
		// slot as it was.
		this.skillInfo.importSkill(skillData);

		// Any mode other than these two leaves lb_confirm's text unchanged.
		if(this.mode == PetPotentialPopup.ReplayerSkillMode.ValueOnly)
		{
			this.lb_confirm.text = NGUITools.NondeprecatedLocalize.Get("str-0133","數值洗煉");
		}
		else if (this.mode== PetPotentialPopup.ReplayerSkillMode.WholeSkill)
		{
			this.lb_confirm.text = NGUITools.NondeprecatedLocalize.Get("str-0134","完全洗煉");
		}


	}

	public void confirmClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		if (this.onConfirmed != null)
		{
			this.onConfirmed(this.skillData, this.mode);
		}

		// The popup closes whether or not a listener is set.
		base.OnClose();
	}

}
