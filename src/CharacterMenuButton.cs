/*
 * Gives the character menu's buttons their own MenuButton type, adding nothing.
 */
using UnityEngine;


public class CharacterMenuButton : MenuButton {
	
}
