/*
 * Carries one category's id and the image path that CatalogMenu loads into that category's button.
 */
using UnityEngine;

public class CatalogData {

	int m_CatID;
	public int CatID
	{
		get{return m_CatID;}
		set{m_CatID = value;}
	}
	string m_SpriteName;
	public string SpriteName
	{
		get{return m_SpriteName;}
		set{m_SpriteName = value;}
	}

}
