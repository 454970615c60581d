using UnityEngine;

/// <summary>
/// Drag area of a scroll view whose target can be switched (one area serving several tabbed
/// scroll views); its collider is resized to the target's visible region.
/// </summary>
public class SymeniaDragScrollView : MonoBehaviour
{
	[SerializeField]
	protected UIScrollView m_TargetScrollView;

	public UIScrollView TargetScrollView
	{
		get { return m_TargetScrollView; }
		set { m_TargetScrollView = value; }
	}

	/// <summary>
	/// Makes the drag collider cover the clip region of the target's panel.
	/// </summary>
	public void resizeCollisionBox()
	{
		if (m_TargetScrollView == null || m_TargetScrollView.panel == null)
		{
			return;
		}
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null)
		{
			box = gameObject.AddComponent<BoxCollider>();
		}
		Vector4 clip = m_TargetScrollView.panel.finalClipRegion;
		Vector3 center = transform.InverseTransformPoint(m_TargetScrollView.panel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f)));
		box.center = new Vector3(center.x, center.y, 0f);
		box.size = new Vector3(clip.z, clip.w, 0f);
	}
}
