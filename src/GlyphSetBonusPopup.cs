using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the set bonuses of a pet's PVE or PVP glyphs: one cell per set level with the glyphs it
/// asks for and the skill it gives, marking the level reached.
/// </summary>
public class GlyphSetBonusPopup : PopupPageContainer
{
	public UIGrid grid;
	public GameObject cellPrefab;
	public UIScrollView scrollView;

	public void Setup(GameEngine_Pet.PetSerializedData_v2 petData, bool isPVP)
	{
		TitleLabel.text = Localization.Get(isPVP ? "Glyph_PVP_Title" : "Glyph_PVE_Title");
		grid.RemoveAllChild();
		if (InfoManagerOf<PetGlyphSetting>.instance.InfoMap.ContainsKey(petData.pet_id))
		{
			PetGlyphSetting setting = InfoManagerOf<PetGlyphSetting>.instance.Get(petData.pet_id);
			GlyphShape[] slots = isPVP ? setting.pvp_slots : setting.pve_slots;
			PetGlyphSetting.GlyphSetRequirement[] sets = isPVP ? setting.pvp_sets : setting.pve_sets;
			int[] skills = isPVP ? setting.pvp_skills : setting.pve_skills;
			int activeLevel = isPVP ? petData.pvp_glyph_set_lv : petData.pve_glyph_set_lv;
			List<UserGlyph> current = GlyphHelper.GetEquipedGlyph(petData, isPVP);
			// Set level n is the n-th requirement and gives the n-th skill.
			for (int i = 0; i < sets.Length && i < skills.Length; i++)
			{
				GameObject cellObj = Instantiate(cellPrefab, grid.transform);
				cellObj.transform.localScale = Vector3.one;
				GlyphSetBonusCell cell = cellObj.GetComponent<GlyphSetBonusCell>();
				cell.Setup(slots, sets[i].grade, sets[i].star, sets[i].level, skills[i], i + 1, activeLevel, current);
			}
		}
		grid.Reposition();
		if (scrollView != null)
			scrollView.ResetPosition();
	}
}
