using UnityEngine;

/// <summary>
/// Puts a pooled effect object back to its starting state before it is hidden for reuse;
/// new_prefab_path names the prefab it was made from.
/// </summary>
public class ResetGameObject : MonoBehaviour
{
	public string new_prefab_path;

	public void Reset()
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		foreach (UITweener tween in GetComponentsInChildren<UITweener>(true))
		{
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}
}
