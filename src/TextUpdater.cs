using UnityEngine;

/// <summary>
/// Counts a label's number from one value to another over a short time, then removes itself.
/// </summary>
public class TextUpdater : MonoBehaviour
{
	UILabel label;
	int from;
	int to;
	float duration;
	string format;
	float elapsed;

	public void Set(UILabel label, int from, int to, float duration = 0.3f, string format = null)
	{
		this.label = label;
		this.from = from;
		this.to = to;
		this.duration = duration;
		this.format = format;
		elapsed = 0f;
		Show(from);
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		Show(Mathf.RoundToInt(Mathf.Lerp(from, to, t)));
		if (t >= 1f)
			Destroy(this);
	}

	void Show(int value)
	{
		if (label != null)
			label.text = string.IsNullOrEmpty(format) ? value.ToString() : value.ToString(format);
	}
}
