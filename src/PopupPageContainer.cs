/*
 * Base behaviour for popups: it animates the open and close over a dimmed background, and on close
 * it removes the popup from the page manager. Awake prepares a hidden start state. Start, or
 * OpenPopup for a popup that is reused, runs openPopup. OnClose runs closePopup, which notifies
 * listeners and then deactivates or destroys the object. coOpen and coClose block a second start
 * of either sequence while one is running.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class PopupPageContainer : MonoBehaviour {
	public delegate void OnCloseDelegate();
    public OnCloseDelegate onCloseDelegate = null;
	public bool destroyAfterClose = true;

	public UILabel TitleLabel;
	public UIWidget ContentContainer;

	[SerializeField] protected UIWidget pageBoard;
	[SerializeField] protected UIWidget blackBG;

	private Coroutine coOpen;
	private Coroutine coClose;
 	
	public List<UISprite> popupBtnList = new List<UISprite>();
	/// <summary>
	/// Content starts fully transparent and is faded in by openPopup.
	/// </summary>
	protected virtual void Awake () {
		ContentContainer.alpha = 0;
		if(blackBG!=null)
		{
            // Replaces the serialized background with a prefab instance. The instance gets the
            // same parent, depth and centred position, and the original background is deactivated.
            UnityEngine.GameObject temp = Instantiate(Resources.Load("Prefabs/Common/Control - Background")) as GameObject;
            temp.transform.parent = blackBG.transform.parent;
            temp.transform.localPosition = Vector3.zero;
            temp.GetComponent<UIWidget>().depth = blackBG.depth;
            blackBG.gameObject.SetActive(false);
            blackBG = temp.GetComponent<UIWidget>();
            
            blackBG.alpha = 0;
		}
		if(pageBoard!=null)
		{
			pageBoard.transform.localScale = new Vector3(0.05f,0.05f,1);
		}
	
	}

	// Use this for initialization
	protected virtual void Start () {
		coOpen = StartCoroutine(openPopup());
	}
	
	// Update is called once per frame
	protected virtual void Update () {
		
	}
	
	/// <summary>
	/// Reactivates a popup that was hidden, and plays the open animation only if no open is already
	/// running.
	/// </summary>
	public void OpenPopup()
	{
		gameObject.SetActive(true);
		
		if(coOpen==null)
			coOpen = StartCoroutine(openPopup());
	}
	
	/// <summary>
	/// Base depth is the larger of the panel's sortingOrder and the parent widget's depth. Each
	/// child widget is shifted by it: with a base of 200, a depth of 5 becomes 205. Background
	/// widgets are pinned to the base, and panels get the base plus their index.
	/// </summary>
	public void Reorder(int order = 200)
    {
		Utility.ResetRenderOrder(gameObject, order);
		int parentOrder = gameObject.GetComponent<UIPanel>().sortingOrder;
		if (gameObject.transform.parent != null) {
			UIWidget uiWidget = gameObject.transform.parent.GetComponent<UIWidget>();
			if(uiWidget!=null)
			{
				parentOrder = Math.Max(parentOrder,uiWidget.depth);
			}
		}
		gameObject.GetComponent<UIPanel>().depth = parentOrder;
		UIWidget[] uiWidgets = gameObject.GetComponentsInChildren<UIWidget>(true);
		foreach(UIWidget uiWidget in uiWidgets)
		{
			uiWidget.depth = parentOrder +uiWidget.depth;
			if(uiWidget.gameObject.name == "Control - Background")
			{
				uiWidget.depth = parentOrder;
			}
		}
        UIPanel[] uiPanels = gameObject.GetComponentsInChildren<UIPanel>(true);
        for (int i = 0, imax = uiPanels.Length; i < imax; ++i)
        {
            UIPanel panel = uiPanels[i];
            panel.depth = parentOrder + i;
        }
		
	}
	
	/// <summary>
	/// Starts the close sequence only once. Later calls while it is running do nothing.
	/// </summary>
	public virtual void OnClose()
	{
		if(coClose==null)
			coClose = StartCoroutine(closePopup(destroyAfterClose));
	}
	
	protected virtual IEnumerator openPopup()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);
		
		if(blackBG!=null)
		{
			blackBG.alpha = 0;
			// Fades the background to alpha 200/255 over 0.15 seconds.
			CommonMethod.faldInOut(blackBG.gameObject, 200/255f, 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn);
		}
		if(pageBoard!=null)
		{
			// The board starts flattened and scales to full size over 0.18 seconds. The wait below
			// matches that duration, so the content fades in only after the board has opened.
			pageBoard.transform.localScale = new Vector3(1,0.002f,0);
			CommonMethod.scaleTo(pageBoard.gameObject, Vector3.one, 0.18f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn,OnTweenFinish);
		}
	
		yield return new WaitForSeconds(0.18f);
		
		ContentContainer.alpha = 0;
		CommonMethod.faldInOut(ContentContainer.gameObject, 1, 0.1f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn);
		
		// Cleared so that OpenPopup can play the animation again later.
		coOpen = null;
	}

	protected virtual IEnumerator closePopup(bool destroy=true)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
		
		CommonMethod.faldInOut(ContentContainer.gameObject, 0, 0.05f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn);
		
		if(pageBoard!=null)
		{
			CommonMethod.scaleTo(pageBoard.gameObject, new Vector3(0,0,1), 0.08f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn);
		}
		
		// Waits for the board to shrink, then for the background fade, before any teardown.
		yield return new WaitForSeconds(0.08f);
		
		if(blackBG!=null)
		{
			CommonMethod.faldInOut(blackBG.gameObject, 0, 0.1f, 0f, UITweener.Style.Once, UITweener.Method.EaseIn);
		}
		
		yield return new WaitForSeconds(0.1f);

		// A PetDetailPage_v2 above this popup is told to go back before the popup is removed.
		PetDetailPage_v2 petDetailPage = this.GetComponentInParent<PetDetailPage_v2>();
		if(petDetailPage != null)
		{
			petDetailPage.BackFromPagesBackButton();
		}
		
		MainGameController.RunningGame.pageManager.removePopupPage(this);
		
		if(onCloseDelegate!=null)
			onCloseDelegate();
				
		gameObject.SetActive(false);
		
		// Cleared before the optional Destroy so that a deactivated, kept popup can be closed
		// again after a later OpenPopup.
		coClose = null;
			
		if(destroy)
			Destroy(gameObject);
		
	}
	
	protected virtual void OnTweenFinish() {}
}
