/*
 * Drives one day cell of the sign-in calendar: it shows a reward icon and a day number, and
 * switches between a plain, a claimable and a claimed look. A caller fills the cell through
 * importRewardData, which only records the mode. Start later applies that mode, using the animated
 * playGetReward coroutine when the cell is claimable. The same coroutine is started from outside
 * to make a cell claimed or claimable with a short pulse and a sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardController : MonoBehaviour
{
    /// <summary>
    /// owned (1) and missed (0) match the digits of the sign-in record string, which the popup
    /// casts straight to this enum; toGet and normal are set locally.
    /// </summary>
    public enum CellMode
    {
        normal = -2,
        toGet = -1,
        missed = 0,
        owned = 1,
    }

    [SerializeField]
    private RewardIconController rewardIcon;
    [SerializeField]
    private UILabel lb_day;
    [SerializeField]
    private UILabel lb_finalReward;
    [SerializeField]
    private UIWidget alreadyOwnedContrainer;
    [SerializeField]
    private UIWidget currentRewardController;
    [SerializeField]
    private UISprite backgroundImage;
    [SerializeField]
    private UISprite rewardDayBase;

    protected RewardData rewardData;
    protected SignInEventData.SignInType signType;
    protected CellMode mode = CellMode.normal;

    private float startAnimationDelay;

    public CellMode Mode { get { return mode; } }

	 public UIDragScrollView uIDragScrollView;

	/// <summary>
	/// Start runs after importRewardData, so the stored startAnimationDelay staggers claimable
	/// cells on top of the fixed 0.5 s wait.
	/// </summary>
	void Start () 
    {
        if (mode == CellMode.toGet)                         //為了讓大家注意到今天有獎勵要領取，故意延遲0.5秒
            StartCoroutine(playGetReward(mode, true, 0.5f + startAnimationDelay));
        else
            changeMode(mode, false);  
	}
	
	void Update () 
    {
	
	}

    public void importRewardData(RewardData rewardData, int day, string finalRewardDescription, bool isFinalReward = false, CellMode mode = CellMode.normal, float startAnimationDelay = 0.0f)
    {
        this.rewardData = rewardData;
        rewardIcon.SetupRewardData(rewardData);
        rewardIcon.setDepth(5);
        this.startAnimationDelay = startAnimationDelay;
        lb_day.text = day.ToString();
        lb_finalReward.text = finalRewardDescription;
        this.mode = mode;
        if (isFinalReward)
            lb_finalReward.gameObject.SetActive(false);
        else
            lb_finalReward.gameObject.SetActive(false);
    }

    public void changeMode(CellMode targetMode, bool withAnimation = false, float animationDelay = 0.0f)
    {
        mode = targetMode;
        switch(mode)
        {
            // normal and missed show the same plain cell, with both overlays hidden.
            case CellMode.normal:
            case CellMode.missed:
                alreadyOwnedContrainer.gameObject.SetActive(false);
                currentRewardController.gameObject.SetActive(false);
                break;
            case CellMode.owned:
                alreadyOwnedContrainer.gameObject.SetActive(true);
                currentRewardController.gameObject.SetActive(false);            
                break;
            case CellMode.toGet:           
                alreadyOwnedContrainer.gameObject.SetActive(false);
                currentRewardController.gameObject.SetActive(true);

                break;
        }
    }

    protected void resetAnimation()
    {
    }

    /// <summary>
    /// Waits delay seconds, then pulses the scale to 1.2, then 0.9, then back to 1, over 0.2 s in
    /// total. It switches the mode and plays the seal sound at the smallest point. Without
    /// animation it only switches the mode after the wait.
    /// </summary>
    public IEnumerator playGetReward(CellMode mode, bool withAnimation, float delay = 0.0f)
    {
        yield return new WaitForSeconds(delay);

        if (withAnimation)
        {
            float animationTime = 0.1f;
            CommonMethod.scaleTo(gameObject, new Vector3(1.2f, 1.2f, 1.2f), animationTime, 0f);
            yield return new WaitForSeconds(animationTime);


            animationTime = 0.05f;
            CommonMethod.scaleTo(gameObject, new Vector3(0.9f, 0.9f, 0.9f), animationTime, 0f);
            yield return new WaitForSeconds(animationTime);

            changeMode(mode);
            SoundManger.PlaySound(SoundManger.SoundEffectType.reward_seal);
            animationTime = 0.05f;
            CommonMethod.scaleTo(gameObject, Vector3.one, animationTime, 0f);
            yield return new WaitForSeconds(animationTime);

            yield break;
        }

        changeMode(mode);
    }
}
