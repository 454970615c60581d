using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared UI helpers: popups opened from a prefab, the back stack of popups that the page manager
/// does not hold, and one-call tweens (move, scale, fade, tint, rotate, expand) with delay, style,
/// easing and a finished callback.
/// </summary>
public static class CommonMethod
{
	// Popups not handed to the page manager, oldest first; the back button closes the newest.
	private static List<GameObject> popUpStack = new List<GameObject>();

	/// <summary>
	/// Creates the popup from its prefab under the UI root. The page manager orders it and closes it
	/// on back when it is a PopupPageContainer (which plays its own opening); any other popup goes on
	/// this class's back stack and, with animation, fades in.
	/// </summary>
	public static GameObject ShowPopUpPage(this GameObject prefab, bool animation = true)
	{
		if (prefab == null)
		{
			return null;
		}

		GameObject popup = Object.Instantiate(prefab) as GameObject;
		popup.name = prefab.name;
		GameObject root = GameObject.Find("UI Root");
		if (root != null)
		{
			popup.transform.parent = root.transform;
		}
		popup.transform.localPosition = Vector3.zero;
		popup.transform.localScale = Vector3.one;

		PopupPageContainer container = popup.GetComponent<PopupPageContainer>();
		PagesManager pageManager = MainGameController.RunningGame.pageManager;
		if (container != null && pageManager != null)
		{
			pageManager.addPopUpPage(container);
		}
		else
		{
			popUpStack.Add(popup);
			if (animation)
			{
				UIWidget widget = popup.GetComponent<UIWidget>();
				if (widget != null)
				{
					widget.alpha = 0f;
				}
				faldInOut(popup, 1f, 0.15f);
			}
		}
		return popup;
	}

	/// <summary>
	/// Whether a popup of the back stack is still open (closed or destroyed ones are dropped).
	/// </summary>
	public static bool BackStackIsOpen()
	{
		popUpStack.RemoveAll(popup => popup == null || !popup.activeInHierarchy);
		return popUpStack.Count > 0;
	}

	/// <summary>
	/// Adds offset to the depth of every widget under root, root included.
	/// </summary>
	public static void resetDepthOfAllChild(int offset, Transform root)
	{
		foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>(true))
		{
			widget.depth += offset;
		}
	}

	private static T Setup<T>(T tween, float delay, UITweener.Style style, UITweener.Method easeType, EventDelegate.Callback onFinish) where T : UITweener
	{
		tween.delay = delay;
		tween.style = style;
		tween.method = easeType;
		if (onFinish != null)
		{
			EventDelegate.Set(tween.onFinished, onFinish);
		}
		else
		{
			tween.onFinished.Clear();
		}
		return tween;
	}

	public static TweenPosition moveTo(GameObject go, Vector3 to, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method easeType = UITweener.Method.Linear, EventDelegate.Callback onFinish = null)
	{
		return Setup(TweenPosition.Begin(go, duration, to), delay, style, easeType, onFinish);
	}

	public static TweenScale scaleTo(GameObject go, Vector3 to, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method easeType = UITweener.Method.Linear, EventDelegate.Callback onFinish = null)
	{
		return Setup(TweenScale.Begin(go, duration, to), delay, style, easeType, onFinish);
	}

	/// <summary>
	/// Fades the object's widgets to alpha (0 out, 1 in).
	/// </summary>
	public static TweenAlpha faldInOut(GameObject go, float alpha, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method easeType = UITweener.Method.Linear, EventDelegate.Callback onFinish = null)
	{
		return Setup(TweenAlpha.Begin(go, duration, alpha), delay, style, easeType, onFinish);
	}

	public static TweenColor TintTo(GameObject go, Color to, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method easeType = UITweener.Method.Linear, EventDelegate.Callback onFinish = null)
	{
		return Setup(TweenColor.Begin(go, duration, to), delay, style, easeType, onFinish);
	}

	public static TweenRotation rotateTo(GameObject go, Quaternion to, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method easeType = UITweener.Method.Linear, EventDelegate.Callback onFinish = null)
	{
		return Setup(TweenRotation.Begin(go, duration, to), delay, style, easeType, onFinish);
	}

	/// <summary>
	/// Tweens the widget's height to height.
	/// </summary>
	public static TweenHeight expandTo(UIWidget widget, int height, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method easeType = UITweener.Method.Linear, EventDelegate.Callback onFinish = null)
	{
		return Setup(TweenHeight.Begin(widget, duration, height), delay, style, easeType, onFinish);
	}
}
