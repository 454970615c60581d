/*
 * Holds the category id that CatalogMenu assigns to each button and reads back once that button is
 * centred.
 */
using UnityEngine;

public class CatalogBtn : MonoBehaviour {

	int m_CatID;
	public int CatID
	{
		get
		{
			return m_CatID;
		}
		set
		{
			m_CatID = value;
		}
	}
}
