using UnityEngine;

/// <summary>
/// The welfare button's red notice sign.
/// </summary>
public class WelfareNotification : MonoBehaviour
{
	public GameObject notifyIcon;
}
