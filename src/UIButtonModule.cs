using UnityEngine;

/// <summary>
/// A button with a caption label; pages reach the NGUI button through Btn and set the caption
/// through LabelString.
/// </summary>
public class UIButtonModule : MonoBehaviour
{
	[SerializeField]
	protected UIButton m_Button;
	[SerializeField]
	protected UILabel m_UILabel;

	public UIButton Btn
	{
		get
		{
			if (m_Button == null)
			{
				m_Button = GetComponent<UIButton>();
			}
			return m_Button;
		}
	}

	public string LabelString
	{
		get { return m_UILabel != null ? m_UILabel.text : string.Empty; }
		set
		{
			if (m_UILabel != null)
			{
				m_UILabel.text = value;
			}
		}
	}

	public void setStringColor(Color color)
	{
		if (m_UILabel != null)
		{
			m_UILabel.color = color;
		}
	}
}
