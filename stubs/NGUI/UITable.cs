// Stand-in for the NGUI library: UITable, stacks its active children downward, each by its widget's height
using UnityEngine;

public class UITable : MonoBehaviour
{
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

	/// <summary>Places the active children one under another in sibling order, top-aligned at the table's origin.</summary>
	public void Reposition()
	{
		float y = 0f;
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			UIWidget w = child.GetComponent<UIWidget>();
			float h = w != null ? w.height : 0f;
			float top = w != null ? (1f - w.pivotOffset.y) * h : 0f;
			child.localPosition = new Vector3(child.localPosition.x, y - top, child.localPosition.z);
			y -= h;
		}
	}
}
