/*
 * Pulses the alpha of registered textures back and forth between alphaFrom and alphaTo, each half
 * cycle lasting duration seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillReadyLightControl : MonoBehaviour {

	public float duration = 1.0f;
	public AnimationCurve curve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
	public float start;
	public float time;
	[Range(0.0f, 1.0f)]
	public float percent;
	public bool forward;
	[Range(0.0f, 1.0f)]
	public float alphaFrom;
	[Range(0.0f, 1.0f)]
	public float alphaTo = 1.0f;

	public List<UITexture> lights = new List<UITexture>();

	// Use this for initialization
	void Start () {
		start = time = Time.time;
		forward = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (lights.Count > 0) {
			time = Time.time;
			var t = time - start;
			// Even periods run forward and odd ones backward. With duration 1 and 1.25 seconds
			// elapsed, percent is 1 - 0.25 = 0.75 before easing by curve.
			forward = Mathf.FloorToInt(t / duration) % 2 == 0;
			percent = Mathf.Clamp01((t % duration) / duration);
			if (!forward)
				percent = 1 - percent;
			var a = Mathf.Lerp(alphaFrom, alphaTo, curve.Evaluate(percent));
			foreach (var light in lights) {
				// Inactive textures keep their current alpha.
				if (light.gameObject.activeInHierarchy)
					light.alpha = a;
			}
		}
	}

	internal void Add(UITexture light) {
		lights.Add(light);
	}
}
