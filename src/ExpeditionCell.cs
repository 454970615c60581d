/*
 * Shows one expedition slot in either a live countdown or a finished reward list, and lets the
 * player pay gems to skip the wait. SetUpExpeditionCell must run before Unity calls Start, because
 * Start reads the Mode it sets to decide whether to begin ticking. Each one-second tick redraws
 * the timer and recomputes GemCost, which OnSkip then charges. Rewards arrive either through
 * SetUpReward, from the skip callback, or lazily through the GetRewardData delegate when
 * ShowReward finds none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expedition cell.
/// </summary>
public class ExpeditionCell : MonoBehaviour
{
    public delegate void ProcessEndDelegate();

    public delegate void GetRewardDataDelegate(System.Action<List<RewardData>> OnComplete);

    /// <summary>
    /// Receives the gem cost, the seconds still remaining, a callback taking the granted rewards,
    /// and a callback taking a new finish time.
    /// </summary>
    public delegate void SkipPrcoessDelegate(int gemCost, long remainTime, System.Action<List<RewardData>> OnComplete, System.Action<long> RemainTimeUpdate);

    public ProcessEndDelegate CellProcessEnd;

    public GetRewardDataDelegate GetRewardData;

    public SkipPrcoessDelegate SkipProcess;
    
    public UILabel BattleNumberLabel;

    public UILabel FinishLabel;

    public UILabel CountDownLabel;

    public UILabel SkipRequireLabel;

    public UIGrid RewardGrid;

    public UIButton SkipButton;

    public GameObject RewardObj;

    public GameObject DetailContainerObj;

    public GameObject ProcessContainerObj;

    /// <summary>
    /// Recomputed on every countdown tick, so OnSkip charges the price shown at the most recent
    /// tick.
    /// </summary>
    private int GemCost;

    private long FinishTime;

    public enum DisplayMode
    {
        Finish,

        Process
    }

    /// <summary>
    /// Read only once, in Start; changing it later does not start or stop the countdown.
    /// </summary>
    public DisplayMode Mode;

    private static int GemCostPerMin
    {
        get {
            return ServerSettingManager.Instance.expeditionSpeedCostPerMin;
        }
    }

    /// <summary>
    /// The view is chosen against the server clock, and FinishTime is stored afterwards; the
    /// countdown reads the field on each tick, so a later call also moves a running timer.
    /// </summary>
    public void SetUpExpeditionCell(long FinishTime)
    {
        if (FinishTime > GameTime.Instance.ServerUnixForCountDown)
        {
            Mode = DisplayMode.Process;
            ShowProcess();
        }
        else
        {
            Mode = DisplayMode.Finish;
            ShowReward();
        }
        this.FinishTime = FinishTime;
        

        // Undoes the disable done in OnSkip, since OnSkip passes this method as its finish-time
        // callback.
        SkipButton.GetComponent<BoxCollider>().enabled = true;
    }

    // Use this for initialization
    void Start()
    {
        switch (Mode)
        {
            case DisplayMode.Process:
                StartCountDown();
                break;

            case DisplayMode.Finish:
                break;
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    protected List<RewardData> rewards;

    public void SetUpReward(List<RewardData> rewards)
    {
        this.rewards = rewards;
    }

    private IEnumerator ICountdown;

    /// <summary>
    /// The same enumerator is kept and reused, so starting again resumes it rather than creating a
    /// second loop.
    /// </summary>
    private void StartCountDown()
    {
        if (ICountdown == null)
        {
            ICountdown = StartCountDownCR();
        }
        StartCoroutine(ICountdown);
    }

    private WaitForSeconds CountDownDelay;

    private IEnumerator StartCountDownCR()
    {
        // FinishTime is never changed in this loop, so in practice it ends only through
        // StopCountDown.
        while (FinishTime > 0)
        {
            UpdateCountDownText();
            if (CountDownDelay == null)
            {
                CountDownDelay = new WaitForSeconds(1.0f);
            }
            yield return CountDownDelay;
        }

        ICountdown = null;
    }

    /// <summary>
    /// ICountdown is not cleared here, so ShowReward runs again on every later call.
    /// </summary>
    private void StopCountDown()
    {
        if (ICountdown != null)
        {
            StopCoroutine(ICountdown);
            ShowReward();
        }
    }

    private void UpdateCountDownText()
    {
        System.TimeSpan timespan = System.TimeSpan.FromSeconds(FinishTime - GameTime.Instance.ServerUnixForCountDown);
        // 3725 seconds shows as 01:02:05, while 125 seconds shows as 02:05.
        if (timespan.TotalSeconds > 3600)
        {
            CountDownLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds);
        }
        else
        {
            CountDownLabel.text = string.Format("{0:D2}:{1:D2}", timespan.Minutes, timespan.Seconds);
        }
        // Each started block of expeditionTimePerAP seconds costs GemCostPerMin gems; with a block
        // of 60 and a rate of 2, 125 seconds gives ceil(2.08) = 3 blocks, so 6 gems.
        GemCost = Mathf.CeilToInt((float)timespan.TotalSeconds / ServerSettingManager.Instance.expeditionTimePerAP) * GemCostPerMin;
        SkipRequireLabel.text = GemCost.ToString();
        
        if (timespan.TotalSeconds <= 0)
        {
            StopCountDown();
        }
    }

    public void OnSkip()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // This compares against the GemCost from the last tick, which can differ slightly from the
        // cost when the dialog is confirmed.
        if (MainGameController.RunningGame.playerInfo.GemsAmount >= GemCost)
        {
            Utility.ShowConfirmDialog(
                Localization.Get("expeditionSpeed"),
                Localization.Get("speedConfirm").Replace("@num", GemCost.ToString()),
                () =>
                {
                    if (SkipProcess != null)
                    {
                        // The collider is turned off so the skip cannot be sent twice while the
                        // request is pending.
                        SkipButton.GetComponent<BoxCollider>().enabled = false;

                        SkipProcess(GemCost, FinishTime - GameTime.Instance.ServerUnixForCountDown, (List<RewardData> rewardList) =>
                        {
                            // Rewards are stored first, so the ShowReward call inside
                            // StopCountDown finds them and skips the GetRewardData fetch.
                            SetUpReward(rewardList);
                            StopCountDown();
                        }, SetUpExpeditionCell);
                    }
                }, null, true, false);
        }
        else
        {
            Utility.ShowGemNotEnoughDialog();
        }
    }

    /// <summary>
    /// With no rewards, it asks GetRewardData and calls itself again with the result; if that
    /// delegate is also unset, nothing is shown.
    /// </summary>
    public void ShowReward()
    {
        if (rewards != null)
        {
            try
            {
                ProcessContainerObj.SetActive(false);
                DetailContainerObj.SetActive(true);

                foreach (RewardData reward in rewards)
                {
                    if (reward == null) continue;
                    GameObject RewardIcon = Instantiate(RewardObj);
                    RewardIconController controller = RewardIcon.GetComponent<RewardIconController>();
                    if (controller != null)
                    {
                        controller.SetupRewardData(reward);
                        controller.transform.parent = RewardGrid.transform;
                        controller.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                        // Setting the depth above BattleNumberLabel's depth draws the icons over
                        // the cell's labels.
                        controller.setDepth(BattleNumberLabel.depth + 5);
                    }
                    RewardGrid.Reposition();
                }

                // Raised only after every icon is built; an exception thrown while building them
                // is caught below and skips this call.
                if (CellProcessEnd != null) CellProcessEnd();
            }
            catch { }
        }
        else if (GetRewardData != null)
        {
            GetRewardData((rewards) =>
            {
                this.rewards = rewards;
                ShowReward();
            });
        }

    }

    /// <summary>
    /// Only the process container is switched on; the detail container is left as it was.
    /// </summary>
    public void ShowProcess()
    {
        ProcessContainerObj.SetActive(true);
    }
}
