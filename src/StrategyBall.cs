/*
 * Turns a press, drag and release on the god ball into a primary skill trigger. OnPress records
 * the touch point and presents the primary branch. Update highlights the branch icon while the
 * pointer is held near it. OnRelease fires on a short upward swipe when the skill is active or
 * ready; otherwise it hides the branch and raises OnCancelTrigger. A _onPressedPos of Vector3.zero
 * means no press is being tracked.
 */
using UnityEngine;
using GameEngine_Pet.Skill;
using Spine;

public class StrategyBall : MonoBehaviour {

	public CoreGameSystem core;
	public delegate bool CanSelectDelegate(StrategyBall sender);
	public delegate void StrategyBallDelegate(StrategyBall sender);
	public StrategyBallDelegate OnTriggerPrimarySkill;
	public StrategyBallDelegate OnTriggerSecondarySkill1;
	public StrategyBallDelegate OnTap;
	public StrategyBallDelegate OnCancelTrigger;
	public CanSelectDelegate CanSelect;
	
	public bool isShow;
	public ImageFromFile godLoader;
	public UITexture godIcon;
	public GameObject godLock;

	public GameObject mask;
	
	public PrimarySkillBranch PrimarySkillBranch {
        get{ return primaryBranch; }
	}

	[Header("- Prefabs -")]
	public GameObject prefabReady1;
	public GameObject prefabReady2;

	//Ball Components
	public PrimarySkillBranch primaryBranch;
	public GameObject primaryGem;
	public GameObject primaryAlert;
	GameObject skillReady;

	bool _isEnabled = true;
	public bool IsEnabled {
		get {
			return _isEnabled;
		}set {
			_isEnabled = value;
			// The lock shows only while the ball is disabled; the gem and god icon show only while
			// it is enabled.
			godLock.SetActive(!_isEnabled);
			primaryGem.SetActive(_isEnabled);
			godIcon.gameObject.SetActive (_isEnabled);
		}
	}

	Vector3 _onPressedPos = Vector3.zero;
	Vector3 _onReleasedPost;
	void Start () {
		if (primaryBranch != null) {
			// Lets the branch's animation end choose Trigger while isPrimaryActive is set.
			primaryBranch.IsActive = IsSkillBranchActive;
        }
	}
	void Update () {
		if (IsEnabled) {
			if (Utility.IsLoading) return;
			if (core.IsCoopBattle && core.coopWaitSkill) return;
			if (core.IsCoopBattle && core.destroyWaiting) return;
			// Highlighting runs only during a tracked press with the button held.
			if (_onPressedPos != Vector3.zero) {
				if (Input.GetMouseButton (0)) {
					Vector3 pos = UICamera.currentCamera.ScreenToWorldPoint (Input.mousePosition);

					if (primaryBranch.IconObj.activeInHierarchy) {
						primaryBranch.HighlightSkillIcon (intersectNodeToPoint (primaryBranch.IconObj, pos));
					}
				}
			}
		}
	}
	
	public bool isPrimaryActive = false;
	public void SetPrimarySkillActive(bool flag) {
		isPrimaryActive = flag;
		primaryAlert.SetActive(isPrimaryActive);
		if (flag) {
			// The cast effect is temporary: it is destroyed after 0.5 seconds, and its volume
			// comes from the local SFX setting.
			var ins = GameObject.Instantiate (Resources.Load ("Prefabs/Other/SkillCast") as GameObject);
			ins.transform.parent = godIcon.transform;
			ins.transform.localScale = Vector3.one;
			ins.transform.localPosition = Vector3.zero;
			ins.ResetRenderOrder (3);
			var aud = ins.GetComponent<AudioSource> ();
			if (aud != null) {
				aud.volume = Config.CurrentSetting [ConfigKey.kLocalSettingSFX].AsFloat;
			}
			GameObject.Destroy (ins, 0.5f);

			// The ready effect is created once and reused; once deactivation has destroyed it, a
			// later activation instantiates a new one.
			if (skillReady == null) {
				skillReady = GameObject.Instantiate (prefabReady1);
				skillReady.transform.parent = godIcon.transform;
				skillReady.transform.localScale = Vector3.one;
				skillReady.transform.localPosition = new Vector3 (0, -18, 0);
				skillReady.ResetRenderOrder (10);
			}
			if (skillReady != null) {
				skillReady.SetActive (true);
			}
		} else {
			if (skillReady != null) {
				GameObject.Destroy (skillReady.gameObject);
			}
		}
	}
	
