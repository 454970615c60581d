using UnityEngine;

/// <summary>
/// The "present" logo movie of the registration scene: a skeleton that plays on its own; the scene
/// listens for its end and may skip it.
/// </summary>
public class MoviePresent : MonoBehaviour
{
	public SkeletonAnimation spine;
	public UISprite cover;

	/// <summary>
	/// Stops the movie where it is and hides it.
	/// </summary>
	public void SkipToEnd()
	{
		if (spine != null)
		{
			spine.state.ClearTracks();
			spine.gameObject.SetActive(false);
		}
	}
}
