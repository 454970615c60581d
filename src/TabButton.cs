using UnityEngine;

/// <summary>
/// One tab of a TabBar: its button and title. A click selects it in the bar it belongs to; On
/// shows it selected by switching its button sprite between the "_On" and "_Off" versions.
/// </summary>
public class TabButton : MonoBehaviour
{
	public UIButton Button;
	public UILabel TitleLabel;
	public TabBar tabBar;

	private bool m_On;

	public bool On
	{
		get { return m_On; }
		set
		{
			m_On = value;
			if (Button != null && !string.IsNullOrEmpty(Button.normalSprite))
			{
				Button.normalSprite = value ? Button.normalSprite.Replace("_Off", "_On") : Button.normalSprite.Replace("_On", "_Off");
			}
		}
	}

	void Awake()
	{
		if (Button == null)
		{
			Button = GetComponent<UIButton>();
		}
		if (Button != null)
		{
			EventDelegate.Add(Button.onClick, ButtonDiClick);
		}
	}

	/// <summary>
	/// Selects this tab in its bar, as a click on it does.
	/// </summary>
	public void ButtonDiClick()
	{
		if (tabBar == null)
		{
			tabBar = GetComponentInParent<TabBar>();
		}
		if (tabBar != null)
		{
			tabBar.ButtonDidClick(this);
		}
	}
}
