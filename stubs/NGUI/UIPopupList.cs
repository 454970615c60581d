// Stand-in for the NGUI library: UIPopupList, a drop-down list of text items and the chosen one (the list is never shown here, so its items are not kept)
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	[SerializeField] string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set { mSelectedItem = value; }
	}

	public void AddItem(string text) { }

	public void Clear() { }
}
