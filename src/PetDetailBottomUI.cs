/*
 * Runs a three-page pager (Info, PVP, PVE) for the pet detail bottom panel, with indicator dots
 * and left/right arrows. The arrow handlers step the page index and start SlideTo, which sets
 * showing, updates the dots and animates group toward page index × 640 through the inherited
 * curve. Update watches the scroll view's x position and relights the dots whenever it changes.
 * SetPage lights the dots directly and stores the current x position, so that Update leaves them
 * alone until the view moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetDetailBottomUI : DetailBottomUI
{
	/// <summary>
	/// Enum order is the page order, and each value times 640 gives the page's x offset.
	/// </summary>
	public enum DetailBox
	{
		Info,
		PVP,
		PVE
	}

	public PetDetailPage_v2 detail;
	public UIPanel panel;
	public DetailBox showing;
	public UIScrollView viewer;
	public UIWidget group;
	public UISprite dotInfo;
	public UISprite dotPVE;
	public UISprite dotPVP;
	public UISprite dotGlyph;
	public UIButton arrowLeft;
	public UIButton arrowRight;
	public UIWrapContent wrap;
	/// <summary>
	/// Last scroll-view x seen by Update; the dots are recomputed only when the current x differs
	/// from it.
	/// </summary>
	private float lastX;
	private float viewX;
	private readonly System.Type typeBox = typeof(DetailBox);

	public void SetPage(DetailBox page)
	{
		float pageX = (float)(int)page * 640f;
		showing = page;
		dotInfo.spriteName = (dotPVP.spriteName = (dotPVE.spriteName = "Dot_Off"));
		// GetDot never returns dotGlyph, so turning the others off does not reach it and it is
		// hidden here instead.
		dotGlyph.gameObject.SetActive(false);
		GetDot(showing).spriteName = "Dot_On";
		// Syncing lastX here keeps the next Update from overriding the dot just lit.
		lastX = viewer.transform.localPosition.x;
	}

	protected override IEnumerator Move(bool forward, float dur = 0.3f, float delay = 0f)
	{
		// The bar resets wait until the base transition has finished.
		yield return StartCoroutine(base.Move(forward, dur, delay));
		detail.pve.bar.value = 1f;
		detail.pvp.bar.value = 1f;
		// A zero-second wait still lets at least one frame pass, so the bars show full for a frame
		// before dropping to empty.
		yield return new WaitForSeconds(0f);
		detail.pve.bar.value = 0f;
		detail.pvp.bar.value = 0f;
	}

	public void OnClick_Left()
	{
		// Left steps to the next higher page, for example from PVP (1) to PVE (2); an index
		// outside the enum does nothing.
		int index = (int)(showing + 1);
		if (System.Enum.IsDefined(typeBox, (object)index))
		{
			StartCoroutine(SlideTo((DetailBox)index));
			// Each arrow is disabled when no page lies beyond the new index in its direction; at
			// index 2 the left arrow is disabled and the right arrow is normal.
			arrowLeft.SetState((!System.Enum.IsDefined(typeBox, (object)(index + 1))) ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal, true);
			arrowRight.SetState((!System.Enum.IsDefined(typeBox, (object)(index - 1))) ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal, true);
		}
	}

	public void OnClick_Right()
	{
		// Right steps to the next lower page.
		int index = (int)(showing - 1);
		if (System.Enum.IsDefined(typeBox, (object)index))
		{
			StartCoroutine(SlideTo((DetailBox)index));
			arrowLeft.SetState((!System.Enum.IsDefined(typeBox, (object)(index + 1))) ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal, true);
			arrowRight.SetState((!System.Enum.IsDefined(typeBox, (object)(index - 1))) ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal, true);
		}
	}

	public IEnumerator SlideTo(DetailBox to)
	{
		if (showing != to)
		{
			float t1 = Time.time;
			float t2 = t1 + 0.2f;
			WaitForEndOfFrame wait = new WaitForEndOfFrame();
			float f1 = group.transform.localPosition.x;
			float f2 = (float)(int)to * 640f;
			// showing changes before the animation, so a click during the slide steps from the
			// target page.
			showing = to;
			dotInfo.spriteName = (dotPVP.spriteName = (dotPVE.spriteName = "Dot_Off"));
			GetDot(showing).spriteName = "Dot_On";
			viewer.panel.sortingOrder = 8;
			while (Time.time.CompareTo(t2) < 0)
			{
				// Elapsed time maps to 0..1 over 0.2 s and is reshaped by the curve. LerpUnclamped
				// lets the curve overshoot: from 0 to 640 with the curve at 0.5, x is 320.
				float progress = Mathf.InverseLerp(t1, t2, Time.time);
				progress = curve.Evaluate(progress);
				float x = Mathf.LerpUnclamped(f1, f2, progress);
				group.transform.localPosition = new Vector3(x, 285f, 0f);
				yield return wait;
			}
			// Snaps to the exact target, since the last frame of the loop usually stops short of
			// it.
			group.transform.localPosition = new Vector3(f2, 285f, 0f);
		}
	}

	private UISprite GetDot(DetailBox which)
	{
		switch (which)
		{
		case DetailBox.Info:
			return dotInfo;
		case DetailBox.PVP:
			return dotPVP;
		case DetailBox.PVE:
			return dotPVE;
		// Out-of-range values fall back to the Info dot.
		default:
			return dotInfo;
		}
	}

	private void Update()
	{
		viewX = viewer.transform.localPosition.x;
		if (lastX.CompareTo(viewX) != 0)
		{
			dotInfo.spriteName = (dotPVP.spriteName = (dotPVE.spriteName = "Dot_Off"));
			// C# remainder keeps the sign: x = -640 gives -1, which later becomes PVP (1); x = 640
			// gives 1, which then becomes 3 - 1 = 2, PVE.
			int pageIndex = Mathf.RoundToInt(Mathf.Round(viewX) / 640f % Mathf.Abs(System.Enum.GetValues(typeof(DetailBox)).Length));
			if (pageIndex > 0)
			{
				pageIndex = System.Enum.GetValues(typeof(DetailBox)).Length - pageIndex;
			}
			// The empty loop flips a negative index to positive, and one pass is enough.
			for (; pageIndex < 0; pageIndex *= -1)
			{
			}
			pageIndex %= System.Enum.GetValues(typeof(DetailBox)).Length;
			switch (pageIndex)
			{
			case 0:
				GetDot(DetailBox.Info).spriteName = "Dot_On";
				break;
			case 1:
				GetDot(DetailBox.PVP).spriteName = "Dot_On";
				break;
			case 2:
				GetDot(DetailBox.PVE).spriteName = "Dot_On";
				break;
			}
			// Storing x limits the dot recomputation to frames where the view has moved.
			lastX = viewX;
		}
	}
}
