/*
 * Holds a delay setting; its Unity callbacks do nothing.
 */
using UnityEngine;

public class testLoading : MonoBehaviour {
	
	public float smallLoadingDelay = 2f;
	
	void Start () {
	}
	
	void Update () {
		
	}
}
