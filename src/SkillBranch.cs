/*
 * Drives a skill's icon, tooltip and Spine animation. PresentBranch plays the Active intro on
 * track 1. When it ends, End uses the IsActive callback to pick a looping Trigger or Idle
 * animation on track 0 and fades the icon in. HideBranch reverses this, and HighlightSkillIcon
 * enlarges the icon while it is hovered.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;

public class SkillBranch : MonoBehaviour {
	
	public GameEngine_Pet.Skill.SkillInfo_v2 SkillInfo;
	public delegate bool ActiveDelegate(SkillBranch sender);
	public ActiveDelegate IsActive;

	public SkeletonAnimation SkeletonAni;
	public GameObject IconObj;
	public GameObject ToolTipObj;

	public ImageFromFile iconLoader;

	public GodBallTips ballTips;

	protected bool _isHighlighted = false;
	protected Coroutine _coroutine;
	
	public bool IsHighlighted {
		get {
			return _isHighlighted;
		}
	}
	
	public virtual void SetupSkill(GameEngine_Pet.Skill.SkillInfo_v2 skillInfo) {
		SkillInfo = skillInfo;
		// A null skill only clears SkillInfo; the tooltip texts and icon keep their previous
		// contents.
		if (skillInfo != null) {
			ballTips.name.text = skillInfo.Name;
			ballTips.description.text = (skillInfo.Description ?? string.Empty).RemoveBBCode().ReplaceNewLine().Trim();
			iconLoader.LoadTex(string.Format("/skill/icon/{0}.png", skillInfo.IconId));
		}
	}
	
	public virtual void PresentBranch() {
		// A pending hide coroutine is stopped so it cannot deactivate the icon after the branch is
		// presented again.
		if (_coroutine != null) {
			StopCoroutine (_coroutine);
			_coroutine = null;
		}
		SkeletonAni.gameObject.SetActive(true);
		if (SkeletonAni.state != null) {
			// Removing before adding keeps exactly one End handler however often the branch is
			// presented.
			SkeletonAni.state.End -= new Spine.AnimationState.StartEndDelegate(End);
			SkeletonAni.state.End += new Spine.AnimationState.StartEndDelegate(End);
			SkeletonAni.state.SetAnimation(1, "Active", false);
			SkeletonAni.timeScale = 1;
		}
	}

	public void HideBranch () {
		// StartCoroutine needs an active object, so an inactive branch is left as it is.
		if (gameObject.activeInHierarchy) {
			SkeletonAni.gameObject.SetActive (false);
			// The skeleton is already inactive here, so the coroutine skips its fade and hides the
			// icon and tooltip at once.
			_coroutine = StartCoroutine(hideBranchWithAnimation());
		}
	}

	protected IEnumerator hideBranchWithAnimation () {
		IconObj.transform.localScale = Vector3.one;
		if (SkeletonAni.gameObject.activeInHierarchy) {
			TweenAlpha.Begin(IconObj, 0.1f, 0);
			TweenAlpha.Begin(ToolTipObj, 0.1f, 0); 
			if (SkeletonAni.state != null) {
				SkeletonAni.state.SetAnimation(2, "Active", false);
			}
			yield return new WaitForSeconds(0.1f);
			SkeletonAni.gameObject.SetActive(false);
		}

		IconObj.SetActive(false);
		ToolTipObj.SetActive(false);
	}

	public void HighlightSkillIcon(bool flag)
	{
		if (SkillInfo != null)
		{
			_isHighlighted = flag;
			Vector3 scale = new Vector3(1.25f, 1.25f, 1.25f);
			if(flag) {
				// Tweens only when the icon is not already at the target scale, so repeated
				// per-frame calls do not restart them.
				if(IconObj.transform.localScale != scale) {
					ToolTipObj.SetActive(true);
					TweenAlpha.Begin(ToolTipObj, 0.05f, 1);
					TweenScale.Begin(IconObj, 0.1f, scale);
				}
			} else {
				if(IconObj.transform.localScale != Vector3.one) {
					TweenScale.Begin(IconObj, 0.1f, Vector3.one);
					ToolTipObj.SetActive(false);
				}
			}
		}
	}
	
	public void End(Spine.AnimationState state, int trackIndex)
	{
		// Only the end of the track 1 intro switches the looping track 0 animation.
		if(trackIndex == 1) {
			if(IsActive != null && IsActive(this)){
				state.SetAnimation(0, "Trigger", true);				
			}else{
				state.SetAnimation(0, "Idle", true);					
			}
									
			IconObj.SetActive(true);
			TweenAlpha.Begin(IconObj, 0.1f, 1);				
		}		
	}
}
