/*
 * Shows another player's profile in a popup (leader pet icon, name, level, last login and PvP
 * rank) and fills a grid with action buttons chosen by page mode, friendship state and guild
 * positions. Each button is built on first use from a prefab and cached in a field. Its click
 * either calls sendRequetToAPI or sends a ChatSocket message whose reply comes back through the
 * handlers set in Start. After a success the shared TeamateData is updated, updateMenus tears down
 * and rebuilds the grid, and OnTeamdateChanged tells listeners, who can read LastAction.
 * importTeamateData must run first, because every button reads _teamateData.
 */
using GameEngine_Pet;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FdDetailPage : PopupPageContainer
{

    /// <summary>
    /// Selects which button set addMenusAfterDelay builds. GuildRequest shows only the accept and
    /// reject prompt for a join request. Every other mode shows the friendship buttons.
    /// GuildControl also adds the promote, demote and kick buttons.
    /// </summary>
    public enum DetailPageMode
    {
        Friend = 0,
        GuildMember = 1,
        GuildRequest = 2,
        GuildControl = 3,
    }

    public PetIconController_v2 PetIconC;
    public UILabel titleRank;
    public UILabel NameLabel;
    public UILabel RankLabel;
    public UILabel GuildLabel;
    public UILabel LastLoginLabel;
    public UILabel GuildLvlLabel;
    public UILabel m_TagLastLogin;
    /// <summary>
    /// Optional: the death-match title is filled only when this sprite is assigned.
    /// </summary>
    public UISprite deathMatchTitle;
    public RankIconModule m_RankIcon;
    public UILabel m_RankPoint;
    /// <summary>
    /// Moved down by the total grid height after each rebuild so the frame sits under the last
    /// button.
    /// </summary>
    public UISprite m_BottomFrame;

    public UISprite m_Board;
    public UISprite m_GuildRank;
    public UILabel m_LabelGuildRank;

    
    public TeamPropertyIcon battlePower;

    /// <summary>
    /// Parent for every action button. It is emptied and refilled on each rebuild.
    /// </summary>
    [ SerializeField ]
    private UIGrid _menuGrid;

    /// <summary>
    /// Prefab for friend-style buttons and the close button; guild and add-friend buttons use
    /// _guildActionPrefab instead.
    /// </summary>
    [ SerializeField ]
    private GameObject _fdActionPrefab;

    [ SerializeField ]
    private GameObject _guildActionPrefab;

    [ SerializeField ]
    private GameObject _messagePrefab;

    /// <summary>
    /// Names the last guild action that succeeded ("AcceptGuildRequest", "RejectGuildRequest",
    /// "adjustPosition", "promoteLeader" or "KickMember"). It stays empty until one of those
    /// succeeds.
    /// </summary>
    private string _lastAction = string.Empty;

    /// <summary>
    /// The player being shown. It is set by importTeamateData, and button clicks change its state
    /// in place, so callers holding the same object see the changes.
    /// </summary>
    private TeamateData _teamateData;

    /// <summary>
    /// The GameObject fields below cache one button each. A rebuild destroys them, and Unity's
    /// destroyed objects then compare equal to null, so the getters create them again with fresh
    /// captured values.
    /// </summary>
    private GameObject _petDetailMenu;

    private GameObject _addFamilyMenu;

    private GameObject _msgMenu;

    private GameObject _delFdMenu;

    private GameObject _delFamilyMenu;

    private GameObject _accpetMenu;

    private GameObject _denyMenu;

    private GameObject _addFdMenu;

    private GameObject _cancelRequestMenu;

    private GameObject _acceptGuildRequest;

    private GameObject _rejectGuildRequest;

    private GameObject _messageObj;

    private GameObject _kickMember;

    private GameObject _promoteMember;

    private GameObject _demoteMember;

    private GameObject _closeBtn;

    private GameObject _chatTopBtn;

    /// <summary>
    /// Set only by importTeamateData and read when the menus are built.
    /// </summary>
    private DetailPageMode _currentMode;
    

    /// <summary>
    /// Raised after a successful API call or socket reply, once the data and menus have been
    /// updated.
    /// </summary>
    public delegate void OnTeamdateChangedDelegate(FdDetailPage sender);

    public OnTeamdateChangedDelegate OnTeamdateChanged;


    /// <summary>
    /// Opens the leader pet's detail page in read-only mode for another player's pet. No ActionType
    /// is set here, so the prefab's default applies.
    /// </summary>
    protected GameObject PetDetailMenu
    {
        get
        {
            if (_petDetailMenu == null)
            {
                _petDetailMenu               = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction  = _petDetailMenu.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text  = Localization.Get("petdetail");
                detailAction.OnClicked   = (FdDetailAction sender) =>
                {
                    GameObject obj             = MainSceneController.Instance.GetPetDetail(false);
                    PetDetailPage_v2 petDetail = obj.GetComponent<PetDetailPage_v2>();
                    petDetail.changeMode(PetDetailPage_v2.DisplayMode.OtherPlayersPet, false);

                    // The pet is read from _teamateData at click time, not when the button is
                    // created.
                    petDetail.importData(_teamateData.LeaderPetData, true, true);
                    MainGameController.RunningGame.pageManager.PushNewNavPageLayer(petDetail, this.transform, true);
                };
            }

            return _petDetailMenu;
        }
    }

    public TeamateData GetTeamateData { get { return _teamateData; } }
    public string LastAction
    {
        get
        {
            return _lastAction;
        }
    }

    /// <summary>
    /// Instantiated once; callers set its text and then re-parent _messageObj into the grid.
    /// </summary>
    protected UILabel MessageLabel
    {
        get
        {
            if (_messageObj == null)
            {
                _messageObj = GameObject.Instantiate(_messagePrefab);
            }

            // GetComponent runs on every access, so the label always comes from the current cached
            // object.
            return _messageObj.GetComponent<UILabel>();
        }
    }

    /// <summary>
    /// Always added last to the grid. It is also the only button shown when there is no pet data.
    /// </summary>
    protected GameObject CloseBtn
    {
        get
        {
            if (_closeBtn == null)
            {
                _closeBtn = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction = _closeBtn.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text = Localization.Get("close");
                detailAction.ActionType     = FdDetailAction.FdActionType.Close;
                detailAction.OnClicked      = (FdDetailAction sender) =>
                {
                    OnClose();
                };
            }
            return _closeBtn;
        }
    }

    /// <summary>
    /// Returns null, and creates nothing, when dict_blockSysGuide is null or the Friend system is
    /// listed there as blocked. Callers must check for null.
    /// </summary>
    protected GameObject AddFdMenu
    {
        get
        {
            MainGameController game = MainGameController.RunningGame;

            if (game.dict_blockSysGuide != null && !game.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend))
            {
                if (_addFdMenu == null)
                {
                    _addFdMenu                 = GameObject.Instantiate(_guildActionPrefab);
                    FdDetailAction detailAction = _addFdMenu.GetComponent<FdDetailAction>();
                    detailAction.TextLabel.text = Localization.Get("addFrd");
                    detailAction.OnClicked     = (FdDetailAction sender) =>
                        {
                            // When the friend limit is reached, the click offers to buy a higher
                            // limit for 50 gems instead of sending the request.
                            if (!MainGameController.RunningGame.playerInfo.FrdLimitReached)
                            {
                                sendRequetToAPI(APIPath.AddFdRequest, () =>
                                {
                                    // Marking the request PENDING makes the rebuild triggered by
                                    // sendRequetToAPI show the cancel button instead of the add
                                    // button.
                                    _teamateData.FdStatus = TeamateData.FriendRequestStatus.PENDING;
                                }, null, NetworkHandler.HTTP_METHOD_POST);
                            }
                            else
                            {
                                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                                string msg = Localization.Format("friendLimit", 5) + "\n(" + Localization.Get("popup_friend_limit") + ")";

                                Utility.ShowConfirmPurchaseDialog(Localization.Get("purchase"),
                                    msg, RewardType.Gem, 50, string.Empty, OnConfirmFrdLimitPurchase);
                            }
                        };
                }
            }
            return _addFdMenu;
        }
    }

    /// <summary>
    /// Shared by the add and accept buttons when the friend limit is full. It checks the 50-gem
    /// balance locally before calling AddFriendLimit with the cost and the current limit.
    /// </summary>
    public void OnConfirmFrdLimitPurchase()
    {
        if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(RewardType.Gem, string.Empty, 50))
        {
            // Both failure callbacks below only hide the indicator, so the limit stays as it was
            // when the request fails.
            Utility.showLoadingIndicator();

            Hashtable param = new Hashtable();
            param.Add("gem_cost", 50);
            param.Add("current_limit", MainGameController.RunningGame.playerInfo.FriendLimit);

            APIRequest request = new APIRequest(APIPath.AddFriendLimit, NetworkHandler.HTTP_METHOD_POST, param);
            APIRequester.Instance.SendAPIRequestWithResponse(request, AddFrdLimitCallback, (www, apiError) =>
            {
                Utility.hideHalfLoadingIndicator();
            }, (modifedNode) =>
            {
                Utility.hideHalfLoadingIndicator();
            });
        }
        else
        {
            // Not enough gems: shows an alert through a coroutine and sends no request.
            StartCoroutine(Utility.ShowAlertMessageBoxAfterDelay(Localization.Get("notice"), Localization.Get("popup_no_gem")));
        }
    }

    /// <summary>
    /// Takes the new limit from the server's "fd_limit" field instead of adding to the old value
    /// locally.
    /// </summary>
    public void AddFrdLimitCallback(SimpleJSON.JSONNode responseNode)
    {
        MainGameController.RunningGame.playerInfo.FriendLimit = responseNode["fd_limit"].AsInt;

        Utility.hideHalfLoadingIndicator();
    }

    /// <summary>
    /// Accepting goes through the chat socket, not the HTTP API. The result arrives later in
    /// AcceptFriendCallBack.
    /// </summary>
    protected GameObject AccpetMenu
    {
        get
        {
            if (_accpetMenu == null)
            {
                _accpetMenu                 = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction = _accpetMenu.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text = Localization.Get("acceptFrd");
                detailAction.ActionType     = FdDetailAction.FdActionType.Request;
                detailAction.OnClicked      = (FdDetailAction sender) =>
                {
                    // The limit is checked again at click time, even though addMenusAfterDelay
                    // already disables this button when the limit is full.
                    if (!MainGameController.RunningGame.playerInfo.FrdLimitReached)
                    {
                        ChatSocket.Instance.AcceptFriend(_teamateData.UserID);
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

                       string msg = Localization.Format("friendLimit", 5) + "\n(" + Localization.Get("popup_friend_limit") + ")";
   
                            Utility.ShowConfirmPurchaseDialog(Localization.Get("purchase"), 
                                msg, RewardType.Gem, 50, 
                            string.Empty, OnConfirmFrdLimitPurchase);
                    }
                };
            }
            return _accpetMenu;
        }
    }

    /// <summary>
    /// The user and guild ids are captured when the button is first created. The click hides this
    /// page first, then asks for confirmation, and the kick is sent only from KickMemberConfirm.
    /// </summary>
    protected GameObject KickMember
    {
        get
        {
            if (_kickMember == null)
            {
                string userId                     = _teamateData.UserID;
                string guildId                    = MainGameController.RunningGame.playerInfo.GuildId;
                Hashtable param                   = new Hashtable();
                param.Add("guild_id", guildId);
                param.Add("request_user_id", userId);
                _kickMember                       = GameObject.Instantiate(_guildActionPrefab);
                FdDetailAction detailAction       = _kickMember.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text       = Localization.Get("removeMember");
                detailAction.ActionType           = FdDetailAction.FdActionType.GuildReject;
                detailAction.OnClicked            = (FdDetailAction sender) =>
                {
                    HideUI();

                    Utility.ShowConfirmDialog(Localization.Get("removeMember"), 
                        Localization.Format("popup_gmember_remove_confirm", _teamateData.PlayerName),() =>{KickMemberConfirm(userId, guildId);});
                };
            }
            return _kickMember;
        }
    }

    /// <summary>
    /// The guild id and user id are captured at creation. At click time GuildHelper.CanInviteMember
    /// checks the viewer's current position, and an alert is shown if the viewer lacks authority.
    /// </summary>
    protected GameObject AcceptGuildRequest
    {
        get
        {
            if (_acceptGuildRequest == null)
            {
                string guildId                      = MainGameController.RunningGame.playerInfo.GuildId;
                string userId                    = _teamateData.UserID;
                Hashtable param                     = new Hashtable();
                param.Add("guild_id", guildId);
                param.Add("request_user_id", userId);
                _acceptGuildRequest                 = GameObject.Instantiate(_guildActionPrefab);
                FdDetailAction detailAction         = _acceptGuildRequest.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text         = Localization.Get("accept");
                detailAction.ActionType             = FdDetailAction.FdActionType.GuildRequest;
                detailAction.OnClicked              = (FdDetailAction sender) =>
                {
                    if (GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position))
                    {
                        sendRequetToAPI(APIPath.AcceptGuildRequest, () =>
                        {
                            // Runs only after the server accepts. HideUI closes the page before
                            // the rebuild and the change event that follow in sendRequetToAPI.
                            AcceptGuild(guildId, userId);
                            HideUI();
                            _lastAction = "AcceptGuildRequest";
                        }, param, NetworkHandler.HTTP_METHOD_POST);
                    }
                    else
                    {
                        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("noAuthority"));
                    }
                };
            }
            return _acceptGuildRequest;
        }
    }

    /// <summary>
    /// Declines a player's guild join request. addMenusAfterDelay adds it only for the guild
    /// leader, and the click repeats the authority check.
    /// </summary>
    protected GameObject RejectGuildInvite
    {
        get
        {
            if (_rejectGuildRequest == null)
            {
                Hashtable param               = new Hashtable();
                param.Add("guild_id", MainGameController.RunningGame.playerInfo.GuildId);
                param.Add("request_user_id", _teamateData.UserID);
                _rejectGuildRequest           = GameObject.Instantiate(_guildActionPrefab);
                FdDetailAction detailAction   = _rejectGuildRequest.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text   = Localization.Get("reject");
                detailAction.ActionType       = FdDetailAction.FdActionType.GuildReject;
                detailAction.OnClicked        = (FdDetailAction sender) =>
                {
                    if (GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position))
                    {
                        // On success it records the action and closes the page.
                        sendRequetToAPI(APIPath.DenyGuildRequest, (() => {_lastAction = "RejectGuildRequest"; HideUI(); }), param, NetworkHandler.HTTP_METHOD_POST);
                    }
                    else
                    {
                        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("noAuthority"));
                    }
                };
            }
            return _rejectGuildRequest;
        }
    }

    /// <summary>
    /// nextPos and the request parameters are computed once from the target's position at creation.
    /// This button is added only for co-leaders, so the co-leader count is decremented on success.
    /// </summary>
    protected GameObject DemoteMember
    {
        get
        {
            if (_demoteMember == null)
            {
                _demoteMember                 = GameObject.Instantiate(_guildActionPrefab);
                FdDetailAction detailAction   = _demoteMember.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text   = Localization.Get("demote");
                detailAction.ActionType       = FdDetailAction.FdActionType.GuildRequest;
                Hashtable param               = new Hashtable();
                GuildMemberData.GuildPos nextPos = GuildMemberData.GetNextPosition(_teamateData.DataGuildMember.Position, false);
                param.Add("user_id", _teamateData.UserID);
                param.Add("position_id", ((int)nextPos) + "");

                // The click handler is attached only when GetNextPosition returns a real position
                // rather than MAX.
                if (nextPos != GuildMemberData.GuildPos.MAX)
                {
                    detailAction.OnClicked = (FdDetailAction sender) =>
                    {
                     

                        sendRequetToAPI(APIPath.GuildMemberPosition, (() =>
                        {
                            _lastAction = "adjustPosition";
                            // Updates the local copy so the rebuilt menu and listeners see the new
                            // position without reloading.
                            _teamateData.DataGuildMember.Position = nextPos;
                            _teamateData.guildData.NumberOfCoLeader--;
                            HideUI();
                        }), param, NetworkHandler.HTTP_METHOD_POST);
                    };
                }
            }
            return _demoteMember;
        }
    }

    /// <summary>
    /// For a CoLeader target the next position up is Leader, so the label becomes the
    /// give-away-leader text. Any other target moves up one rank.
    /// </summary>
    protected GameObject PromoteMember
    {
        get
        {
            if (_promoteMember == null)
            {
                _promoteMember = GameObject.Instantiate(_guildActionPrefab);
                FdDetailAction detailAction = _promoteMember.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text = _teamateData.DataGuildMember.Position != GuildMemberData.GuildPos.CoLeader ? 
                    Localization.Get("promote") : Localization.Get("giveAwayLeader");
                detailAction.ActionType     = FdDetailAction.FdActionType.GuildRequest;
                Hashtable param             = new Hashtable();
                GuildMemberData.GuildPos nextPos = GuildMemberData.GetNextPosition(_teamateData.DataGuildMember.Position, true);
                param.Add("user_id", _teamateData.UserID);
                param.Add("position_id", ((int)nextPos) + "");
                if (nextPos != GuildMemberData.GuildPos.MAX)
                {
                    detailAction.OnClicked = (FdDetailAction sender) =>
                    {
                       
                        
                        // Passing leadership needs a confirmation dialog and a separate request in
                        // PromoteLeaderConfirm, so this handler returns before sending anything.
                        if (nextPos == GuildMemberData.GuildPos.Leader)
                        {
                            
                            Utility.ShowConfirmDialog(Localization.Get("passLeader"), 
                                Localization.Format("popup_gleader_pass_confirm", _teamateData.PlayerName), PromoteLeaderConfirm);

                            return;
                        }
                        else if (_teamateData.guildData.NumberOfCoLeader < EGuild.MAX_GUILD_CO_LEADER)
                        {
                            // Allowed only while the guild has fewer co-leaders than
                            // EGuild.MAX_GUILD_CO_LEADER. The count goes up on success, so with a
                            // maximum of 2 and one co-leader, one more promotion succeeds and the
                            // next shows popup_sublead_maximum.
                            sendRequetToAPI(APIPath.GuildMemberPosition, (() =>
                            {
                                _lastAction = "adjustPosition";
                                _teamateData.DataGuildMember.Position = nextPos;
                                _teamateData.guildData.NumberOfCoLeader++;
                                HideUI();
                            }), param, NetworkHandler.HTTP_METHOD_POST);
                        }
                        else
                        {
                            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("popup_sublead_maximum"));
                        }
                    };
                }
            }
            return _promoteMember;
        }
    }

    /// <summary>
    /// Sends the Leader position for the target. On success it swaps the roles locally: the target
    /// becomes Leader and the current player drops to Member.
    /// </summary>
    private void PromoteLeaderConfirm()
    {
        Hashtable param = new Hashtable();

        param.Add("user_id", _teamateData.UserID);
        param.Add("position_id", ((int)GuildMemberData.GuildPos.Leader) + "");
        sendRequetToAPI(APIPath.GuildMemberPosition, (() =>
        {
            _lastAction = "promoteLeader";
            _teamateData.DataGuildMember.Position = GuildMemberData.GuildPos.Leader;
            // The player's own guild position is kept both in playerInfo and in the member list
            // cached by GuildDataManager, so both are updated.
            MainGameController.RunningGame.playerInfo.DataGuildMember.Position = GuildMemberData.GuildPos.Member;

            TeamateData teamate = GuildDataManager.Manager.GetGuildMember(_teamateData.GuildId
                , MainGameController.RunningGame.playerInfo.UserID);

            if (teamate != null)
            {
                teamate.DataGuildMember.Position = GuildMemberData.GuildPos.Member;
            }
            HideUI();
        }), param, NetworkHandler.HTTP_METHOD_POST);
    }


    /// <summary>
    /// Creates the leave-message button, labelled from the leaveMessage key.
    /// </summary>
    protected GameObject MsgMenu
    {
        get
        {
            if (_msgMenu == null)
            {
                _msgMenu                      = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction   = _msgMenu.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text   = Localization.Get("leaveMessage");
                detailAction.OnClicked        = (FdDetailAction sender) =>
                {
                    
                };
            }
            return _msgMenu;
        }
    }

    /// <summary>
    /// Removal goes through the chat socket. The data changes only when RemoveFriendCallBack
    /// receives the reply.
    /// </summary>
    protected GameObject DelFdMenu
    {
        get
        {
            if (_delFdMenu == null)
            {
                _delFdMenu                    = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction   = _delFdMenu.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text   = Localization.Get("deleteFrd");
                detailAction.ActionType       = FdDetailAction.FdActionType.Desctruction;
                detailAction.OnClicked        = (FdDetailAction sender) =>
                {
                    ChatSocket.Instance.RemoveFriend(_teamateData.UserID);
                };
            }
            return _delFdMenu;
        }
    }

    /// <summary>
    /// The label is chosen from chatSortTop when the button is built. A successful toggle closes
    /// the page, so a new page starts with a new label.
    /// </summary>
    protected GameObject ChatTopMenu
    {
        get
        {
            if (_chatTopBtn == null)
            {
                _chatTopBtn = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction = _chatTopBtn.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text = Localization.Get(_teamateData.chatSortTop ? "cannelChatTop" : "setChatTop" );
                detailAction.ActionType = FdDetailAction.FdActionType.Desctruction;
                detailAction.OnClicked = (FdDetailAction sender) =>
                {
                    Hashtable param = new Hashtable();
                    param.Add("user_id", _teamateData.UserID);
                    // Sends the opposite of the current flag: "0" clears pin-to-top and "1" sets
                    // it.
                    param.Add("enable", _teamateData.chatSortTop ? "0" : "1");

                    // needUpdateMenus is false because the page is closed by HideUI right after
                    // the flag flips.
                    sendRequetToAPI(APIPath.SetFriendChatTop, () =>
                    {
                        _teamateData.chatSortTop = !_teamateData.chatSortTop;
                        HideUI();
                    }, param, NetworkHandler.HTTP_METHOD_POST,false);
                };
            }
            return _chatTopBtn;
        }
    }

    /// <summary>
    /// Declines an incoming friend request with the default {user_id} parameters. Status becomes
    /// REJECTED, so a later rebuild no longer shows the accept and deny pair.
    /// </summary>
    protected GameObject DenyMenu
    {
        get
        {
            if (_denyMenu == null)
            {
                _denyMenu                     = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction   = _denyMenu.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text   = Localization.Get("rejectRequest");
                detailAction.ActionType       = FdDetailAction.FdActionType.Desctruction;
                detailAction.OnClicked        = (FdDetailAction sender) =>
                {   
                    sendRequetToAPI(APIPath.CancelFdrequest,(()=>
                    {
                        HideUI();
                        _teamateData.FdStatus = TeamateData.FriendRequestStatus.REJECTED;
                    }),null, NetworkHandler.HTTP_METHOD_POST);
                };
            }
            return _denyMenu;
        }
    }

    /// <summary>
    /// Uses the same endpoint as the deny button, for a request this player sent. Status resets to
    /// NONE, so the rebuild shows the add-friend button again.
    /// </summary>
    protected GameObject CancelRequestMenu
    {
        get
        {
            if (_cancelRequestMenu == null)
            {
                _cancelRequestMenu            = GameObject.Instantiate(_fdActionPrefab);
                FdDetailAction detailAction   = _cancelRequestMenu.GetComponent<FdDetailAction>();
                detailAction.TextLabel.text   = Localization.Get("cancelRequest");
                detailAction.ActionType       = FdDetailAction.FdActionType.Desctruction;
                detailAction.OnClicked        = (FdDetailAction sender) =>
                {
                    sendRequetToAPI(APIPath.CancelFdrequest, (() =>
                        {
                        _teamateData.FdStatus = TeamateData.FriendRequestStatus.NONE;
                    }), null, NetworkHandler.HTTP_METHOD_POST);
                };
            }
            return _cancelRequestMenu;
        }
    }

    /// <summary>
    /// Runs after the kick confirmation. The page is already hidden by the KickMember click, so on
    /// success only the action name is recorded here.
    /// </summary>
    private void KickMemberConfirm(string userId,string guildId)
    {
        Hashtable param               = new Hashtable();
        param.Add("guild_id", guildId);
        param.Add("request_user_id", userId);
       
        sendRequetToAPI(APIPath.GuildMemberKick, (() =>
            {
                RemoveGuild(guildId,userId);
                _lastAction = "KickMember";
            }), param, NetworkHandler.HTTP_METHOD_POST);
    }

    /// <summary>
    /// Assigning the socket delegates replaces any handler set earlier, so friend accept or remove
    /// replies go to the most recently started detail page.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        m_TagLastLogin.text = Localization.Get("login") + ":";
        titleRank.text = Localization.Get("rank") + ":";

        ChatSocket.Instance.onFriendAccept = AcceptFriendCallBack;
        ChatSocket.Instance.onFriendRemove = RemoveFriendCallBack;
    }

    /// <summary>
    /// Only unregisters the popup from the page manager. HideUI also destroys the GameObject.
    /// </summary>
    public void Exit()
    {
        MainGameController.RunningGame.pageManager.removePopupPage(this);
    }

    /// <summary>
    /// Entry point after the page is created. It stores the player and mode, fills the profile
    /// labels and builds the menus. When the player or their leader pet is missing, only the close
    /// button is shown.
    /// </summary>
    public void importTeamateData(TeamateData teamateData, DetailPageMode mode = DetailPageMode.Friend)
    {
        _teamateData = teamateData;
        _currentMode = mode;

        // Another player's page in GuildControl mode has more buttons, so the board is moved up to
        // y = 280.
        if (_currentMode == DetailPageMode.GuildControl && teamateData.UserID != MainGameController.RunningGame.playerInfo.UserID)
        {
            pageBoard.transform.localPosition = new Vector3(0, 280f, 0);
        }

        if (teamateData != null && teamateData.LeaderPetData != null)
        {
            // The pet icon is created from a resource once and reused if the page is imported
            // again.
            if (PetIconC == null)
            {
                PetIconC = (Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")) as GameObject).GetComponent<PetIconController_v2>();
                PetIconC.transform.parent = ContentContainer.transform;
                PetIconC.transform.localPosition = new Vector3(-230, 25, 0);
                PetIconC.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                PetIconC.setDepth(ContentContainer.depth + 4);
            }

            PetIconC.setupIcon((teamateData.LeaderPetData as CharacterBaseInfo_v2), PetIconController_v2.Mode.Normal);
            PetIconC._isInUseLabel.gameObject.SetActive(false);
            NameLabel.text    = teamateData.PlayerName;
            RankLabel.text    = teamateData.Level.ToString();
            LastLoginLabel.text  = teamateData.LastLoginLocalizedString();
            if (deathMatchTitle != null)
            {
                Utility.GetDeathMatchTitle(teamateData.UserID, deathMatchTitle);
            }

            // The rank icon always follows the ELO score. The numeric label shows it truncated
            // only when it is above zero; 1523.7 shows "1523", and 0 or less shows the
            // not-participated text.
            m_RankIcon.Rank = Converter.EloScoreToRank(teamateData.PvPInfo.ELOScore);

            if (teamateData.PvPInfo.ELOScore > 0)
            {
                m_RankPoint.text = ((int)teamateData.PvPInfo.ELOScore).ToString();
            }
            else
            {
                m_RankPoint.text = Localization.Get("pvp_notPart");
            }

            int battlePower = 0;
            if (teamateData.PetList != null)
            {
                foreach (PetSerializedData_v2 pet in teamateData.PetList.Values)
                {
                    if (pet != null) battlePower += pet.ability;
                }
            }
            if (teamateData.GodPetList != null && teamateData.GodPetList.Count > 0)
            {
                foreach (GodSerializedData god in teamateData.GodPetList.Values)
                {
                    if (god != null) battlePower += god.ability;
                }
            }
            this.battlePower.gameObject.SetActive(false);

            // Builds the grid through updateMenus, so the buttons appear after the 0.1 s delay in
            // addMenusAfterDelay.
            updateMenus();
        }
        else
        {
            // With no data to act on, the close button is attached at once, with no delayed
            // rebuild.
            CloseBtn.transform.parent      = _menuGrid.gameObject.transform;
            CloseBtn.transform.localScale  = Vector3.one;

            if (CloseBtn.GetComponent<UIWidget>())
            {
                Utility.AddRenderOrder(CloseBtn, GetComponent<UIPanel>().sortingOrder - CloseBtn.GetComponent<UIWidget>().depth);
            }
        }

    }

    /// <summary>
    /// Common request path for the buttons. A null param becomes {user_id: shown player}, and an
    /// empty method becomes GET. On success it hides the loading indicator, runs the callback,
    /// rebuilds the menus unless told not to, and raises OnTeamdateChanged. On failure it only
    /// hides the indicator, so the local data stays unchanged.
    /// </summary>
    private void sendRequetToAPI(string api, Action onSuccessCallBack, Hashtable param = null, string postMethod = "",bool needUpdateMenus = true)
    {
        if (param == null)
        {
            param = new Hashtable();
            param.Add("user_id", _teamateData.UserID);
        }
        APIRequest request         = new APIRequest(api,
                postMethod == string.Empty ? NetworkHandler.HTTP_METHOD_GET : postMethod, param);
        Utility.showLoadingIndicator();
        APIRequester.Instance.SendAPIRequestWithResponse(request, 
            (responseJSONNode) =>
            {
                Utility.hideHalfLoadingIndicator();
            if(onSuccessCallBack!=null)
                {
                    // The callback runs before the rebuild, so a status it sets (for example
                    // PENDING) decides which buttons appear next.
                    onSuccessCallBack();
                }

            if (needUpdateMenus)
            {
                updateMenus();
            }
            
            if (OnTeamdateChanged != null)
                {
                    OnTeamdateChanged(this);
                }
            }
            , (www, apiError) =>
            {
                Utility.hideHalfLoadingIndicator();
            });
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the children are re-added after a short
    /// delay. By then they are gone and the cached button fields compare equal to null.
    /// </summary>
    private void updateMenus()
    {
        if (_menuGrid != null)
        {
            for (int i = 0; i < _menuGrid.GetChildList().Count; i++)
            {
                GameObject obj = _menuGrid.GetChildList()[i].gameObject;
                Destroy(obj);
            }
            StartCoroutine(addMenusAfterDelay(0.1f));
        }
    }

    /// <summary>
    /// Destroys the page and removes it from the page manager. Exit only does the removal.
    /// </summary>
    public void HideUI()
    {
        Destroy(gameObject);

        MainGameController.RunningGame.pageManager.removePopupPage(this);
    }

    /// <summary>
    /// Adds the buttons in a fixed order: the mode or friendship buttons, then the guild management
    /// buttons, then the close button. Each one is re-parented into the grid with its scale reset
    /// to one.
    /// </summary>
    private IEnumerator addMenusAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (_currentMode == DetailPageMode.GuildRequest)
        {
            // Any position other than plain Member sees the join-request prompt and the accept
            // button. Only the Leader also gets the reject button.
            if (MainGameController.RunningGame.playerInfo.DataGuildMember.Position != GuildMemberData.GuildPos.Member)
            {
                MessageLabel.text = Localization.Get("acceptGuildRequest")+"?";
                _messageObj.transform.parent = _menuGrid.gameObject.transform;
                _messageObj.transform.localScale = Vector3.one;
                AcceptGuildRequest.transform.parent = _menuGrid.gameObject.transform;
                AcceptGuildRequest.transform.localScale = Vector3.one;

                if (MainGameController.RunningGame.playerInfo.DataGuildMember.Position == GuildMemberData.GuildPos.Leader)
                {
                    RejectGuildInvite.transform.parent = _menuGrid.gameObject.transform;
                    RejectGuildInvite.transform.localScale = Vector3.one;
                }
            }
        }
        else
        {
            // The friendship branches are exclusive: an existing friend, a request this player
            // sent (PENDING), a request waiting for this player's answer (RESPONSE), or otherwise
            // an add button for anyone but the player.
            if (_teamateData.playerType == PlayerData.PlayerDataType.Friend)
            {
                ChatTopMenu.transform.parent = _menuGrid.gameObject.transform;
                ChatTopMenu.transform.localScale = Vector3.one;

                DelFdMenu.transform.parent = _menuGrid.gameObject.transform;
                DelFdMenu.transform.localScale = Vector3.one;
              
            }else if(_teamateData.FdStatus == TeamateData.FriendRequestStatus.PENDING)
            {
                CancelRequestMenu.transform.parent = _menuGrid.gameObject.transform;
                CancelRequestMenu.transform.localScale = Vector3.one;
            }
            else if(_teamateData.FdStatus == TeamateData.FriendRequestStatus.RESPONSE)
            {
                MessageLabel.text = Localization.Get("acceptFrdRequest")+"?";
                _messageObj.transform.parent = _menuGrid.gameObject.transform;
                _messageObj.transform.localScale = Vector3.one;
                AccpetMenu.transform.parent = _menuGrid.gameObject.transform;
                AccpetMenu.transform.localScale = Vector3.one;

                // With the friend limit full, the accept button is still shown but disabled. The
                // deny button next to it stays usable.
                if(MainGameController.RunningGame.playerInfo.FrdLimitReached)
                {
                    AccpetMenu.GetComponent<UIButton>().isEnabled = false;
                    AccpetMenu.GetComponent<UIButton>().SetState( UIButtonColor.State.Disabled,true);
                }

                DenyMenu.transform.parent = _menuGrid.gameObject.transform;
                DenyMenu.transform.localScale = Vector3.one;
            }
            else if (_teamateData.UserID != MainGameController.RunningGame.playerInfo.UserID)
            {
                if (AddFdMenu != null)
                {
                    AddFdMenu.transform.parent = _menuGrid.gameObject.transform;
                    AddFdMenu.transform.localScale = Vector3.one;
                 }
            }


            // Guild controls depend on both positions. Only the Leader can promote a non-leader or
            // demote a CoLeader, and never on the player's own page.
            if(_currentMode == DetailPageMode.GuildControl)
            {
                PlayerData playerdata = MainGameController.RunningGame.playerInfo;
                if (playerdata.DataGuildMember.Position == GuildMemberData.GuildPos.Leader &&
                    _teamateData.DataGuildMember.Position != GuildMemberData.GuildPos.Leader && 
                    _teamateData.UserID != playerdata.UserID
                    )
                {
                    PromoteMember.transform.parent = _menuGrid.gameObject.transform;
                    PromoteMember.transform.localScale = Vector3.one;
                }

                if (playerdata.DataGuildMember.Position == GuildMemberData.GuildPos.Leader && 
                    _teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader &&
                    _teamateData.UserID != playerdata.UserID
                    )
                {
                    DemoteMember.transform.parent = _menuGrid.gameObject.transform;
                    DemoteMember.transform.localScale = Vector3.one;
                }

                // The Leader or a CoLeader may kick anyone except the Leader and themselves. The
                // empty branch keeps a CoLeader from kicking another CoLeader.
                if (playerdata.DataGuildMember.Position == GuildMemberData.GuildPos.Leader ||
                    playerdata.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
                {
                    if (_teamateData.DataGuildMember.Position != GuildMemberData.GuildPos.Leader &&
                        _teamateData.UserID != playerdata.UserID)
                    {
                        if (playerdata.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader &&
                                _teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
                        {
                        }
                        else
                        {
                           KickMember.transform.parent = _menuGrid.gameObject.transform;
                           KickMember.transform.localScale = Vector3.one;
                        }
                    }
                }
            }
        }
        CloseBtn.transform.parent = _menuGrid.gameObject.transform;
        CloseBtn.transform.localScale = Vector3.one;


        _menuGrid.enabled = true;
        for (int i = 0; i < _menuGrid.GetChildList().Count; i++)
        {
            GameObject obj = _menuGrid.GetChildList()[i].gameObject;
            if (obj.GetComponent<UIWidget>())
            {
                // Each widget is given a render order relative to this panel's sortingOrder and
                // its own depth, so the buttons draw with the popup.
                Utility.AddRenderOrder(obj, GetComponent<UIPanel>().sortingOrder - obj.GetComponent<UIWidget>().depth);
            }
        }

        _menuGrid.Reposition();
        // The frame offset is the row height times the child count; 4 buttons with an 80-unit cell
        // height place the frame at y = -320.
        float bottomOffset = _menuGrid.cellHeight * _menuGrid.GetChildList().Count;
        this.m_BottomFrame.transform.localPosition = new Vector3(0, -bottomOffset);
      

    }

    /// <summary>
    /// Handles socket replies the same way sendRequetToAPI handles API success: it applies the
    /// change, rebuilds the menus and raises OnTeamdateChanged.
    /// </summary>
    void UpdateUIAfterSocketresponse(Action callBack)
    {
        if(callBack!=null)
        {
            callBack();
        }
        updateMenus();

        if(OnTeamdateChanged !=null)
        {
            OnTeamdateChanged(this);
        }
    }

    /// <summary>
    /// Handles the accept reply sent through the chat socket. The page closes and the player is
    /// marked as a friend before the rebuild and the change event.
    /// </summary>
    void AcceptFriendCallBack()
    {
        UpdateUIAfterSocketresponse(((System.Action)(() =>
            {
        
                HideUI();
                _teamateData.playerType = PlayerData.PlayerDataType.Friend;
            })));
    }


    /// <summary>
    /// Handles the remove reply sent through the chat socket. The player is reset to a non-friend
    /// with no pending request and removed from the local friend id list, so the rebuild shows the
    /// add-friend button.
    /// </summary>
    void RemoveFriendCallBack()
    {
        UpdateUIAfterSocketresponse(((System.Action)(() =>
        {       
                _teamateData.playerType = PlayerData.PlayerDataType.NotFriend;
                _teamateData.FdStatus = TeamateData.FriendRequestStatus.NONE;

                if (MainGameController.RunningGame.playerInfo.FriendIDList.Contains(_teamateData.UserID))
                {
                    MainGameController.RunningGame.playerInfo.FriendIDList.Remove(_teamateData.UserID);
                }
        })));
    }


    public static void AcceptGuild(string GuildId, string UserID)
    {
        JSONNode requestNode = JSON.Parse("{}");
        requestNode.Add("guild_id", GuildId);
        requestNode.Add("member_id", UserID);
    }
    public static void RemoveGuild(string GuildId, string UserID)
    {
        JSONNode requestNode = JSON.Parse("{}");
        requestNode.Add("member_id", UserID);
        requestNode.Add("guild_id", GuildId);
    }




}
