// Stand-in for the NGUI library: UIButtonColor, a button state (normal, hover, pressed, disabled) and the widget colour of each
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Disabled }

	public Color hover = Color.white;
	public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
	public Color disabledColor = Color.grey;

	Color mDefaultColor;
	bool mInitDone;
	State mState = State.Normal;

	/// <summary>The colour of the normal state; by default the widget's own colour.</summary>
	public Color defaultColor
	{
		get
		{
			Init();
			return mDefaultColor;
		}
		set
		{
			Init();
			mDefaultColor = value;
		}
	}

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		UIWidget w = GetComponent<UIWidget>();
		mDefaultColor = w != null ? w.color : Color.white;
	}

	public virtual void SetState(State state, bool instant)
	{
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Gives the widget the colour of the current state (at once: nothing is animated).</summary>
	public void UpdateColor(bool instant)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null) return;
		switch (mState)
		{
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = defaultColor; break;
		}
	}
}
