/*
 * Animates a health bar toward a target fill using two layers. GuageSprite is the main fill and
 * MidSprite2 is a trailing bar that a coroutine moves in accelerating steps. On a gain both rise
 * together; on a loss the gauge drops at once and MidSprite2 slides down behind it.
 */
using System.Collections;
using UnityEngine;

public class HP_Animation_bar : AnimatedProgressBar
{	private const float deltaTime = 0.01f;
	public UISprite MidSprite2;
	public UISprite MidSprite;
	private Coroutine _progressRoutine;
	
	void Update()
	{
	}
	
	public override void setProgress( float toProgress, float duration = 0.3f)
	{	
		if(GuageSprite == null || MidSprite2 == null)
			return;
		
		_toProgress =toProgress;
		
		// With no duration, or on an inactive object, both bars snap straight to the target.
		if(duration <= 0)
		{
			GuageSprite.fillAmount = _toProgress;
			MidSprite2.fillAmount = _toProgress;
		}else if( this.gameObject.activeInHierarchy){
			// The coroutine runs on MainThreadExecutor.instance, so a running one must be stopped
			// there before the new target starts.
			if(_progressRoutine != null)
				MainThreadExecutor.instance.StopCoroutine(_progressRoutine);
			_progressRoutine = MainThreadExecutor.instance.StartCoroutine( runProgress( duration));
		}else{
			GuageSprite.fillAmount = _toProgress;
			MidSprite2.fillAmount = _toProgress;
		}
	}
	
	protected IEnumerator runProgress( float duration )
	{
		if(_toProgress > MidSprite2.fillAmount)
		{
			_isForward = true;
			MidSprite.alpha = 0f;
		}
		else
		{
			GuageSprite.fillAmount = _toProgress;
			MidSprite.alpha = 0.8f;
			CommonMethod.faldInOut(MidSprite.gameObject, 0, duration);
			_isForward = false;
		}
		
		float accFactor = 2.0f;
		float accBase = 0.3f;
		float p_start = MidSprite2.fillAmount;
		
		while (MidSprite2.fillAmount != _toProgress)
		{
			// Example: moving from 0.2 to 0.8 over 0.3s, the first step adds 0.6*0.01/0.3*2 =
			// 0.04. accFactor then grows by 0.04 each tick, so the steps speed up. Any overshoot
			// is clamped to the target, so the equality test ends the loop.
			MidSprite2.fillAmount += ((_toProgress - p_start)* deltaTime) / duration  * accFactor;
			accFactor += (1.5f - accBase) * deltaTime / duration;
			
			if(_isForward == true)
			{
				GuageSprite.fillAmount = 	MidSprite2.fillAmount;
				if(MidSprite2.fillAmount > _toProgress)
				{	MidSprite2.fillAmount = _toProgress;
					GuageSprite.fillAmount = MidSprite2.fillAmount;
				}
			}
			else
			{
				if(MidSprite2.fillAmount < _toProgress)
				{	MidSprite2.fillAmount = _toProgress;
					GuageSprite.fillAmount = MidSprite2.fillAmount;
				}
			}
			yield return new WaitForSeconds(deltaTime);
		}
		MidSprite.fillAmount = _toProgress;
		MidSprite.alpha = 0.8f;
	}
} 
