// Stand-in for the NGUI library: UIRoot, the top of a UI tree and the virtual screen size it scales to
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualWidth = 640;
	public int manualHeight = 1136;
	public bool fitWidth;
	public bool fitHeight = true;

	/// <summary>The height of the virtual screen: the manual height, widened to keep the manual width when fitting the width.</summary>
	public int activeHeight
	{
		get
		{
			if (fitWidth && !fitHeight && Screen.width > 0)
				return Mathf.RoundToInt(manualWidth * (float)Screen.height / Screen.width);
			return manualHeight;
		}
	}

	/// <summary>Virtual units per screen pixel.</summary>
	public float pixelSizeAdjustment
	{
		get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; }
	}

	void OnEnable() { list.Add(this); }

	void OnDisable() { list.Remove(this); }
}
