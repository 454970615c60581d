/*
 * Shows a pet's glyph-set effect text and set skill for either PVE or PVP. The mode field, toggled
 * by SwitchGlyphType, decides which effect list, skill array and set level are used, and whether
 * the popup opens in PVP. Setup stores the pet data and resets the effect label to its placeholder
 * state. SetGlyphEffect turns the chosen list into dash-prefixed lines. SetSkillInfo resolves the
 * skill for the pet's set level from petGlyphSetting.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using SimpleJSON;
using UnityEngine;

public class PetDetailGlyphEffect : MonoBehaviour
{
	public enum GlyphTypeMode
	{
		PVE,
		PVP
	}

	public UILabel noneLabel;

	public UILabel skillNameLabel;

	public UILabel skillLevelLabel;

	public UIButton skillPageButton;

	public UILabel glyphEffectLabel;

	public UIScrollBar glyphEffectScrollBar;

	public UILabel typeLabel;

	public UIButton swapButton;

	private PetSerializedData_v2 petData;

	private PetGlyphSetting petGlyphSetting;

	private List<string> pveEffectText;

	private List<string> pvpEffectText;

	private string effectText;

	/// <summary>
	/// Starts as PVE, the enum's default value.
	/// </summary>
	private GlyphTypeMode mode;

	public void activeSwapBtn(bool active)
	{
		// The swap button is optional, so a missing reference is skipped.
		if (swapButton != null)
		{
			swapButton.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Clears the effect text and shows the placeholder label; keeps the pet, whose glyph sets the
	/// skill popup lists.
	/// </summary>
	public void Setup(PetSerializedData_v2 petData, bool inBattle = false)
	{
		this.petData = petData;
		glyphEffectLabel.text = string.Empty;
		noneLabel.gameObject.SetActive(true);
	}

	public void ShowSkillPopup()
	{
		GameObject gameObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Glyph/GlyphSetSkillPopup") as GameObject);
		GlyphSetBonusPopup component = gameObject.GetComponent<GlyphSetBonusPopup>();
		if (component != null)
		{
			// The flag is true only while the mode is PVP.
			component.Setup(petData, mode == GlyphTypeMode.PVP);
		}
	}

	public void SwitchGlyphType()
	{
		if (mode == GlyphTypeMode.PVE)
		{
			mode = GlyphTypeMode.PVP;
		}
		else
		{
			mode = GlyphTypeMode.PVE;
		}
	}

	private void SetGlyphEffect()
	{
		if (mode == GlyphTypeMode.PVE)
		{
			effectText = string.Empty;
			if (pveEffectText.Count > 0)
			{
				noneLabel.gameObject.SetActive(false);
				// A list of ["A","B"] becomes "-A\n-B", and the scroll bar returns to the top.
				effectText = effectText + "-" + pveEffectText[0];
				for (int i = 1; i < pveEffectText.Count; i++)
				{
					effectText = effectText + "\n-" + pveEffectText[i];
				}
				glyphEffectLabel.text = effectText;
				glyphEffectScrollBar.value = 0f;
			}
			else
			{
				// An empty list clears the text and shows the placeholder label.
				glyphEffectLabel.text = string.Empty;
				noneLabel.gameObject.SetActive(true);
			}
		}
		else if (mode == GlyphTypeMode.PVP)
		{
			effectText = string.Empty;
			if (pvpEffectText.Count > 0)
			{
				noneLabel.gameObject.SetActive(false);
				effectText = effectText + "-" + pvpEffectText[0];
				for (int j = 1; j < pvpEffectText.Count; j++)
				{
					effectText = effectText + "\n-" + pvpEffectText[j];
				}
				glyphEffectLabel.text = effectText;
				glyphEffectScrollBar.value = 0f;
			}
			else
			{
				glyphEffectLabel.text = string.Empty;
				noneLabel.gameObject.SetActive(true);
			}
		}
	}

	private void SetSkillInfo()
	{
		if (mode == GlyphTypeMode.PVE)
		{
			if (typeLabel != null)
			{
				typeLabel.text = Localization.Get("pvp");
			}
			// Set levels are 1-based. Level 3 needs at least three skills and reads pve_skills[2],
			// while level 0 shows the dash placeholders.
			if (petData.pve_glyph_set_lv > 0 && petGlyphSetting.pve_skills.Length >= petData.pve_glyph_set_lv)
			{
				JSONNode skillNode = PetSerializedData_v2.SkillFromFile(petGlyphSetting.pve_skills[petData.pve_glyph_set_lv - 1]);
				if (skillNode != null)
				{
					Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode);
					skillNameLabel.text = skillInfo.Name;
					skillLevelLabel.text = Localization.Format("GlyphEffect_Lv", petData.pve_glyph_set_lv);
				}
				else
				{
					skillNameLabel.text = "－－－－－";
					skillLevelLabel.text = "－－";
				}
			}
			else
			{
				skillNameLabel.text = "－－－－－";
				skillLevelLabel.text = "－－";
			}
			if (skillPageButton != null)
			{
				// The skill page button appears only when this mode's setting lists any skills.
				skillPageButton.gameObject.SetActive(petGlyphSetting.pve_skills.Length != 0);
			}
		}
		else if (mode == GlyphTypeMode.PVP)
		{
			if (typeLabel != null)
			{
				typeLabel.text = Localization.Get("Glyph_PVE_Tab");
			}
			// The PVP branch follows the same 1-based lookup against pvp_skills.
			if (petData.pvp_glyph_set_lv > 0 && petGlyphSetting.pvp_skills.Length >= petData.pvp_glyph_set_lv)
			{
				JSONNode skillNode = PetSerializedData_v2.SkillFromFile(petGlyphSetting.pvp_skills[petData.pvp_glyph_set_lv - 1]);
				if (skillNode != null)
				{
					Skill.SkillInfo_v2 skillInfo = new Skill.SkillInfo_v2(skillNode);
					skillNameLabel.text = skillInfo.Name;
					skillLevelLabel.text = Localization.Format("GlyphEffect_Lv", petData.pvp_glyph_set_lv);
				}
				else
				{
					skillNameLabel.text = "－－－－－";
					skillLevelLabel.text = "－－";
				}
			}
			else
			{
				skillNameLabel.text = "－－－－－";
				skillLevelLabel.text = "－－";
			}
			if (skillPageButton != null)
			{
				skillPageButton.gameObject.SetActive(petGlyphSetting.pvp_skills.Length != 0);
			}
		}
	}
}
