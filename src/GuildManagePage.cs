/*
 * Lists pending guild join applications. Each enable requests the applying list, registers each
 * entry with PlayerDataManager and keeps those with leader pet data. The kept entries go to a
 * pooled UIScrollModule, whose MemberCellUpdate binds a cell. An empty list shows a lazily created
 * label. Selecting a cell opens a detail popup in guild-request mode; after accept or reject the
 * list reloads and the application count and nav sign update.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class GuildManagePage : MonoBehaviour
{

    #region Delegate

    public delegate void OnNotifyController();

    #endregion

    public OnNotifyController NotifyController;
    #region UI

    [SerializeField]
    protected UIGrid _guildListGrid;
    [SerializeField]
    protected UIScrollView _mainScrollView;
    [SerializeField]
    protected GameObject _playerCellPrefab;

    #endregion UI

    #region Data
    public GuildData GuildaData;

    #endregion Data

    #region Controll

    /// <summary>
    /// Taken from the same GameObject in Awake and pooled in Start with MemberCellUpdate as the
    /// cell binder.
    /// </summary>
    private UIScrollModule _scrollModule;
    private UILabel lb_noRequest;

    #endregion Controll

    #region ScrollModule

    private void MemberCellUpdate(GameObject go, object data)
    {
        FriendSelectionBase playerCell = go.GetComponent<FriendSelectionBase>();
        playerCell.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildMember;
        // Cell clicks are routed to onPlayerSelected, which opens the detail popup.
        playerCell._FDClicked = onPlayerSelected;

        playerCell.importTeamateData((TeamateData)data);
        playerCell.GuildData = this.GuildaData;
    }

    #endregion ScrollModule

    void Awake()
    {
        _scrollModule = this.GetComponent<UIScrollModule>();
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(_scrollModule.initPool(7, MemberCellUpdate, 1, 2));
    }

    void OnEnable()
    {
        // Reloads every time the panel is shown, which happens on each switch to the applications
        // tab.
        loadList();
    }


    // Update is called once per frame
    void Update()
    {

    }


    public void ClearGrid()
    {
        if (_scrollModule != null) _scrollModule.ClearGrid();
    }

    void loadList() 
    {
        List<object> dataList = new List<object>();
        Utility.showLoadingIndicator();
        APIRequest listRequest = new APIRequest(APIPath.ApplyingList, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(listRequest,
            (SimpleJSON.JSONNode responseJSONNode) =>
            {
                Utility.hideHalfLoadingIndicator();
                // A response without request_list changes neither the scroll data nor the label.
                if (responseJSONNode["request_list"] != null)
                {
                    var array = responseJSONNode["request_list"].AsArray;
                    List<SimpleJSON.JSONNode> objarray = new List<SimpleJSON.JSONNode>();
                   foreach (SimpleJSON.JSONNode node in array)
                    {
                        objarray.Add(node);
                    }

                   if (objarray.Count > 0)
                   {
                       foreach (var node in objarray)
                       {
                           var playerData = PlayerDataManager.Manager.AddPlayer(node);
                           // Entries without leader pet data are left out, so the scroll list can
                           // be shorter than the raw count that decides whether the label shows.
                           if (playerData.LeaderPetData != null)
                               dataList.Add(playerData);
                       }

                       if (lb_noRequest != null)
                       {
                           lb_noRequest.gameObject.SetActive(false);
                       }
                   }
                   else
                   {
                       if (lb_noRequest == null)
                       {
                           // Created once as a child widget and then reused on later loads.
                           lb_noRequest = NGUITools.AddWidget<UILabel>(this.gameObject);
                       }
                       lb_noRequest.gameObject.SetActive(true);
                       lb_noRequest.applyGradient = false;
                       lb_noRequest.effectStyle = UILabel.Effect.Outline;
                       lb_noRequest.width = 450;
                       lb_noRequest.height = 80;
                       lb_noRequest.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
                       lb_noRequest.fontSize = 30;
                       lb_noRequest.text = Localization.Get("no_application");
                       lb_noRequest.alpha = 0.8f;
                   }
                    _scrollModule.SetDataList(dataList);
                }
            },
            (WWW www, APIError apiError) =>
            {
                // On failure only the loading indicator is hidden, and the previous list remains.
                Utility.hideHalfLoadingIndicator();
            });
    }

    void onPlayerSelected(FriendSelectionBase sender)
    {
        GameObject popupGo = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject);

        if (popupGo.GetComponent<FdDetailPage>() != null)
        {
            var fdDetailPage = popupGo.GetComponent<FdDetailPage>();
            fdDetailPage.importTeamateData(sender.teamateData, FdDetailPage.DetailPageMode.GuildRequest);
            fdDetailPage.OnTeamdateChanged = OnGuildActionDelegate;
        }
    }

    public void OnGuildActionDelegate(FdDetailPage sender)
    {
        // The list is reloaded for any action, before LastAction is checked.
        loadList();

        if (sender.LastAction == "AcceptGuildRequest")
        {
            // On accept, the applicant is added to the guild data under their user id and one
            // pending application is removed from the count.
            this.GuildaData.AddMember(sender.GetTeamateData.UserID, sender.GetTeamateData);
            this.GuildaData.NewApplyCount-- ;
            NavBar.Instance.CheckGuildRequestSign();
            if (GuildLobbyNavPage.innstance != null)
            {
                // Updates the lobby's member count only when the lobby page instance exists.
                GuildLobbyNavPage.innstance.MembersPanel.UpdateMemberCount();
            }

            if (NotifyController != null)
            {
                NotifyController();
            }
        }
        else if (sender.LastAction == "RejectGuildRequest")
        {
            // A rejected application only lowers the pending count and refreshes the nav sign.
            this.GuildaData.NewApplyCount--;
            NavBar.Instance.CheckGuildRequestSign();
        }
    }


    public void RefreshUI()
    {
        loadList();
    }
}
