using System.Collections;
using UnityEngine;

/// <summary>
/// A number label that counts up or down to a new value, with an optional percent label and
/// percent bar beside it.
/// </summary>
public class AnimatedNumberText : MonoBehaviour
{
	public UILabel numberLabel;
	public UILabel percentLabel;
	public UISprite percentBar;
	/// <summary>
	/// Seconds a change takes to count through.
	/// </summary>
	public float duration = 0.5f;

	private int _shown;
	private Coroutine _running;

	public void SetTargetNumber(int number)
	{
		if (_running != null)
		{
			StopCoroutine(_running);
			_running = null;
		}
		if (duration <= 0f || !gameObject.activeInHierarchy)
		{
			ShowNumber(number);
			return;
		}
		_running = StartCoroutine(CountTo(_shown, number));
	}

	private IEnumerator CountTo(int from, int to)
	{
		float elapsed = 0f;
		while (elapsed < duration)
		{
			ShowNumber(Mathf.RoundToInt(Mathf.Lerp(from, to, elapsed / duration)));
			yield return null;
			elapsed += Time.deltaTime;
		}
		ShowNumber(to);
		_running = null;
	}

	private void ShowNumber(int number)
	{
		_shown = number;
		if (numberLabel != null)
		{
			numberLabel.text = number.ToString("N0");
		}
	}

	/// <summary>
	/// Shows percent (0 to 100); reverse makes the bar fill from the right, for the side facing
	/// the other one.
	/// </summary>
	public void SetPercent(int percent, bool reverse = false)
	{
		if (percentLabel != null)
		{
			percentLabel.text = percent + "%";
		}
		if (percentBar != null)
		{
			percentBar.fillAmount = percent / 100f;
			Vector3 scale = percentBar.transform.localScale;
			scale.x = Mathf.Abs(scale.x) * (reverse ? -1f : 1f);
			percentBar.transform.localScale = scale;
		}
	}
}
