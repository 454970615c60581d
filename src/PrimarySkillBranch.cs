/*
 * Tracks four colored rune counters against a skill's requirements and shows progress as a fill
 * bar and tooltip text. SetupSkill reads the requirements and their total and then resets. Block
 * adds runes and animates the bar, and CheckReady and FullCD recompute from the counters. Every
 * path ends in SetCD, which derives cd, percent and isReady.
 */
using UnityEngine;
using System;
using System.Collections;
using GameEngine_Pet.Skill;

public class PrimarySkillBranch : SkillBranch {
	
	public UISprite bar;
	public int cdMax = 1;
	[Range(0, 1)]
	public float percent = 0;	// 0 ~ 1
	
	public bool isReady = false;

	public SecretInt needR = 0;
	public SecretInt needB = 0;
	public SecretInt needG = 0;
	public SecretInt needY = 0;

	public SecretInt runeR = 0;
	public SecretInt runeB = 0;
	public SecretInt runeG = 0;
	public SecretInt runeY = 0;

	public int cd = 0;

	Coroutine coBar = null;

	public int SkillCD {
		get{
			return cd;
		}
		set{
			cd = value;
		}
	}

	public override void SetupSkill(SkillInfo_v2 skillInfo) {
		base.SetupSkill(skillInfo);
		if (skillInfo != null) {
			needR.Value = 0; needB.Value = 0; needG.Value = 0; needY.Value = 0;
			// GCD entries 1 to 4 give the red, blue, green and yellow needs, and their sum becomes
			// cdMax; entry 0 is not read. Example: {x, 2, null, 1, 3} gives needs 2, 0, 1, 3 and
			// cdMax 6. Resizing pads a short array with nulls so the index reads stay in range.
			if (skillInfo.GCD != null) {
				if (skillInfo.GCD.Length < 5)
					Array.Resize (ref skillInfo.GCD, 5);
				cdMax = 0;		
				int a;
				if (skillInfo.GCD[1] != null) {
					needR.Value = a = (int)skillInfo.GCD[1]; cdMax += a;
				}
				if (skillInfo.GCD[2] != null) {
					needB.Value = a = (int)skillInfo.GCD[2]; cdMax += a;
				}
				if (skillInfo.GCD[3] != null) {
					needG.Value = a = (int)skillInfo.GCD[3]; cdMax += a;
				}
				if (skillInfo.GCD[4] != null) {
					needY.Value = a = (int)skillInfo.GCD[4]; cdMax += a;
				}
			} else {
				cdMax = skillInfo.cd;
			}
		}
		// Runs even when skillInfo is null, clearing the counters.
		ResetCD();
	}

	public void SetCD(int cd, bool withAnim = false) {
		this.cd = Mathf.Clamp (cd, 0, cdMax);
		// Percent uses the unclamped cd, so isReady holds once the total reaches cdMax; for
		// example, 6 of 6.
		this.percent = Mathf.Clamp01 ((float)cd / cdMax);
		isReady = percent.CompareTo (1f) >= 0;
		// A running fill animation is stopped first so it cannot overwrite the new value.
		if (coBar != null) {
			StopCoroutine (coBar);
			coBar = null;
		}
		if (bar.fillAmount.CompareTo(percent) != 0 && bar.isActiveAndEnabled) {
			if (withAnim) {
				coBar = StartCoroutine (FillBar (percent));
			} else {
				bar.fillAmount = percent;
			}
		}
	}

	/// <summary>
	/// Lerps from the current fill to b over dur seconds, then sets b exactly.
	/// </summary>
	IEnumerator FillBar(float b, float dur = 0.25f){
		var wait = new WaitForEndOfFrame ();
		var t0 = Time.time;
		var t1 = t0 + dur;
		var a = bar.fillAmount;
		var t = 0f;
		while (Time.time.CompareTo(t1) < 0) {
			t = Mathf.InverseLerp (t0, t1, Time.time);
			bar.fillAmount = Mathf.Lerp (a, b, t);
			yield return wait;
		}
		bar.fillAmount = b;
		coBar = null;
	}

	public void ResetCD() {
		runeR.Value = 0;
		runeG.Value = 0;
		runeB.Value = 0;
		runeY.Value = 0;
		SetCD (0);
	}

	public void FullCD() {
		runeR.Value = needR;
		runeB.Value = needB;
		runeG.Value = needG;
		runeY.Value = needY;
		// Each counter now equals its need, so on the GCD path the sum is cdMax and the skill
		// reads as ready.
		SetCD ((int)runeR + runeB + runeG + runeY);
	}

	public bool CheckReady() {
		SetCD ((int)runeR + runeB + runeG + runeY);
		return isReady;
	}

	public bool Block(Block b) {
		if (b != null && SkillInfo != null) {
			switch ((BlockType)b._type) {
			case BlockType.COLOR_RED:
				// Each counter is capped at its need, so a color with need 0 stays 0 and extra
				// blocks are ignored. Other block types change nothing but still refresh the bar.
				runeR.Value = Mathf.Clamp (runeR + 1, 0, needR);
				break;
			case BlockType.COLOR_BLUE:
				runeB.Value = Mathf.Clamp (runeB + 1, 0, needB);
				break;
			case BlockType.COLOR_GREEN:
				runeG.Value = Mathf.Clamp (runeG + 1, 0, needG);
				break;
			case BlockType.COLOR_YELLOW:
				runeY.Value = Mathf.Clamp (runeY + 1, 0, needY);
				break;
			}
			SetCD ((int)runeR + runeB + runeG + runeY, true);
		}
		// With a null block or no skill, returns the previous readiness unchanged.
		return isReady;
	}

	public override void PresentBranch() {
		base.PresentBranch ();
		string r = "E03820FF", g = "A8FC09FF";
		if (needR > 0) {
			// Shows collected/needed, wrapping the collected count in the first color tag while it
			// is below the need and in the second once the need is met.
			ballTips.runeR.text = string.Format ("[{2}]{0}[-]/{1}", runeR, needR, runeR < needR ? r : g);
		} else {
			ballTips.runeR.text = "0/0";
		}
		if (needB > 0) {
			ballTips.runeB.text = string.Format ("[{2}]{0}[-]/{1}", runeB, needB, runeB < needB ? r : g);
		} else {
			ballTips.runeB.text = "0/0";
		}
		if (needG > 0) {
			ballTips.runeG.text = string.Format ("[{2}]{0}[-]/{1}", runeG, needG, runeG < needG ? r : g);
		} else {
			ballTips.runeG.text = "0/0";
		}
		if (needY > 0) {
			ballTips.runeY.text = string.Format ("[{2}]{0}[-]/{1}", runeY, needY, runeY < needY ? r : g);
		} else {
			ballTips.runeY.text = "0/0";
		}
	}
}
