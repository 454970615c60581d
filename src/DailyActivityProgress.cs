/*
 * Shows daily quest activity progress as a progress bar, a score label and a row of reward boxes.
 * SetRewardBoxData configures one box per server activity setting and takes each box's state from
 * the running game's score and claimed-stage bitmask. It also rescales the bar to the highest
 * target score and then assigns CurrentActivityPoint, whose setter redraws the bar and label. On
 * later calls, a changed score first plays an effect with floating text showing the difference.
 * Clicking a box opens a reward popup for the matching setting, and a successful claim marks that
 * box opened and asks the quest manager to refresh notifications.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyActivityProgress : MonoBehaviour
{
    #region Components
    [SerializeField]
    protected UIProgressBar m_ProgressBar;
    [SerializeField]
    protected UILabel m_Title;
    [SerializeField]
    protected UILabel m_CurrentDonatePoint;
    public List<RewardBoxModule> m_BoxList;

    [SerializeField]
    protected GameObject m_PopupPref;

    [SerializeField]
    protected HUDText m_FloatingText;
    #endregion

    private int _currentDonation;
    private SimpleJSON.JSONNode _rewardData;

    int MAX_ACTIVITY_REWARD_STAGE = 4;
    int MAX_ACTIVITY_SCORE = 120;

    public SimpleJSON.JSONNode rewardData
    {
        get { return _rewardData; }
    }

    /// <summary>
    /// Received takes priority over available, so a claimed box shows Opened even when its target
    /// is met; with neither flag set the box is Closed.
    /// </summary>
    private RewardBoxModule.RewardBoxState getState(bool available, bool received)
    {
        var state = RewardBoxModule.RewardBoxState.Closed;

        if (received)
        {
            state = RewardBoxModule.RewardBoxState.Opened;
        }
        else if (available)
        {
            state = RewardBoxModule.RewardBoxState.Reached;
        }

        return state;
    }

    void Awake()
    {
    }

    #region Do Function
    public void DidAppear()
    {
        // Sorting orders are raised relative to their current values, so each call stacks further;
        // m_BoxList needs at least one entry because its first box's parent panel is used.
        transform.parent.GetComponent<UIPanel>().sortingOrder += 1;

        m_BoxList[0].transform.parent.GetComponent<UIPanel>().sortingOrder += 2;

        for (int i = 0; i < m_BoxList.Count; ++i)
        {
            var particle = m_BoxList[i].m_Particle.GetComponent<ParticleSystemRenderer>();
            particle.sortingOrder += 2;
        }
    }
    #endregion Do Function

    /// <summary>
    /// 捐獻獲得分數，進度條作用
    /// </summary>
    public int CurrentActivityPoint
    {
        get { return _currentDonation; }
        set
        {
            _currentDonation = value;
            SetProgressBar(_currentDonation);
            m_CurrentDonatePoint.text = _currentDonation + string.Empty;
        }
    }

    public void SetProgressBar(int value)
    {
        // The bar is a fraction of the highest target score; for example, 30 points against a
        // maximum of 120 gives 0.25.
        m_ProgressBar.value = (1f * value) / MAX_ACTIVITY_SCORE;
    }

    bool isFirstSetup = true;

    public void SetRewardBoxData()
    {
        // The number of configured boxes comes from the server settings, and m_BoxList is indexed
        // directly, so it must hold at least that many entries.
        MAX_ACTIVITY_REWARD_STAGE = ServerSettingManager.Instance.dailyQuestActivitySettingList.Count;
        // Reset here and rebuilt below as the largest targetScore, so the bar's full length always
        // matches the last stage.
        MAX_ACTIVITY_SCORE = 0;

        DailyQuestActivityData questActivityData = MainGameController.RunningGame.dailyQuestActivityData;
        if (MAX_ACTIVITY_REWARD_STAGE > 0)
        {
            for (int i = 0; i < MAX_ACTIVITY_REWARD_STAGE; ++i)
            {
                DailyQuestActivitySetting setting = ServerSettingManager.Instance.dailyQuestActivitySettingList[i];

                m_BoxList[i].ID = setting.id; //settinf.id = 組件要給的ID
                m_BoxList[i].LabelString = setting.targetScore.ToString();
                m_BoxList[i].onRewardBoxDelegateClicked = OnRewardBoxClicked;
                m_BoxList[i].isLast = i + 1 == MAX_ACTIVITY_REWARD_STAGE;
                // Box ID n is read from bit n-1 of claimedStage. For example, with claimedStage 5
                // (binary 101), box 1 shows Opened, while box 2 shows Reached if the score meets
                // its target and Closed otherwise.
                m_BoxList[i].BoxState = getState(questActivityData.currentScore >= setting.targetScore, (questActivityData.claimedStage >> (m_BoxList[i].ID - 1) & 1) == 1) ;

                if (setting.targetScore > MAX_ACTIVITY_SCORE)
                {
                    MAX_ACTIVITY_SCORE = setting.targetScore;
                }
            }
        }
        else
        {
            // With no settings, every box is blanked to ID 0, an empty label and Closed, and the
            // maximum score stays 0.
            for (int i = 0; i < m_BoxList.Count; ++i)
            {
                m_BoxList[i].ID = 0;
                m_BoxList[i].LabelString = string.Empty;
                m_BoxList[i].BoxState = getState(false, false);
            }
        }

        // This must run before the assignment below because the difference uses the old value. For
        // example, going from 30 to 45 animates +15, while the first call only sets the value.
        if (!isFirstSetup && CurrentActivityPoint != questActivityData.currentScore)
        {
            PointIncreaseAnimation(questActivityData.currentScore - CurrentActivityPoint);
        }

        CurrentActivityPoint = questActivityData.currentScore;

        isFirstSetup = false;
    }

    public void PointIncreaseAnimation(int points)
    {
        StartCoroutine(ActivityAnimation(points));
    }

    IEnumerator ActivityAnimation(int points)
    {
        // The effect is placed at the floating text's position with render order 400, and the
        // point difference appears 0.2 seconds later.
        var particle = Instantiate(Resources.Load("Prefabs/Other/LvUp")) as GameObject;
        particle.transform.parent = m_FloatingText.transform.parent;
        particle.transform.localScale = Vector3.one;
        particle.transform.localPosition = m_FloatingText.transform.localPosition;
        Utility.ResetRenderOrder(particle, 400);

        SkeletonAnimation spine = particle.GetComponentInChildren<SkeletonAnimation>();
        if (spine != null)
        {
            spine.state.SetAnimation(0, "play", false);
            GameObject.Destroy(particle, 4f);
        }
        yield return new WaitForSeconds(0.2f);
        m_FloatingText.Add(points, m_CurrentDonatePoint.color);
    }


    private void OnRewardBoxClicked(int boxID)
    {
        RewardBoxModule selectedBox = null;

        // If no box has this ID, selectedBox stays null.
        foreach (var box in m_BoxList)
        {
            if (box.ID == boxID)
            {
                selectedBox = box;

                break;
            }
        }



        // The popup is told whether this box is already Opened, so it can show the claimed state
        // instead of an active button.
        foreach (var setting in ServerSettingManager.Instance.dailyQuestActivitySettingList)
        {
            if (setting.id == boxID)
            {
                GameObject prefab = CommonMethod.ShowPopUpPage(m_PopupPref);
                prefab.GetComponent<DailyQuestActivityRewardPopup>().OnGuildDonateRewardClaimed = OnRewardClaimed;
                prefab.GetComponent<DailyQuestActivityRewardPopup>().SetupPageDetail(setting.id, selectedBox.BoxState == RewardBoxModule.RewardBoxState.Opened);

                break;
            }
        }
    }

    /// <summary>
    /// The box is marked Opened locally right away, before the quest data refresh completes.
    /// </summary>
    private void OnRewardClaimed(int settingID)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);
        
        foreach (RewardBoxModule box in m_BoxList)
        {
            if (box.ID == settingID)
            {
                box.BoxState = getState(false, true);
                break;
            }
        }

        ManagerQuest.Instance.UpdateDailyQuestActivity(() =>
        {
            //更新每日活動通知
            MissionMainPage.instance.UpdateAllNotificationSign();
        });
    }
}
