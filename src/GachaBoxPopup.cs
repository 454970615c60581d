/*
 * Shows a popup of rewards in a pooled scroll list and can show a currency amount. InitPage must
 * run first: it sets up the pool with AttachmentIconUpdate as the per-icon callback. The
 * SetRewards overloads turn JSON or typed rewards into a List<object> for the scroll module.
 * Rewards are shown either all at once or one more every half second. Icons play a level-up effect
 * once per distinct asset id, up to SHOW_EFFECT_LIMIT, using counters shared across all icon
 * updates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using UniRx;

public class GachaBoxPopup : PopupPageContainer
{
    [SerializeField]
    protected UIScrollModule m_ScrollModule;

    [SerializeField]
    protected UILabel m_LabClose;

    /// <summary>
    /// This is the cap on how many icons get the level-up effect.
    /// </summary>
    private int SHOW_EFFECT_LIMIT = 15;
    private int currentEffectCount;
    public UIButton closeBtn;
    public AssetIconModule currencyIcon;
    public UILabel currencyLabel;
    /// <summary>
    /// These are the asset ids that have already shown the effect; SetRewards does not clear them.
    /// </summary>
    private List<string> ItemList = new List<string>();
    /// <summary>
    /// When true, every icon gets the effect, bypassing both the id check and the limit.
    /// </summary>
    private bool forceShowEffect;

    /// <summary>
    /// The scroll module calls this for each pooled icon with its RewardData.
    /// </summary>
    private void AttachmentIconUpdate(GameObject go, object data)
    {
        var reward = (RewardData)data;
        var temp = go.GetComponent<RewardIconController>();
        temp.SetupRewardData(reward);

        if(reward.RewardType == RewardType.PetFragment)
        {
            temp.petIcon.rarity.gameObject.SetActive(true);
        }

        // For example, the first icon with asset "a" plays the effect, a later icon with "a" does
        // not, and once 15 effects have played no new ids get one.
        if (forceShowEffect || (ItemList.Contains(reward.AssetId) == false && currentEffectCount < SHOW_EFFECT_LIMIT))
        {
            currentEffectCount++;
            ItemList.Add(reward.AssetId);

            var lvUpEffect = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
            lvUpEffect.transform.parent = go.transform;
            lvUpEffect.transform.localScale = new Vector3(1.7f, 1.7f, 1.1f);
            lvUpEffect.transform.localPosition = Vector3.zero;

            Utility.ResetRenderOrder(lvUpEffect, 300, true);
            SkeletonAnimation anim = lvUpEffect.GetComponentInChildren<SkeletonAnimation>();

            if (anim != null)
            {
                anim.state.SetAnimation(0, "play", false);
                // The effect is destroyed after four seconds only when a SkeletonAnimation was
                // found.
                UnityEngine.Object.Destroy(lvUpEffect, 4f);
            }
        }
    }

    protected void Start()
    {
        base.Start();
    }

    public void InitPage()
    {
        TitleLabel.text = Localization.Get("claimAllPopupTitle");
        m_LabClose.text = Localization.Get("close");

        StartCoroutine(m_ScrollModule.initPool(10, AttachmentIconUpdate, 5, 3));
    }

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        if (currencyIcon != null)
            currencyIcon.gameObject.SetActive(false);

        base.OnClose();
    }

    /// <summary>
    /// The nested reward dictionary is flattened and the rewards are shown first; the method then
    /// returns the type of the first Item or Glyph reward, or NONE.
    /// </summary>
    public RewardType SetRewards(JSONNode responseNode, string key = "rewards", bool showWithDelay = false)
    {
        var rewards = new List<object>();
        if (responseNode[key] != null)
        {
            var rewardsDict = Utility.ConvertJsonToRewardData(responseNode[key]);
            foreach (var rewardIdx in rewardsDict)
            {
                foreach (var item in rewardIdx.Value)
                {
                    rewards.Add(item.Value);
                }
            }
        }

        SetRewards(rewards, showWithDelay);

        for (int i = 0; i < rewards.Count; i++)
        {
            if (((RewardData)rewards[i]).RewardType == RewardType.Item || ((RewardData)rewards[i]).RewardType == RewardType.Glyph)
            {
                return ((RewardData)rewards[i]).RewardType;
            }
        }

        return RewardType.NONE;
    }

    public void SetRewards(List<RewardData> rewards, bool showWithDelay = false)
    {
        SetRewards(rewards.Cast<object>().ToList(), showWithDelay);
    }

    private void SetRewards(List<object> rewards, bool showWithDelay = false)
    {
        if (showWithDelay)
        {
            closeBtn.gameObject.SetActive(false);

            // count is captured by the closure. The first tick comes at 0.5 s and one comes every
            // 0.5 s after. With 3 rewards, ticks at 0.5, 1.0 and 1.5 s show 1, 2 and 3 items, and
            // the tick at 2.0 s fails TakeWhile, completing the stream and showing the close
            // button. With no rewards the first tick completes at once. AddTo ties the
            // subscription to this component.
            int count = 0;
            int rewardCount = rewards.Count;
            Observable.Timer(TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(0.5))
                .TakeWhile(x => count < rewardCount)
                .DoOnCompleted(() => { closeBtn.gameObject.SetActive(true); })
                .Subscribe(x =>
                {
                    count++;
                    m_ScrollModule.SetDataList(rewards.Take(count).ToList());

                    if (rewards.Count < 5)
                    {
                        // With fewer than five rewards the grid is shifted 55 left per extra
                        // reward, for example 3 rewards give x = -110. The full count is used, so
                        // the position is fixed from the first tick.
                        m_ScrollModule._listGrid.transform.localPosition = new Vector3((rewards.Count - 1) * (-55), 0, 0);
                    }
                })
                .AddTo(this);
        }
        else
        {
            m_ScrollModule.SetDataList(rewards);

            if (rewards.Count < 5)
            {
                m_ScrollModule._listGrid.transform.localPosition = new Vector3((rewards.Count - 1) * (-55), 0, 0);
            }
        }
    }

    /// <summary>
    /// Both the icon and the label are optional; each is shown only if assigned.
    /// </summary>
    public void SetCurrency(RewardType rewardType, int amount, string assetId)
    {
        if (currencyIcon != null)
        {
            currencyIcon.gameObject.SetActive(true);
            currencyIcon.SetAsset(rewardType, assetId);
        }

        if (currencyLabel != null)
        {
            currencyLabel.gameObject.SetActive(true);
            currencyLabel.text = amount.ToString();
        }
    }
}
