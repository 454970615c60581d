// Stand-in for the NGUI library: HUDText, floating texts shown over an object for a while (nothing is drawn here)
using UnityEngine;

public class HUDText : MonoBehaviour
{
	public void Add(object obj, Color c, float stayDuration = 1f) { }
}
