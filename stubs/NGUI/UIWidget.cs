// Stand-in for the NGUI library: UIWidget, a drawn element's state (colour, alpha, depth, size, pivot); nothing is drawn
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	public delegate void OnRenderCallback(Material mat);

	public OnRenderCallback onRender;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	/// <summary>Keeps a BoxCollider on the widget sized to the widget.</summary>
	public bool autoResizeBoxCollider;
	public float aspectRatio = 1f;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			mWidth = Mathf.Max(2, value);
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(2, Mathf.RoundToInt(mWidth / aspectRatio));
			if (autoResizeBoxCollider) ResizeCollider();
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = Mathf.Max(2, value);
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(2, Mathf.RoundToInt(mHeight * aspectRatio));
			if (autoResizeBoxCollider) ResizeCollider();
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	/// <summary>The pivot as a fraction of the size: (0,0) bottom-left, (1,1) top-right.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			float x = (p % 3) * 0.5f;
			float y = 1f - (p / 3) * 0.5f;
			return new Vector2(x, y);
		}
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public Vector3 localCenter
	{
		get
		{
			Vector4 d = drawingDimensions;
			return new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, 0f);
		}
	}

	/// <summary>The drawn rect in local space: left, bottom, right, top.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }

	public void SetDimensions(int w, int h)
	{
		mWidth = Mathf.Max(2, w);
		mHeight = Mathf.Max(2, h);
		if (autoResizeBoxCollider) ResizeCollider();
	}

	/// <summary>Sizes and places the widget between its anchored sides, for each direction anchored on both sides.</summary>
	protected override void OnAnchor()
	{
		Vector3 pos = transform.localPosition;
		Vector2 po = pivotOffset;
		if (leftAnchor.target != null && rightAnchor.target != null)
		{
			float left = AnchorPosition(leftAnchor, true).x, right = AnchorPosition(rightAnchor, true).x;
			width = Mathf.RoundToInt(right - left);
			pos.x = left + po.x * (right - left);
		}
		if (bottomAnchor.target != null && topAnchor.target != null)
		{
			float bottom = AnchorPosition(bottomAnchor, false).y, top = AnchorPosition(topAnchor, false).y;
			height = Mathf.RoundToInt(top - bottom);
			pos.y = bottom + po.y * (top - bottom);
		}
		transform.localPosition = pos;
	}

	/// <summary>Widgets find their panel as they are drawn; nothing is drawn here, so a new parent needs nothing.</summary>
	public void ParentHasChanged() { }

	/// <summary>Sizes a BoxCollider on the widget to the widget's rect.</summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector4 d = drawingDimensions;
		box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, box.center.z);
		box.size = new Vector3(d.z - d.x, d.w - d.y, box.size.z);
	}

	/// <summary>Nothing is drawn, so a change needs no redraw.</summary>
	public virtual void MarkAsChanged() { }

	public void SetDirty() { MarkAsChanged(); }
}
