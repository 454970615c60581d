using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial layer over the pages: it blocks the page and points a finger at the one widget
/// the player must tap. Objects given as activeList stay usable above the block while it shows.
/// </summary>
public class BlockPageController : MonoBehaviour
{
	public FingerController finger;

	/// <summary>
	/// Whether ShowFingerOnTarget shows the finger; the block itself shows either way.
	/// </summary>
	public bool ActivateFinger = true;

	private readonly List<GameObject> activeObjects = new List<GameObject>();

	public Vector3 FingerScale
	{
		get { return finger.FingerScale; }
		set { finger.FingerScale = value; }
	}

	/// <summary>
	/// The widget the finger points at, or null.
	/// </summary>
	public UIWidget targetObj
	{
		get { return finger != null ? finger.targetObj : null; }
	}

	public bool IsShowing()
	{
		return gameObject.activeSelf && finger != null && finger.IsActive;
	}

	/// <summary>
	/// Blocks the page and points at target. A tap on it calls onTargetAreaClicked, after hiding
	/// the block when hideOnClick is set.
	/// </summary>
	public void ShowFingerOnTarget(UIWidget target, TutorialManager.TutorialMode mode = TutorialManager.TutorialMode.Forcibly, EventDelegate.Callback onTargetAreaClicked = null, bool hideOnClick = true, List<GameObject> activeList = null)
	{
		ResetPage();
		gameObject.SetActive(true);
		if (activeList != null)
		{
			foreach (GameObject go in activeList)
			{
				if (go != null)
				{
					go.SetActive(true);
					Utility.AddRenderOrder(go, 10);
					activeObjects.Add(go);
				}
			}
		}
		if (ActivateFinger && finger != null)
		{
			finger.ShowFingerOnTarget(target, mode, () =>
			{
				if (hideOnClick)
					Hide();
				if (onTargetAreaClicked != null)
					onTargetAreaClicked();
			});
		}
	}

	/// <summary>
	/// Puts the objects kept usable by the last show back in their place under the block.
	/// </summary>
	public void ResetPage()
	{
		foreach (GameObject go in activeObjects)
		{
			if (go != null)
				Utility.AddRenderOrder(go, -10);
		}
		activeObjects.Clear();
	}

	public void Hide()
	{
		ResetPage();
		if (finger != null)
			finger.Hide();
		gameObject.SetActive(false);
	}
}
