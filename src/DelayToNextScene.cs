/*
 * Shows symenia for delay seconds, then sylator for another delay seconds, then loads the scene
 * named by next.
 */
using UnityEngine;
using System.Collections;

public class DelayToNextScene : MonoBehaviour {
	
	public GameObject symenia;
	public GameObject sylator;
	
	public float delay = 3;
	public string next = "Game_Login";
	
	// Use this for initialization
	IEnumerator Start () {			
		symenia.gameObject.SetActive(true);
		sylator.gameObject.SetActive(false);
		yield return new WaitForSeconds(delay);
		symenia.gameObject.SetActive(false);
		sylator.gameObject.SetActive(true);
		yield return new WaitForSeconds(delay);
		// With the default delay of 3, this load starts about 6 seconds after Start begins.
		Application.LoadLevel(next);
	}		
}
