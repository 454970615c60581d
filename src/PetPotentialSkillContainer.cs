/*
 * Shows one pet potential skill slot: a locked placeholder until importSkill supplies a skill,
 * then the icon, name and scrollable description with two replace buttons. On Start it compares
 * the player's succinct stone count with fixed costs of 16 for a value-only replace and 8 for a
 * whole-skill replace. When the player has too few stones, it shows that cost in an NGUI color tag
 * and disables the matching button. Clicks on either button go through sccinctSkillClicked with
 * the matching mode, so the subscriber decides what the replace does.
 */
using UnityEngine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public class PetPotentialSkillContainer : MonoBehaviour {

	[SerializeField] protected UILabel lb_skillName;
	[SerializeField] protected UILabel lb_skillDescription;
	[SerializeField] protected UILabel lb_unlockSkill;
	[SerializeField] protected UILabel lb_replaceValue;
	[SerializeField] protected UILabel lb_replaceWhole;

	[SerializeField] protected UIScrollView dec_scrollView;
	[SerializeField] protected UISprite skillLock;
	[SerializeField] protected UISprite btn_replaceValue;
	[SerializeField] protected UISprite btn_replaceWhole;
	[SerializeField] protected UI2DSprite skillIcon;
	public UISprite skillTypeSprite;

	protected SkillInfo_v2 skillInfo = null;
	
	public SkillInfo_v2 MySkillInfo
	{
		get
		{
			return this.skillInfo;
		}
	}
	/// <summary>
	/// Subscribers get the container itself along with the mode, so they can read MySkillInfo from
	/// the sender.
	/// </summary>
	public delegate void SuccinctSkillClickedDelegate (PetPotentialSkillContainer sender, PetPotentialPopup.ReplayerSkillMode mode);
	public SuccinctSkillClickedDelegate sccinctSkillClicked = null;

	// Use this for initialization
	void Start () 
	{
		checkSuccinctStone();
	}
	void Update () 
	{
	}

	/// <summary>
	/// Each cost is compared with &gt;=, so holding exactly 16 stones still counts as enough for
	/// the value replace.
	/// </summary>
	protected void checkSuccinctStone()
	{
		if (MainGameController.RunningGame.playerInfo.SuccinctStoneAmount >= 16)
		{
			if (lb_replaceValue != null)
			{
				lb_replaceValue.text = 16.ToString();//需求石頭量
			}
		}
		else
		{
			// For example, 10 stones passes the 8 check but fails the 16 one, so only
			// btn_replaceValue gets disabled and only its cost is tagged.
			if (lb_replaceValue != null)
			{
				lb_replaceValue.text = "[FF0000FF]"+ 16.ToString()+"[-]";
			}
			if (btn_replaceValue != null)
			{
				btn_replaceValue.GetComponent<UIButton>().isEnabled = false;
			}
		}

		if (MainGameController.RunningGame.playerInfo.SuccinctStoneAmount >= 8)
		{
			if (lb_replaceWhole != null)
			{
				lb_replaceWhole.text = 8.ToString();//需求石頭量
			}
		}
		else
		{
			if (lb_replaceWhole != null)
			{
				lb_replaceWhole.text = "[FF0000FF]"+ 8.ToString()+"[-]";
			}
			if (btn_replaceWhole != null)
			{
				btn_replaceWhole.GetComponent<UIButton>().isEnabled = false;
			}
		}
	}

	/// <summary>
	/// The sender sprite picks the mode: btn_replaceWhole maps to WholeSkill and btn_replaceValue
	/// to ValueOnly. Any other sprite, or no subscriber, does nothing.
	/// </summary>
	public void btnClicked(UISprite sender)
	{
		if (this.sccinctSkillClicked != null)
		{
			if (sender == btn_replaceWhole || sender == btn_replaceValue)
			{
				sccinctSkillClicked(this, (sender == btn_replaceWhole)?PetPotentialPopup.ReplayerSkillMode.WholeSkill:PetPotentialPopup.ReplayerSkillMode.ValueOnly);
			}
		}
	}
	
	/// <summary>
	/// A null skillInfo leaves the slot as it is. A non-null one always unlocks it, but the visuals
	/// are rebuilt only when the SkillID differs from the stored one, so importing the same skill
	/// again keeps the current icon and scroll position.
	/// </summary>
	public void importSkill(SkillInfo_v2 skillInfo)
	{
		if ( skillInfo != null)
		{
			this.IsLock = false;

			if (this.skillInfo == null || this.skillInfo.SkillID != skillInfo.SkillID)
			{
				this.skillInfo = skillInfo;
				// The old icon sprite is destroyed before a new one is created for the new IconId.
				if(this.skillIcon.sprite2D != null)
				{
					DestroyObject(this.skillIcon.sprite2D);
				}
				Sprite skillIconSprite = AssetsManager.CreateSkillIconSpriteWithIconId(skillInfo.IconId);
				
				this.skillIcon.sprite2D = skillIconSprite;
				
				this.lb_skillName.text = skillInfo.Name;
				this.lb_skillDescription.text = skillInfo.Description;
				// 位置重置
				dec_scrollView.ResetPosition();
				dec_scrollView.disableDragIfFits = true;
			}
		}
	}
	
	/// <summary>
	/// The field starts true, but this default doesn't run the setter, so the visuals change only
	/// when IsLock is assigned.
	/// </summary>
	private bool isLock = true;
	public bool IsLock
	{
		get{
			return isLock ;
		}
		// Toggles two groups in opposite directions: the lock sprite and unlock label are shown
		// when locked, while the icon, name, description and any assigned replace buttons are
		// shown when unlocked.
		set {
			isLock = value;
			this.skillIcon.gameObject.SetActive(!value);
			this.lb_skillDescription.gameObject.SetActive(!value);
			if(btn_replaceValue != null) btn_replaceValue.gameObject.SetActive(!value);
			if(btn_replaceWhole != null) btn_replaceWhole.gameObject.SetActive(!value);
			this.lb_skillName.gameObject.SetActive(!value);
			this.lb_unlockSkill.gameObject.SetActive(value);
			this.skillLock.gameObject.SetActive(value);


		}
	}


}
