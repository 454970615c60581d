/*
 * Shows a story character as a texture, sizes it to the image it loads, and runs the entry, leave
 * and emphasis effects attached to it. Entry and Leave play the prefab effects listed by id in
 * inEffect and outEffect. NextStep clears running effects and then either leaves or dims the
 * actor, depending on whether it holds the spotlight. RideEffect accepts only prefabs whose
 * StoryTween targets an actor and binds them to this actor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoryActor : StoryElement
{
	public UITexture body;

	public UITexture white;

	public ImageFromFile loader;

	public StoryPlayer.Stand stand;

	public StoryPlayer.Stand entrySide;

	[Header("Actor Info")]
	public string id = string.Empty;

	public string name = string.Empty;

	public List<int> inEffect = new List<int>();

	public List<int> outEffect = new List<int>();

	public override StoryTween.Target element
	{
		get
		{
			return StoryTween.Target.Actor;
		}
	}

	public void Makeup(string who)
	{
		loader.LoadTex(who);
		// Nothing is resized when loading produced no texture.
		if (!(body.mainTexture == null))
		{
			int width = body.mainTexture.width;
			int height = body.mainTexture.height;
			float offsetY = 0f;
			if (stand == StoryPlayer.Stand.MIDDLE)
			{
				// Wide middle images are scaled to width 700 keeping aspect and shifted down by
				// half the lost height; e.g. 1280x1024 becomes 700x560 with offsetY -232.
				if (width >= 640)
				{
					int oldHeight = height;
					height = Mathf.RoundToInt((float)height / (float)width * 700f);
					width = 700;
					offsetY = (float)(oldHeight - height) / 2f * -1f;
				}
				// Afterwards any middle image shorter than 550 is widened proportionally to height
				// 550.
				if (height < 550)
				{
					width = Mathf.RoundToInt((float)width / (float)height * 550f);
					height = 550;
				}
			}
			else if (height < 512)
			{
				// Side images shorter than 512 are fitted to width 550 keeping aspect.
				height = Mathf.RoundToInt((float)height / (float)width * 550f);
				width = 550;
			}
			else
			{
				// Other side images are fitted to height 550; e.g. 800x600 becomes 733x550.
				width = Mathf.RoundToInt((float)width / (float)height * 550f);
				height = 550;
			}
			body.width = width;
			body.height = height;
			body.transform.localPosition = Vector3.up * offsetY;
			white.UpdateAnchors();
		}
	}

	public IEnumerator Entry(bool skip = false)
	{
		if (inEffect.Count > 0)
		{
			List<GameObject> effects = player.prefabInEffects;
			// With skip, the in-effects jump straight to their end state instead of being awaited.
			if (skip)
			{
				EntrySkip(effects, inEffect);
			}
			else
			{
				yield return StartCoroutine(Ride(effects, inEffect));
			}
		}
	}

	public virtual void EntrySkip(List<GameObject> effects, List<int> carriers)
	{
		List<GameObject> list = RideEffect(effects, carriers);
		if (list.Count <= 0)
		{
			return;
		}
		// Running effects are cleared only when at least one matching prefab was found.
		LeaveEffect();
		foreach (GameObject item in list)
		{
			StoryTween storyTween = RideEffect(item);
			storyTween.QuickFinish();
			this.effects.Add(storyTween);
		}
	}

	public IEnumerator NextStep(bool spotlight, bool leave = false, float dur = 0.2f)
	{
		LeaveEffect();
		if (leave)
		{
			yield return StartCoroutine(Leave());
			yield break;
		}
		if (stand == StoryPlayer.Stand.MIDDLE)
		{
			// Middle actors fade and side actors darken; the yes argument is true for actors not
			// in the spotlight.
			FadeOut(!spotlight, dur);
		}
		else
		{
			Darken(!spotlight, dur);
		}
	}

	[ContextMenu("CallLeave")]
	public void CallLeave()
	{
		StartCoroutine(Leave());
	}

	public IEnumerator Leave()
	{
		if (outEffect.Count > 0)
		{
			List<GameObject> effects = player.prefabOutEffects;
			yield return StartCoroutine(Ride(effects, outEffect));
		}
	}

	public override StoryTween RideEffect(GameObject prefab)
	{
		StoryTween storyTween = prefab.GetComponent<StoryTween>();
		if (storyTween != null && storyTween.target == StoryTween.Target.Actor)
		{
			StoryTween storyTween2 = base.RideEffect(prefab);
			storyTween2.SetActor(this);
			return storyTween2;
		}
		return null;
	}

	public void Darken(bool yes, float dur = 0.2f)
	{
		// Chooses one of two effect ids by yes; when no tween comes back, nothing plays.
		StoryTween storyTween = ((!yes) ? RideEffect(16) : RideEffect(17));
		if (!(storyTween == null))
		{
			storyTween.SetActor(this);
			storyTween.duration = dur;
			storyTween.PlayForward();
		}
	}

	public void FadeOut(bool yes, float dur = 0.2f)
	{
		StoryTween storyTween = ((!yes) ? RideEffect(20) : RideEffect(19));
		if (!(storyTween == null))
		{
			storyTween.SetActor(this);
			storyTween.duration = dur;
			storyTween.PlayForward();
		}
	}
}
