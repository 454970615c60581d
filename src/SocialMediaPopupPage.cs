/// <summary>
/// Each button plays a click sound and opens an address through Application.OpenURL; the Discord
/// address comes from server settings, while the other two are fixed in code.
/// </summary>
public class SocialMediaPopupPage : PopupPageContainer
{
	public void OnDiscordClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		UnityEngine.Application.OpenURL(ServerSettingManager.Instance.discordLink);
	}

	public void OnTwitterClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		UnityEngine.Application.OpenURL(string.Empty);
	}

	public void OnFacebookClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		UnityEngine.Application.OpenURL("https://social.example/game-page");
	}
}
