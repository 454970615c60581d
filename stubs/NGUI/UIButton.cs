// Stand-in for the NGUI library: UIButton, a clickable button: OnClick (sent by SendMessage or ClickIt) runs its onClick list while it is enabled
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick list is running.</summary>
	public static UIButton current;

	/// <summary>A second click within this many seconds of game time after a click is ignored (PausePage lifts it with ResetLastClickTime).</summary>
	const float ClickInterval = 0.3f;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Objects shown while the button is held down (the press-drop sprites); no press input exists here.</summary>
	public GameObject[] onWhenPress;

	[SerializeField] string mNormalSprite;
	bool mEnabled = true;
	float mLastClickTime = float.MinValue;

	public bool isEnabled
	{
		get
		{
			if (!enabled || !mEnabled) return false;
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set
		{
			mEnabled = value;
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null && state == State.Normal) sprite.spriteName = value;
		}
	}

	/// <summary>Clicks the button as a tap would.</summary>
	public void ClickIt()
	{
		OnClick();
	}

	/// <summary>Lets the next click through at once (game time stands still while paused).</summary>
	public void ResetLastClickTime()
	{
		mLastClickTime = float.MinValue;
	}

	void OnClick()
	{
		if (current != null || !isEnabled) return;
		if (Time.time - mLastClickTime < ClickInterval) return;
		mLastClickTime = Time.time;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}
