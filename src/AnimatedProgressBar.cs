using System.Collections;
using UnityEngine;

/// <summary>
/// A bar (the fill amount of GuageSprite) that slides to a new progress over a duration.
/// </summary>
public class AnimatedProgressBar : MonoBehaviour
{
	public UISprite GuageSprite;

	protected float _toProgress;
	/// <summary>
	/// True while the bar is rising.
	/// </summary>
	protected bool _isForward;

	private Coroutine _running;

	public float getProgress()
	{
		return GuageSprite != null ? GuageSprite.fillAmount : _toProgress;
	}

	/// <summary>
	/// Moves the bar to toProgress (0 to 1); a duration of 0, or an inactive bar, sets it at once.
	/// </summary>
	public virtual void setProgress(float toProgress, float duration = 0f)
	{
		_toProgress = toProgress;
		if (GuageSprite == null)
		{
			return;
		}
		if (_running != null)
		{
			StopCoroutine(_running);
			_running = null;
		}
		if (duration <= 0f || !gameObject.activeInHierarchy)
		{
			GuageSprite.fillAmount = toProgress;
			return;
		}
		_running = StartCoroutine(runProgress(GuageSprite.fillAmount, toProgress, duration));
	}

	private IEnumerator runProgress(float from, float to, float duration)
	{
		_isForward = to > from;
		float elapsed = 0f;
		while (elapsed < duration)
		{
			GuageSprite.fillAmount = Mathf.Lerp(from, to, elapsed / duration);
			yield return null;
			elapsed += Time.deltaTime;
		}
		GuageSprite.fillAmount = to;
		_running = null;
	}
}
