// Stand-in for the NGUI library: UIProgressBar, a value from 0 to 1, snapped to its steps when it has some
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public Transform thumb;
	public int numberOfSteps;

	[SerializeField] protected float mValue = 1f;

	/// <summary>The prefab would give the thumb; without one, a blank child stands for it.</summary>
	void Awake()
	{
		if (thumb == null) thumb = NGUITools.AddChild(gameObject).transform;
	}

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { mValue = Mathf.Clamp01(value); }
	}

	/// <summary>Applies the value to the foreground at once; with nothing drawn, this settles the value on its step.</summary>
	public virtual void ForceUpdate()
	{
		mValue = value;
	}
}
