/*
 * Shows a signed change as a floating number: Play(int) writes the value with a plus in green or a
 * minus in red, and the coroutine raises it 20 units, then fades it out and destroys the object. A
 * zero value, or disabling the object, destroys it at once.
 */
using UnityEngine;
using System;
using System.Collections;

public class TeamIconAddByGod : MonoBehaviour {

	public UIWidget widget;
	public UILabel label;
	[Range(0f, 1)]
	public float t;

	private void OnDisable() {
		SelfDestroy();
	}

	public void Play(int v) {
		string cSymbol = string.Empty;
		Color color = Color.white;

		// int.CompareTo yields -1, 0 or 1 here. Example: -7 gives the red text "-7".
		switch(v.CompareTo(0)) {
		case 0:
			SelfDestroy();
			return;
		case 1:
			cSymbol = "+";
			color = Color.green;
			break;
		case -1:
			cSymbol = "-";
			color = Color.red;
			break;
		}

		this.label.text = string.Format("{0}{1}", cSymbol, Mathf.Abs(v));
		this.label.color = color;
		StartCoroutine(Play(0.5f, 1.5f));
	}

	public void SelfDestroy() {
		Destroy(gameObject);
		// Destroy takes effect at the end of the frame, so the alpha set here still applies.
		widget.alpha = 0;
	}

	/// <summary>
	/// With (0.5, 1.5) the label rises over the first 0.5 s, then fades from alpha 1 to 0 over the
	/// next 1.5 s and is destroyed 2 s after start; InverseLerp clamps each phase to 0 to 1.
	/// </summary>
	public IEnumerator Play(float d1, float d2) {
		yield return new WaitForEndOfFrame();
		float time = Time.time;
		float start_1 = time + d1;
		float end = start_1 + d2;
		float t_1 = 0;
		float t_2 = 0;
		Vector3 start_pos = Vector3.zero;
		Vector3 end_pos = Vector3.up * 20;

		while(Time.time.CompareTo(end)<0){
			t_1 = Mathf.InverseLerp(time, start_1, Time.time);
			t_2 = Mathf.InverseLerp(start_1, end, Time.time);
			transform.localPosition = Vector3.Lerp(start_pos, end_pos, t_1);
			widget.alpha = Mathf.Lerp(1, 0, t_2);

			yield return new WaitForEndOfFrame();
		}

		SelfDestroy();
	}
}
