using UnityEngine;

/// <summary>
/// An on/off switch: a click flips it and reports the change through OnValueChanged. The on and
/// off looks are two child objects of which one is shown.
/// </summary>
public class SwitchButton : MonoBehaviour
{
	public delegate void OnValueChangedDelegate(SwitchButton sender);
	public OnValueChangedDelegate OnValueChanged;

	[SerializeField]
	protected GameObject m_OnObject;
	[SerializeField]
	protected GameObject m_OffObject;

	private bool m_On;

	public bool On
	{
		get { return m_On; }
	}

	void Awake()
	{
		UIButton button = GetComponent<UIButton>();
		if (button != null)
		{
			EventDelegate.Add(button.onClick, OnClick);
		}
	}

	/// <summary>
	/// Sets the switch; notify also reports the change through OnValueChanged.
	/// </summary>
	public void SetOn(bool on, bool notify)
	{
		m_On = on;
		if (m_OnObject != null)
		{
			m_OnObject.SetActive(on);
		}
		if (m_OffObject != null)
		{
			m_OffObject.SetActive(!on);
		}
		if (notify && OnValueChanged != null)
		{
			OnValueChanged(this);
		}
	}

	public void OnClick()
	{
		SetOn(!m_On, true);
	}
}
