/*
 * Fills one glyph set bonus row: one icon per required shape is instantiated under the grid and
 * masked unless the requirement is met. The row also shows the localized set level, the
 * description of the skill's level-0 data, and a notice when setLevel equals activeLevel. The grid
 * is repositioned last so the new icons are laid out.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlyphSetBonusCell : MonoBehaviour
{
	public UILabel levelLabel;

	public UILabel descriptionLabel;

	public UIGrid grid;

	public GameObject activeNotice;

	public GameObject iconPrefab;

	private List<GlyphIcon> iconList = new List<GlyphIcon>();

	/// <summary>
	/// Each call instantiates new icons under the grid without removing earlier ones.
	/// </summary>
	public void Setup(GlyphShape[] shaps, GlyphGrade grade, int star, int levelRequirement, int skillId, int setLevel, int activeLevel = 0, List<UserGlyph> currentGlyph = null)
	{
		for (int i = 0; i < shaps.Length; i++)
		{
			GameObject iconObject = Object.Instantiate(iconPrefab, grid.transform);
			GlyphIcon icon = iconObject.GetComponent<GlyphIcon>();
			icon.transform.localScale = new Vector3(0.95f, 0.95f, 0f);
			icon.Setup(shaps[i], grade, star, levelRequirement);
			// Every icon is unmasked when setLevel is at or below activeLevel. Otherwise an owned
			// glyph of the same shape and an equal or higher grade unmasks it if it has more
			// stars, or the same stars with enough level. With star 3 and a level requirement of
			// 10, a glyph at star 3 level 12 unmasks the icon, while one at star 2 level 20 does
			// not.
			bool unmasked = setLevel <= activeLevel;
			if (!unmasked && currentGlyph != null)
			{
				foreach (UserGlyph item in currentGlyph)
				{
					UserGlyph userGlyph = item;
					if (userGlyph.info.shape == shaps[i] && userGlyph.info.glyphGrade >= grade)
					{
						if (userGlyph.star > star)
						{
							unmasked = true;
						}
						else if (userGlyph.star == star)
						{
							unmasked |= (userGlyph.level >= levelRequirement);
						}
					}
				}
			}
			icon.blackMask.SetActive(!unmasked);
		}
		levelLabel.text = Localization.Format("GlyphSetBonus", setLevel);
		// "noEffect" is shown both when the skill data is missing and when its description is
		// empty.
		SimpleJSON.JSONNode skillNode = GameEngine_Pet.PetSerializedData_v2.SkillFromFile(skillId, 0);
		if (skillNode != null)
		{
			GameEngine_Pet.Skill.SkillInfo_v2 skillInfo = new GameEngine_Pet.Skill.SkillInfo_v2(skillNode);
			if (string.IsNullOrEmpty(skillInfo.Description))
			{
				descriptionLabel.text = Localization.Get("noEffect");
			}
			else
			{
				descriptionLabel.text = skillInfo.Description;
			}
		}
		else
		{
			descriptionLabel.text = Localization.Get("noEffect");
		}
		// The notice appears only on an exact match, even though icons unmask for any set level up
		// to activeLevel.
		activeNotice.SetActive(setLevel == activeLevel);
		grid.Reposition();
	}
}
