/*
 * Shows the results of a multi-summon as a pooled grid of covered icons and reveals them one by
 * one. SetMultiResult fills the pool; the first page tap starts a chain in which revealPetIcons
 * opens a pet or god detail page (whose skip hook calls onDetailClicked) or directly uncovers the
 * slot, and removeCover advances _currentIndex and schedules the next revealPetIcons. Once every
 * result is uncovered, confirm and redraw appear. Redraw asks for confirmation, checks the cost,
 * calls the summon API and hands the parsed results to a new result page after popping this one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SummonMultiResultPage : PageControllerBase 
{
	const int MAX_ROWS = 3;
	const int MAX_ICONS_PER_ROW = 4;
	
	public UILabel m_Title;
	public UIButtonModule m_BtnConfirm;
	public UIButtonModule m_BtnRedraw;
	
    public GameObject m_MultiResultPrefb;
	public List<UIGrid> m_GridList;
	public BoxCollider m_PageCollider;
    public GameObject _summonResultPrefab; 

    /// <summary>
    /// Fixed pool of MAX_ROWS * MAX_ICONS_PER_ROW icons, built once and hidden or shown per draw.
    /// </summary>
    private List<SummonMultiResultIcon> m_IconBufferList;
	private bool _inited;
	/// <summary>
	/// Index of the next slot to reveal; it equals _totalIndex once every result is uncovered.
	/// </summary>
	private int _currentIndex;
	private int _totalIndex;
    private List<SummonPetData> _resultDataList;
    private WaitForSeconds _autoRevealDelay;
    private bool _isAutoPlaying;
    private int _machineID;
    
    public override void pageSignature()
    {
        signature = PageSignature.SummonMultiResult;
    }

    void initIconList()
    {
		// Called from both Start and SetMultiResult; the flag builds the pool only once, whichever
		// runs first.
		if(!_inited) 
		{
			_inited = true;
			
			m_BtnConfirm.LabelString = Localization.Get("confirm");
			m_BtnRedraw.LabelString = Localization.Get("redraw");
			
	        m_IconBufferList = new List<SummonMultiResultIcon>();
	        for(int i = 0; i < MAX_ROWS * MAX_ICONS_PER_ROW; i++)
	        {
	            SummonMultiResultIcon icon = GameObject.Instantiate(m_MultiResultPrefb).GetComponent<SummonMultiResultIcon>();
				m_IconBufferList.Add(icon);
				// Integer division spreads icons across grids: 0-3 go to grid 0, 4-7 to grid 1,
				// 8-11 to grid 2, so m_GridList needs at least MAX_ROWS entries.
				int gridIndex = i / MAX_ICONS_PER_ROW;
				icon.gameObject.transform.parent = m_GridList[gridIndex].transform;
				icon.gameObject.transform.localScale = Vector3.one;
				icon.gameObject.transform.localPosition = Vector3.zero;
	        }
		}
    }

    SummonMultiResultIcon getIcon(int index)
    {
        if(index >= 0 && index < m_IconBufferList.Count)
            return m_IconBufferList[index];
        return null;
    }
    
	void checkConfirmBtn()
	{
        // An empty result counts as complete; e.g. with 10 results the buttons appear after the
        // tenth removeCover, when _currentIndex reaches 10.
        bool isComplete = (_totalIndex == 0 || _currentIndex == _totalIndex);
		m_BtnConfirm.gameObject.SetActive(isComplete);
        m_BtnRedraw.gameObject.SetActive(isComplete);
        if (isComplete)
        {
            foreach (SummonMultiResultIcon icon in m_IconBufferList)
            {
                icon.m_RewardIcon.disablePopupTips = false;
            }
        }
	}
	
	private void removeCover()
	{
        // Bounded by the pool size rather than _totalIndex; revealPetIcons is what stops the chain
        // once the index reaches the total.
        if (_currentIndex < m_IconBufferList.Count)
        {
	        m_IconBufferList[_currentIndex].RemoveCover();
	        _currentIndex++;
            // Invoke calls the method by its string name, so renaming revealPetIcons breaks the
            // chain.
            Invoke("revealPetIcons", EAnimation.SUMMON_RESULT_AUTO_REVEAL_ICON_DELAY);
	        checkConfirmBtn();
        }
	}

    [Beebyte.Obfuscator.SkipRenameAttribute]
    private void revealPetIcons()
    {
        // Pet and god rewards wait on a detail page, which resumes through onDetailClicked; other
        // rewards are uncovered at once, and that schedules the next step.
        if (_currentIndex < _totalIndex)
        {
            if (m_IconBufferList[_currentIndex].DataReward.RewardType == RewardType.Pet)
            {
                GameObject petDetailObj = MainSceneController.Instance.GetPetDetail(false);
                PetDetailPage_v2 petDetailPageControl = petDetailObj.GetComponent<PetDetailPage_v2>();
                petDetailPageControl.StartupUIMode = NavBar.NavBarMode._6FullScreen;
                petDetailPageControl.changeMode(PetDetailPage_v2.DisplayMode.Summoning, false);
                petDetailPageControl.onSkipToNext = onDetailClicked;

                petDetailPageControl.ImportSummonPetData(ServerSettingManager.Instance.dict_AllPetBaseInfo[m_IconBufferList[_currentIndex].DataReward.AssetId], 0, true);
                MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(petDetailPageControl);
            }
            else if (m_IconBufferList[_currentIndex].DataReward.RewardType == RewardType.GodPet)
            {
                GameObject godDetailObj = MainSceneController.Instance.GetGodDetail();
                GodDetailPage_v2 godDetailPageControl = godDetailObj.GetComponent<GodDetailPage_v2>();
                godDetailPageControl.StartupUIMode = NavBar.NavBarMode._6FullScreen;
                godDetailPageControl.onSkipToNext = onDetailClicked;

                godDetailPageControl.ImportSummonGodData(ServerSettingManager.Instance.dict_AllGodBaseInfo[m_IconBufferList[_currentIndex].DataReward.AssetId].SerialGodData, 0);
                MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(godDetailPageControl);
            }
            else
            {
                removeCover();
            }
        }
        checkConfirmBtn();
    }

    public override void didAppear()
    {

    }

	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear(isPageIn, nextPage);
	}

    void Start()
    {
        base.Start();
        initIconList();
    }

    void Update()
    {
    }

    public void SetMultiResult(int MachineID, List<SummonPetData> ResultList)
    {
        initIconList();
        ClearAllGrids();
        _isAutoPlaying = false;
        _resultDataList = ResultList;
        _currentIndex = 0;
        _machineID = MachineID;
        // A null list is treated as zero results.
        _totalIndex = _resultDataList == null? 0 : _resultDataList.Count;
        m_Title.text = _totalIndex + Localization.Get("multiDraw");
        checkConfirmBtn();

        startupUIMode = NavBar.NavBarMode._6FullScreen;
        // A list longer than the pool shows no icons at all.
        if (_resultDataList != null && _resultDataList.Count <= m_IconBufferList.Count)
        {
            for (int i = 0; i < ResultList.Count; i++)
            {
                SummonMultiResultIcon icon = getIcon(i);
                if (icon)
                {
                    icon.gameObject.SetActive(true);
                    icon.SetResultData(ResultList[i].DataReward);
                }
            }
        }
    }

	public void ClearAllGrids()
	{
		for(int i=0; i<m_IconBufferList.Count; i++)
		{
            m_IconBufferList[i].gameObject.SetActive(false);
		}
	}

    public void OnPageClicked()
    {
        // Only the first tap starts the chain; SetMultiResult resets the flag for the next draw.
        if (!_isAutoPlaying)
        {
            _isAutoPlaying = true;
            revealPetIcons();
        }
    }

	public void OnConfirmClicked()
    {
		PagesManager.TapBackButton();
    }

    public void OnRedrawClicked()
    {
        // Throws if _machineID is not a key in the gacha settings.
        DataDrawMachine currentSetting = ServerSettingManager.Instance.dict_GachaSettings[_machineID];
        Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"),
                                          Localization.Get("summon"),
                                          currentSetting.MultiCost.RewardType,
                                          currentSetting.MultiCost.Value,
                                          string.Empty,
                                          OnConfirmSummonClick,
                                          null,
                                          true,
                                          string.Empty);
    }

    private void OnConfirmSummonClick()
    {
        DataDrawMachine currentSetting = ServerSettingManager.Instance.dict_GachaSettings[_machineID];
        // The asset check is local; the server response in onSuccessDrawCallback reports the cost
        // actually charged.
        if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(currentSetting.MultiCost.RewardType, currentSetting.MultiCost.AssetId, currentSetting.MultiCost.Value))
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.func_summon);
            Utility.showLoadingIndicator(false, 0.5f);

            Hashtable ht = new Hashtable();
            ht.Add("type", SummonPageController.API_PARAM_MULTI);
            ht.Add("id", _machineID);
            ht.Add("cost_type", 0);
            APIRequest.APICall(APIPath.SummonPet, NetworkHandler.HTTP_METHOD_POST, ht, onSuccessDrawCallback, Utility.hideHalfLoadingIndicator);
        }
        else
        {
            StartCoroutine(showAlert());
        }
    }

    protected virtual IEnumerator showAlert()
    {
        yield return new WaitForSeconds(0.35f);
        // Builds the alert key from the lowercased cost type name; e.g. RewardType.Gem gives
        // "popup_no_gem".
        string res = ServerSettingManager.Instance.dict_GachaSettings[_machineID].MultiCost.RewardType.ToString().ToLower();
        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("popup_no_" + res));
    }

    public void onDetailClicked()
    {
        MainSceneController.ActivateMainScene(true);
        // Pops the detail page before uncovering, so the chain continues on this page.
        MainGameController.RunningGame.pageManager.PopCurrentLayer();
        removeCover();
    }

    private void onSuccessDrawCallback(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        int diamondUsed = 0;
        int itemUsed = 0;
        // Only the first entry of the "cost" array is read.
        RewardType costType = (RewardType)node["cost"].AsArray[0]["asset_type"].AsInt;
        int costValue = node["cost"].AsArray[0]["value"].AsInt;

        // Gem cost is only recorded here; item cost is taken off the locally held item count when
        // that item is present.
        if (costType == RewardType.Gem)
            diamondUsed = costValue;
        else if (costType == RewardType.Item)
        {
            // Item cost is taken off the machine's multi-cost item entry locally, when held; gem
            // cost is only recorded here.
            string costItemId = ServerSettingManager.Instance.dict_GachaSettings[_machineID].MultiCost.AssetId;
            if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(costItemId))
                MainGameController.RunningGame.playerInfo.itemDict[costItemId].ItemQTY -= costValue;
            itemUsed = costValue;
        }

        JSONArray resultArray = node["rewards"].AsArray;
        string[] rewardArray = new string[resultArray.Count];

        for (int i = 0; i < resultArray.Count; i++)
        {
            RewardData data = new RewardData(resultArray[i]);
            rewardArray[i] = data.AssetId;
        }

        List<SummonPetData> dataList = new List<SummonPetData>();
        // Each reward node becomes one SummonPetData, kept in server order.
        foreach (JSONNode result in resultArray)
        {
            SummonPetData summonedPet = new SummonPetData(result);
            dataList.Add(summonedPet);
        }

        PlayResultAnimation(dataList);
    }

    public void PlayResultAnimation(List<SummonPetData> dataList)
    {
        // This page is popped before the result page is created.
        MainGameController.RunningGame.pageManager.PopCurrentLayer();

        SummonResultPageController resultController = setupResultController();
        resultController.SetMultiResultDetail(_machineID,dataList);
    }

    private SummonResultPageController setupResultController()
    {
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen, false);
        GameObject resultPageObj = Instantiate(_summonResultPrefab);
        // The new result page is attached three levels above this page's transform, at the origin
        // with unit scale.
        resultPageObj.transform.parent = gameObject.transform.parent.parent.parent;
        resultPageObj.transform.localPosition = Vector3.zero;
        resultPageObj.transform.localScale = Vector3.one;
        return resultPageObj.GetComponent<SummonResultPageController>();
    }
}
