/*
 * Sets a team property's sprite and numeric label for Speed or BattlePower.
 */
using UnityEngine;

public class TeamPropertyIcon : MonoBehaviour {
	public UISprite icon;
	public UILabel lb_value;
	
	public void Show(TeamPropertyType type, int amount) {
		switch (type) {
		case TeamPropertyType.Speed:
			icon.spriteName = "Icon_Speed";
			lb_value.text = amount.ToString();
			break;
		case TeamPropertyType.BattlePower:
			icon.spriteName = "stagelist_Wave";
			lb_value.text = amount.ToString();
			break;
		// Any other property type hides the whole icon object instead of showing a value.
		default:
			gameObject.SetActive(false);
			break;
		}
	}
}
