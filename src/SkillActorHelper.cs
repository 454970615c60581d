using UnityEngine;

/// <summary>
/// A helper object for laying out skill effects in the battle scene; outside the editor it is not
/// needed and removes itself when the battle starts.
/// </summary>
public class SkillActorHelper : MonoBehaviour
{
	public bool editorOnly = true;

	public void CheckIfUnnesscery()
	{
		if (editorOnly && !Application.isEditor)
			Destroy(gameObject);
	}
}
