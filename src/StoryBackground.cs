/*
 * Swaps the story background between a texture loaded from file and an animated prefab from an
 * asset bundle at the same path, and runs transition effects around the swap. The coroutine
 * ChangeBG plays the first stage of any transitions and swaps the content through the immediate
 * ChangeBG overload. It then waits for a movie background if one loaded, and finally plays the
 * transitions' second stage or the first of the player's prefab effects. The spine, ab and movie
 * fields hold the current content and are released before anything new loads.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StoryBackground : StoryElement
{
	public UITexture background;

	public ImageFromFile loader;

	public GameObject spine;

	public Shaker shaker;

	public string key = string.Empty;

	public AssetBundle ab;

	public MovieBackground movie;

	public override StoryTween.Target element
	{
		get
		{
			return StoryTween.Target.Background;
		}
	}

	public virtual IEnumerator PlayTransition1(List<bgTransition> list)
	{
		foreach (bgTransition item in list)
		{
			item.Step1();
			item.PlayForward();
		}
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		bool done = false;
		// Polls once per end of frame and stops when every transition has a lerp value of at least
		// 1; an empty list stops after one frame.
		while (!done)
		{
			int finished = 0;
			foreach (bgTransition item in list)
			{
				if (item.LerpValue.CompareTo(1f) >= 0)
				{
					finished++;
					item.QuickFinish();
					item.Step2();
				}
			}
			done = finished >= list.Count;
			yield return wait;
		}
	}

	public bool hasMovieBG(string key)
	{
		return true;
	}

	public IEnumerator ChangeBG(string key, List<int> effects)
	{
		// Asking for the current key does nothing; UnloadBG clears the key so the same background
		// can be shown again.
		if (key.Equals(this.key))
		{
			yield break;
		}
		this.key = key;
		List<bgTransition> transitions = new List<bgTransition>();
		if (effects.Count > 0)
		{
			foreach (int effect in effects)
			{
				GameObject prefab = FindPrefab(player.prefabEffects, effect);
				if (prefab != null)
				{
					bgTransition component = prefab.GetComponent<bgTransition>();
					// Only prefabs whose bgTransition targets backgrounds and is marked as a
					// transition are used; other ids are skipped.
					if (component != null && component.target == element && component.isTransition)
					{
						bgTransition transition = RideEffect(prefab) as bgTransition;
						transition.Step1();
						transitions.Add(transition);
					}
				}
			}
			yield return StartCoroutine(PlayTransition1(transitions));
		}
		ChangeBG(key, false);
		if (movie != null)
		{
			background.gameObject.SetActive(false);
			yield return StartCoroutine(movie.Play());
		}
		// Without transitions the texture starts fully transparent before the first prefab effect
		// plays on it.
		if (transitions.Count <= 0)
		{
			background.alpha = 0f;
			yield return StartCoroutine(Play<StoryTween>(new StoryTween[] { RideEffect(player.prefabEffects[0]) }, true));
		}
		else
		{
			background.alpha = 1f;
			yield return StartCoroutine(Play<bgTransition>(transitions, true));
		}
	}

	public void ChangeBG(string key, bool forceHard)
	{
		if (spine != null)
		{
			Object.Destroy(spine);
			spine = null;
		}
		if (ab != null)
		{
			ab.Unload(true);
			ab = null;
		}
		if (movie != null)
		{
			movie.gameObject.SetActive(false);
			movie.transform.parent = null;
			Object.Destroy(movie.gameObject);
			movie = null;
		}
		// E.g. key "forest" resolves to persistentDataPath/Assets/forest.png, and the bundle path
		// becomes the same path ending in .unity3d; the string Replace changes every occurrence of
		// the extension text.
		string imagePath = string.Format("{0}/Assets/{1}", Application.persistentDataPath, key);
		if (string.IsNullOrEmpty(Path.GetExtension(imagePath)))
		{
			imagePath = Path.ChangeExtension(imagePath, ".png");
		}
		FileInfo fileInfo = new FileInfo(imagePath);
		if (string.IsNullOrEmpty(fileInfo.Extension))
		{
			return;
		}
		string path = fileInfo.FullName.Replace(fileInfo.Extension, ".unity3d");
		// forceHard skips the bundle entirely, so the file texture is always used.
		if (!forceHard)
		{
			loader.Unload();
			ab = AssetsManager.LoadBundle(path);
			if (ab != null)
			{
				string movieAsset = FindMovieAsset(ab);
				if (!string.IsNullOrEmpty(movieAsset))
				{
					// The first asset name ending in .prefab is instantiated beside the background
					// widget and given the Spine skeleton shader.
					spine = Object.Instantiate(ab.LoadAsset<GameObject>(movieAsset));
					spine.transform.parent = background.transform.parent;
					spine.transform.Reset();
					Utility.ResetSpineShader(spine, "Spine/Skeleton");
					Utility.ResetRenderOrder(spine, 14, true);
					movie = spine.GetComponent<MovieBackground>();
					movie.isEnd = false;
				}
			}
		}
		// Falls back to the file texture whenever no bundle prefab provided a MovieBackground.
		if (movie == null)
		{
			background.gameObject.SetActive(true);
			loader.LoadTex(key);
		}
	}

	private string FindMovieAsset(AssetBundle bundle)
	{
		if ((bool)bundle)
		{
			string[] allAssetNames = bundle.GetAllAssetNames();
			foreach (string text in allAssetNames)
			{
				if (text.EndsWith(".prefab"))
				{
					return text;
				}
			}
		}
		return string.Empty;
	}

	public override StoryTween RideEffect(GameObject prefab)
	{
		StoryTween storyTween = prefab.GetComponent<StoryTween>();
		if (storyTween != null && storyTween.target == StoryTween.Target.Background)
		{
			StoryTween storyTween2 = base.RideEffect(prefab);
			storyTween2.SetBackground(this);
			return storyTween2;
		}
		return null;
	}

	public void UnloadBG()
	{
		loader.Unload();
		if (ab != null)
		{
			ab.Unload(true);
		}
		UnloadMovie();
		key = string.Empty;
	}

	public void UnloadMovie()
	{
		if (movie != null)
		{
			movie.gameObject.SetActive(false);
			movie.transform.parent = null;
			Object.Destroy(movie.gameObject);
			movie = null;
		}
	}
}
