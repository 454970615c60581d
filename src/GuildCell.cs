/*
 * Shows one guild in a guild list, with its name, description, member count and limit, president
 * and rank, plus a join button. The button starts disabled for guilds already in the
 * GuildDataManager pending list. A successful join request adds the guild to that list and greys
 * the button, so later imports keep it disabled.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;


public class GuildCell : MonoBehaviour {

    public UILabel NameLabel;
    public UILabel BulletinLabel;
    public UILabel MemberCountLabel;
    public UILabel MemberLimiteLabel;
    public UILabel PresidentNameLabel;
    public UILabel RankLabel;
	public UIButton JoinGuildBtn;
	[SerializeField]
	protected UILabel _joinBtnLabel;
	[SerializeField]
	protected UILabel _presidentLabel;

    private GuildData _guildData;
    public GuildData GuildData
    {
        get { return _guildData; }
    }

	// Use this for initialization
	void Start () {
		_joinBtnLabel.text = Localization.Get("joinApply");
		_presidentLabel.text = Localization.Get("president");
	}
	
	// Update is called once per frame
	void Update () {
	 
	}

    /// <summary>
    /// A null argument is stored but leaves every label unchanged.
    /// </summary>
    public void ImportGuildData(GuildData guildData)
    {
        _guildData = guildData;

        if (guildData != null)
        {
            NameLabel.text = guildData.GuildName;
            BulletinLabel.text = guildData.GuildDesc;
            MemberCountLabel.text = guildData.MemberCount.ToString();
            // Rendered next to the count label, so 12 members out of 30 read "12 / 30".
            MemberLimiteLabel.text = " / " + guildData.MemberLimit;
            PresidentNameLabel.text = guildData.PresidentName;
            RankLabel.text = guildData.GuildRank.ToString();

            JoinGuildBtn.isEnabled = !GuildDataManager.Manager.IsPending(_guildData.GuildId);
        }
    }

	public void OnJoinGuildBtnClicked()
	{
		// While the guide is running, joining is blocked until the guild tutorial has been shown.
		if (Config.isGuideMode && Config.GuildIntroduced == false)
			return;

		Utility.showLoadingIndicator(false,0.5f);
		APIRequest request = new APIRequest(APIPath.JoinGuildRequest, NetworkHandler.HTTP_METHOD_POST, new Hashtable{
			{"guild_id",_guildData.GuildId}});
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode)
			{
			Utility.hideHalfLoadingIndicator();
			PopupAlert.ShowAlertMessage(Localization.Get("joinGuildSent"), 2, "ff0000");
			GuildDataManager.Manager.AddPendingGuild(_guildData.GuildId);
			JoinGuildBtn.isEnabled = false;
			_joinBtnLabel.color = Color.grey;
		}, delegate(WWW www, APIError apiError)
			{
			Utility.hideHalfLoadingIndicator();
		}, null, 10);
	}

}
