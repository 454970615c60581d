/*
 * Holds tooltip labels: skill name, description and four rune counters.
 */
using UnityEngine;

public class GodBallTips : MonoBehaviour {

	public UILabel name;
	public UILabel description;
	
	public UILabel runeR;
	public UILabel runeB;
	public UILabel runeG;
	public UILabel runeY;
}
