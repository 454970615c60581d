/*
 * Scales each grid child between m_MinScale and m_MaxScale, depending on how far its x, shifted by
 * this object's local x, lies from zero. Nothing happens without a UIPanel on the same object.
 */
using UnityEngine;

public class ScaleChild : MonoBehaviour {

	public UIGrid m_Grid = null;
	public float m_MaxScale = 1f;
	public float m_MinScale = 0.7f;

	public void ReScaleChild()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) {
			float offsetX = gameObject.transform.localPosition.x;
			float cellWidth = m_Grid.cellWidth;
			float scaleRange = m_MaxScale - m_MinScale;
			foreach (Transform child in m_Grid.GetChildList()) {
				float distance = Mathf.Abs(offsetX + child.localPosition.x);
				// The ratio falls linearly from 1 at zero distance to 0 at one cell width and
				// beyond. Example: with cellWidth 200 and distance 50, the ratio is 0.75 and the
				// scale is 0.7 + 0.3 × 0.75 = 0.925.
				float ratio = 1f - Mathf.Min(distance, cellWidth) / cellWidth;
				float scale = m_MinScale + scaleRange * ratio;
				child.localScale = new Vector3(scale, scale);
			}
		}
	}
}
