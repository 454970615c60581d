// Stand-in for the NGUI library: UIGrid, lays its active children out in cells of a fixed size
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public enum Sorting { None, Alphabetic, Horizontal, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>The active children in the grid's sort order.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf) list.Add(child);
		}
		switch (sorting)
		{
			case Sorting.Alphabetic: list.Sort((a, b) => string.CompareOrdinal(a.name, b.name)); break;
			case Sorting.Horizontal: StableSort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
		}
		return list;
	}

	static void StableSort(List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<Transform> sorted = new List<Transform>(list);
		sorted.Sort((a, b) => { int c = cmp(a, b); return c != 0 ? c : list.IndexOf(a).CompareTo(list.IndexOf(b)); });
		list.Clear();
		list.AddRange(sorted);
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	/// <summary>Takes the child out of the grid and destroys it.</summary>
	public bool RemoveChild(Transform t)
	{
		if (t == null || t.parent != transform) return false;
		t.parent = null;
		Destroy(t.gameObject);
		return true;
	}

	/// <summary>Takes every child out of the grid and destroys it.</summary>
	public void RemoveAllChild()
	{
		Transform t = transform;
		for (int i = t.childCount - 1; i >= 0; --i)
		{
			Transform child = t.GetChild(i);
			child.parent = null;
			Destroy(child.gameObject);
		}
	}

	/// <summary>Places the active children row by row (Horizontal) or column by column (Vertical), maxPerLine to a line.</summary>
	public void Reposition()
	{
		List<Transform> list = GetChildList();
		int x = 0, y = 0, maxX = 0, maxY = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Vertical
				? new Vector3(cellWidth * y, -cellHeight * x, z)
				: new Vector3(cellWidth * x, -cellHeight * y, z);
			if (arrangement == Arrangement.Vertical) { maxX = Mathf.Max(maxX, y); maxY = Mathf.Max(maxY, x); }
			else { maxX = Mathf.Max(maxX, x); maxY = Mathf.Max(maxY, y); }
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (pivot != UIWidget.Pivot.TopLeft)
		{
			int p = (int)pivot;
			float fx = Mathf.Lerp(0f, maxX * cellWidth, (p % 3) * 0.5f);
			float fy = Mathf.Lerp(-maxY * cellHeight, 0f, 1f - (p / 3) * 0.5f);
			foreach (Transform t in list)
			{
				Vector3 pos = t.localPosition;
				t.localPosition = new Vector3(pos.x - fx, pos.y - fy, pos.z);
			}
		}
	}
}
