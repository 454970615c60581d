using UnityEngine;

public class TestLongPress : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void testLongPress(GameObject sender)
    {
        Utility.Trace(sender.name + " long Pressed!!!!!!");
    }
}
