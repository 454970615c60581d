using UnityEngine;

/// <summary>
/// Its methods are empty, so it handles no presses.
/// </summary>
public class LongPressEvent : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	
	}
}
