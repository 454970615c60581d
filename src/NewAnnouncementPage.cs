using UnityEngine;

/// <summary>
/// Announcement popup shown on entering the main page; its button opens the server's announcement
/// page. The sign-in and event popups follow through onCloseDelegate.
/// </summary>
public class NewAnnouncementPage : PopupPageContainer
{
	protected override void Start()
	{
		base.Start();
		TitleLabel.text = Localization.Get("announcement");
	}

	public void OnOpenAnnouncementClicked()
	{
		string link = ServerSettingManager.Instance.announcementLink;
		if (!string.IsNullOrEmpty(link))
			Application.OpenURL(link);
	}
}
