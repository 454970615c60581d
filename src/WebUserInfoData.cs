using SimpleJSON;

/// <summary>
/// The signed-in account's id as the web (community) side knows it.
/// </summary>
public class WebUserInfoData
{
	public string useId;

	public WebUserInfoData(JSONNode loginData)
	{
		useId = loginData != null ? loginData["user_id"].Value : string.Empty;
	}
}
