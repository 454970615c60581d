// Stand-in for the NGUI library: UIPopupList, a drop-down list of text items and the chosen one
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	readonly List<string> items = new List<string>();

	[SerializeField] string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set { mSelectedItem = value; }
	}

	public void AddItem(string text)
	{
		items.Add(text);
	}

	public void Clear()
	{
		items.Clear();
	}
}
