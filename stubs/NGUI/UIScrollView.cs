// Stand-in for the NGUI library: UIScrollView, a panel's scrolled content: position resets, paging and its drag callbacks (no drag input exists here)
using System.Collections;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical }

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public bool disableDragIfFits;
	public bool restrictWithinPanel = true;
	/// <summary>How strongly a drag's momentum carries on.</summary>
	public float forceFactor = 1f;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	bool mStartSaved;
	Vector3 mStartPos;
	Vector2 mStartOffset;
	GameObject mScrollRect;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	/// <summary>True while a finger drags the content; the stand-in has no drag input.</summary>
	public bool isDragging { get; private set; }

	/// <summary>The farthest the current drag has moved, in screen fractions.</summary>
	public float maxDragRange { get; private set; }

	/// <summary>The prefab would give the scroll bars; without them, blank ones stand in.</summary>
	void Awake()
	{
		if (horizontalScrollBar == null) horizontalScrollBar = NGUITools.AddChild<UIScrollBar>(gameObject);
		if (verticalScrollBar == null) verticalScrollBar = NGUITools.AddChild<UIScrollBar>(gameObject);
		SaveStart();
	}

	void SaveStart()
	{
		if (mStartSaved) return;
		mStartSaved = true;
		mStartPos = transform.localPosition;
		UIPanel p = panel;
		mStartOffset = p != null ? p.clipOffset : Vector2.zero;
	}

	/// <summary>Moves the content back to where it began, showing the first items.</summary>
	public void ResetPosition()
	{
		SaveStart();
		SetScroll(mStartPos, mStartOffset);
		if (horizontalScrollBar != null) horizontalScrollBar.value = 0f;
		if (verticalScrollBar != null) verticalScrollBar.value = 0f;
	}

	public void ResetScrollView() { ResetPosition(); }

	public void ScrollBackToTop() { ResetPosition(); }

	/// <summary>Resets the position after the content has been laid out (a frame later).</summary>
	public IEnumerator reset()
	{
		yield return null;
		ResetPosition();
	}

	/// <summary>Takes the start position again, after the content changed its size.</summary>
	public void UpdateChildSize()
	{
		mStartSaved = false;
		SaveStart();
	}

	/// <summary>Moves the scroll view and its panel's clip offset together, as a drag does.</summary>
	internal void SetScroll(Vector3 localPos, Vector2 clipOffset)
	{
		transform.localPosition = localPos;
		UIPanel p = panel;
		if (p != null) p.clipOffset = clipOffset;
	}

	internal void MoveRelative(Vector3 delta)
	{
		UIPanel p = panel;
		Vector2 offset = p != null ? p.clipOffset : Vector2.zero;
		SetScroll(transform.localPosition + delta, new Vector2(offset.x - delta.x, offset.y - delta.y));
	}

	/// <summary>Pages to the next (or previous) child: through the centring helper of the content where there is one, else by a panel's width or height.</summary>
	public void ScrollToNext(bool next)
	{
		UICenterOnChild center = GetComponentInChildren<UICenterOnChild>();
		if (center != null)
		{
			center.CenterOnNext(next);
			return;
		}
		UIPanel p = panel;
		float step = p == null ? 0f : (movement == Movement.Vertical ? p.height : p.width);
		float sign = next ? -1f : 1f;
		MoveRelative(movement == Movement.Vertical ? new Vector3(0f, -sign * step, 0f) : new Vector3(sign * step, 0f, 0f));
	}

	/// <summary>Adds the drag area covering the panel (a child carrying a UIDragScrollView for this view).</summary>
	public void AddScrollRect()
	{
		if (mScrollRect != null) return;
		mScrollRect = new GameObject("ScrollRect");
		mScrollRect.transform.parent = transform;
		mScrollRect.transform.localPosition = Vector3.zero;
		mScrollRect.transform.localScale = Vector3.one;
		mScrollRect.AddComponent<UIDragScrollView>().scrollView = this;
	}

	/// <summary>Whether the drag area added by AddScrollRect takes drags.</summary>
	public bool ScrollRectActivate
	{
		get { return mScrollRect != null && mScrollRect.activeSelf; }
		set { if (mScrollRect != null) mScrollRect.SetActive(value); }
	}
}
