/*
 * Shows the player's mailbox as a pooled scrolling list built from the in-memory mail dictionary.
 * It also sends the server calls that mark mail as not new, mark it read, claim all attachments
 * and delete all finished mail. setupMailData is the central rebuild: it filters, sorts and caps
 * the mail, hands the list to the scroll module and toggles the claim-all and delete-all buttons.
 * Each server response handler first updates the shared MailData objects and then calls it.
 * Tapping a row opens one reused popup, which is given setupMailData as its refresh hook.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class MailBoxPage : PageControllerBase
{
	public override void pageSignature ()
	{
		signature = PageSignature.MailBoxPage;
	}
	
	//Images
	public ImageFromFile bgLoader;
	
	#region Protected Properties
	
	[SerializeField]
    protected UIGrid mainGrid;
 
    [SerializeField]
    protected UIScrollView scrollView;
 
    [SerializeField]
    protected GameObject mailElePref;
    
    [SerializeField]
    protected UISprite button;
    
    [SerializeField]
	protected GameObject mailPopup;
    [SerializeField]
	protected GameObject ClaimAllMailPopup;
    
    /// <summary>
    /// Popup created on the first tap and reused for later taps; Unity's null check on a destroyed
    /// object makes mailClicked create a fresh one.
    /// </summary>
    GameObject m_PopupObj;
    /// <summary>
    /// IDs, as strings, of visible mail still flagged new. setupMailData rebuilds this list, and
    /// Start reads it to decide whether to ask the server to clear the new flags.
    /// </summary>
    List<string> _newMailIDList;
    /// <summary>
    /// Mail whose mark-as-read request is pending; OnMarkMailAsReadCallback reads it back because
    /// the callback receives only the response.
    /// </summary>
    int _popupMailID;
    
    UIScrollModule _scrollModule;
    /// <summary>
    /// Placeholder label for an empty mailbox, created the first time the list comes out empty.
    /// </summary>
    UILabel lb_nomail;
	
	#endregion

    #region Private Functions
    /// <summary>
    /// Response handler for MarkMailUnNew. Only when the response carries a "me" node does it clear
    /// the local new flag on every mail, hidden ones included, and empty the pending ID list. The
    /// rows are not redrawn here.
    /// </summary>
    void ClearNewMail(SimpleJSON.JSONNode response)
    {
        if (response["me"] != null)
        {
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		    foreach(KeyValuePair<int, MailData> key in playerData.MailList)
	            {
		            if(key.Value.NewMail == true)
		            {
			            key.Value.NewMail = false;
		            }
	            }
	        if (_newMailIDList != null)
                    _newMailIDList.Clear();
        }
    }
    /// <summary>
    /// Response handler for ClaimAll. Every mail with an attachment is marked claimed and given the
    /// single expiry_time from the response. The list is then rebuilt, and a summary popup is
    /// filled from the response's rewards node.
    /// </summary>
    void ClaimAllMails(SimpleJSON.JSONNode response)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getAll);
	    PlayerData playerData = MainGameController.RunningGame.playerInfo;
        foreach(KeyValuePair<int, MailData> key in playerData.MailList)
	            {
		            if(key.Value.HasAttachment)
		            {
				        key.Value.Claimed = true;
                        key.Value.ExpiryTime = response["expiry_time"].AsInt;
		            }
	            }
	    // Rebuilding first makes the rows show the new claimed state, and it also clears
	    // isClaiming so a later claim-all is accepted.
	    setupMailData();
	    {
                GameObject go = CommonMethod.ShowPopUpPage(ClaimAllMailPopup, false);
                if (go.GetComponent<MailClaimAllPopup>() != null)
                {                    
                    (go.GetComponent<MailClaimAllPopup>()).InitPage();
					go.GetComponent<MailClaimAllPopup>().SetAllMailRewards(response, "rewards");                    
                }		
            button.gameObject.SetActive(false);
            RePositionMailList();
            Utility.hideHalfLoadingIndicator();
        }
    }
    /// <summary>
    /// Response handler for MarkMailAsRead. It updates the mail stored in _popupMailID only if that
    /// mail is still in the dictionary, then rebuilds. The loading indicator is hidden in both
    /// cases.
    /// </summary>
    void OnMarkMailAsReadCallback(SimpleJSON.JSONNode response)
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if(playerData.MailList.ContainsKey(_popupMailID))
        {
        	playerData.MailList[_popupMailID].Read = true;
            playerData.MailList[_popupMailID].ExpiryTime = response["expiry_time"].AsInt;
        	setupMailData();
        }
        Utility.hideHalfLoadingIndicator();
    }
    
    /// <summary>
    /// Pool callback that fills one recycled row. Rows for deleted or expired mail are left as they
    /// are. Otherwise the click delegate is reassigned, so a reused row reports its current mail,
    /// and new mail is also added to _newMailIDList.
    /// </summary>
    void MailCellUpdate (GameObject go, System.Object data)
    {
        MailData mailData = (MailData)data;
        if (!mailData.Deleted && mailData.ExpiryTime > GameTime.Instance.ServerUnixForCountDown)
        {
            MailSelect currentMsg = go.GetComponent<MailSelect>();
            currentMsg.onMailClicked = mailClicked;
        
          	if (currentMsg != null)
            {
	            currentMsg.setMailData(mailData);
            }
            if (mailData.NewMail)
            {
	            _newMailIDList.Add(mailData.MailID.ToString());
            }
        }
    }

    /// <summary>
    /// Comparator for the visible list; a negative result puts a first. Topping mail comes before
    /// all other mail, newest CreateTime first among them. For other mail, a pending mail sorts
    /// ahead when the other one is claimed or read. Pending means an unclaimed attachment, or no
    /// attachment and unread. Remaining ties go by newest CreateTime. Example: a read mail created
    /// at 200 against an unread attachment-free mail created at 100 returns 1, so the older unread
    /// one sorts first.
    /// </summary>
    private int SortMailList(object a, object b)
    {
        MailData aMailData = (MailData)a;
        MailData bMailData = (MailData)b;

        if (aMailData.Mailtype == (int) MailData.MailType.Topping && bMailData.Mailtype != (int) MailData.MailType.Topping)
        {
            return -1;
        }
        else if (aMailData.Mailtype == (int) MailData.MailType.Topping && bMailData.Mailtype == (int) MailData.MailType.Topping)
        {
            if (aMailData.CreateTime > bMailData.CreateTime)
            {
                return -1;
            }
            else if (aMailData.CreateTime < bMailData.CreateTime)
            {
                return 1;
            }
            else
            {
                if (bMailData.CreateTime > aMailData.CreateTime)
                {
                    return 1;
                }
                else if (bMailData.CreateTime < aMailData.CreateTime)
                {
                    return -1;
                }
            }
            return 0;
        }
        if (aMailData.Mailtype != (int) MailData.MailType.Topping && bMailData.Mailtype == (int) MailData.MailType.Topping)
        {
            return 1;
        }

        if (aMailData.Claimed || aMailData.Read)
        {
            if ((bMailData.HasAttachment && !bMailData.Claimed) ||
                (!bMailData.HasAttachment && !bMailData.Read))
            {
                return 1;
            }
        }
        if (bMailData.Claimed || bMailData.Read)
        {
            if ((aMailData.HasAttachment && !aMailData.Claimed) ||
                (!aMailData.HasAttachment && !aMailData.Read))
            {
                return -1;
            }
        }

        if (aMailData.CreateTime > bMailData.CreateTime)
        {
            return -1;
        }
        else if (aMailData.CreateTime < bMailData.CreateTime)
        {
            return 1;
        }
        else
        {
            if (bMailData.CreateTime > aMailData.CreateTime)
            {
                return 1;
            }
            else if (bMailData.CreateTime < aMailData.CreateTime)
            {
                return -1;
            }
        }
        return 0;
    }
    #endregion
    
    #region Implementation of PageControllerBase
    
    /// <summary>
    /// Order matters here. The scroll module on this object gets its pool started, with six cells
    /// and MailCellUpdate as the filler, before setupMailData hands it data. The new-mail check
    /// below relies on the rebuild having filled _newMailIDList.
    /// </summary>
    public override void Start ()
    {
        base.Start();
        title = Localization.Get("mail");
		resizeContentPanel(new RectOffset(0, 0, 182, 100),contentFitType.full);


        _scrollModule = base.GetComponent<UIScrollModule>();
        StartCoroutine (_scrollModule.initPool (6, MailCellUpdate, 1, 2));
        _scrollModule.AddScrollRect();
        setupMailData();

		// The server is asked to clear new flags only when at least one visible mail is still new.
		if (_newMailIDList.Count != 0)
        {
	        APIRequest.APICall (APIPath.MarkMailUnNew, NetworkHandler.HTTP_METHOD_GET, null, ClearNewMail);
        }

        // The nav bar's left button is shared between pages, so its old listeners are removed
        // before this page's delete-all handler is attached.
        NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("deleteAll");
        NavBar.Instance.navTitleBar.leftBtn.onClick.RemoveAllListeners();
        NavBar.Instance.navTitleBar.leftBtn.onClick.AddListener (OnDeleteAllMailsClick);

        MainSceneController.Instance.ResetMailRefreshTime();
	}
    /// <summary>
    /// Row click handler. It ignores a null sender, or mail that was deleted or expired by the time
    /// of the tap. It then opens or reuses the popup, loads the mail and points the popup's refresh
    /// hook at setupMailData. Only unread mail without an attachment is marked read on the server;
    /// mail with an attachment changes state through claiming instead.
    /// </summary>
    protected void mailClicked (MailSelect sender)
    {
	    if (sender && !sender.GetMailData.Deleted && sender.GetMailData.ExpiryTime > GameTime.Instance.ServerUnixForCountDown)
        {
            if (!m_PopupObj)
            {
                m_PopupObj = CommonMethod.ShowPopUpPage(mailPopup,false);
            }

            if ((m_PopupObj.GetComponent<MailPopupPage>()) != null)
            {
                (m_PopupObj.GetComponent<MailPopupPage>()).SetupMailData(sender.GetMailData);
                m_PopupObj.GetComponent<MailPopupPage>().RefreshMailBox = setupMailData;
            }

            if ((sender.GetMailData.HasAttachment == false) && !sender.GetMailData.Read)
            {
                Hashtable requestData = new Hashtable();
                requestData.Add("mail_id", sender.GetMailData.MailID);
                _popupMailID = sender.GetMailData.MailID;
                APIRequest.APICall (APIPath.MarkMailAsRead, NetworkHandler.HTTP_METHOD_POST, requestData, OnMarkMailAsReadCallback, Utility.hideHalfLoadingIndicator);
            }
        }
    }
    
    /// <summary>
    /// Rebuilds everything visible from playerData.MailList. Mails are visited in descending MailID
    /// order, and a mail is kept only if it is not deleted and its ExpiryTime is later than the
    /// server countdown clock. While filtering, it records whether any attachment is unclaimed
    /// (claim-all button) and whether any mail is finished (delete-all button), and collects new
    /// mail IDs. SortMailList then sets the final order.
    /// </summary>
    public void setupMailData()
    {
        MainSceneController.Instance.ResetMailRefreshTime();

        if (_newMailIDList == null)
        {
            _newMailIDList = new List<string>();
        }
        _newMailIDList.Clear();
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
	    
	    bool attachmentCheck = false;
        // Kept as a field so TitleBarAfterIn can apply it again when the title bar animates in.
        showDeleteAll = false; 
	    
	    Dictionary<int, MailData> sortedMailDict = playerData.MailList.OrderByDescending(key=> key.Value.MailID).ToDictionary(key => key.Key, key => key.Value);
	    
	    List<object> sortedMailList = new List<object>();
	    foreach (KeyValuePair<int, MailData> item in sortedMailDict)
        {
	        if (!item.Value.Deleted && item.Value.ExpiryTime > GameTime.Instance.ServerUnixForCountDown)
	        {
		        if (attachmentCheck == false && item.Value.HasAttachment == true && item.Value.Claimed == false)
		        {
		            attachmentCheck = true;
		        }
                if (showDeleteAll == false)
                {
		            // Finished means read with no attachment, or claimed.
		            if ((!item.Value.HasAttachment && item.Value.Read) || item.Value.Claimed)
                    {
                        showDeleteAll = true;
                    }
                }
	            if (item.Value.NewMail)
	            {
		            _newMailIDList.Add(item.Value.MailID.ToString());
	            }
	        	sortedMailList.Add(item.Value);
	        }
        }

        sortedMailList.Sort(SortMailList);

		// The cap is applied after sorting, so the mail dropped is the mail at the end of the sort
		// order. A limit of zero or below means no cap. Example: a limit of 50 with 60 visible
		// mails removes the last 10.
		int mailLimit = Config.mailBoxHowMany;
		if (mailLimit > 0 && sortedMailList.Count > mailLimit)
		{
		    sortedMailList.RemoveRange(mailLimit, sortedMailList.Count - mailLimit);
		}

		//attach to GridList
        scrollView.disableDragIfFits = sortedMailList.Count < 7;
		_scrollModule.SetDataList(sortedMailList, false);
		
		
		// For an empty list, the placeholder is added as a child of this page on first need and
		// restyled each time. Otherwise it is hidden, if it exists.
		if (0 == sortedMailList.Count)
		{
		if (lb_nomail == null){
		    lb_nomail = NGUITools.AddWidget<UILabel>(gameObject);
		}
		lb_nomail.gameObject.SetActive(true);
            lb_nomail.applyGradient = false;
            lb_nomail.effectStyle = UILabel.Effect.Outline;
            lb_nomail.width = 450;
            lb_nomail.height = 80;
            lb_nomail.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
            lb_nomail.fontSize = 30;
            lb_nomail.text = Localization.Get("no_mail");
            lb_nomail.alpha = 0.8f;
		    
        }else if(sortedMailList.Count != 0 && lb_nomail != null){		
		    lb_nomail.gameObject.SetActive(false);
		}

        button.gameObject.SetActive(attachmentCheck);
        // Cleared here because the claim-all success path ends in this rebuild, which unlocks the
        // next claim-all.
        isClaiming = false;
        NavBar.Instance.navTitleBar.leftBtn.button.gameObject.SetActive(showDeleteAll);
    }
    #endregion
    
    #region Animation Behaviour
    
    /// <summary>
    /// Applies the delete-all visibility from the last rebuild again, because other pages also use
    /// the shared nav bar button.
    /// </summary>
    public override void TitleBarAfterIn ()
    {
        base.TitleBarAfterIn ();
        NavBar.Instance.navTitleBar.leftBtn.button.gameObject.SetActive(showDeleteAll);
    }
    /// <summary>
    /// Hides the shared left button on the way out so that other pages do not show delete-all.
    /// </summary>
    public override void TitleBarAfterOut ()
    {
        base.TitleBarAfterOut ();
        NavBar.Instance.navTitleBar.leftBtn.button.gameObject.SetActive(false);
    }
    
	/// <summary>
	/// Starts loading the background texture before returning the base appear sequence.
	/// </summary>
	public override IEnumerator willAppear ()
	{
		bgLoader.LoadTex ();
		return base.willAppear ();
	}
    
    bool showDeleteAll;
    public override void willDisappear (bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear (nextPage != null);
        MainSceneController.Instance.ResetMailRefreshTime();
    }
    
    /// <summary>
    /// Reloads the background each time the page is returned to, as willAppear does on first show.
    /// </summary>
    public override void WillBeBack ()
    {
		bgLoader.LoadTex ();
        base.WillBeBack ();
    }
    #endregion
    
    #region RePositionMailList 

    public void RePositionMailList()
    {
	    _scrollModule.RefreshList();
    }
    #endregion
    #region ClaimAllMails
    /// <summary>
    /// Guards against overlapping claim-all requests. It is set after the request is sent, and
    /// cleared by the failure callback or by setupMailData after success.
    /// </summary>
    public bool isClaiming;
    public void OnClaimAllMailsClick()
    {
        OnConfirmClaimAllClick();
    }
    /// <summary>
    /// Returns at once while a claim-all request is pending.
    /// </summary>
    public void OnConfirmClaimAllClick()
    {
		if (isClaiming)
		{
			return;
		}
		
	    Utility.showLoadingIndicator(false, 0.5f);
	    APIRequest.APICall (APIPath.ClaimAll, NetworkHandler.HTTP_METHOD_GET, null, ClaimAllMails, () => { isClaiming = false; Utility.hideHalfLoadingIndicator(); });
	    isClaiming = true;
    }
    #endregion
    #region DeleteAllMails
    /// <summary>
    /// First shows the double-confirm popup loaded from Resources. Only on agreement does it post
    /// delete_all = 1. On success, the local flags are updated as described inside and the list is
    /// rebuilt. On failure, only the loading indicator is hidden.
    /// </summary>
    public void OnDeleteAllMailsClick()
    {
   		GameObject handlerPref = Resources.Load("Prefabs/Pages UI/LoginRegister/DoubleConfirmPopup") as UnityEngine.GameObject;
   		
		string str_confirm = Localization.Get("agree");
        Utility.ShowDoubleConfirmPopup(handlerPref, Localization.Get("deleteAll"), Localization.Get("deleteAllConfirmMessage"), str_confirm, 
        ()=>{
	        Hashtable requestData = new Hashtable();
            requestData.Add("delete_all", 1);

            Utility.showLoadingIndicator(false, 0.5f);
            APIRequest.APICall (APIPath.DeleteMail, NetworkHandler.HTTP_METHOD_POST, requestData, (responseJSONNode) => { 
	            // Every finished mail in the player's list is marked, including those beyond the
	            // cap, and Topping mails stay as they are.
	            foreach(MailData mailData in MainGameController.RunningGame.playerInfo.MailList.Values)
	            {
		            if((!mailData.HasAttachment && mailData.Read) || mailData.Claimed)
		            {
		            	if(mailData.Mailtype != (int)MailData.MailType.Topping)
		            	{
				            mailData.Deleted = true;
				            mailData.NewMail = false;
		            	}
		            }
	            }
		        setupMailData();
                Utility.hideHalfLoadingIndicator();
            }, Utility.hideHalfLoadingIndicator);
        });
    }
    

    #endregion
}
