using UnityEngine;

/// <summary>
/// One line of the glyph upgrade popup: a stat with its value before and after the upgrade, or a
/// special effect with its value (marked when the new star has just unlocked it). In result mode
/// the line shows the value reached.
/// </summary>
public class GlyphEffectCell : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel beforeLabel;
	public UILabel afterLabel;
	public GameObject arrowObj;
	public GameObject newMark;

	/// <summary>
	/// A stat line: the current glyph's value and the changed glyph's value for the effect type.
	/// </summary>
	public void Setup(GlyphLevelUpPopup.LevelUpMode mode, UserGlyph current, UserGlyph changed, GlyphEffectType effectType, bool isResult = false)
	{
		nameLabel.text = Localization.Get(effectType.ToString());
		float before = StatValue(GlyphHelper.BattleAbility(current), effectType);
		float after = StatValue(GlyphHelper.BattleAbility(changed), effectType);
		if (isResult)
		{
			// The result shows only the value now reached.
			beforeLabel.text = "+" + after;
			afterLabel.text = string.Empty;
		}
		else
		{
			beforeLabel.text = "+" + before;
			afterLabel.text = "+" + after;
		}
		arrowObj.SetActive(!isResult);
		newMark.SetActive(false);
	}

	/// <summary>
	/// A special effect line: its description filled with the value.
	/// </summary>
	public void Setup(GlyphLevelUpPopup.LevelUpMode mode, GlyphEffect effect, float value, bool isResult = false, bool isNew = false)
	{
		nameLabel.text = Localization.Format(effect.description, value);
		beforeLabel.text = string.Empty;
		afterLabel.text = string.Empty;
		arrowObj.SetActive(false);
		newMark.SetActive(isNew);
	}

	private static float StatValue(BattleAbility ability, GlyphEffectType effectType)
	{
		switch (effectType)
		{
			case GlyphEffectType.IncreaseAtk:
				return ability.atk;
			case GlyphEffectType.IncHp:
				return ability.hp;
			case GlyphEffectType.IncRHP:
				return ability.rhp;
			case GlyphEffectType.IncSpeed:
				return ability.speed;
		}
		return 0f;
	}
}
