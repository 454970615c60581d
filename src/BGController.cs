/*
 * Shows a story page's background in two stacked textures and cross-fades between them. changeBG
 * sizes the incoming texture to cover the panel, starts a slow zoom on it and fades the two layers
 * in opposite directions. When the outgoing fade ends, bgChanged swaps the two fields, so
 * currentBG always names the texture on screen. resetController puts both layers back to unit
 * scale and rewinds their tweens.
 */
using UnityEngine;

public class BGController : MonoBehaviour
{
	public UITexture currentBG;
	public UITexture tempBG;


	void Start ()
	{

	}



	void Update ()
	{

	}

	/// <summary>
	/// Returns both layers to scale 1 and disables every UITweener on them, rewinding each to its
	/// start so a later tween begins from a known state.
	/// </summary>
	public void resetController ()
	{
		this.currentBG.transform.localScale = new Vector3 (1f, 1f, 1f);
		this.tempBG.transform.localScale = new Vector3 (1f, 1f, 1f);
		this.PauseAllTweens (this.currentBG.gameObject);
		this.PauseAllTweens (this.tempBG.gameObject);
	}

	protected void PauseAllTweens (GameObject targetGameOBJ)
	{
		if (targetGameOBJ != null) {
			UITweener[] tweeners = targetGameOBJ.GetComponents<UITweener> ();
			foreach (UITweener t in tweeners) {
				t.enabled = false;
				t.ResetToBeginning ();
			}
		}
	}

    //storyStartAnimation
    public void storyStartAnimation()
    {
        // Resets scale first so the zoom always runs from 1 to 1.1, even if an earlier zoom was
        // left part-way.
        this.currentBG.transform.localScale = new Vector3(1f, 1f, 1f);
        this.scaleTo(this.currentBG.gameObject, new Vector3(1.1f, 1.1f, 1f), 7f, UITweener.Method.EaseOut);
    }

    //change background with fade animation
    public void changeBG (Texture2D tex) 
	{
		if (tex != null) {
            //ON IPAD BLACK BACKGROUND BUG FIX
            tempBG.depth = currentBG.depth - 1;
            tempBG.alpha = 0f;
			tempBG.mainTexture = tex;

			//STORYBG_FIXED
			float originWidth = tex.width;
			float originHeight = tex.height;
			float containerWidth = this.GetComponent<UIPanel> ().width;
			float containerHeight = this.GetComponent<UIPanel> ().height;
			
			float targetWidth = containerWidth;
			float targetHeight = containerHeight;
			
			if ((containerWidth / containerHeight) < originWidth / originHeight) {
				targetWidth = (targetHeight * originWidth) / originHeight;
			} else {
				targetHeight = (targetWidth * originHeight) / originWidth;
			}


			Utility.Trace ("[BGController.changeBG()] originWidth:" + originWidth + ", originHeight:" + originHeight + ", targetWidth:" + targetWidth + ", targetHeight:" + targetHeight);

			this.tempBG.transform.localScale = new Vector3 (1f, 1f, 1f);
			this.tempBG.height = (int)targetHeight;
			this.tempBG.width = (int)targetWidth;
            scaleTo(this.tempBG.gameObject, new Vector3(1.1f, 1.1f, 1f), 7f, UITweener.Method.EaseOut);

            // The old layer fades to alpha 0 over 1 second while the new one, placed below it,
            // fades up to 1 in 0.95 seconds. Only the old layer's fade calls bgChanged, so the
            // swap happens once per change.
            fadeInOut(this.currentBG.gameObject, 0f, 1f, bgChanged);
            fadeInOut(this.tempBG.gameObject, 1f, 0.95f);
		}
	}

	protected void bgChanged () {
		// The layer that just faded out becomes tempBG, ready for the next change. Depths are then
		// fixed at 2 over 1, whatever changeBG set.
		UITexture temp = this.currentBG;
		this.currentBG = this.tempBG;
		this.tempBG = temp;

        this.currentBG.depth = 2;
        this.tempBG.depth = 1;
    }

	protected void fadeInOut (GameObject gameObject, float alpha, float duration, EventDelegate.Callback endEvent = null) {
        TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
        // Set replaces the tweener's earlier finish callbacks, so a layer that once carried
        // bgChanged does not fire it again on a later fade.
        EventDelegate.Set(tweenAlpha.onFinished, endEvent);
    }

    protected void scaleTo(GameObject gameObject, Vector3 scale, float duration, UITweener.Method tweenerMethod, EventDelegate.Callback endEvent = null) {
        TweenScale tween = TweenScale.Begin(gameObject, duration, scale);
        tween.method = tweenerMethod;
        EventDelegate.Set(tween.onFinished, endEvent);
    }
}
