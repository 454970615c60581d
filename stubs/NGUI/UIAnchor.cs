// Stand-in for the NGUI library: UIAnchor, keeps its object on the position of a container object
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public GameObject container;
	public bool runOnlyOnce = true;

	void Update()
	{
		if (container == null) return;
		transform.position = container.transform.position;
		if (runOnlyOnce) enabled = false;
	}
}
