/*
 * Popup for a player's guild raid skill, with two modes. SetupPopup shows the current skill with a
 * gem price for drawing a new one, and SetupForActive switches the buttons and message to
 * activating it. RefreshSkill asks the server for a new skill and rebuilds the popup from the
 * reply. ActiveSkill sends the activation over the boss socket, starts the page's cast mission and
 * closes. On close, the latest skill data goes to onCloseUpdate.
 */
using UnityEngine;
using SimpleJSON;

public class GuildRaidSkillUpdatePopup : PopupPageContainer
{
    public GuildBossStagePage page;

    public UILabel nameLabel;
    public UILabel desriptionLabel;
    public UILabel timeLabel;
    public UILabel refreshLabel;

    public ImageFromFile skillSprite;
    public UILabel costLabel;

    public UIButton activeSkillBtn;
    public UIButton refreshSkillBtn;
    public GameObject refreshMeesageGroup;
    public GameObject activeMeesageGroup;

    public System.Action<GuildRaidSkillData> onCloseUpdate;

    private GuildRaidSkillData _skillData;
    private GuildCoopBattleObject _battleObject;

    private int cost;
    /// <summary>
    /// These fields are static, so the refresh cooldown carries over between popup instances.
    /// refreshTime is zero when no cooldown runs, and refreshNext is the Time.time at which the
    /// cooldown ends.
    /// </summary>
    static float refreshTime;
    static float refreshNext;

    int _difficulty;

    [SerializeField]
    private SymeniaDragScrollView dragView;

    protected override void Start()
    {
        base.Start();

        dragView.resizeCollisionBox();
    }

    protected override void Update()
    {
        base.Update();

        // Shows the seconds left rounded up (2.2 s left reads "(3)") and clears the cooldown once
        // no time remains.
        if (refreshTime > 0)
        {
            var remain = Mathf.CeilToInt(refreshNext - Time.time);
            if(remain > 0)
                refreshLabel.text = string.Format("{0} ({1})", Localization.Get("refresh"),remain);
            else
            {
                refreshLabel.text = Localization.Get("refresh");
                refreshTime = 0;
            }
        }
    }

    public void SetupForActive()
    {
        activeSkillBtn.gameObject.SetActive(true);
        refreshSkillBtn.gameObject.SetActive(false);
        // The activate button takes the refresh button's place, because the refresh button is
        // hidden in this mode.
        activeSkillBtn.transform.localPosition = refreshSkillBtn.transform.localPosition;

        refreshMeesageGroup.SetActive(false);
        activeMeesageGroup.SetActive(true);

        TitleLabel.text = Localization.Get("myGuildRaidSkill");
    }

    public void SetupPopup(GuildRaidSkillData skillData, GuildCoopBattleObject battleObject,int difficulty)
    {
        _difficulty = difficulty;

        TitleLabel.text = Localization.Get("refreshGuildRaidSkill");

        if(Config.Language == "en")
        {
            refreshMeesageGroup.transform.localPosition = new Vector3(-40f,refreshMeesageGroup.transform.localPosition.y,refreshMeesageGroup.transform.localPosition.z);
        }
        _skillData = skillData;
        _battleObject = battleObject;
        var setting = ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting[skillData.buffID];

        skillSprite.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(setting.buff_ID));
        nameLabel.text = setting.name;
        desriptionLabel.text = setting.GetDescription();

        timeLabel.text = (setting.duration / 60).ToString() + Localization.Get("minuteLong");

        // The price doubles with each reset: 10 gems at count 0, 20 at 1 and 80 at 3.
        cost = 10 * (int)Mathf.Pow(2, _skillData.restCount);
        costLabel.text = cost.ToString();



        // Both buttons are disabled when there is no boss socket, or when the global socket exists
        // but is not registered.
        if ((CoopBossSocket.Instance == null) || (GlobalSocket.Instance != null && !GlobalSocket.Instance.isRegistered))
        {
            activeSkillBtn.isEnabled = false;
            refreshSkillBtn.isEnabled = false;
        }
    }
    
    public void RefreshSkill()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // Does nothing while a cooldown is running or when the player lacks the gems.
        if (refreshTime > 1 || !MainGameController.RunningGame.playerInfo.HasEnoughAsset(RewardType.Gem, string.Empty, cost))
            return;

        var req = new APIRequest(APIPath.DrawGuildRaidCurrentUserBuff,
		NetworkHandler.HTTP_METHOD_GET);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(req, responseJSONNode => {
		    if (responseJSONNode["user_buff_data"] != null)
		    {
		        var d = new GuildRaidSkillData(responseJSONNode["user_buff_data"]);
		        SetupPopup(d, _battleObject,_difficulty);
                // A successful draw starts a three-second cooldown that Update counts down.
                refreshTime = Time.time;
                refreshNext = refreshTime + 3;
		        activeSkillBtn.gameObject.SetActive(true);
		    }

		    UserActivityStream.Instance.UseGemOnFeature ("GuildBossBuff_Refresh", cost);
		        
            Utility.hideHalfLoadingIndicator();
        }, (www, _) => {
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// activeSkill
    /// </summary>
    public void ActiveSkill()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (!GlobalSocket.Instance.isRegistered) return;

        Utility.showLoadingIndicator(false, 0.5f);

        CoopBossSocket.ActiveGuildRaidSKill(_skillData, _battleObject.Meta.BattleLogId, node =>
        {
            Utility.hideHalfLoadingIndicator();
            if(node != null)
            {
                try
                {
                    // The reset count is kept from the local data instead of taken from the
                    // response, and the end time is parsed again from the node's string value.
                    var restCount = _skillData.restCount;
                    _skillData = new GuildRaidSkillData(node);
                    _skillData.restCount = restCount;
                    long.TryParse(node["buff_end_time"].Value, out _skillData.buffEndTime);

                    // The coroutine runs on the page because this popup closes right after.
                    page.StartCoroutine(page.GuildCastMission(true));
                    OnClose();
                }
                catch
                {
                    
                }
            }
        });
    }

    public override void OnClose()
    {
        // The caller receives the newest skill data, which ActiveSkill has already replaced when
        // activation succeeded.
        base.OnClose();
        if (onCloseUpdate != null)
            onCloseUpdate(_skillData);
    }
}
