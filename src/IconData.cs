using UnityEngine;

/// <summary>
/// Marks a scroll list cell whose data was removed, so it is not shown again.
/// </summary>
public class IconData : MonoBehaviour
{
	public bool isKilled = false;
}
