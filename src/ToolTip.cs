/*
 * Shows one shared tooltip beside a holder widget, creating it from a prefab under the current UI
 * camera on first use. showToolTip fills the labels, parks the tip off screen and restarts
 * resetTip. resetTip waits a frame, sizes the tip, places it above the holder (or below it if the
 * top would run too high) and then runs openAnimation. Update starts closeAnimation once Time.time
 * reaches autoHide, which stays infinite until AutoHidden is called; hiddenToolTip closes the tip
 * at once. closeAnimation fades the tip out, clears the shared reference if it still points here,
 * and destroys the object, so the next show builds a new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToolTip : MonoBehaviour
{
    [SerializeField]
    private UISprite background;
    public UILabel lb_title;
    public UILabel lb_qty;
    public UILabel lb_message;
    public UIWidget toolTipWidget;

    protected Vector3 holderPos = Vector3.zero;
    protected int holderWidth = 100;
    protected int holderHeight = 100;

	protected const int defaultHeight = 150;
	protected const int defaultScreenOffect = 20;
	protected const int defaultTipOffect = 5;

    protected UIWidget holder;
    private UIRoot mRoot;

    protected UICamera.MouseOrTouch currentTouch;


    public int defaultWidth = 410;
    protected float popupDelay = 1f;

    public static ToolTip sharedToolTip;
    public bool isFading;
    public bool isShown;

    public float showStamp;
    public float autoHide;
	void Awake(){
	}
	
    void Start()
    {
        if (mRoot == null)
        {
            // holder is read here, so showToolTip must set it before Start runs.
            mRoot = NGUITools.FindInParents<UIRoot>(holder.transform.parent);
        }

        StartCoroutine(resetTip());
    }

    void Update()
    {

        if (isShown && !isFading)
        {
            if(Time.time.CompareTo(autoHide) >= 0) {
                isFading = true;
                StartCoroutine(closeAnimation()); 
            }
        }
    }

    protected IEnumerator resetTip(float delaytime = 0.4f)
    {
        yield return new WaitForEndOfFrame();

        // A quantity line needs extra room. For example, title 30, message 60 and a quantity give
        // 30+60+98 = 188, and the message sits at 94-98 = -4.
        int marginHeight = !string.IsNullOrEmpty(lb_qty.text) ? 98 : 60;

        toolTipWidget.height = lb_title.height + lb_message.height + marginHeight;
        lb_message.transform.localPosition = new Vector3(0, toolTipWidget.height / 2 - marginHeight, 0);

        holderWidth = holder.width;
        holderHeight = holder.height;

        Transform holderTransform = holder.transform;

        Vector3 tPosiotn = Vector3.zero;


        // The summed pixel height is divided by 568 before being added to the world position. For
        // example, a tip of 188 on a holder of 100 lands 144/568 ≈ 0.25 above the holder's centre.
        transform.position = holderTransform.position + new Vector3(0f, (toolTipWidget.height + holder.height) / 2f / 568f, 0f);

        Vector3 rePosition = transform.localPosition;
        // Keeps both side edges within ±300 local units; a 410-wide tip can be centred no further
        // right than x = 95.
        if (rePosition.x + toolTipWidget.width / 2f > 300f)
        {
            transform.localPosition = new Vector3(300f - toolTipWidget.width / 2f, transform.localPosition.y, transform.localPosition.z);
        }
        else if (transform.localPosition.x - toolTipWidget.width / 2f < -300f)
        {
            transform.localPosition = new Vector3(-300f + toolTipWidget.width / 2f, transform.localPosition.y, transform.localPosition.z);
        }

        rePosition = transform.localPosition;
        // If the top edge would pass 540, the tip flips below the holder by the same offset.
        if (rePosition.y + toolTipWidget.height / 2f > 540f)
        {
            transform.position = new Vector3(transform.position.x, holderTransform.position.y - (toolTipWidget.height + holder.height) / 2f / 568f, transform.position.z);
        }
        
        yield return StartCoroutine(openAnimation(delaytime));
    }

    public static ToolTip showToolTip(UIWidget holder, UICamera.MouseOrTouch currentTouch, string title = "", int qty = -1, string msg = "", int width = 410, NGUIText.Alignment alignment = NGUIText.Alignment.Left, float delaytime = 0.4f)
    {
        if (sharedToolTip == null)
        {
			GameObject old = Resources.Load("Prefabs/Common/ToolTipPanel") as GameObject;
			old = NGUITools.AddChild(UICamera.currentCamera.gameObject,old);
			sharedToolTip = old.GetComponent<ToolTip>();
        }

        sharedToolTip.currentTouch = currentTouch;

        // Keeps the tip out of view until resetTip has measured and placed it.
        sharedToolTip.transform.localPosition = new Vector3(-3000f, -3000f, 0f);

        sharedToolTip.toolTipWidget.width = sharedToolTip.defaultWidth;

        sharedToolTip.lb_message.text = msg;
        sharedToolTip.lb_title.text = title;
        sharedToolTip.lb_message.alignment = alignment;

        if (qty != -1)
        {
            sharedToolTip.lb_qty.text = string.Format(Localization.Get("reward_qty_format"), qty);
        }
        else
        {
            sharedToolTip.lb_qty.text = string.Empty;
        }


        sharedToolTip.holder = holder;
        sharedToolTip.showStamp = Time.time;
        // With an infinite stamp, Update never closes the tip until AutoHidden sets a real time.
        sharedToolTip.autoHide = Mathf.Infinity;

        // Stops a pending close so it cannot clear or destroy the tip being shown again.
        sharedToolTip.StopAllCoroutines();
        sharedToolTip.StartCoroutine(sharedToolTip.resetTip(delaytime));
        return sharedToolTip;
    }

    /// <summary>
    /// Stopping coroutines first prevents a pending delayed fade-in from running after the close.
    /// </summary>
    public static void hiddenToolTip()
    {
        if (sharedToolTip != null)
        {
            sharedToolTip.StopAllCoroutines();
            sharedToolTip.StartCoroutine(sharedToolTip.closeAnimation());
        }
    }

    protected IEnumerator openAnimation(float delaytime = 0.4f)
    {
        // isFading stays true through the delay so that Update cannot start a close while the tip
        // is still opening.
        isFading = true;
        yield return new WaitForSeconds(delaytime);
        CommonMethod.faldInOut(toolTipWidget.gameObject, 1f, 0.15f, 0f);
        isShown = true;
        isFading = false;
    }

    protected IEnumerator closeAnimation()
    {
        isFading = true;
        CommonMethod.faldInOut(toolTipWidget.gameObject, 0f, 0.15f, 0f);
        yield return new WaitForSeconds(0.2f);
        isShown = false;
        isFading = false;

        // The instance check keeps an older tip that is closing from clearing the reference to a
        // newer one.
        if (sharedToolTip != null && sharedToolTip.GetInstanceID() == GetInstanceID())
            sharedToolTip = null;

        Destroy(gameObject, 0.2f);
    }

    /// <summary>
    /// Schedules the close for the given number of seconds from now; Update acts on it.
    /// </summary>
    public void AutoHidden(float after = 1f)
    {
        autoHide = Time.time + after;
    }
}