	public void OnPress() {
		if (Utility.IsLoading) return;
		if (StoryPlayer.isShow) return;

		// not allow show ball when out of battle
		if (core != null) {
			// Any of these cancels instead of opening the ball: the game has ended or is not
			// playing, isKickedMe is set in co-op without switchToSingle, a LinkMatch wave is
			// moving, or a skill alert or pet detail popup is open.
			bool isReset = false;
			if (core._gameEnd) isReset = true;
			if (core._gameState != GameState.GAME_PLAYING) isReset = true;
			if (core.IsCoopBattle && !core.switchToSingle) {
				if (core.isKickedMe) {
					isReset = true;
				}
			}
			if (core is GameSystem_LinkMatch) {
				if ((core as GameSystem_LinkMatch).IsWaveMoving ())
					isReset = true;
			}

			if(core._skillAlert != null || core._petBattleDetailPopup != null)
				isReset = true;
			
			if (isReset) {
				hideComponents();
				return;
			}	
		}
		
		if (IsEnabled && CanSelect != null && CanSelect(this)) {
			// A second press is ignored while one is being tracked.
			if (_onPressedPos == Vector3.zero) {
				SoundManger.PlaySound (SoundManger.SoundEffectType.battle_god_btn_click);
				_onPressedPos = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition).origin;

				primaryBranch.PresentBranch();

				isShow = true;
				if (core != null && core.chatMessager != null) {
					core.chatMessager.closeMessager ();
				}

				if (OnTap != null) {
					OnTap(this);
				}
				mask.SetActive(true);
			}
		}
	}
	
	public void OnRelease() {
		if (Utility.IsLoading) return;
		if (StoryPlayer.isShow) return;
				
		bool isSelected = false;
		if (IsEnabled && CanSelect != null && CanSelect(this) && core != null && core.canCastGodSkill) {
			_onReleasedPost = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition).origin;
			var dx = _onReleasedPost.x - _onPressedPos.x;
			var dy = _onReleasedPost.y - _onPressedPos.y;
			// A trigger needs a mostly vertical upward swipe: dy above 0.18, dy larger than |dx|,
			// and |dx| below 0.09. For example, dx 0.05 with dy 0.3 triggers, but dx 0.1 does not.
			float thredHold = 0.18f;
			_onPressedPos = Vector3.zero;

			if (Mathf.Abs(dy) > Mathf.Abs(dx) && dy > thredHold && Mathf.Abs(dx) < thredHold * 0.5f) {
				if (OnTriggerPrimarySkill != null) {
					if (isPrimaryActive || this.PrimarySkillBranch.CheckReady ()) {
						OnTriggerPrimarySkill (this);
						isSelected = true;
                    } else {
						PopupAlert.ShowAlertMessage(Localization.Get("godSkillInactive"), 2f, "ff0000", 10002, false);
                    }
				}
			}
		}
		
		// A successful trigger skips OnCancelTrigger; any other release past the loading checks
		// hides the branch and reports a cancel.
		hideComponents(!isSelected);
		isShow = false;
	}
	
	public void hideComponents(bool cancel = true) {
		mask.SetActive(false);
		primaryBranch.HideBranch();
		if (cancel && OnCancelTrigger != null) {
			OnCancelTrigger(this);
		}
		_onPressedPos = Vector3.zero;
	}
	
	protected bool intersectNodeToPoint(GameObject node, Vector3 pos, float distance = 50f)
	{
		// Both points go through the same direction transform, so the distance is measured in this
		// ball's rotated and scaled units. The threshold is inclusive.
		Vector3 nodePos = transform.InverseTransformVector(node.transform.position);
		Vector3 position = transform.InverseTransformVector(pos);
		
		return (Vector3.Distance(nodePos, position).CompareTo(distance) <= 0);
	}
	
	//call back
	public bool IsSkillBranchActive(SkillBranch sender) {
		// True only for this ball's own primary branch while isPrimaryActive is set.
		return sender == primaryBranch && isPrimaryActive;
	}
}
