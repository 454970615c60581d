using UnityEngine;

/// <summary>
/// The panel that takes the player's touches during a battle; once the battle is decided its
/// colliders are switched off so no more clicks reach the board.
/// </summary>
public class BattlePanel : MonoBehaviour
{
	public void DisableClickEvent()
	{
		foreach (Collider c in GetComponentsInChildren<Collider>(true))
		{
			c.enabled = false;
		}
	}
}
