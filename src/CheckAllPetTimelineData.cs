/*
 * Start runs a coroutine whose body only logs a setup error and returns null instead of yielding.
 */
using UnityEngine;
using System.Collections;

public class CheckAllPetTimelineData : MonoBehaviour {

	void Start () 
	{
		StartCoroutine(CheckPetAnimations());
	}

	IEnumerator CheckPetAnimations()
	{
		Debug.LogError("Please mark project as No_LOGIN and download all assets before use");
		return null;
	}
}
