/*
 * Shows a limit count on a label as "x N" and forces the parent UIPanel, if any, to rebuild its
 * draw calls, once at start and again 0.1 seconds later.
 */
using UnityEngine;
using System.Collections;

public class SwapTip : MonoBehaviour 
{
	[SerializeField]
	UILabel _countLabel;

	public UILabel extraLabel;

	protected int _limitCount;

	public int LimitCount
	{
		get
		{
			return _limitCount;
		}
		set
		{
			_limitCount = value;
			_countLabel.text = "x " + _limitCount;
		}
    }

	private IEnumerator Start()
	{
		this.ForceRefresh();

		yield return new WaitForSeconds(0.1f);
		this.ForceRefresh();
	}

	[ContextMenu("Refresh")]
	public void ForceRefresh()
	{
		var panel = this.GetComponentInParent<UIPanel>();
		if (panel != null)
		{
			panel.RebuildAllDrawCalls();
		}
	}
}
