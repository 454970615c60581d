// Stand-in for the NGUI library: UIDragScrollView, marks an object whose drags scroll the given scroll view
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
