using System.Collections;
using UnityEngine;

/// <summary>
/// An animated story backdrop: its skeleton plays its animation once, and Play waits for the end.
/// </summary>
public class MovieBackground : MonoBehaviour
{
	public SkeletonAnimation spine;
	public bool isEnd;

	public IEnumerator Play()
	{
		isEnd = false;
		if (spine == null)
		{
			isEnd = true;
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
}
