// Stand-in for the NGUI library: UIDragDropContainer, a drop area and the object dropped items go under
using UnityEngine;

public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;
}
