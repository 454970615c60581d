/*
 * Slides detail panels in and out over time, or snaps them straight to their shown or hidden
 * places. DetailUI owns one running coroutine: SlideIn and SlideOut stop it and start Move, which
 * drives Lerp with a curve-shaped fraction from 0 to 1. Each subclass's Move override stores its
 * start and end values in fields before calling base Move, and its Lerp reads those fields. ShowUI
 * and HideUI stop any slide first, so a running slide cannot overwrite the snapped position on a
 * later frame.
 */
using UnityEngine;
using System.Collections;


public class DetailBottomUI : DetailUI
{

	public UIWidget ui;
    public float showPosyY;
    public float hidePosyY = -500;
    float a;
    float b;


	public override void ShowUI()
	{
		base.ShowUI ();
		this.ui.transform.localPosition = new Vector3(0, showPosyY, 0);
	}

	public override void HideUI()
	{
		base.HideUI ();
		this.ui.transform.localPosition = new Vector3(0, hidePosyY, 0);
	}
	
	protected override IEnumerator Move(bool forward, float dur = 0.3f, float delay = 0.0f)
	{
		// Forward slides from the hidden Y to the shown Y. With showPosyY 0 and the default hidden
		// -500, a is -500 and b is 0, so t 0.5 places the widget at -250.
		this.a = (forward ? hidePosyY : showPosyY);
		this.b = (forward ? showPosyY : hidePosyY);
		return base.Move(forward, dur, delay);
	}
	
	protected override void Lerp(bool forward, float t)
	{
		base.Lerp(forward,t);
		// Unclamped, so curve values above 1 or below 0 overshoot past b or a.
		float f = Mathf.LerpUnclamped(this.a, this.b, t);
		this.ui.transform.localPosition = new Vector3(0, f, 0);
	}
}

public abstract class DetailMiddleUI : DetailUI
{

	public UIWidget left;
	public UIWidget right;

	private float a;
	private float b;

	public override void ShowUI()
	{
		base.ShowUI ();
        this.left.transform.localPosition = Vector3.zero;
        this.right.transform.localPosition = Vector3.zero;
	}
	
	public override void HideUI()
	{
		base.HideUI ();
        this.left.transform.localPosition = new Vector3(-320f, 0, 0);
        this.right.transform.localPosition = new Vector3(320f, 0, 0);
	}
	
	protected override IEnumerator Move(bool forward, float dur = 0.3f, float delay = 0.0f)
	{
        // Forward moves the offset from 320 to 0. At t 0.5, f is 160, so left sits at -160 and
        // right at 160, each moving toward the centre.
        this.a = forward ? 320f : 0;
        this.b = forward ? 0 : 320f;
		return base.Move(forward, dur, delay);
	}
	
	protected override void Lerp(bool forward, float t)
	{
		base.Lerp(forward,t);
		float f = Mathf.LerpUnclamped(this.a, this.b, t);
		this.left.transform.localPosition = new Vector3(-f, 0, 0);
        this.right.transform.localPosition = new Vector3(f, 0, 0);
	}
}

public abstract class DetailUI : MonoBehaviour
{

	public AnimationCurve curve;
	private Coroutine coUiMove;
	
	public void StopMove()
	{
		if (this.coUiMove != null)
		{
			base.StopCoroutine(this.coUiMove);
		}
		this.coUiMove = null;
	}
	
	public virtual void ShowUI()
	{
		StopMove();
	}
	
	public virtual void HideUI()
	{
		StopMove();
	}

    public void SlideIn()
    {
        StopMove();
        this.coUiMove = StartCoroutine(Move(true));
    }

    public void SlideOut()
    {
        StopMove();
        this.coUiMove = StartCoroutine(Move(false));
    }
	
	protected virtual IEnumerator Move(bool forward, float dur = 0.3f, float delay = 0.0f)
	{
        // Lerp at 0 places the view at its start before any delay, so it never shows its old
        // position while waiting.
        Lerp(forward, 0f);
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        // Timing uses Time.time, so it follows the time scale. With dur 0, finishTime equals
        // startTime, the loop is skipped and the view jumps to its end.
        float startTime = Time.time;
        float finishTime = startTime + dur;

        var wait = new WaitForEndOfFrame();
        while (Time.time < finishTime)
        {
            // InverseLerp clamps the elapsed fraction to 0..1 before the curve reshapes it.
            var t = Mathf.InverseLerp(startTime, finishTime, Time.time);
            t = curve.Evaluate(t);
            Lerp(forward, t);
            yield return wait;
        }
        // The last call lands exactly on the end value, whatever the final frame's fraction was.
        Lerp(forward, 1f);
    }
	
	protected virtual void Lerp(bool forward, float t)
	{
	
	}
}
