/*
 * Popup filled by Setup: it titles itself for PVE or PVP and writes each summed stat of
 * GlyphHelper.PetGlyphBattleAbility as a plus-prefixed number. It also gathers the effect
 * descriptions of every glyph that GlyphHelper.GetEquipedGlyph returns into one label.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sums up what the glyphs a pet carries for PVE or PVP give: every stat, and the descriptions of
/// their unlocked effects.
/// </summary>
public class GlyphAbilitySumPopup : PopupPageContainer
{
	public UILabel atkLabel;
	public UILabel hpLabel;
	public UILabel rhpLabel;
	public UILabel speedLabel;
	public UILabel critRateLabel;
	public UILabel critDamageLabel;
	public UILabel blockRateLabel;
	public UILabel blockPercentLabel;
	public UILabel additionalDamageLabel;
	public UILabel effectLabel;

	public void Setup(GameEngine_Pet.PetSerializedData_v2 petData, bool isPVP)
	{
		TitleLabel.text = Localization.Get(isPVP ? "Glyph_PVP_Title" : "Glyph_PVE_Title");
		BattleAbility ability = GlyphHelper.PetGlyphBattleAbility(petData, isPVP);
		// A zero stat still shows, as +0.
		atkLabel.text = "+" + ability.atk;
		hpLabel.text = "+" + ability.hp;
		rhpLabel.text = "+" + ability.rhp;
		speedLabel.text = "+" + ability.speed;
		critRateLabel.text = "+" + ability.critRate;
		critDamageLabel.text = "+" + ability.critDamage;
		blockRateLabel.text = "+" + ability.blockRate;
		blockPercentLabel.text = "+" + ability.blockPercent;
		additionalDamageLabel.text = "+" + ability.additionalDamage;

		List<string> lines = new List<string>();
		foreach (UserGlyph glyph in GlyphHelper.GetEquipedGlyph(petData, isPVP))
		{
			lines.AddRange(GlyphHelper.ListOfEffectDesc(glyph));
		}
		// The lines form a dash list: lines A and B show as -A, a line break, then -B; with no
		// lines at all, the localized noEffect text is shown instead.
		effectLabel.text = lines.Count > 0 ? "-" + string.Join("\n-", lines.ToArray()) : Localization.Get("noEffect");
	}
}
