/*
 * Holds two mail UI pieces. MailPopupPage shows one mail in detail with its attachments and lets
 * the player claim or delete it. MailSelect is one list row that shows a mail's summary and
 * reports taps. Both work on the MailData objects from the player's mail dictionary, so the
 * popup's handlers change those objects in place and then call RefreshMailBox. The mailbox page
 * points RefreshMailBox at its list rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class MailPopupPage : PopupPageContainer
{
    //Title
    [SerializeField]
    protected UILabel m_Title;

    //Content
    [SerializeField]
    protected UILabel m_Content;
	
    [SerializeField]
	protected UILabel m_Sender;
	
    [SerializeField]
	protected UILabel m_CreateTime;

    //AttachmentPref
    [SerializeField]
    protected GameObject m_AttachmentPref;

    //MainGrid
    [SerializeField]
    protected UIGrid m_MainGrid;

    //BtnClaim
    [SerializeField]
    protected UIButton m_BtnClaim;

    [SerializeField]
    protected UIButton m_BtnDelete;

    public UIScrollView rewardScrollView;
    
    /// <summary>
    /// The mail being shown; it is the object passed in by the mailbox page, so changes made here
    /// show up in the list after refresh.
    /// </summary>
    MailData m_MailData;
	/// <summary>
	/// Set when a claim or delete request is sent, and cleared only in the success handlers.
	/// </summary>
	bool _waitingResponse;
	/// <summary>
	/// Blocks OnClaim after a claim has been sent; only SetupMailData clears it.
	/// </summary>
	public bool isClaiming;
	
	public delegate void RefreshMailBoxDelegate();
    public RefreshMailBoxDelegate RefreshMailBox;
	
    /// <summary>
    /// Success handler for ClaimMailReward. It marks the mail claimed and not new with the server's
    /// expiry and swaps the claim button for delete. It then refreshes the mailbox list, shows a
    /// toast and starts closing the popup.
    /// </summary>
    void ClaimMailCallback(SimpleJSON.JSONNode response)
    {
        Utility.hideHalfLoadingIndicator();

        _waitingResponse = false;
		SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);

        if (m_MailData != null)
        {
	        m_MailData.Claimed = true;
			m_MailData.NewMail = false;
            m_MailData.ExpiryTime = response["expiry_time"].AsInt;
        }
        RefreshBtnStates();
        if (RefreshMailBox != null)
        {
            RefreshMailBox();
        }

		PopupAlert.ShowAlertMessage (Localization.Get ("popup_collect_success"), 1.5f, "FFFFFFFF", PopupAlertType.GET_ITEM);
        StartCoroutine (closePopup (true));
    }

    /// <summary>
    /// Success handler for DeleteMail. It flags the mail deleted locally so that the mailbox
    /// rebuild drops it, then closes the popup.
    /// </summary>
    void DeleteMailCallback(SimpleJSON.JSONNode response)
    {
        _waitingResponse = false;

        if (m_MailData != null)
        {
            m_MailData.Deleted = true;
			m_MailData.NewMail = false;
        }
        if (RefreshMailBox != null)
        {
            RefreshMailBox();
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        Utility.hideHalfLoadingIndicator();
        OnClose();
    }

    /// <summary>
    /// Claim and delete never show together: claim appears only while an attachment is unclaimed,
    /// and delete appears otherwise. Topping mail keeps delete visible but greyed, with its
    /// collider off so it cannot be tapped. Other mail types get white and the collider back,
    /// because the popup is reused across mails.
    /// </summary>
    void RefreshBtnStates()
    {
        if (m_MailData != null)
        {
            m_BtnClaim.gameObject.SetActive(m_MailData.HasAttachment && !m_MailData.Claimed);
            m_BtnDelete.gameObject.SetActive(!m_MailData.HasAttachment || m_MailData.Claimed);

            if (m_MailData.Mailtype == (int)MailData.MailType.Topping)
            {
                UISprite button = m_BtnDelete.gameObject.GetComponent<UISprite>();
                button.color = new Color (0.3f, 0.3f, 0.3f);
                m_BtnDelete.gameObject.GetComponent<BoxCollider>().enabled = false;
            }
            else
            {
                m_BtnDelete.gameObject.GetComponent<UISprite>().color = Color.white;
                m_BtnDelete.gameObject.GetComponent<BoxCollider>().enabled = true;
            }
        }
    }
	
    // Use this for initialization
    protected void Start()
    {
        base.Start();
    }

    protected void Update()
    {

    }
	
    #region Public Functions
    public override void OnClose()
    {
        base.OnClose();
    }

    /// <summary>
    /// The blocked sound plays on every press. A claim is sent only when nothing is pending and the
    /// mail exists, is not deleted, has not expired and has an unclaimed attachment. Example: a
    /// mail whose ExpiryTime is not above the server clock sends nothing.
    /// </summary>
    public void OnClaim()
    {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		
        if (isClaiming)
        {
            return;
        }
        if (_waitingResponse == false && m_MailData != null && !m_MailData.Deleted && m_MailData.ExpiryTime > GameTime.Instance.ServerUnixForCountDown
			&& m_MailData.HasAttachment && m_MailData.Claimed == false)
        {
            _waitingResponse = true;
			Hashtable requestData = new Hashtable();
			requestData.Add ("mail_id", m_MailData.MailID);
			Utility.showLoadingIndicator(false, 0.5f);
			APIRequest.APICall (APIPath.ClaimMailReward, NetworkHandler.HTTP_METHOD_POST, requestData, ClaimMailCallback);
		    isClaiming = true;
    	}
	}

    /// <summary>
    /// Deletes one mail (delete_all = 0) only when no request is pending and the mail is finished,
    /// meaning it has no attachment or is claimed. Any other press, including one made while
    /// waiting, plays the blocked sound instead.
    /// </summary>
    public void OnDeleteClick()
    {
        if (false == _waitingResponse && m_MailData != null)
        {
            if (!m_MailData.HasAttachment || m_MailData.Claimed)
            {
                _waitingResponse = true;
                Hashtable requestData = new Hashtable();
                requestData.Add("mail_id", m_MailData.MailID);
                requestData.Add("delete_all", 0);

				Utility.showLoadingIndicator(false, 0.5f);
				APIRequest.APICall (APIPath.DeleteMail, NetworkHandler.HTTP_METHOD_POST, requestData, DeleteMailCallback);

                return;
            }
        }
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
    }

    /// <summary>
    /// Loads a mail into the reused popup. It fills the text, sets the buttons, rebuilds the
    /// attachment icons from playerData.MailAttachments for this MailID, and scrolls the reward
    /// strip back to its start. A null mail only resets the title and isClaiming.
    /// </summary>
    public void SetupMailData(MailData mailData)
    {
		// Also set the title label for this page.
		TitleLabel.text = Localization.Get("mail");
		
		m_MailData = mailData;
        
		if (m_MailData != null)
        {
            m_Title.text = m_MailData.Title;
            m_Content.text = m_MailData.Content;
			m_Sender.text = Converter.GetGameSystemNameString(m_MailData.SenderID);
	        // CreateTime is a Unix timestamp, shown as day/month/year.
	        m_CreateTime.text = Utility.UnixtimeToDateTime(m_MailData.CreateTime, true).ToString("dd/MM/yyyy");
    
            RefreshBtnStates();
            PlayerData playerData = MainGameController.RunningGame.playerInfo;
            
            List<RewardData> attachments = null;
            // The grid is cleared before the icons are added, because the popup is reused
            // across mails. This happens for every mail.
            foreach(Transform child in m_MainGrid.GetChildList())
			{
	        	m_MainGrid.RemoveChild(child);
	        	NGUITools.Destroy(child.gameObject);
	        }
            if (playerData.MailAttachments.ContainsKey (m_MailData.MailID))
            {
                attachments = playerData.MailAttachments[m_MailData.MailID];
				foreach(RewardData rd in attachments)
				{
					GameObject attachmentObj = UnityEngine.Object.Instantiate(m_AttachmentPref) as GameObject;
		            attachmentObj.transform.parent = m_MainGrid.transform;
		            attachmentObj.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
		            RewardIconController rc = attachmentObj.GetComponent<RewardIconController>();
				    if (rc != null)
				    {
				        rc.petIcon.setDepth(10);
				        rc.SetupRewardData(rd);
				    }
				}
            }
            m_MainGrid.Reposition();
		    rewardScrollView.horizontalScrollBar.value = 0f;
	    }
		// Reset so that a popup reused for another mail accepts claims again.
		isClaiming = false;
    }
    #endregion
}
/// <summary>
/// One pooled list row. The mailbox page assigns onMailClicked and the mail each time it fills the
/// row.
/// </summary>
public class MailSelect : MonoBehaviour
{
    public delegate void mailSelectClickedDelegate(MailSelect sender);
    public mailSelectClickedDelegate onMailClicked;

    [SerializeField]
    protected UILabel m_LabelSender;

    [SerializeField]
    protected UILabel m_LabelTitle;
	
    [SerializeField]
    protected UILabel m_LabelExpriy;
	
    [SerializeField]
    protected UISprite m_MailIcon;
	
    [SerializeField]
    protected UISprite m_newIcon;
	
    [SerializeField]
    protected UISprite m_ReadIcon;
	
    [SerializeField]
    protected UISprite m_ClaimedIcon;

    MailData m_MailData;
    
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

	public MailData GetMailData
    {
        get
		{
	        return m_MailData; 
        }
    }

    public void setMailData(MailData mailData)
    {
	    m_MailData = mailData;
	    updateMaildata();
    }
    
    /// <summary>
    /// Refreshes all visuals from m_MailData: new badge, expiry text, type icon, title, sender and
    /// the read or claimed stamp. An ExpiryTime of 0 gives an empty expiry label. Otherwise the
    /// remaining seconds are converted to days. Example: if SecondsToDay returns 3 the label reads
    /// "3 " plus the mailAutoDelete text; if it returns 0 it reads "&lt; 1 " plus that text.
    /// </summary>
    public void updateMaildata()
    {
	    isNewMail = (m_MailData != null && m_MailData.NewMailCheck ());

        if (m_MailData.ExpiryTime == 0)
        {
            setExpiryString(string.Empty);
        }
        else
        {
            int daysLeft = Converter.SecondsToDay(m_MailData.ExpiryTime - (int)GameTime.Instance.ServerUnixForCountDown);
	        setExpiryString((m_MailData == null) ? string.Empty : ((daysLeft != 0 ? daysLeft + " " : "< 1 ") + Localization.Get ("mailAutoDelete")));
        }

        // The type setter reads m_MailData for Topping mail, so the mail must be stored before
        // this runs.
        setMailType = (MailData.MailType)m_MailData.Mailtype;
        setTitle((null == m_MailData)?"No Title":m_MailData.Title);
        setSender (Localization.Get ("mailSender") + ": " + Converter.GetGameSystemNameString((null == m_MailData)? GameSystem.SYSTEM: m_MailData.SenderID));
        
        // The read stamp applies only to attachment-free mail and the claimed stamp only to mail
        // with an attachment, so at most one of them shows.
        m_ReadIcon.gameObject.SetActive(!m_MailData.HasAttachment && m_MailData.Read);
        m_ClaimedIcon.gameObject.SetActive(m_MailData.HasAttachment && m_MailData.Claimed);

		//special adjust because only this files has free aspectRatio. fine tune.
        if (m_ReadIcon.gameObject.activeInHierarchy)
        {
			m_ReadIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            m_ReadIcon.MakePixelPerfect();
            m_ReadIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            m_ReadIcon.height = 78;
        }
        if (m_ClaimedIcon.gameObject.activeInHierarchy)
        {
            m_ClaimedIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            m_ClaimedIcon.MakePixelPerfect();
            m_ClaimedIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            m_ClaimedIcon.height = 78;
        }
    }

    #region Public Setter
    /// <summary>
    /// The getter reports NGUI's visibility of the badge, while the setter toggles the badge's
    /// GameObject.
    /// </summary>
    public bool isNewMail
    {
        get { return m_newIcon.isVisible; }
		
        set
		{
	        m_newIcon.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Write-only. Topping mail borrows the Gift icon when it has an attachment, and the
    /// announcement icon otherwise. A type outside the switch leaves the bare "Icon_" prefix.
    /// </summary>
    public MailData.MailType setMailType
    {
		set
		{
			string spriteName = "Icon_";
			
			switch(value)
			{
				case MailData.MailType.System:
					spriteName += "Annoucement";
					break;
				case MailData.MailType.Reward:
					spriteName += "Gift";
					break;
				case MailData.MailType.Compensation:
					spriteName += "Compensation";
					break;
				case MailData.MailType.Shop:
					spriteName += "Shop";
					break;
				case MailData.MailType.Topping:
					if (m_MailData.HasAttachment) 
					{
						spriteName += "Gift";	
					}
					else
					{
						spriteName += "Annoucement";
					}
					break;
			}
            m_MailIcon.spriteName = spriteName;
        }
	}

    public void setExpiryString(string expiryString)
    {
        m_LabelExpriy.text = expiryString;
    }
	
	
    public void setTitle(string title)
    {
        m_LabelTitle.text = title;
    }
	
	
    public void setSender(string sender)
    {
        m_LabelSender.text = sender;
    }
    #endregion

    #region Event Functions
    /// <summary>
    /// Acts only when the event came from this row. The global Utility.IS_CLICKED flag blocks all
    /// other row taps until DelayOnMailClicked clears it 0.2 seconds later.
    /// </summary>
    public void onMailClick(MailSelect sender)
    {
        if (sender == this)
        {
            if (Utility.IS_CLICKED) return;
            Utility.IS_CLICKED = true;
            Invoke("DelayOnMailClicked", 0.2f);
        }
    }

    /// <summary>
    /// Invoke finds this method by its name string, so the name must match the call above. It hides
    /// the new badge before notifying the page.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    void DelayOnMailClicked()
    {
        isNewMail = false;
        if (onMailClicked != null) onMailClicked(this);

        Utility.IS_CLICKED = false;
    }
    #endregion
}
