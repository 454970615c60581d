using System.Collections;
using UnityEngine;

/// <summary>
/// The opening manga of the registration scene: its skeleton plays once; PlayManga waits for the
/// end or for SkipToEnd.
/// </summary>
public class MovieOpening : MonoBehaviour
{
	public SkeletonAnimation spine;
	public UISprite cover;

	private bool isEnd;

	public IEnumerator PlayManga()
	{
		isEnd = false;
		if (spine == null)
		{
			yield break;
		}
		spine.state.End += OnEnd;
		spine.state.SetAnimation(0, spine.AnimationName, false);
		while (!isEnd)
		{
			yield return null;
		}
		spine.state.End -= OnEnd;
	}

	private void OnEnd(Spine.AnimationState state, int trackIndex)
	{
		isEnd = true;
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
