/*
 * Fills a result popup with an ability name and icon, the icon on both sprites, and old and new
 * values.
 */
using UnityEngine;

public class GodLevelUpResultPopup : PopupPageContainer
{
	[SerializeField]
	private UISprite avalityIcon1;
	[SerializeField]
	private UISprite avalityIcon2;
	[SerializeField]
	private UILabel lb_ability;
	[SerializeField]
	private UILabel lb_oldAbality;
	[SerializeField]
	private UILabel lb_newAbality;
	
	[SerializeField]
	private UITable table;
	
	public void setupData(string abilityName, string iconName, int oldAbility, int newAbility) {
		
		lb_ability.text = abilityName;
		avalityIcon2.spriteName = avalityIcon1.spriteName = iconName;
		lb_oldAbality.text = oldAbility.ToString();
		lb_newAbality.text = newAbility.ToString();
		
		// The table is laid out again after the label text changes, so rows fit their new widths.
		table.Reposition();
	}
}
