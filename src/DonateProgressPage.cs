/*
 * Shows a guild donation progress bar and a row of reward boxes, each in a Closed, Reached or
 * Opened state. The owning page passes reward settings to SetRewardBoxData before it sets
 * CurrentDonationPoint, because the last stage's point need replaces the bar's maximum. Clicking a
 * box opens a claim popup for that stage. A successful claim marks both the cached JSON and the
 * box as received, so data later read through rewardData reflects it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class DonateProgressPage : MonoBehaviour
{
    /// <summary>
    /// Bar maximum. It starts at 160 and is replaced by the last stage's oblation_point_need once
    /// reward data arrives.
    /// </summary>
    private int MAX_DONATE_SCORE = 160;
    private const int MAX_DONATE_REWARD_STAGE = 4;

    [SerializeField] protected UIProgressBar m_ProgressBar;
    [SerializeField] protected UILabel m_Title;
    [SerializeField] protected UILabel m_CurrentDonatePoint;

    /// <summary>
    /// Must hold at least MAX_DONATE_REWARD_STAGE boxes, since SetRewardBoxData indexes 0 to 3
    /// without checks.
    /// </summary>
    [SerializeField] protected List<RewardBoxModule> m_BoxList;
    [SerializeField] protected GameObject m_PopupPref;
    [SerializeField] protected HUDText m_FloatingText;

    private int _currentDonation = 0;
    private JSONNode _rewardData;

    public JSONNode rewardData { get { return _rewardData; } }

    /// <summary>
    /// Received takes priority: (true, true) gives Opened, (true, false) gives Reached, and (false,
    /// false) gives Closed.
    /// </summary>
    RewardBoxModule.RewardBoxState getState(bool available, bool received)
    {
        RewardBoxModule.RewardBoxState state = RewardBoxModule.RewardBoxState.Closed;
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


    public void DidAppear()
    {
        // Raises the box panel's sorting order by 2 and each box particle's order by 1. These
        // increments add up on every call, and the first box must exist.
        var parent = m_BoxList[0].transform.parent;
        parent.GetComponent<UIPanel>().sortingOrder += 2;
        for (int i = 0; i < m_BoxList.Count; i++)
        {
            var pr = m_BoxList[i].m_Particle.GetComponent<ParticleSystemRenderer>();
            pr.sortingOrder += 1;
        }        
    }

    // Use this for initialization
    void Start()
    {
        m_Title.text = global::Localization.Get("currentDonateProgress");
    }

    public int CurrentDonationPoint
    {
        get
        {
            return _currentDonation;
        }
        set
        {
            _currentDonation = value;
            SetProgressBar(_currentDonation);
            m_CurrentDonatePoint.text = _currentDonation + "";
        }
    }

    public void SetProgressBar(int value)
    {
        // Multiplying by 1.0f avoids integer division: 80 points against a maximum of 160 gives
        // 0.5.
        m_ProgressBar.value = (1.0f * value) / MAX_DONATE_SCORE;
    }

    public void SetRewardBoxData(JSONNode nodeData)
    {
        _rewardData = nodeData;

        if (nodeData != null)
        {
            for (int i = 0; i < MAX_DONATE_REWARD_STAGE; i++)
            {
                m_BoxList[i].ID = _rewardData[i]["id"].AsInt;
                m_BoxList[i].LabelString = (string)_rewardData[i]["oblation_point_need"];
                m_BoxList[i].onRewardBoxDelegateClicked = OnRewardBoxClicked;
                m_BoxList[i].isLast = (i + 1) == MAX_DONATE_REWARD_STAGE;
                // The flags arrive as numbers, and any non-zero value counts as true.
                m_BoxList[i].BoxState = getState(!(_rewardData[i]["available"].AsInt == 0), !(_rewardData[i]["received"].AsInt == 0));
                if ((i + 1) == MAX_DONATE_REWARD_STAGE)
                {
                    MAX_DONATE_SCORE = _rewardData[i]["oblation_point_need"].AsInt;
                }
            }
        }
        else
        {
            // Without data, every box is reset to Closed with no ID or label. The click delegate,
            // isLast and the bar maximum keep their previous values.
            for (int i = 0; i < MAX_DONATE_REWARD_STAGE; i++)
            {
                m_BoxList[i].ID = 0;
                m_BoxList[i].LabelString = string.Empty;
                m_BoxList[i].BoxState = getState(false, false);
            }
        }
    }

    public void PointIncreaseAnimation(int points)
    {
        StartCoroutine(DonateAnimation(points));
    }

    //------UI功能------
    IEnumerator DonateAnimation(int points)
    {
        var floatingText = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        floatingText.transform.parent = m_FloatingText.transform.parent;
        floatingText.transform.localScale = Vector3.one;

        floatingText.transform.localPosition = m_FloatingText.transform.localPosition;
        Utility.ResetRenderOrder(floatingText, 400, true);
        var skeleton = floatingText.GetComponentInChildren<SkeletonAnimation>();

        // The effect is destroyed four seconds after it starts playing. The floating points number
        // follows 0.2 seconds later, in the label's colour.
        if (skeleton != null)
        {
            skeleton.state.SetAnimation(0, "play", false);
            Destroy(floatingText, 4f);
        }

        yield return new WaitForSeconds(0.2f);

        m_FloatingText.Add(points, m_CurrentDonatePoint.color, 0);
    }

    void OnRewardBoxClicked(int boxID)
    {
        if (_rewardData != null)
        {
            // Box IDs are treated as 1-based positions in the reward array, so box 3 reads entry
            // 2.
            JSONNode data = _rewardData[boxID - 1];

            if (_rewardData != null && data != null)
            {
                GameObject popup = CommonMethod.ShowPopUpPage(m_PopupPref, false);
                popup.GetComponent<GuildDonateRewardPopup>().OnGuildDonateRewardClaimed = OnRewardClaimed;
                popup.GetComponent<GuildDonateRewardPopup>().SetupPageDetail(data);
            }
        }
    }

    void OnRewardClaimed(int rewardID)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);

        if (_rewardData != null)
        {
            int itemIndex = rewardID - 1;
            // Updates the cached JSON so that rewardData, which GuildAltar copies when leaving,
            // shows the claim without a new request.
            _rewardData[itemIndex]["available"] = "0";
            _rewardData[itemIndex]["received"] = "1";
            m_BoxList[itemIndex].BoxState = getState(false, true);
        }
    }
}
