/*
 * Makes an NGUI widget draggable within a team list and reports drag start, move and release to
 * callbacks. OnPress records the touch and the moment the hold ends; under PressAndHold, Update
 * starts a drag once that moment passes with the touch still over the item, while OnDrag drops the
 * pending press if the finger wanders more than 20 units first. StartDragging either drags the
 * item itself or, with cloneOnDrag, spawns a copy, hands the touch to it and lets the copy report
 * through the original's callbacks. OnDragEnd leads through StopDragging to OnDragDropRelease,
 * which restores the item or destroys the copy. The fields mPressed, mDragging, mTouch and clone
 * carry this state between calls.
 */
using System;
using UnityEngine;
using System.Collections;

public class TeamDragDropItem : MonoBehaviour
{
	/// <summary>
	/// 按拖曳支援列表.
	/// </summary>
	/// <returns>false: 不可拖曳.</returns>
	public delegate bool OnTeamItemDragStartDelegate(TeamDragDropItem item);

	/// <summary>
	/// 拖曳支援列表.
	/// </summary>
	public delegate void OnTeamItemDragMoveDelegate(TeamDragDropItem item, Vector3 dragedItemPos);

	/// <summary>
	/// 放開支援列表.
	/// </summary>
	public delegate void OnTeamItemDragEndDelegate(TeamDragDropItem item, Vector3 releaseItemPos);

	/// <summary>
	/// The start callback decides whether a drag may begin; if it is unset, no drag starts in
	/// either mode.
	/// </summary>
	public OnTeamItemDragStartDelegate OnTeamItemDragStart;
	public OnTeamItemDragMoveDelegate OnTeamItemDragMove;
	public OnTeamItemDragEndDelegate OnTeamItemDragEnd;
	/// <summary>
	/// Seconds the press must be held before Update may start a PressAndHold drag.
	/// </summary>
	public float pressAndHoldDelay = 1f;

	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	public Restriction restriction = Restriction.None;
	public bool interactable = true;
	/// <summary>
	/// When true the item stays in place and a copy is dragged instead; clone holds that copy. A
	/// destroyed copy compares equal to null in Unity, which lets the next drag begin.
	/// </summary>
	public bool cloneOnDrag = false;
	public GameObject clone;

	[NonSerialized] protected Transform mTrans;
	[NonSerialized] protected Transform mParent;
	[NonSerialized] protected Collider mCollider;
	[NonSerialized] protected Collider2D mCollider2D;
	[NonSerialized] protected BoxCollider mBoxCollider;
	[NonSerialized] protected UIButton mButton;
	[NonSerialized] protected UIRoot mRoot;
	[NonSerialized] protected UIGrid mGrid;
	[NonSerialized] protected UITable mTable;
	[NonSerialized] protected float mDragStartTime = 0f;
	[NonSerialized] protected UIDragScrollView mDragScrollView;
	[NonSerialized] protected bool mPressed = false;
	[NonSerialized] protected bool mDragging = false;
	[NonSerialized] protected UICamera.MouseOrTouch mTouch;
	/// <summary>
	/// Set on a copy to the item it was made from; the copy sends its move and release reports
	/// through this item's callbacks.
	/// </summary>
	public TeamDragDropItem originItem;

	/// <summary>
	/// Movement summed while pressed but not yet dragging, used to cancel a hold that drifts.
	/// </summary>
	private Vector2 totalDelta = Vector2.zero;

