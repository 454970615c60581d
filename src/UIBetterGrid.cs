using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A recycling grid for a scroll view: its child cells are laid out itemSize apart in rows of
/// columnLimit cells, and as the view scrolls, cells that leave one end of the view move to the
/// other end and are refilled through onInitializeItem. The real index of a cell counts cells
/// from the first one, 0 then negative going down (or right), within minIndex to maxIndex.
/// </summary>
public class UIBetterGrid : MonoBehaviour
{
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	public int itemSize = 100;
	public int columnLimit = 1;
	public int minIndex = 0;
	public int maxIndex = 0;
	public OnInitializeItem onInitializeItem;

	private List<Transform> mChildren = new List<Transform>();
	private UIScrollView mScroll;
	private UIPanel mPanel;

	public List<Transform> AllCells
	{
		get
		{
			CollectChildren();
			return mChildren;
		}
	}

	private bool IsHorizontal
	{
		get { return mScroll != null && mScroll.movement == UIScrollView.Movement.Horizontal; }
	}

	private int Columns
	{
		get { return Mathf.Max(1, columnLimit); }
	}

	void Start()
	{
		CacheScrollView();
		SortList();
	}

	private void CacheScrollView()
	{
		mScroll = NGUITools.FindInParents<UIScrollView>(gameObject);
		mPanel = mScroll != null ? mScroll.panel : NGUITools.FindInParents<UIPanel>(gameObject);
	}

	private void CollectChildren()
	{
		mChildren.Clear();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf)
			{
				mChildren.Add(t);
			}
		}
	}

	/// <summary>
	/// Lays the cells out in order from the first place and refills them all.
	/// </summary>
	public void SortList()
	{
		Reposition();
		UpdateAllItems();
	}

	/// <summary>
	/// Lays the cells out in order from the first place.
	/// </summary>
	public void Reposition()
	{
		if (mPanel == null)
		{
			CacheScrollView();
		}
		CollectChildren();
		for (int i = 0; i < mChildren.Count; i++)
		{
			mChildren[i].localPosition = PositionOf(-i, mChildren[i].localPosition.z);
		}
	}

	private Vector3 PositionOf(int realIndex, float z)
	{
		int index = -realIndex;
		int line = index / Columns;
		int column = index % Columns;
		if (IsHorizontal)
		{
			return new Vector3(line * itemSize, -column * itemSize, z);
		}
		return new Vector3(column * itemSize, -line * itemSize, z);
	}

	/// <summary>
	/// The real index of a cell from its place in the grid.
	/// </summary>
	public int GetRealIndex(Transform t)
	{
		Vector3 p = t.localPosition;
		int line;
		int column;
		if (IsHorizontal)
		{
			line = Mathf.RoundToInt(p.x / itemSize);
			column = Mathf.RoundToInt(-p.y / itemSize);
		}
		else
		{
			line = Mathf.RoundToInt(-p.y / itemSize);
			column = Mathf.RoundToInt(p.x / itemSize);
		}
		return -(line * Columns + column);
	}

	private bool InRange(int realIndex)
	{
		return minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex);
	}

	/// <summary>
	/// Refills every cell for its place; cells outside minIndex to maxIndex are hidden.
	/// </summary>
	public void UpdateAllItems()
	{
		CollectChildren();
		for (int i = 0; i < mChildren.Count; i++)
		{
			UpdateItem(mChildren[i], i);
		}
	}

	/// <summary>
	/// Refills the cells the view shows.
	/// </summary>
	public void UpdateDisplayItems()
	{
		CollectChildren();
		for (int i = 0; i < mChildren.Count; i++)
		{
			if (IsVisible(mChildren[i]))
			{
				UpdateItem(mChildren[i], i);
			}
		}
	}

	private void UpdateItem(Transform item, int wrapIndex)
	{
		int realIndex = GetRealIndex(item);
		if (!InRange(realIndex))
		{
			item.gameObject.SetActive(false);
			return;
		}
		if (onInitializeItem != null)
		{
			onInitializeItem(item.gameObject, wrapIndex, realIndex);
		}
	}

	private bool IsVisible(Transform item)
	{
		if (mPanel == null)
		{
			return true;
		}
		Vector4 clip = mPanel.finalClipRegion;
		Vector3 p = mPanel.transform.InverseTransformPoint(item.position);
		float half = itemSize * 0.5f;
		return p.x + half >= clip.x - clip.z * 0.5f && p.x - half <= clip.x + clip.z * 0.5f
			&& p.y + half >= clip.y - clip.w * 0.5f && p.y - half <= clip.y + clip.w * 0.5f;
	}

	/// <summary>
	/// Moves the lines of cells that scrolled out of one end of the view to the other end.
	/// </summary>
	void LateUpdate()
	{
		if (mPanel == null || onInitializeItem == null)
		{
			return;
		}
		CollectChildren();
		int lines = (mChildren.Count + Columns - 1) / Columns;
		if (lines <= 1)
		{
			return;
		}
		float extent = lines * itemSize;
		Vector4 clip = mPanel.finalClipRegion;
		for (int i = 0; i < mChildren.Count; i++)
		{
			Transform t = mChildren[i];
			Vector3 p = mPanel.transform.InverseTransformPoint(t.position);
			// Distance along the scroll axis from the view's centre, positive towards later lines.
			float distance = IsHorizontal ? p.x - clip.x : clip.y - p.y;
			int step = 0;
			if (distance < -extent * 0.5f)
			{
				step = 1;
			}
			else if (distance > extent * 0.5f)
			{
				step = -1;
			}
			if (step == 0)
			{
				continue;
			}
			int realIndex = GetRealIndex(t) - step * lines * Columns;
			if (!InRange(realIndex) || realIndex > 0)
			{
				continue;
			}
			t.localPosition = PositionOf(realIndex, t.localPosition.z);
			onInitializeItem(t.gameObject, i, realIndex);
		}
	}
}
