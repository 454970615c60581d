/*
 * Shows one tutorial dialog that pages through text split on line breaks, one page per tap, and
 * then runs a finish callback. The dialog is built lazily from a prefab under the scene's "Camera"
 * object and kept in a static field shared by ShowGuideText, ShowFingerOnTarget and
 * DismissGuideText, so ShowFingerOnTarget relies on ShowGuideText having created it. Dismissing
 * destroys any finger, fades the dialog out over 0.2 seconds and then destroys it.
 */
using UnityEngine;
using System;

public class GuideDialog : MonoBehaviour {
	public UILabel textLabel;
	public GuideDialogPosition position;
	private static GameObject finger;
	Action OnFinish;
	private static GuideDialog instance;

	[SerializeField]
	private GameObject _containerObj;
	[SerializeField]
	private BoxCollider _boxColider;
	[SerializeField]
	private UILabel _title;
	[SerializeField]
	private UISprite _character;

	public float time;
	/// <summary>
	/// Mirrors whether the shared instance exists; set by ShowGuideText and cleared by
	/// DismissGuideText.
	/// </summary>
	public static bool IsShowing;
	public bool isFinished;

	[SerializeField]
	private UIPanel _panel;
	[SerializeField]
	private UITweener _tweener;

	/// <summary>
	/// A call while the dialog exists reuses it and replaces its pages, position and callback.
	/// DoingTutorial is set before the camera lookup, even when no dialog can be created.
	/// </summary>
	public static GuideDialog ShowGuideText(string text, GuideDialogPosition position = GuideDialogPosition.Center, Action OnFinished = null){
		TutorialManager.DoingTutorial = true;
		if (instance == null) {
			GameObject parent = GameObject.Find ("Camera");
			if (parent) {
				GameObject obj = Instantiate (Resources.Load ("Prefabs/Other/GuideDialog"), new Vector3 (10000, 0, 0), Quaternion.EulerAngles (Vector3.zero)) as GameObject;
				obj.transform.parent = parent.transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
				instance = obj.GetComponent<GuideDialog> ();
			}
		}
		if (instance != null) {
			// Empty entries are dropped, so "A\n\nB" gives two pages.
			string[] page = text.Split(new string[] { "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			int show = 0;
			instance.position = position;
			if (position == GuideDialogPosition.Center) {
				instance._containerObj.transform.localPosition = Vector3.zero;
			} else if (position == GuideDialogPosition.Top) {
				instance._containerObj.transform.localPosition = new Vector3 (0, 120, 0);
			} else {
				instance._containerObj.transform.localPosition = new Vector3 (0, -290, 0);
			}
			// show is captured by the closure, so each call advances one page; after the last page
			// the call runs OnFinished and leaves isFinished true, so OnTapped stops calling it.
			Action act = new Action (()=>{
				if(show < page.Length){
					instance.time = Time.time;
					instance.textLabel.text = page[show];
					instance.isFinished = false;
					show ++;
				}else if(OnFinished != null){
					OnFinished();
				}
			});
			instance.OnFinish = act;
			// Shows the first page at once.
			act();
			// Portrait and title depend on whether the player has finished the user guide.
			bool hasFinished = MainGameController.RunningGame.playerInfo.IsUserGuideFinished();
            if (hasFinished)
            {
                instance._character.spriteName = "GuideGirl02";
                instance._title.text = Localization.Get("guide_girl_b");
            }
            else
            {
                instance._character.spriteName = "GuideGirl00";
                instance._title.text = Localization.Get("guide_girl_a");
            }
		}
		IsShowing = instance != null;
		return instance;
	}
	public static void ShowFingerOnTarget(GameObject target){
		if (instance._containerObj != null) {
			if (finger == null) {
				// The finger is created once, next to the dialog container, and reused on later
				// calls, which only retarget its anchor.
				finger = Instantiate (Resources.Load ("Prefabs/Other/Finger"), target.transform.position, Quaternion.Euler (Vector3.zero), instance._containerObj.transform.parent) as GameObject;
			}
            UIAnchor anchor = null;
            if (finger.GetComponent<UIAnchor>() == null)
            {
                anchor = finger.AddComponent<UIAnchor>();
            }
            else
            {
                anchor = finger.GetComponent<UIAnchor>();
            }
            anchor.container = target;
			anchor.runOnlyOnce = false;
			float x = 1;
			float y = 1;
			Camera cam = UICamera.currentCamera;
			if (cam) {
				var p = cam.WorldToViewportPoint (finger.transform.position);
				// The viewport offset from the centre is scaled by 640 on x and 1136 on y; e.g.
				// p.x 0.95 gives 288, above 260, so the finger is mirrored on x, and p.y 0.1 gives
				// -454, below -425, so it is mirrored on y.
				var height = Mathf.RoundToInt((p.x - 0.5f) * 640);
				var width = Mathf.RoundToInt((p.y - 0.5f) * 1136);
				if(height.CompareTo(260) > 0){
					x = -1;
				}
				if(width.CompareTo(-425) < 0){
					y = -1;
				}
			}
			finger.transform.localScale = new Vector3(x, y);
		}
	}
	public static void DismissGuideText(){
		if (finger != null) {
			Destroy (finger);
			finger = null;
		}
		if (instance != null) {
			GameObject obj = instance.gameObject;
			// The instance is cleared before the fade, so a ShowGuideText call during the 0.2
			// second fade builds a new dialog.
			instance = null;
			TweenAlpha.Begin(obj, 0.2f, 0);
			Destroy(obj, 0.2f);
			IsShowing = false;
		}
	}
    public void OnTapped()
    {
		if (IsShowing && !isFinished) {
			// Taps within 0.2 seconds of a page appearing are ignored.
			if((Time.time - time).CompareTo(0.2f) >= 0){
				if (OnFinish != null) {
					isFinished = true;
					OnFinish ();
				}
			}
		}
	}

	void Start(){
		_boxColider.center = new Vector3 (0, 0, -100);
	}
	void OnEnable(){
        _tweener.enabled = true;
	}
	void OnDisable(){
        _tweener.enabled = false;
		_panel.alpha = 0;
	}
}
