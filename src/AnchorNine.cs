using UnityEngine;

/// <summary>
/// Anchor points at the corners and edge centres of the screen that the navigation parts and pages
/// dock to.
/// </summary>
public class AnchorNine : MonoBehaviour
{
	public GameObject TopLeft;
	public GameObject TopCenter;
	public GameObject BottomLeft;
	public GameObject BottomCenter;
	public GameObject BottomRight;
}
