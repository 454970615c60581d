using UnityEngine;

/// <summary>
/// List element for one item location: icon, closed marker and name.
/// </summary>
public class LocationCell : ListEleBase {

	[SerializeField] protected UISprite m_LocationIcon;
	[SerializeField] protected UISprite m_Closed;
	[SerializeField] protected UILabel m_ItemName;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
