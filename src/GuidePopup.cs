using UnityEngine;

/// <summary>
/// The battle's game explanation (how to play); closing it gives the board back to the player.
/// </summary>
public class GuidePopup : MonoBehaviour
{
	public BattleMode_LinkGame core;

	public void OnClose()
	{
		core.HideGameExplain();
	}
}