	protected virtual void Start()
	{
		mTrans = transform;
		mCollider = gameObject.GetComponent<Collider>();
		mCollider2D = gameObject.GetComponent<Collider2D>();
		mBoxCollider = gameObject.GetComponent<BoxCollider>();
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	/// <summary>
	/// 按下並拖曳.
	/// </summary>
	/// <param name="isPressed">If set to <c>true</c> is pressed.</param>
	protected virtual void OnPress(bool isPressed){
		if (!interactable) return;

		if (isPressed) {
			mTouch = UICamera.currentTouch;
			// The drag may start only after this moment; with the default delay of 1 the press
			// must last one second.
			mDragStartTime = RealTime.time + pressAndHoldDelay;
			mPressed = true;
			totalDelta = Vector2.zero;
		} else {
			mPressed = false;
			mTouch = null;
		}

	}
	
	protected virtual void Update()
	{
		// Only PressAndHold starts a drag here, and it needs mTouch from OnPress and a
		// BoxCollider. The touch and the item's screen position are both scaled by
		// pixelSizeAdjustment, and a box-sized rectangle is centred on the item. Example: item at
		// (200, 300), adjustment 1, box 100 by 100 gives x 150 to 250 and y 250 to 350; a touch at
		// (230, 320) starts the drag, one at (260, 320) drops the press.
		if (restriction == Restriction.PressAndHold)
		{
			if (mPressed && !mDragging && mDragStartTime < RealTime.time)
			{
				if (mRoot == null) mRoot = NGUITools.FindInParents<UIRoot>(transform.parent);

				Vector3 v0 = (Vector3)mTouch.pos * mRoot.pixelSizeAdjustment;
				Vector3 v1 = UICamera.currentCamera.WorldToViewportPoint( transform.position );
				Vector3 v2 = UICamera.currentCamera.ViewportToScreenPoint( v1);
				Vector3 v3 = new Vector3 ( v2.x * mRoot.pixelSizeAdjustment, 
				                          v2.y * mRoot.pixelSizeAdjustment, 
				                          0f);
				Rect rect = new Rect(v3.x - (mBoxCollider.size.x / 2.0f), 
				                     v3.y - (mBoxCollider.size.y / 2.0f), 
				                     mBoxCollider.size.x, 
				                     mBoxCollider.size.y);
				
				if ( rect.Contains (v0) == true )
				{
					StartDragging();
				}
				else
				{
					mPressed = false;
				}
			}
		}
	}

	protected virtual void StartDragging()
	{
		if (!interactable) return;

		if (mDragging == false)
		{
			if (cloneOnDrag == true)
			{
				// Returns while a copy from an earlier drag still exists, so only one copy is live
				// at a time.
				if (clone != null) return;

				mPressed = false;
				// The clone is created before OnTeamItemDragStart is asked. If that callback
				// refuses or is not set, the clone is destroyed again.
				clone = NGUITools.AddChild(this.transform.parent.gameObject, gameObject);
				clone.GetComponent<BoxCollider>().enabled = false;
	
				if (OnTeamItemDragStart != null )
				{
					if (OnTeamItemDragStart(this))
					{
						clone.transform.localPosition = transform.localPosition;
						clone.transform.localRotation = transform.localRotation;
						clone.transform.localScale = transform.localScale;

						UIButtonColor btn = clone.GetComponent<UIButtonColor>();
						if (btn != null){
							btn.defaultColor = GetComponent<UIButtonColor>().defaultColor;
						}

						// Redirects the touch to the copy so NGUI sends the rest of this drag and
						// its release to the copy instead of this item.
						if ((mTouch != null) &&
							(mTouch.pressed == gameObject))
						{
							mTouch.current = clone;
							mTouch.pressed = clone;
							mTouch.dragged = clone;
							mTouch.last = clone;
						}
						
						// The copy inherits cloneOnDrag, so it reports through originItem. Start
						// is called by hand because Unity would not run it before OnDragDropStart
						// needs the cached transform and colliders.
						TeamDragDropItem itemClone = clone.GetComponent<TeamDragDropItem>();
						itemClone.originItem = this;
						//copy original touch
						itemClone.mTouch = mTouch;
						//reset
						itemClone.mPressed = true;
						totalDelta = Vector2.zero;
						itemClone.mDragging = true;

						itemClone.Start();
						itemClone.OnDragDropStart();

						MainSceneController.Instance.blockBackButton = true;
						if (UICamera.currentTouch == null){
							UICamera.currentTouch = mTouch;
						}
						// This item gives up the touch and its pressed state, leaving the copy as
						// the only object dragging.
						mTouch = null;
						OnPress(false);
					}
					else
					{
						Destroy(clone);
						clone = null;
					}
				}
				else
				{
					Destroy(clone);
					clone = null;
				}

			}else
			{
				// Without cloning the item itself moves; a refused or missing callback leaves it
				// untouched.
				if (OnTeamItemDragStart != null )
				{
					if (OnTeamItemDragStart(this))
					{
						mDragging = true;
						OnDragDropStart();
					}
				}
			}
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		// Example: deltas (12, 0) then (0, 17) sum to a length of about 20.8, above 20, so the
		// press is dropped and Update will not start the hold.
		if (this.mPressed && !this.mDragging) {
			totalDelta += delta;
			if (Mathf.Abs (Mathf.Sqrt (totalDelta.x * totalDelta.x + totalDelta.y * totalDelta.y)) > 20) {
				mPressed = false;
				totalDelta = Vector2.zero;
			}
		} else {
			totalDelta = Vector2.zero;
		}
		
		if (!interactable) return;
		
		// Moves only for the touch that started the drag; the delta is scaled by the UIRoot found
		// in OnDragDropStart.
		if ((mDragging == true)&&
		    (this.enabled == true)&&(this.mTouch == UICamera.currentTouch))
		{		
			OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
		}
	}

	protected virtual void OnDragEnd()
	{
		if (!interactable) return;

		if ((mDragging == true) && (this.enabled == true) && 
		    (this.mTouch == UICamera.currentTouch))
		{
			// The surface passed on is the copy when one exists, otherwise this object.
			StopDragging(clone == null ? this.gameObject : clone);
		}
	}

	public void StopDragging(GameObject go)
	{
		if (mDragging == true) mDragging = false;

		// Clears the back-button block set when a copy started dragging.
		MainSceneController.Instance.blockBackButton = false;

		if (go != null) 
		{
			OnDragDropRelease(go);
		}
	}
	
	protected virtual void OnDragDropStart()
	{		
		// Passes an order offset of 20 to Utility.AddRenderOrder and starts the pop-up scale
		// animation.
		Utility.AddRenderOrder(this.gameObject, 20, true);
		StartCoroutine(playDragUpAnimation(this.gameObject));

		// The scroll view is turned off so the drag moves the item rather than the list.
		if (mDragScrollView != null) mDragScrollView.enabled = false;

		// Only the first one found of button, collider, 2D collider and box collider is disabled;
		// OnDragDropRelease re-enables the same one by the same order.
		if (mButton != null)
		{
			mButton.isEnabled = false;
		}
		else if (mCollider != null)
		{
			mCollider.enabled = false;
		}
		else if (mCollider2D != null)
		{
			mCollider2D.enabled = false;
		}
		else if (mBoxCollider != null)
		{
			mBoxCollider.enabled = false;
		}

		// Parent, root, grid and table are captured before reparenting, so release can return the
		// item and the old layout can close the gap.
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

		// Make sure the dragged object has a zero depth
		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;

		// Remove existing drag effects
		TweenPosition pc = GetComponent<TweenPosition>();
		if (pc != null) pc.enabled = false;

		SpringPosition pc1 = GetComponent<SpringPosition>();
		if (pc1 != null) pc1.enabled = false;

		// Marks the old parent as changed and asks its grid or table to lay out again without this
		// item.
		NGUITools.MarkParentAsChanged(gameObject);
		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += (Vector3)delta;
		// A copy has cloneOnDrag set, so it reports its position through originItem, passing the
		// original item rather than itself.
		if (cloneOnDrag == false)
		{
			if (OnTeamItemDragMove != null) OnTeamItemDragMove(this, transform.localPosition);
		}else
		{
			if (originItem.OnTeamItemDragMove != null) originItem.OnTeamItemDragMove(originItem, transform.localPosition);
		}
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		if (cloneOnDrag == false)
		{
			// Reports the position before any reparenting.
			if (OnTeamItemDragEnd != null) OnTeamItemDragEnd(this, transform.localPosition);

			if (mButton != null)
			{
				mButton.isEnabled = true;
			}
			else if (mCollider != null)
			{
				mCollider.enabled = true;
			}
			else if (mCollider2D != null)
			{
				mCollider2D.enabled = true;
			}
			else if (mBoxCollider != null)
			{
				mBoxCollider.enabled = true;
			}
			
			// The container is searched upward from the released surface; without one the item
			// goes back to the parent saved at drag start.
			UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;

			if (container!= null){
				mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
				Vector3 pos = mTrans.localPosition;
				pos.z = 0f;
				mTrans.localPosition = pos;
			}else{
				mTrans.parent = mParent;
			}
			
			// Recaches the grid and table of the new parent so this layout pass and the next drag
			// use the current layout.
			mParent = mTrans.parent;
			mGrid = NGUITools.FindInParents<UIGrid>(mParent);
			mTable = NGUITools.FindInParents<UITable>(mParent);
			
			if (mDragScrollView != null) StartCoroutine(EnableDragScrollView());
			
			NGUITools.MarkParentAsChanged(gameObject);
			if (mTable != null) mTable.repositionNow = true;
			if (mGrid != null) mGrid.repositionNow = true;

			// Hook for subclasses; empty here.
			OnDragDropEnd();
		}else
		{
			if (originItem != null) 
			{
				// Undoes the pop-up scale before reporting to the original item.
				transform.localScale = Vector3.one;
				if (originItem.OnTeamItemDragEnd != null) 
					originItem.OnTeamItemDragEnd(originItem, 
					                             transform.localPosition);

				//【處理:拖曳頭圖更新時,scroll view的讀取星等素材的bug】
				TeamPetIconController drag_petIconCtrl = gameObject.GetComponent<TeamPetIconController>();
				if(drag_petIconCtrl != null && 
				   drag_petIconCtrl.subSpacebossKey != null && 
				   drag_petIconCtrl.subSpacebossKey.gameObject.activeInHierarchy){ 
					drag_petIconCtrl.subSpacebossKey.GetComponentInChildren<ImageFromFile>().LoadTex();
				}
				TeamPetIconController origin_petIconCtrl = originItem.gameObject.GetComponent<TeamPetIconController>();
				if(origin_petIconCtrl != null && 
				   origin_petIconCtrl.subSpacebossKey != null && 
				   origin_petIconCtrl.subSpacebossKey.gameObject.activeInHierarchy){ 
					origin_petIconCtrl.subSpacebossKey.GetComponentInChildren<ImageFromFile>().LoadTex();
				}

				Destroy (this.gameObject);//clone需Destroy掉
			}
		}
	}
	
	protected virtual void OnDragDropEnd()
	{}
	
	protected IEnumerator EnableDragScrollView()
	{
		// Needs a frame delay so that the drop event is processed first
		yield return new WaitForEndOfFrame();

		// Re-enable the drag scroll view
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}

	/// <summary>
	/// Scales to 1.2 over 0.1 s, settles to 1.1 over 0.05 s, then to 1.15 over 0.02 s, about 0.17 s
	/// in all; the z scale is set to 0 at each step.
	/// </summary>
	protected IEnumerator playDragUpAnimation(GameObject go){
		float normal = 1.2f;
		SoundManger.PlaySound( SoundManger.SoundEffectType.popup_show_normal);
		CommonMethod.scaleTo(go, new Vector3(normal,normal, 0f), 0.1f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null );
		yield return new WaitForSeconds(0.1f);
		float normal2 = 1.1f;
		CommonMethod.scaleTo(go, new Vector3(normal2,normal2, 0f), 0.05f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null );
		yield return new WaitForSeconds(0.05f);
		float normal3 = 1.15f;
		CommonMethod.scaleTo(go, new Vector3(normal3,normal3, 0f), 0.02f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null );
	}
}
