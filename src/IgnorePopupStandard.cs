using UnityEngine;

/// <summary>
/// Marker component; its methods do nothing.
/// </summary>
public class IgnorePopupStandard : MonoBehaviour {


	void Start () {
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
