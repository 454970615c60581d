/*
 * Shows a tutorial pointer finger over a target widget and reports a tap on it through a one-shot
 * callback. show, started by ShowFingerOnTarget or ShowFingerOnCamera, sizes and places the
 * finger, pops it in with scale tweens and applies the blocker mode. Update then keeps the finger
 * on the target each frame and tracks mouse presses. A press counts only if its point lies outside
 * every blocker widget and the release happens under the same show call's finger id. Hide tears
 * the pointer down, and Update also calls it once the target is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FingerController : MonoBehaviour {
	/// <summary>
	/// Parent the finger is returned to on Hide; it is shown and hidden together with the finger.
	/// </summary>
	[SerializeField] protected UIWidget pointerContainer = null;
	public UIWidget PointerContainer { get { return this.pointerContainer; } }
	[SerializeField] protected UIWidget animationFinger = null;
	public UIWidget AnimationFinger { get { return this.animationFinger; } }
	/// <summary>
	/// Receives FingerScale as its localScale, apart from the finger's own pop-in tween scale.
	/// </summary>
	[SerializeField] private GameObject _fingerHolder;
	/// <summary>
	/// Widgets whose rectangles cancel a press; changeMode toggles their BoxColliders.
	/// </summary>
	[SerializeField] protected List<UIWidget> blockersList = null;
	[SerializeField] protected TutorialManager.TutorialMode _defaultTutorialMode;

	/// <summary>
	/// Widget the finger follows; Update hides the pointer once this reads as null, which Unity
	/// also reports for a destroyed object.
	/// </summary>
	public UIWidget targetObj;
	/// <summary>
	/// Hide resets this to one, so a caller that wants another size sets it before each show.
	/// </summary>
	public Vector3 FingerScale = Vector3.one;

	public bool IsActive { get { return this.isActive; } }
	private bool isActive = false;

	private EventDelegate.Callback _onTargetAreaClicked;			//Callback to call when pointer is pressed on target area.
	
	/// <summary>
	/// show clears this for the 0.3 s it moves an already visible finger, which pauses Update's
	/// repositioning and press tracking.
	/// </summary>
	private bool canCheckUpdate = true;
	
	private bool _isPressedOnTargetArea = false;					//When pointer is pressed on target area.
	/// <summary>
	/// -1 means no press is tracked; otherwise it holds the _fingerId current when the press began,
	/// so a show call during a held press keeps that press from firing.
	/// </summary>
	private int _pressingFingerId = -1;
	private int _fingerId;

	/// <summary>
	/// Starts hidden and applies the inspector's default mode to the blocker colliders before any
	/// show call.
	/// </summary>
	void Awake() {
		this.animationFinger.gameObject.SetActive (false);
		this.pointerContainer.gameObject.SetActive (false);
		this.changeMode (this._defaultTutorialMode);
	}
	void Start () {
	}
	
	void Update () {
		if (this.canCheckUpdate && this.animationFinger != null) {
			if (this.animationFinger.gameObject.activeSelf && this.targetObj != null) {
				
				// Offset from the target's pivot to its center: with a bottom-left pivot
				// (pivotOffset 0,0) and a 200x80 widget this is (0.5*200, 0.5*80) = (100, 40);
				// with a center pivot it is (0, 0).
				Vector3 fingerLocalPosition = new Vector2 (0.5f, 0.5f) - targetObj.pivotOffset;
				fingerLocalPosition.x =	fingerLocalPosition.x * this.targetObj.width;
				fingerLocalPosition.y =	fingerLocalPosition.y * this.targetObj.height;
				
				// Parenting to the target lets localPosition be set in its space; setting
				// Transform.parent keeps the world position, so restoring the old parent leaves
				// the finger at that spot.
				Transform originParent = this.animationFinger.transform.parent;
				this.animationFinger.transform.parent = targetObj.transform;
				
				if (this.animationFinger.transform.localPosition != fingerLocalPosition) {
					this.animationFinger.transform.localPosition = fingerLocalPosition;
				}
				this._fingerHolder.transform.localScale = this.FingerScale;
				
				this.animationFinger.transform.parent = originParent;

				// Each held frame overwrites the on-target flag, so the last held frame decides;
				// the flag is read on the first frame the button is up.
				if(Input.GetMouseButton(0)){
					
					// The camera is found by name on each held frame; without it the frame returns
					// early and leaves the press state unchanged.
					GameObject mainCameraHolder = GameObject.Find("Camera");
					
					if(mainCameraHolder == null)
						return;
					
					Vector3 point = mainCameraHolder.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
					// Puts the point in this controller's local space, where
					// isPointWithinTargetArea compares it with each blocker's localPosition.
					Vector3 localPosition = this.gameObject.transform.worldToLocalMatrix.MultiplyPoint3x4(point);
					
					if(isPointWithinTargetArea( localPosition)){
						_isPressedOnTargetArea = true;
						
						if (_pressingFingerId == -1) {
							_pressingFingerId = _fingerId;
						}
					}else{
						_isPressedOnTargetArea = false;
					}
					
				}else{
					// Fires on release after an on-target press from the same show; the reset
					// below runs on every button-up frame.
					if(_isPressedOnTargetArea && _fingerId == _pressingFingerId){
						onTargetAreaClicked();
					}
					_isPressedOnTargetArea = false;
					
					_pressingFingerId = -1;
				}


			} else if (this.targetObj == null && this.animationFinger.gameObject.activeInHierarchy) {
				Hide();
			}
		}
		else {			
			// While paused or without a finger, any press in progress is dropped.
			_isPressedOnTargetArea = false;
			_pressingFingerId = -1;
		}

	}

	/// <summary>
	/// The target area is whatever no blocker covers; the target's own bounds are not tested, so
	/// with an empty blockersList every press counts. Blockers count whether or not their colliders
	/// are enabled.
	/// </summary>
	private bool isPointWithinTargetArea(Vector3 p){
		bool findBlocker = false;
		foreach(UIWidget eachBlocker in blockersList){
			
			if (intersectNodeToPoint(eachBlocker.gameObject, p))  {
				findBlocker = true;
				break;
			}
		}
		return !findBlocker;
	}
	
	
	/// <summary>
	/// Clearing the callback after the call means each show delivers at most one click.
	/// </summary>
	void onTargetAreaClicked(){
		if(_onTargetAreaClicked != null){
			_onTargetAreaClicked ();
			_onTargetAreaClicked = null;
		}
	}
	
	/// <summary>
	/// Builds the node's rectangle from its localPosition, pivot and scaled size, then tests pos
	/// strictly inside, so points on an edge miss. Example: center pivot, 100x50 widget, scale
	/// (-1,1), localPosition (10,20): Abs keeps the size at 100x50, the corner is (10-50, 20-25) =
	/// (-40,-5), so x must lie in (-40,60) and y in (-5,45). pos must be in the node's parent
	/// space.
	/// </summary>
	protected bool intersectNodeToPoint(GameObject node, Vector3 pos) {
		//calculate size with parent-dependent scale
		
		float width, height;
		float leftX = 0f, bottomY = 0f;
		
		UIWidget widget = node.GetComponent<UIWidget>();
		
		UIWidget.Pivot pivot = widget.pivot;
		
		switch (pivot) {
		case UIWidget.Pivot.TopLeft: leftX = 0f; bottomY = 1; break;
		case UIWidget.Pivot.Top: leftX = 0.5f; bottomY = 1; break;
		case UIWidget.Pivot.TopRight: leftX = 1; bottomY = 1; break;
			
		case UIWidget.Pivot.Left: leftX = 0; bottomY = 0.5f; break;
		case UIWidget.Pivot.Center: leftX = 0.5f; bottomY = 0.5f; break;
		case UIWidget.Pivot.Right: leftX = 1; bottomY = 0.5f; break;
			
		case UIWidget.Pivot.BottomLeft: leftX = 0f; bottomY = 0f; break;
		case UIWidget.Pivot.Bottom: leftX = 0.5f; bottomY = 0f; break;
		case UIWidget.Pivot.BottomRight: leftX = 1; bottomY = 0f; break;
		}
		
		width = widget.width * Mathf.Abs (node.transform.localScale.x);
		height = widget.height * Mathf.Abs (node.transform.localScale.y);
		
		Vector3 pivotPos = new Vector3 (node.transform.localPosition.x - width*leftX, node.transform.localPosition.y - height*bottomY, 0f);
		
		if (pos.x > pivotPos.x && pos.y > pivotPos.y && pos.x < pivotPos.x + width && pos.y < pivotPos.y + height) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Forcibly enables every blocker's BoxCollider and Freely disables them; any other mode is
	/// stored but leaves them as they were. Each blocker is expected to carry a BoxCollider.
	/// </summary>
	protected void changeMode(TutorialManager.TutorialMode mode) {
		this._defaultTutorialMode = mode;
		switch (this._defaultTutorialMode) {
		case TutorialManager.TutorialMode.Freely:
			foreach (UIWidget widget in this.blockersList) {
				BoxCollider collider = widget.GetComponent<BoxCollider> ();
				collider.enabled = false;
			}
			break;
		case TutorialManager.TutorialMode.Forcibly:
			foreach (UIWidget widget in this.blockersList) {
				BoxCollider collider = widget.GetComponent<BoxCollider> ();
				collider.enabled = true;
			}
			break;
		}
	}
	
	/// <summary>
	/// Fire-and-forget; a caller that must wait for the pop-in can yield on show instead.
	/// </summary>
	public void ShowFingerOnTarget(UIWidget targetObj, TutorialManager.TutorialMode mode = TutorialManager.TutorialMode.Forcibly, EventDelegate.Callback onTargetAreaClicked = null){
		StartCoroutine(this.show(targetObj, mode, onTargetAreaClicked));
		
	}
	
	/// <summary>
	/// Builds a bare widget at the given position as the target. It has no BoxCollider, so show
	/// sizes the finger from the widget's own width and height.
	/// </summary>
	public void ShowFingerOnCamera(Vector3 position, Vector3 size, TutorialManager.TutorialMode mode = TutorialManager.TutorialMode.Forcibly, EventDelegate.Callback onTargetAreaClicked = null){
		
		// The object has no parent, so this localPosition is its world position; the int casts
		// truncate the size.
		GameObject changingCameraObject = new GameObject("FingerPosition");
		changingCameraObject.transform.localPosition = position;
		UIWidget widget = changingCameraObject.AddComponent<UIWidget>();
		widget.width = (int)size.x;
		widget.height = (int)size.y;
		
		StartCoroutine(this.show(widget, mode, onTargetAreaClicked));
		
	}

	public IEnumerator show(UIWidget targetObj, TutorialManager.TutorialMode mode = TutorialManager.TutorialMode.Forcibly, EventDelegate.Callback onTargetAreaClicked = null) {
		if (targetObj == null) {
			Utility.Log("TargetObj is null?!");
			yield break;
		}

		// A fresh id per call ties a press to this show.
		this._fingerId = Random.Range(0, 10000000);

		this.isActive = true;
		// Replaces any callback still pending from an earlier show.
		this._onTargetAreaClicked = onTargetAreaClicked;
		
		
		
		Vector3 fingerLocalPosition = new Vector2 (0.5f, 0.5f) - targetObj.pivotOffset;
		fingerLocalPosition.x =	fingerLocalPosition.x * targetObj.width;
		fingerLocalPosition.y =	fingerLocalPosition.y * targetObj.height;

		this.targetObj = targetObj;
		this.changeMode (mode);
		BoxCollider targetCollider = this.targetObj.GetComponent<BoxCollider> ();
		// A target's BoxCollider size wins over its widget size, so the finger matches the
		// tappable area.
		this.animationFinger.width = targetCollider != null ? (int) targetCollider.size.x : this.targetObj.width;
		this.animationFinger.height = targetCollider != null ? (int) targetCollider.size.y : this.targetObj.height;

		// Already visible: the finger jumps to the new target at once, and Update stays paused for
		// 0.3 s while the finger remains parented to the target.
		if (this.animationFinger.gameObject.activeSelf) {
			this._fingerHolder.transform.localScale = this.FingerScale;
			
			Transform	originParent = this.animationFinger.transform.parent;
			this.animationFinger.transform.parent = targetObj.transform;
			
			Vector3	fingerOriginPos = this.animationFinger.transform.localPosition;
			fingerOriginPos = fingerLocalPosition;
			
			this.canCheckUpdate = false;
			this.animationFinger.transform.localPosition = fingerLocalPosition;
			
			yield return new WaitForSeconds(0.3f);
			
			this.canCheckUpdate = true;

			this.animationFinger.transform.parent = originParent;
		}
		else {
			this._fingerHolder.transform.localScale = this.FingerScale;
			
			Transform	originParent = this.animationFinger.transform.parent;
			this.animationFinger.transform.parent = targetObj.transform;
			
			this.animationFinger.transform.localPosition = fingerLocalPosition;
			
			this.animationFinger.transform.parent = originParent;
			
			
			// First show: the finger is placed while inactive, then activated and grown from zero
			// to 1.2 times FingerScale. After 0.4 s it settles to scale one.
			this.pointerContainer.gameObject.SetActive(true);
			this.animationFinger.gameObject.SetActive(true);
			
			this.animationFinger.transform.localScale = Vector3.zero;
			
			CommonMethod.scaleTo(
				this.animationFinger.gameObject,
				new Vector3(this.FingerScale.x * 1.2f, this.FingerScale.y * 1.2f, this.FingerScale.z * 1.2f),
				0.3f,
				0.2f, UITweener.Style.Once, UITweener.Method.EaseIn);

			yield return new WaitForSeconds(0.4f);
			
			CommonMethod.scaleTo(this.animationFinger.gameObject, Vector3.one,
			                     0.1f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn);
			
			yield return new WaitForSeconds(0.1f);
		}

		Utility.ResetRenderOrder(this.gameObject, 5000, true);
	}
	
	/// <summary>
	/// Acts only if a show has run since the last Hide. It returns the finger under
	/// pointerContainer, parks it at a fixed world position and clears press tracking; the stored
	/// callback stays until the next show replaces it.
	/// </summary>
	public void Hide() {
		if (this.isActive) {

			this.isActive = false;
			this.FingerScale = Vector3.one;

			this.pointerContainer.gameObject.SetActive (false);
			this.animationFinger.gameObject.SetActive (false);
			
			this.animationFinger.transform.parent = this.pointerContainer.transform;
			
			this.animationFinger.transform.position = new Vector3(1280f, 0f, 0f);
			
			Utility.Trace ("Finger Hide --------------------------------------------------------------------");
			
			this._isPressedOnTargetArea = false;
			this._pressingFingerId = -1;
		}
	}
}
