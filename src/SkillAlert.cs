/*
 * Builds a popup describing a pet's first active skill and, in battle, offers launch and cancel.
 * UpdateUI fills the icon, name, description and cooldown, positions an arrow by seat, and decides
 * whether launching is allowed. The click handlers report through the delegates and destroy the
 * popup. When MainSceneController.Instance exists, the popup runs in showcase mode and shows info
 * only.
 */
using UnityEngine;
using GameEngine_Battle;

public class SkillAlert : MonoBehaviour {
	//control
	public UIPanel panel;
	//display
	public UI2DSprite _icon;
	public UITexture _icont;
	public UILabel _name;
	public UILabel _description;
	public UILabel _mpCount; // "MP cost of skill"
	public UILabel _cdCount; //"CD of skill"
	public UILabel _totalMPLabel;
	public UISprite _arrowSprite;
	public ImageFromFile icon;
	public UILabel cdCurrent;
	public UILabel cdMax;
	public UIScrollBar scrollBar;
	//buttons
	public UIButton _launchBtn;
	public UIButton _cancelBtn;
	//groups
	public GameObject group1Button; // displaying skill info only
	public GameObject group2Buttons; // launch / cancel
	public UIButton SwapBtn;
	public UILabel SwapText;
	public PetDetailGlyphEffect glyphEffectPage;
	public GameObject skillDetial;
	//runtime
	public Pet _pet;
	public int seat;

	public delegate void OnLaunchConfirmed(Pet pet);
	public OnLaunchConfirmed onLaunchConfirmed;

	public delegate void OnLaunchCancelled(bool isCancelled);
	public OnLaunchCancelled onLaunchCancelled;
	
	public bool disableLaunch;
	
