// Stand-in for the NGUI library: UICenterOnChild, moves its scroll view so that one child sits in the panel's centre, and reports it
using System.Collections.Generic;
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	UIScrollView ScrollView { get { return NGUITools.FindInParents<UIScrollView>(gameObject); } }

	/// <summary>Centre of the panel's clip region, in the scroll view's space.</summary>
	static Vector3 ClipCenter(UIScrollView sv)
	{
		UIPanel p = sv.panel;
		if (p == null) return Vector3.zero;
		Vector4 clip = p.finalClipRegion;
		return p.clipping == UIDrawCall.Clipping.None ? Vector3.zero : new Vector3(clip.x, clip.y, 0f);
	}

	List<Transform> ActiveChildren(UIScrollView sv, bool hidden = false)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (hidden || t.gameObject.activeSelf) list.Add(t);
		}
		if (sv != null)
		{
			if (sv.movement == UIScrollView.Movement.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
			else list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		}
		return list;
	}

	/// <summary>Centres on the child closest to the panel's centre.</summary>
	public void Recenter()
	{
		UIScrollView sv = ScrollView;
		List<Transform> list = ActiveChildren(sv);
		if (list.Count == 0) return;
		Transform closest = list[0];
		if (sv != null)
		{
			Vector3 center = ClipCenter(sv);
			float best = float.MaxValue;
			foreach (Transform t in list)
			{
				float d = (sv.transform.InverseTransformPoint(t.position) - center).sqrMagnitude;
				if (d < best) { best = d; closest = t; }
			}
		}
		CenterOn(closest);
	}

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIScrollView sv = ScrollView;
		if (sv != null)
		{
			Vector3 delta = ClipCenter(sv) - sv.transform.InverseTransformPoint(target.position);
			if (sv.movement == UIScrollView.Movement.Horizontal) delta.y = 0f;
			else if (sv.movement == UIScrollView.Movement.Vertical) delta.x = 0f;
			delta.z = 0f;
			sv.MoveRelative(delta);
		}
		mCenteredObject = target.gameObject;
		if (onCenter != null) onCenter(mCenteredObject);
	}

	/// <summary>Centres on the child after (or before) the centred one; a wrap content's children are all in its row (shown or not), the last one followed by the first.</summary>
	internal void CenterOnNext(bool next)
	{
		bool wraps = GetComponent<UIWrapContent>() != null;
		List<Transform> list = ActiveChildren(ScrollView, wraps);
		if (list.Count == 0) return;
		int index = mCenteredObject != null ? list.IndexOf(mCenteredObject.transform) : -1;
		if (index < 0)
		{
			Recenter();
			index = list.IndexOf(mCenteredObject.transform);
		}
		index += next ? 1 : -1;
		index = wraps ? (index + list.Count) % list.Count : Mathf.Clamp(index, 0, list.Count - 1);
		CenterOn(list[index]);
	}
}
