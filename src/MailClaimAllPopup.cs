/*
 * Popup that lists the rewards from a claim-all response as pooled reward icons. InitPage must run
 * first: it sets the labels and starts the pool with AttachmentIconUpdate as the cell filler.
 * SetAllMailRewards then flattens the reward dictionaries in the response into one list and hands
 * that list to the pool.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;

public class MailClaimAllPopup : PopupPageContainer
{

    [SerializeField]
    protected UIScrollModule m_ScrollModule;
    [SerializeField]
	protected UILabel m_LabClose;
	
    [SerializeField]
	protected UILabel m_Message;
	
    void AttachmentIconUpdate(GameObject go, System.Object data)
    {
        RewardIconController ric = go.GetComponent<RewardIconController>();
        ric.SetupRewardData((RewardData)data);
    }
    
    
    // Use this for initialization
    protected void Start()
    {
        base.Start();
    }
    
    public void InitPage()
    {
        TitleLabel.text = Localization.Get("claimAllPopupTitle");
        m_LabClose.text = Localization.Get("close");
        m_Message.text = Localization.Get("claimAllPopupMsg");
        StartCoroutine(m_ScrollModule.initPool(15, AttachmentIconUpdate, 5, 2));

    }
    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }
	
	/// <summary>
	/// Entries appear in the dictionaries' enumeration order, one icon per RewardData; rewards of
	/// the same kind are not merged.
	/// </summary>
	public void SetAllMailRewards(SimpleJSON.JSONNode responseNode, string key = "rewards")
	{
		List<object> convertRewards = new List<object>();
		Dictionary<int, Dictionary<string, RewardData>> sortedRefillRewards = 
			Utility.ConvertJsonToRewardData(responseNode[key]);
		//1. flatten the data.
		convertRewards = (from x in sortedRefillRewards from v in x.Value select v.Value).Cast<object>().ToList();
		//2. set the data and model count.
		m_ScrollModule.SetDataList(convertRewards);
	}
}