	public void UpdateUI() {
		var current = BattleManager.GetCurrentBattle();
		bool isShowcase = MainSceneController.Instance != null;
		ResetPage();
		GameEngine_Pet.Skill.SkillInfo_v2 skillInfo = null;
		// Read only when a pet is set, so a null _pet reaches the "no skill" branch below
		// with cd 0.
		int cd = _pet != null ? _pet.GetSkillCD() : 0;
		if (_pet != null && _pet.PetData.ActiveSkills.Count > 0) {
			skillInfo = _pet.PetData.ActiveSkills[0];
			var icon_path = string.Format("/skill/icon/{0}.png", skillInfo.IconId);
			// The previous texture is unloaded only when the path changes; LoadTex is called
			// either way.
			if (!icon_path.Equals(icon.filePath)) {
				icon.Unload();
			}
			icon.LoadTex(icon_path);
			_name.text = skillInfo.Name;
			_description.gameObject.SetActive(true);
			string description = skillInfo.Description ?? string.Empty;
			description = description.RemoveBBCode().ReplaceNewLine().Trim();
			_description.text = description;
			if (_pet.runtimeSkill != null) {
				int cdMax = _pet.GetSkillMaxCD(true);  
				// Shows cdMax minus cd, floored at 0. With cdMax 5 and cd 2 it shows 3; with cd 7
				// it shows 0.
				cdCurrent.text = Mathf.Max(cdMax - cd, 0).ToString();
				this.cdMax.text = cdMax.ToString();
			} else {
				cdCurrent.text = this.cdMax.text = "1";
			}
		} else {
			icon.Unload();
			_name.text = "無技能";
			_description.gameObject.SetActive(false);
			cdCurrent.text = "-";
			cdMax.text = "-";
		}
		scrollBar.value = 0f;
		// selectively show swap button
		if(SwapBtn != null)
			SwapBtn.gameObject.SetActive(false);

		// selectively show "launch" button & "arrow" sprite
		if(_pet) {
			if(glyphEffectPage != null)
				glyphEffectPage.gameObject.SetActive (false);
			// Showcase uses the info-only group and rebinds _cancelBtn to that group's Cancel
			// Button.
			if(isShowcase) {
				panel.sortingOrder = 25;
				_arrowSprite.gameObject.SetActive(false);
				group2Buttons.SetActive(false);
				group1Button.SetActive(true);
				_cancelBtn = group1Button.transform.FindHiddenComponent<UIButton>("Cancel Button");
			} else if(_pet.IsEnemy) {
				 _arrowSprite.gameObject.SetActive(false);
			} else if(_arrowSprite != null) {
				_arrowSprite.gameObject.SetActive(true);
				Vector3 lp = Vector3.zero;
				// Arrow x depends on seat. Co-op battles place seats 0 to 3 and other battles
				// seats 0 to 4; any other seat leaves the arrow at the origin.
				if(current.IsCoopBattle) {
					switch(seat) {
					case 0: lp = new Vector3(-256f, -88f, 0f); break;
					case 1: lp = new Vector3(-77f, -88f, 0f); break;
					case 2: lp = new Vector3(24f, -88f, 0f); break;
					case 3: lp = new Vector3(125f, -88f, 0f); break;
					}
				} else {
					switch (seat) {
						case 0: lp = new Vector3(-268f, -88f, 0f); break;
						case 1: lp = new Vector3(-169f, -88f, 0f); break;
						case 2: lp = new Vector3(-70f, -88f, 0f); break;
						case 3: lp = new Vector3(29f, -88f, 0f); break;
						case 4: lp = new Vector3(128f, -88f, 0f); break;
					}
				}
				_arrowSprite.transform.localPosition = lp;
			}
		}
		if (!isShowcase) {
			bool canLaunch = true;
			group1Button.SetActive(false);
			group2Buttons.SetActive(true);
			// Buttons are looked up again on every refresh because OnClick_Launch reads
			// _launchBtn's state.
			_launchBtn = group2Buttons.transform.FindHiddenComponent<UIButton>("Fire Button");
			_cancelBtn = group2Buttons.transform.FindHiddenComponent<UIButton>("Cancel Button");
			if(_pet != null && _pet.IsPlayer) {
				// Launch is blocked when there is no skill, when disableLaunch is set, while cd is
				// above 0, or under any of four negative statuses.
				if (skillInfo == null || disableLaunch) { 
					canLaunch = false; 
				} else {
					if (cd > 0) {
						canLaunch = false;
						_cdCount.color = Color.red;
					} else {
						_cdCount.color = new Color(0f, 255f, 0f);
					}
					if (_pet.negative.Silenced || _pet.negative.Paralysis 
					    || _pet.negative.Sleep || _pet.negative.Restrict) {
						canLaunch = false;
					}
				}
				// Collider, tint and button state are switched together; OnClick_Launch only
				// checks the Disabled state.
				if (canLaunch) {
					_launchBtn.GetComponent<BoxCollider>().enabled = true;
					TweenColor.Begin(_launchBtn.gameObject, 0.2f, Color.white);
					_launchBtn.SetState(UIButtonColor.State.Normal, true);
				} else {
					_launchBtn.GetComponent<BoxCollider>().enabled = false;
					TweenColor.Begin(_launchBtn.gameObject, 0.2f, Color.gray);
					_launchBtn.SetState(UIButtonColor.State.Disabled, true);
				}				
			} else {
				// Enemy pets and a null pet get only the info-only group.
				group2Buttons.SetActive(false);
				group1Button.SetActive(true);
			}
		}
	}
	
	public void OnClick_Launch() {
		// Clicks on a disabled button are ignored and leave the popup open.
		if (_launchBtn.state != UIButtonColor.State.Disabled) {
			if(onLaunchConfirmed != null)
				onLaunchConfirmed(_pet);
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Cancel always reports true and destroys the popup, whether or not a listener is set.
	/// </summary>
	public void OnClick_Cancel() {
		if(onLaunchCancelled != null)
			onLaunchCancelled(true);
		Destroy(gameObject);
	}
	
	public void OnSwapBtn_Click(){
		if (skillDetial != null)
			skillDetial.SetActive (!skillDetial.activeInHierarchy);
		if(null != SwapText){
			// The label follows the new visibility: the buff_active key while details show, the
			// glyph title key otherwise.
			if (skillDetial.activeInHierarchy) {
				SwapText.text = Localization.Get ("buff_active");
			} else {
				SwapText.text = Localization.Get ("GlyphEffect_Tiltle");
			}
		}
	}
	
	/// <summary>
	/// Returns to the detail view with the glyph page hidden, so each refresh starts there.
	/// </summary>
	void ResetPage() {
		if (skillDetial != null)
			skillDetial.SetActive (true);
		if(null != glyphEffectPage){
			glyphEffectPage.gameObject.SetActive (false);
		}
		
	}
}
