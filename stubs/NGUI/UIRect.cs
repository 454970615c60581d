// Stand-in for the NGUI library: UIRect, the base of widgets and panels (alpha and anchors; no layout is computed)
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public enum AnchorUpdate { OnEnable, OnUpdate }

	/// <summary>One side's anchor: a target and a relative point on it plus a pixel offset.</summary>
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	public abstract float alpha { get; set; }

	/// <summary>Anchors the four sides to the target (left and bottom at 0, right and top at 1), or clears them.</summary>
	public void SetAnchor(Transform t)
	{
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		leftAnchor.Set(0f, 0f);
		rightAnchor.Set(1f, 0f);
		bottomAnchor.Set(0f, 0f);
		topAnchor.Set(1f, 0f);
	}

	public void SetAnchor(GameObject go) { SetAnchor(go != null ? go.transform : null); }

	/// <summary>Places the anchored sides on their targets.</summary>
	public void UpdateAnchors() { OnAnchor(); }

	/// <summary>Anchor targets are read afresh on every update, so there is nothing cached to reset.</summary>
	public void ResetAnchors() { }

	public void ResetAndUpdateAnchors()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	protected virtual void OnAnchor() { }

	/// <summary>The rect of an anchor target in its own space (left, bottom, right, top): a widget's drawn rect, a panel's clip region, else its origin.</summary>
	protected static Vector4 TargetRect(Transform target)
	{
		UIWidget w = target.GetComponent<UIWidget>();
		if (w != null) return w.drawingDimensions;
		UIPanel p = target.GetComponent<UIPanel>();
		if (p != null)
		{
			Vector4 c = p.finalClipRegion;
			return new Vector4(c.x - c.z * 0.5f, c.y - c.w * 0.5f, c.x + c.z * 0.5f, c.y + c.w * 0.5f);
		}
		return Vector4.zero;
	}

	/// <summary>Where an anchored side falls, in this object's parent space (x for left and right, y for bottom and top).</summary>
	protected Vector3 AnchorPosition(AnchorPoint a, bool horizontal)
	{
		Vector4 r = TargetRect(a.target);
		Vector3 local = horizontal
			? new Vector3(Mathf.Lerp(r.x, r.z, a.relative) + a.absolute, 0f, 0f)
			: new Vector3(0f, Mathf.Lerp(r.y, r.w, a.relative) + a.absolute, 0f);
		Vector3 world = a.target.TransformPoint(local);
		Transform parent = transform.parent;
		return parent != null ? parent.InverseTransformPoint(world) : world;
	}
}
