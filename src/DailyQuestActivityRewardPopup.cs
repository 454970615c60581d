/*
 * Runs the reward popup for one daily activity stage. SetupPageDetail finds the setting by id,
 * adds a reward icon per reward to the grid, sizes the board to the number of icon rows, and sets
 * the claim button from the claimed flag and the current score. Pressing claim posts the stored id
 * to the server. On success, the opener's callback receives that id, the button switches to the
 * claimed text, and a celebration effect plays. SetupPageDetail must run first, since it stores
 * the id that claiming sends.
 */
using System.Collections;
using UnityEngine;

public class DailyQuestActivityRewardPopup : PopupPageContainer
{
    #region Components
    public UIGrid rewardGird;
    #endregion
    #region UI Controls
    [SerializeField]
    protected UILabel _LabelClose;
    [SerializeField]
    protected UILabel _LabelClaim;
    [SerializeField]
    protected UIButton m_BtnClaim;
    #endregion

    public UISprite board;

    public delegate void GuildDonateRewardClaim(int settingId);
    public GuildDonateRewardClaim OnGuildDonateRewardClaimed;

    protected void Awake()
    {
        base.Awake();
    }

    protected void Start()
    {
        base.Start();
        TitleLabel.text = Localization.Get("claim_reward");
    }


    private enum RecordTab
    {
        Offence,
        Defence
    }

    int _settingId;
    DailyQuestActivitySetting _setting;

    public void SetupPageDetail(int settingId, bool isclaim)
    {
        _settingId = settingId;

        foreach (var setting in ServerSettingManager.Instance.dailyQuestActivitySettingList)
        {
            if (setting.id == settingId)
            {
                _setting = setting;

                for (int i = 0; i < setting.rewards.Count; i++)
                {
                    var rip = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>() ;
                    rip.SetupRewardData(setting.rewards[i]);
                    rip.transform.parent = rewardGird.transform;
                    rip.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                    rip.name = "RewardIcon_" + i;
                }

                // Icons fill three per row, with 100 units per row plus 160 for the frame. For
                // example, 4 rewards make 2 rows and a height of 360, while 3 rewards make 1 row
                // and 260.
                board.SetDimensions(984, 160 + (setting.rewards.Count / 3 + (setting.rewards.Count % 3 == 0 ? 0 : 1)) * 100);

                DailyQuestActivityData questActivityData = MainGameController.RunningGame.dailyQuestActivityData;
                bool canClaim = questActivityData.currentScore >= setting.targetScore;


                // An already claimed stage disables the button regardless of score; otherwise the
                // button is enabled only once currentScore reaches targetScore.
                if (isclaim)
                {
                    m_BtnClaim.isEnabled = false;
                    _LabelClaim.text = Localization.Get("claimedAlready");
                }
                else
                {
                    if (canClaim)
                    {
                        m_BtnClaim.isEnabled = true;
                        _LabelClaim.text = Localization.Get("claim");
                    }
                    else if (!isclaim && !canClaim)
                    {
                        m_BtnClaim.isEnabled = false;
                        _LabelClaim.text = Localization.Get("claim");
                    }
                }

                break;
            }
        }
    }

    public void OnBtnClaimClicked()
    {
        // _settingId stays 0 until SetupPageDetail stores an id, so pressing claim before that
        // does nothing.
        if (_settingId != 0)
        {
            Utility.showLoadingIndicator(false, 0.5f);

            Hashtable param = new Hashtable();
            param.Add("id", _settingId);

            ManagerQuest.Instance.UpdateActivity();

            // On success OnSuccessClaim runs; on failure only the half loading indicator is
            // hidden, leaving the button as it was.
            APIRequest.APICall(APIPath.ClaimDailyQuestActivityReward, NetworkHandler.HTTP_METHOD_POST, param, OnSuccessClaim, Utility.hideHalfLoadingIndicator, 10f);

        }
    }

    public void OnSuccessClaim(SimpleJSON.JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        // The opener uses this callback to mark its matching box Opened and refresh quest
        // notifications.
        if (OnGuildDonateRewardClaimed != null)
        {
            OnGuildDonateRewardClaimed(_settingId);
        }

        m_BtnClaim.isEnabled = false;
        _LabelClaim.text = Localization.Get("claimedAlready");

        GameObject lvUp = Instantiate(Resources.Load("Prefabs/Other/LvUp")) as GameObject;
        string lvUp_play = "play";
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingEXP);

        lvUp.transform.parent = transform;
        lvUp.transform.localScale = new Vector3(3, 3, 1);
        lvUp.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(lvUp, 1000);
        SkeletonAnimation spine = lvUp.GetComponentInChildren<SkeletonAnimation>();

        if (spine != null)
        {
            spine.state.SetAnimation(0, lvUp_play, false);
            GameObject.Destroy(lvUp, 4f);
        }
    }

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }
}
