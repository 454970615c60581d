/*
 * Guild page that lists every configured guild building. getDetail fetches live meta from the
 * server and writes it into the shared ServerSettingManager building dictionary. It then rebuilds
 * one GuildBuildingCell per dictionary entry under the grid. Selecting an enabled cell opens the
 * upgrade popup, and when that popup reports back, each cell re-imports its dictionary entry. A
 * static instance lets the level-up popup trigger a reload while this page is showing.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using SimpleJSON;

public class GuildBuildingNavPage : GuildSubPage
{
    [SerializeField]
    private UIScrollView mainScrollView;

    [SerializeField]
    private UIGrid                           _listGrid;
    [SerializeField]
    private List<GuildBuildingCell>          _buildingCells = new List<GuildBuildingCell>();
    
    [SerializeField]
    private GameObject                       _buildingCellPrefab;
    [SerializeField]
    private GameObject                       _upgradePopupPrefab;
    
    /// <summary>
    /// Set in Start and cleared in willDisappear, so it is null whenever the page is not active.
    /// </summary>
    public  static GuildBuildingNavPage      instance;
    
    private bool                             reOrederDone = false;

    public GuildBuildingNavPage()
    {
        
    }
    
    public override void pageSignature()
    {
        signature = PageSignature.FriendSelectionPage;
    }

    public override void Start()
    {
        base.Start();
        instance = this;
        resizeContentPanel(new RectOffset(0, 0, 111, 115), contentFitType.full);
        title = Localization.Get("guildBuilding");
        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        startupUIMode      = NavBar.NavBarMode._0Normal;
        
        // The list is built only after the detail request returns.
        getDetail();
    }
    
    void Reorder()
    {
        if (reOrederDone)
            return;
        int order = 50;
        base.GetComponent<UIPanel>().depth = order;
        UIWidget[] widgets = base.gameObject.GetComponentsInChildren<UIWidget>(true);
        for (int i_w = 0, max_i_w = widgets.Length; i_w < max_i_w; i_w++)
        {
            UIWidget w = widgets[i_w];
            w.depth = order + w.depth;
        }
        UIPanel[] panels = base.gameObject.GetComponentsInChildren<UIPanel>(true);
        for (int i_p = 0, max_i_p = panels.Length; i_p < max_i_p; i_p++)
        {
            UIPanel p = panels[i_p];
            p.depth = order + p.depth;
        }
        
        reOrederDone = true;
    }
    
    /// <summary>
    /// Cells are rebuilt only when the reply has meta_value. A failed request just hides the
    /// loading indicator and leaves the old cells.
    /// </summary>
    public void getDetail()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        
        APIRequest apiRequest = new APIRequest(APIPath.GuildBuildingDetail, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
        {
            // Kept so that willDisappear can hand the latest detail to the guild page controller.
            _nodeData = responseJSONNode;
            Utility.hideHalfLoadingIndicator();
            
            
            if (responseJSONNode["meta_value"] != null)
            {
                // Old cells are destroyed and the grid emptied first, so repeated calls do not
                // stack cells.
                foreach (GuildBuildingCell item in _buildingCells)
                {
                    Destroy(item.gameObject);
                }
                _buildingCells.Clear();
                _listGrid.RemoveAllChild();

                if (_buildingCellPrefab != null)
                {
                    // All meta is written before any cell is built, because each cell's ImportData
                    // reads the lobby's level to decide its lock state. Keys without a configured
                    // building are skipped.
                    foreach (string key in responseJSONNode["meta_value"].Keys)
                    {
                        if (ServerSettingManager.Instance.dict_GuildBuildingsInfo.ContainsKey(key))
                        {
                            ServerSettingManager.Instance.dict_GuildBuildingsInfo[key].UpdateMeta(responseJSONNode["meta_value"][key]);
                        }
                    }
                    
                    // Cells come from the dictionary, not the reply, so buildings missing from the
                    // reply keep their previous meta. Their order follows the dictionary's
                    // enumeration.
                    foreach (var item in ServerSettingManager.Instance.dict_GuildBuildingsInfo)
                    {
                        GameObject cellObject = Instantiate(_buildingCellPrefab);
                        GuildBuildingCell guildBuildingCell = cellObject.GetComponent<GuildBuildingCell>();
                        guildBuildingCell.ImportData(item.Value);
                        guildBuildingCell.OnClicked = ItemSelected;
                        guildBuildingCell.transform.parent = _listGrid.transform;
                        guildBuildingCell.transform.localScale = _listGrid.transform.localScale;
                        guildBuildingCell.transform.localPosition = Vector3.zero;
                        _buildingCells.Add(guildBuildingCell);
                    }
                
                    _listGrid.Reposition();
                    mainScrollView.ResetPosition();
                }
                else
                {
                    Utility.Trace("[Warnning] " + name + " -- Unity setup error {No fdSelecionBasePerfab}");
                }
            }
        }, (www, apiError) =>
        {
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// Locked cells do nothing; the popup's SetupData runs as a coroutine on this page.
    /// </summary>
    public void ItemSelected(GuildBuildingCell sender)
    {
        if (sender.IsEnabled)
        {
            GameObject buildUpgradePopup = CommonMethod.ShowPopUpPage(_upgradePopupPrefab);
            if (buildUpgradePopup.GetComponent<GuildBuildingUpgradePage>() != null)
            {
                StartCoroutine(buildUpgradePopup.GetComponent<GuildBuildingUpgradePage>().SetupData(sender.GuildBuildingData));
                buildUpgradePopup.GetComponent<GuildBuildingUpgradePage>().onQualityUp = OnUpgradePopupFinished;
            }
        }
    }
    
    JSONNode                                  _nodeData;

    /// <summary>
    /// newData is not used. Each cell re-imports its building from the dictionary, which also
    /// recomputes lock states against the lobby's new level.
    /// </summary>
    public void OnUpgradePopupFinished(GuildBuildingItem newData)
    {
        foreach (GuildBuildingCell item in _buildingCells)
        {
            item.ImportData(ServerSettingManager.Instance.dict_GuildBuildingsInfo[item.GuildBuildingData.ID]);
        }
    }
    
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
        base.willDisappear(isPageIn, nextPage);
        instance = null;
        // Passes the last detail reply on to the guild page controller.
        GuildPageCotorller.instance.donateNode = _nodeData;
    }
    
    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        
        NavTitleBar navTBar = NavBar.Instance.navTitleBar;
        
        // Existing listeners are removed first, so the rule button opens the instructions once per
        // click even after repeated title bar transitions.
        navTBar.rightBtn.onClick.RemoveAllListeners();
        navTBar.rightBtn.onClick.AddListener(ShowSystemInstruction);
        navTBar.rightBtn.btnLabel.text = Localization.Get("menu_rule");
        navTBar.rightBtn.button.gameObject.SetActive(true);
    }
    
    public override void didAppear()
    {
        base.didAppear();
        MainGameController.RunningGame.RestorePageActionEnd();
    }
    
    private void ShowSystemInstruction()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("guildBuilding"),Localization.Get("guildBuildingInstruction"));
    }
}
