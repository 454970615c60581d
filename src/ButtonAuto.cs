using UnityEngine;

/// <summary>
/// The auto or semi-auto battle button: it is lit while the battle runs in the play mode it stands
/// for.
/// </summary>
public class ButtonAuto : MonoBehaviour
{
	public GameSystem_LinkMatch.PlayMode mode = GameSystem_LinkMatch.PlayMode.autoMode;
	public GameObject onObject;
	public GameObject offObject;

	public void Set(GameSystem_LinkMatch.PlayMode current)
	{
		bool on = current == mode;
		if (onObject != null)
		{
			onObject.SetActive(on);
		}
		if (offObject != null)
		{
			offObject.SetActive(!on);
		}
	}
}
