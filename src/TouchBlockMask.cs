/*
 * Destroys its own game object after a delay. Setting ShowIconDelay restarts the countdown with
 * the new value, and Awake starts it at 0.2 seconds.
 */
using UnityEngine;
using System.Collections;

public class TouchBlockMask : MonoBehaviour {
	
	 
	
	float _delayTime;
	public float ShowIconDelay{
		get{return _delayTime;}
		set{
			_delayTime = value;
			if(_couroutine!=null)
			{
				StopCoroutine(_couroutine);	
			}
			
			_couroutine = displayIconAfterDelay();
			StartCoroutine(_couroutine);
		}	
	}
	
	private IEnumerator _couroutine=null;
	
	void Awake(){
		
		
		ShowIconDelay = 0.2f;
	}
	
	void OnDisable(){
		
		StopCoroutine(_couroutine);
	}
	
	private IEnumerator displayIconAfterDelay(){
		
		
		yield return new WaitForSeconds(ShowIconDelay);
		
		

		Destroy(gameObject);
	}
}
