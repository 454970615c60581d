/*
 * Tweens a GameObject's shader "_Fade" value and its X and Y local scale from start values to end
 * values, each over its own duration, advancing once per frame. Fade writes the start values to
 * every child MeshRenderer's materials and to the transform, stores the targets, resets the shared
 * time counter and end flags, and enables the component. Update then interpolates all three
 * channels from that one counter. When the last of the three channels passes its duration, the
 * finish callback runs once and the component disables itself.
 */
using System;
using UnityEngine;

public class SpineFadeComponent : MonoBehaviour
{
	public float timeToFade = 0.5f;		// Tween duration.
	/// <summary>
	/// All three durations are measured against the one currentTime, so each channel ends on its
	/// own frame; e.g. a 0.5 fade with a 1.0 X scale leaves X still moving after alpha has stopped.
	/// </summary>
	public float timeToScaleX = 0.5f;		// Tween duration.
    public float timeToScaleY = 0.5f;		// Tween duration.

	public float currentTime = 0;		// Time counter.

	public float dstAlpha = 1;
	public float srcAlpha = 0;

	public float dstScaleX = 1;
	public float srcScaleX = 0;

    public float dstScaleY = 1;
    public float srcScaleY = 0;

    /// <summary>
    /// Set independently per channel; the finish callback waits until all three are true.
    /// </summary>
    private bool bEndedFade = false;
    private bool bEndedScaleX = false;
    private bool bEndedScaleY = false;

	private Action<GameObject> finishCallback = null;
    private Action<float> onUpdateAlpha = null;
    
    /// <summary>
    /// Awake resets the counters but leaves the component enabled, so Update tweens the serialized
    /// field values until Fade overrides them.
    /// </summary>
    void Awake()
    {
        bEndedFade = false;
        bEndedScaleX = false;
        bEndedScaleY = false;
        currentTime = 0;
    }

    public void Fade(float timeToFade, float srcAlpha, float dstAlpha, float timeToScaleX, float srcScaleX, float dstScaleX, float timeToScaleY, float srcScaleY, float dstScaleY, Action<float> updateAlphaCB, Action<GameObject> finishCB)
    {
        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
        {
            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                // Writes the start alpha to each of the renderer's materials before the first frame
                // so the figure does not show at its old fade value.
                renderer.materials[i].SetFloat("_Fade", srcAlpha);
            }
        }

        // Z is pinned to 1; only X and Y are tweened.
        gameObject.transform.localScale = new Vector3(srcScaleX, srcScaleY, 1.0f);

        currentTime = 0f;

        this.timeToFade = timeToFade;
        this.timeToScaleX = timeToScaleX;
        this.timeToScaleY = timeToScaleY;

        this.srcAlpha = srcAlpha;
        this.dstAlpha = dstAlpha;

        this.srcScaleX = srcScaleX;
        this.dstScaleX = dstScaleX;

        this.srcScaleY = srcScaleY;
        this.dstScaleY = dstScaleY;

        bEndedFade = false;
        bEndedScaleX = false;
        bEndedScaleY = false;

        enabled = true;
		this.onUpdateAlpha = updateAlphaCB;
		finishCallback = finishCB;
    }

    public void Update()
    {
        float delta = Time.deltaTime;

		// 淡入
		float alphaPercent = currentTime / timeToFade;
		// Progress is clamped only once it goes past 1, so a channel is marked ended on the first
		// frame whose currentTime is beyond its duration.
		if (alphaPercent > 1f)
		{
			alphaPercent = 1f;
            bEndedFade = true;

            // 如果这时候，X轴的淡入和Y轴淡入也结束了，那么整个动画播放结束回调
            if (bEndedScaleX && bEndedScaleY)
    	    {
                if (finishCallback != null)
                {
                    finishCallback(gameObject);
                    // Cleared right after the call, so the other two checks in this frame, or any
                    // later frame, cannot fire it again.
                    finishCallback = null;
                }
			    // Disabling stops later Updates, but this frame still applies the final alpha and
			    // scale below.
			    enabled = false;
            }
		}

        // Receives the clamped progress, not the interpolated alpha; e.g. srcAlpha 0.2, dstAlpha 1
        // at half time passes 0.5 while _Fade gets 0.6.
        if (onUpdateAlpha != null)
            onUpdateAlpha(alphaPercent);

        float currentFade = Mathf.Lerp(srcAlpha, dstAlpha, alphaPercent);
        
 
        // X轴淡入
        float percentageX = currentTime / timeToScaleX;
        if (percentageX > 1f)
        {
            percentageX = 1f;
            bEndedScaleX = true;

            // 如果这时候，Alpha淡入和Y轴淡入也结束了，那么整个动画播放结束回调
            if (bEndedFade && bEndedScaleY)
            {
                if (finishCallback != null)
                {
                    finishCallback(gameObject);
                    finishCallback = null;
                }
                enabled = false;
            }
		}

        //Y轴淡入
        float percentageY = currentTime / timeToScaleY;
        if (percentageY > 1f)
        {
            percentageY = 1f;
            // If all three channels pass their durations in the same frame, only this Y check sees
            // the other two flags already set, so it is the one that finishes.
            bEndedScaleY = true;

            // 如果这时候，Alpha淡入和X轴淡入也结束了，那么整个动画播放结束回调
            if (bEndedFade && bEndedScaleX)
            {
                if (finishCallback != null)
                {
                    finishCallback(gameObject);
                    finishCallback = null;
                }
                enabled = false;
            }
        }

        float currentScaleX = Mathf.Lerp(srcScaleX, dstScaleX, percentageX);
        float currentScaleY = Mathf.Lerp(srcScaleY, dstScaleY, percentageY);
        

        // The counter advances after the values are computed, so the first frame after Fade shows
        // the source values (progress 0).
        currentTime += delta;

        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
        {
            for (int i = 0; i < renderer.sharedMaterials.Length; i++)
            {
                // Reading renderer.materials gives this renderer its own material instances, so
                // the fade does not change the shared material assets.
                renderer.materials[i].SetFloat("_Fade", currentFade);
            }
        }

        gameObject.transform.localScale = new Vector3(currentScaleX, currentScaleY, 1.0f);

  
    }

    public void Cleanup()
    {
        // Destroys the whole GameObject, not just this component.
        Destroy(gameObject);
    }    
}
