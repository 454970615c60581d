using UnityEngine;

/// <summary>
/// The battle background on top of the board (the _top_field object): its three layers, the dark
/// look while a skill is cast, the red warning at low HP, and Finish raised when its move-in clip
/// ends.
/// </summary>
public class Field : MonoBehaviour
{
	public Renderer _frontRenderer;
	public Renderer _middleRenderer;
	public Renderer _backRenderer;

	public System.Action Finish;

	bool dark;
	bool red;

	public void darkPlay()
	{
		dark = true;
		PlayState();
	}

	public void resumeDarkPlay()
	{
		dark = false;
		PlayState();
	}

	public void RedPlay()
	{
		if (red) return;
		red = true;
		PlayState();
	}

	public void StopRedPlay()
	{
		if (!red) return;
		red = false;
		PlayState();
	}

	// The dark look of a skill covers the red warning; the warning shows again once it is over.
	void PlayState()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.Play(dark ? "Dark" : (red ? "Red" : "Idle"));
		}
	}

	// Animation event at the end of the move-in clip.
	void OnMoveEnd()
	{
		if (Finish != null)
		{
			Finish();
		}
	}
}
