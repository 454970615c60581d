/*
 * Counts an integer label from its current value to a target over dur seconds, reformatting the
 * text every frame and playing a sound effect at most every 0.07 seconds while it runs.
 * SetNumberTo starts a count, Set jumps straight to a value, and Assign does the formatting and
 * records num.
 */
using UnityEngine;


public class NumberLabel : MonoBehaviour {
	public UILabel label;
	public float per100 = 1.0f, dur = 0.5f;
	public string format;
	public bool withSign;

	public int num, from, to;
	public float start, end;
    public SoundManger.SoundEffectType soundEffectKey;
    float soundTime;
	public bool isEnd;

	void Awake(){
		label = GetComponent<UILabel>();
	}
	void Update() {
		// Animation stops once num equals to, so Set also ends a running count.
		isEnd = to == num;
		if (isEnd)
			return;
		// Progress is clamped to 0..1 and floored, e.g. 0 to 100 over 0.5 seconds reads 50 after
		// 0.25 seconds.
		float diff = Mathf.InverseLerp(start, end, Time.time);
		int newNum = Mathf.FloorToInt (Mathf.Lerp (from, to, diff));
		Assign (newNum);

        if (soundEffectKey!= SoundManger.SoundEffectType.None)
        {
            if ((Time.time - soundTime).CompareTo(0.07f) > 0)
            {
				SoundManger.PlaySound(soundEffectKey);
                soundTime = Time.time;
            }
        }
	}


	void Assign(int n){
		if (label == null)
			label = GetComponent<UILabel>();
		if (label != null){
			string value = string.Empty;
			// Signed output puts a space after the sign, e.g. "+ 5" or "- 5"; zero is never
			// signed.
			if (withSign && n != 0){
				if (n > 0)
					value = "+ " + n;
				else if (n < 0)
					value = "- " + (-n);
			} else { 
					value = n.ToString ();
			}
			if (string.IsNullOrEmpty (format))
				format = "{0}";
			label.text = string.Format (format, value);
		}
		num = n;
	}

	public void Set(int n) {
		to = num = n;
		Assign (num);
	}

	public void SetNumberTo(int to)
	{
		// The count starts from the value now shown, even if an earlier count is still running.
		from = num;
		this.to = to;
		start = Time.time;
		end = start + dur;
        isEnd = false;
	}
}
