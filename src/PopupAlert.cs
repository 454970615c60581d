/*
 * Shows a short coloured message popup under the object named Camera, grows it in with a scale
 * animation, then fades and destroys it after a set time or at once on click. A static list of
 * live popup objects limits the screen to one popup unless the caller bypasses the limit. Each
 * exit path removes the popup from that list, and the Duration setter replaces the destroy timer
 * that Awake starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupAlert : MonoBehaviour {

	public UILabel TextLabel;
	public UIWidget MsgPopUpSprite;
	public BoxCollider collider;
	
	/// <summary>
	/// Shared by all popups; entries are removed in destroyAfterDelay, clicked and OnDestroy, and
	/// removing an object already gone from the list does nothing.
	/// </summary>
	private static List<GameObject> objList = new List<GameObject>();
	
	/// <summary>
	/// Returns null without showing anything when no object named Camera exists, or when a popup is
	/// already live and byPassLimit is false. The message is wrapped in NGUI colour markup, e.g.
	/// "[ff0000]Hello[-]".
	/// </summary>
	public static PopupAlert ShowAlertMessage(string msg, float _duration = 2f, string colorCode = "ff0000", int renderOrder = 10002, bool byPassLimit = false){
		GameObject camObj = GameObject.Find("Camera");
		if (camObj)
		{
			if (objList.Count < 1 || byPassLimit) 
			{
				GameObject obj = null;
				if (obj == null)
					obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/PopupAlert") as GameObject);

				Utility.ResetRenderOrder(obj, renderOrder, true);
				obj.transform.parent = camObj.transform;
				obj.transform.localPosition = Vector3.zero;
				// Scale starts at zero; the animation coroutine begun in Awake grows it.
				obj.transform.localScale = Vector3.zero;

				objList.Add(obj);
				PopupAlert alert = obj.GetComponent<PopupAlert>();
				// Awake already ran during Instantiate and started a one-second timer; setting
				// Duration stops that coroutine and starts one with the requested delay.
				alert.Duration = _duration;
				alert.TextLabel.text = "[" + colorCode + "]" + msg + "[-]";
				return alert;
			}
		}
		return null;
	}
		
	/// <summary>
	/// Keeps the pending destroy coroutine so a new Duration can stop it before starting another.
	/// </summary>
	private IEnumerator _coroutine;
	
	private float _duration = 1; 
	public float Duration{
		get{return _duration;}
		set{
			_duration = value;
			// Stopping the old timer first keeps a single destroy countdown running.
			if (_coroutine != null)
				StopCoroutine(_coroutine);
			_coroutine = destroyAfterDelay(value);
			StartCoroutine(_coroutine);
		}
	}
	
	// Use this for initialization
	void Awake () {
		transform.localScale = Vector3.zero;
		StartCoroutine(showMessageAnimation());
		_coroutine = destroyAfterDelay(_duration);
		StartCoroutine(_coroutine);
	}
	

	// Use this for initialization
	void Start () {}
	
	void OnDestroy () {
		objList.Remove(this.gameObject);
	}
	
	/// <summary>
	/// Scales to 1.2 over 0.15s, down to 0.8 over 0.05s, then to 1 over 0.02s, waiting between
	/// steps; the collider is disabled at the start.
	/// </summary>
	private IEnumerator showMessageAnimation() {
		transform.localScale = new Vector3(0,0,0);
		collider.enabled = false; 
		CommonMethod.scaleTo(gameObject, new Vector3(1.2f, 1.2f, 1), 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		yield return new WaitForSeconds(0.15f);
		CommonMethod.scaleTo(gameObject, new Vector3(0.8f,0.8f,1f), 0.05f, 0, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		yield return new WaitForSeconds(0.05f);
		CommonMethod.scaleTo(gameObject, Vector3.one, 0.02f, 0, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		yield return new WaitForSeconds(0.1f);
	}
	
	/// <summary>
	/// After the delay the sprite fades to alpha 0 over 0.3s, and only then is the object removed
	/// from the list and destroyed.
	/// </summary>
	private IEnumerator destroyAfterDelay(float delay) {
		yield return new WaitForSeconds(delay);
		TweenAlpha.Begin(MsgPopUpSprite.gameObject, 0.3f,0);
		yield return new WaitForSeconds(0.3f);
		objList.Remove(this.gameObject);
		Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Stops both the grow animation and the timer so neither runs against the object again, then
	/// destroys it at once.
	/// </summary>
	public void clicked()
	{
		collider.enabled = false; 
		StopAllCoroutines();
		objList.Remove(this.gameObject);
		Destroy(this.gameObject);
	}
}
