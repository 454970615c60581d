using System.Collections;
using UnityEngine;

/// <summary>
/// The opening manga of the registration scene: its skeleton plays once; PlayManga waits for the
/// end or for SkipToEnd.
/// </summary>
public class MovieOpening : MovieBackground
{
	public UISprite cover;

	public IEnumerator PlayManga()
	{
		return Play();
	}

	/// <summary>
	/// Stops the movie where it is and ends PlayManga.
	/// </summary>
	public void SkipToEnd()
	{
		isEnd = true;
		if (spine != null)
		{
			spine.state.ClearTracks();
			spine.gameObject.SetActive(false);
		}
	}
}
