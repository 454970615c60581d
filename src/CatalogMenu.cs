/*
 * Builds a wrapping menu of category buttons and reports which category is centred.
 * SetCatagoryList clears the wrapper, instantiates one CatalogBtn per CatalogData with its image
 * and id, then sorts, recentres and rewraps the children. Start hooks the callbacks so that
 * m_CurrentCat is hidden while dragging and shown again, with OnCatChanged raised, once a child
 * snaps to the centre.
 */
using UnityEngine;
using System.Collections.Generic;

public class CatalogMenu : MonoBehaviour {
	
	public delegate void OnCategoryChangedDelegate(int CatID);
	public OnCategoryChangedDelegate OnCatChanged = null;
	
	public UIScrollView m_ScrollView = null;
	public CatalogBtn m_MenuBtnPref = null;
	public GameObject m_CurrentCat = null;
	public UICenterOnChild m_CenterOnChild = null;
	public UIWrapContent wrapper = null;
	// Use this for initialization
	void Start () {
		m_CenterOnChild.onCenter = OnCenterUpdate;
		m_ScrollView.onDragStarted = OnDragStart;
	}

	private bool _firstInit = true;
	public void SetCatagoryList(List<CatalogData> DataList)
	{
		wrapper.RemoveAllChild();
		
		int i = 0;
		if (DataList != null) {
			foreach (CatalogData data in DataList) {
				CatalogBtn temp = Instantiate(m_MenuBtnPref) as CatalogBtn;
				temp.gameObject.transform.parent = wrapper.transform;
				temp.gameObject.transform.localScale = Vector3.one;
				temp.gameObject.transform.localPosition = Vector3.zero;
				ImageFromFile img = temp.GetComponent<ImageFromFile> ();
				img.filePath = data.SpriteName;
				img.LoadTex ();
				temp.GetComponent<CatalogBtn> ().CatID = data.CatID;
				
				// The running index suffix gives every child a distinct name, and
				// SortAlphabetically orders the children by those names.
				temp.name = temp.name + "_" + i;
				
				i++;
			}

			// With exactly two categories, the buttons are added a second time, giving four
			// children. The index keeps counting from 2, so after sorting the order is A, B, A, B.
			if (DataList.Count == 2) {
				foreach (CatalogData data in DataList) {
					CatalogBtn temp = Instantiate (m_MenuBtnPref) as CatalogBtn;
					temp.gameObject.transform.parent = wrapper.transform;
					temp.gameObject.transform.localScale = Vector3.one;
					temp.gameObject.transform.localPosition = Vector3.zero;
					ImageFromFile img = temp.GetComponent<ImageFromFile> ();
					img.filePath = data.SpriteName;
					img.LoadTex ();
					temp.GetComponent<CatalogBtn> ().CatID = data.CatID;

					temp.name = temp.name + "_" + i;

					i++;
				}
			}
		}
		
		wrapper.SortAlphabetically();

		wrapper.GetComponent<UICenterOnChild> ().Recenter ();
		// WrapContent is skipped on the first call and runs on every later one.
		if (!_firstInit)
			wrapper.WrapContent ();
		_firstInit = false;

		// A single category cannot be swiped, so scrolling is turned off; otherwise it is turned
		// back on.
		if (DataList != null && DataList.Count == 1) {
			m_ScrollView.enabled = false;
		} else {
			m_ScrollView.enabled = true;
		}
	}
	
	public void ResetSliderSize()
	{
		m_ScrollView.UpdateChildSize ();
	}

	void OnDragStart()
	{
		m_CurrentCat.SetActive(false);
	}

	/// <summary>
	/// Shows the current-category marker again and resets its render order, then passes the centred
	/// button's CatID to OnCatChanged when both exist.
	/// </summary>
	void OnCenterUpdate(GameObject centeredObject)
	{
		m_CurrentCat.SetActive(true);
		Utility.ResetRenderOrder(m_CurrentCat, 3, true);
		if (OnCatChanged != null && centeredObject != null)
		{
			OnCatChanged(centeredObject.GetComponent<CatalogBtn>().CatID);
		}
	}
}
