// Stand-in for the NGUI library: UIWrapContent, an endless row of items: items that leave one end of the panel move to the other and are filled again
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	public int itemSize = 100;
	public OnInitializeItem onInitializeItem;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected UIScrollView mScroll;
	protected bool mHorizontal;
	protected bool mFirstTime = true;
	protected List<Transform> mChildren = new List<Transform>();

	protected void Awake()
	{
		CacheScrollView();
	}

	void Start()
	{
		SortBasedOnScrollMovement();
		WrapContent();
		if (mScroll != null) mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
		mFirstTime = false;
	}

	protected virtual void OnMove(UIPanel panel) { WrapContent(); }

	protected bool CacheScrollView()
	{
		mTrans = transform;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		mScroll = mPanel != null ? mPanel.GetComponent<UIScrollView>() : null;
		if (mScroll == null) return false;
		mHorizontal = mScroll.movement != UIScrollView.Movement.Vertical;
		return true;
	}

	// Every item, the hidden ones too (NGUI's hideInactive is off).
	void Collect()
	{
		mChildren.Clear();
		for (int i = 0; i < mTrans.childCount; ++i)
			mChildren.Add(mTrans.GetChild(i));
	}

	/// <summary>Orders the items by their place along the scroll direction and lines them up itemSize apart.</summary>
	public void SortBasedOnScrollMovement()
	{
		if (!CacheScrollView()) return;
		Collect();
		if (mHorizontal) mChildren.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else mChildren.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		ResetChildPositions();
	}

	/// <summary>Orders the items by name and lines them up itemSize apart.</summary>
	public void SortAlphabetically()
	{
		if (!CacheScrollView()) return;
		Collect();
		mChildren.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		ResetChildPositions();
	}

	void ResetChildPositions()
	{
		for (int i = 0; i < mChildren.Count; ++i)
		{
			Transform t = mChildren[i];
			t.localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
			UpdateItem(t, i);
		}
	}

	/// <summary>Moves items more than half the row's length from the panel's centre to the other end and fills them again; a clipped scroll view's items stay on only while they reach into its region.</summary>
	public void WrapContent()
	{
		if (mTrans == null || mPanel == null) CacheScrollView();
		if (mPanel == null) return;
		float extents = itemSize * mChildren.Count * 0.5f;
		if (extents <= 0f) return;
		Vector4 clip = mPanel.finalClipRegion;
		// The panel's centre in this object's space.
		Vector3 center = mTrans.InverseTransformPoint(mPanel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f)));
		bool cull = mScroll != null && mPanel.clipping != UIDrawCall.Clipping.None;
		float reach = ((mHorizontal ? clip.z : clip.w) + itemSize) * 0.5f;
		for (int i = 0; i < mChildren.Count; ++i)
		{
			Transform t = mChildren[i];
			if (t == null) continue;
			Vector3 pos = t.localPosition;
			float distance = mHorizontal ? pos.x - center.x : pos.y - center.y;
			if (distance < -extents || distance > extents)
			{
				float shift = distance < 0f ? extents * 2f : -extents * 2f;
				if (mHorizontal) pos.x += shift; else pos.y += shift;
				t.localPosition = pos;
				UpdateItem(t, i);
			}
			else if (mFirstTime) UpdateItem(t, i);
			if (cull) t.gameObject.SetActive(Mathf.Abs(mHorizontal ? t.localPosition.x - center.x : t.localPosition.y - center.y) < reach);
		}
	}

	protected virtual void UpdateItem(Transform item, int index)
	{
		if (onInitializeItem == null) return;
		int realIndex = mHorizontal ? Mathf.RoundToInt(item.localPosition.x / itemSize) : Mathf.RoundToInt(item.localPosition.y / itemSize);
		onInitializeItem(item.gameObject, index, realIndex);
	}

	/// <summary>Takes every item out and destroys it.</summary>
	public void RemoveAllChild()
	{
		for (int i = transform.childCount - 1; i >= 0; --i)
		{
			Transform child = transform.GetChild(i);
			child.parent = null;
			Destroy(child.gameObject);
		}
		mChildren.Clear();
	}
}
