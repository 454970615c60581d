/*
 * Runs the on-screen summon sequence. It hides the navigation bars and the main scene, plays a
 * Spine animation with black and white overlays, and then hands off to a result page. A single
 * result ends on a pet or god detail page whose skip callback pops navigation to the root, raises
 * OnFinished and destroys this object. A multi result pushes the multi-summon page with the stored
 * list and destroys this object straight away. The flags canClick, canStart and _skipAni decide
 * what playerTaped does and whether the overlays fade.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;
using GameEngine_Pet;

public class SummonResultPageController : MonoBehaviour {
    private const int SAFE_BORDER_SPACE = 12;

    #region Event Delegate
    public delegate void OnSummonFinished();
    #endregion
    
    #region Event Object
    public OnSummonFinished OnFinished;
    #endregion
    
    #region Property
    [SerializeField]
    private SkeletonAnimation _anim_summon;
    
    [SerializeField]
    private Animator _wordAnimation_s;
    
    //default panel
    public UIPanel resultPanel;
    
    //default res
    public UI2DSprite topSprite;
    public UI2DSprite result_white_sprite;
    public UI2DSprite result_black_sprite;
    
    public UI2DSprite petSprite;
    public UITexture petTexture;
    public PetSerializedData_v2 petData;
    public GodSerializedData godData;
	public GameObject BlingParticle;
    public bool IsPetGod;
	
    //default data
    private GameObject wordObj;
    
    private bool canStart;
	private bool canClick;
    private bool didEnd;

    private bool _skipAni;
    private string _petID;
    private int _fragments;
    private List<SummonPetData> _resultDataList; //multiSummon all get DataList
    private bool _multiResult;
    private int _machineID;

    private PetDetailPage_v2 petDetailUI;
    private GodDetailPage_v2 godDetailUI;
    #endregion

    #region Summoning Flow

    /// <summary>
    /// Play summoning flow, show single result
    /// </summary>
    /// <param name="PetID">Pet ID.</param>
    /// <param name="IsGod">If set to <c>true</c> is god.</param>
    /// <param name="fragments">Fragments.</param>
    public void SetResultDetail(string PetID, bool IsGod, int fragments)
    {
        // resetUI leaves canClick true and canStart false, so the playerTaped call below takes its
        // last branch and starts the animation at once.
        resetUI();
        _multiResult = false;
        IsPetGod = IsGod;
        _petID = PetID;
        _fragments = fragments;
		
        playerTaped();
    }

    public void SetMultiResultDetail(int MachineID, List<SummonPetData> ResultList)
    {
         
        _multiResult = true;
        _machineID = MachineID;
        // The machine ID and list are only read once the animation ends, when ShowSummonResult
        // passes them to the multi-summon page.
        _resultDataList = ResultList;

        PlaySummoningFlow();
    }

    /// <summary>
    /// We show the result while animation end
    /// </summary>
    /// <param name="skipAni"></param>
    private void playSummonAnaimation(bool skipAni = false)
    {
        // Every nav bar part is hidden for the animation. The detail page pushed afterwards is set
        // to full-screen mode.
        NavBar bar = NavBar.Instance;
        bar.navTopBar.Visible(false);
        bar.navTitleBar.Visible(false);
        bar.navBottomBar.Visible(false);
        bar.navBackButton.Visible(false);
        bar.navChatButton.Visible(false);

        if (skipAni)
        {
            resultPanel.alpha = 1f;
            reset();
            ShowSummonResult();
        }
        else
        {
            _anim_summon.gameObject.SetActive(true);
            // The animation plays once on track 0, and the End handler swaps to the result. Each
            // call adds another handler to state.End.
            _anim_summon.state.SetAnimation(0, "animation", false);
            _anim_summon.state.End +=
                (Spine.AnimationState state, int trackIndex) =>
                {
                    resultPanel.alpha = 1f;
                    reset();
                    ShowSummonResult();
                };
        }
    }

    private void endEvolutionResult()
    {
        Utility.Trace("End evolution result");
        // The list is cleared and dropped before popping to the root, and this object destroys
        // itself after OnFinished has run.
        if (_resultDataList != null)
			_resultDataList.Clear();
		_resultDataList = null;
		MainGameController.RunningGame.pageManager.PopAllToRoot();
        if (OnFinished != null)
        {
            OnFinished();
        }
        Destroy(this.gameObject);
    }
    #endregion

    #region Default Function
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Resets all ui element
    /// </summary>
	private void resetUI()
	{
		// Order matters here. resetResultScene sets canStart when the animation is not skipped,
		// but the line below then forces canStart back to false.
		reset();
		resetResultScene();
		
		canClick = true;
		canStart = false;
	}

    private void reset()
    {
        _anim_summon.transform.localPosition = new Vector3 (0f,0f,0f);
        _anim_summon.gameObject.SetActive(false);
        _anim_summon.Reset();
    }

	private void resetResultScene()
	{
        // When skipping, the overlays and canStart keep their current values. The word object is
        // destroyed in both cases.
        if (_skipAni == false)
        {
            resultPanel.alpha = 0f;
            result_white_sprite.alpha = 1f;
            result_black_sprite.alpha = 1f;
            canStart = true;
        }
		
        if (wordObj != null)
        {
            Destroy(wordObj);
            wordObj = null;
        }
	}
	
	public void startAnaimtion()
    {
        canClick = false;
		// The main scene stays off during the animation. ShowSummonResult turns it back on before
		// pushing a result page.
		MainSceneController.ActivateMainScene(false);
		
        playSummonAnaimation(_skipAni);
		
		canStart = false;
	}
	
	public void playerTaped()
    {
        if (canClick)
        {
			// Three cases: once ended, only the guide mask may be shown; with canStart set, the
			// black overlay fades; otherwise the scene is reset and the animation restarts through
			// changePet.
			if (didEnd)
            {
                // The guide mask only appears in guide mode, once the player has a summon record
                // and the finished battle count equals the configured summon-guide count.
                if(Config.isGuideMode && MainGameController.RunningGame.playerInfo.hasSummonRecord() && Config.FinishedBattleCount == Config.SummonGuideOnBattleCount){
                    GameObject guideMask = MainSceneController.Instance._GuideMask;
                    if(guideMask)
                        guideMask.SetActive(true);
                }
            }
			else if (canStart)
				openBlack();
            else
            {
                reset();
                resetResultScene();
                changePet(_petID);
            }
        }
        else
        {
            Utility.Trace("Can't Click");
        }
    }

    private void openBlack()
    {
        if (_skipAni == false)
        {
            result_black_sprite.alpha = 1f;
            // Fades the black overlay from fully opaque to transparent over 0.8 seconds.
            TweenAlpha alpha = TweenAlpha.Begin(result_black_sprite.gameObject, 0.8F, 0f);
        }
        else
        {
            result_black_sprite.alpha = 0f;
        }
    }

    public void importPetGodSprite(Sprite godSprite)
    {
        petSprite.sprite2D = godSprite;
		// The sprite is drawn at 64% of its texture size and lowered by 16% of that height. For a
		// 500×800 rect, this gives 320×512 and y = -180 - 512*0.16 = -261.92.
		petSprite.SetDimensions((int)(godSprite.textureRect.width * 0.64), (int)(godSprite.textureRect.height * 0.64));		
		
		Vector3 newPosition = petSprite.transform.localPosition;
		newPosition.x = 0;
		newPosition.y = -180 -petSprite.height*0.16f;
		petSprite.transform.localPosition = newPosition;
			
		startAnaimtion();
		openBlack();
    }

    //change pet
    public void changePet(string petID)
    {
        startAnaimtion();
        openBlack();
    }
	
	private void PlaySummoningFlow()
	{
        // Multi results start the same way as single ones, through resetUI and then playerTaped.
        resetUI();
        playerTaped();
	}

    /// <summary>
    /// Returns the first stored result and removes it from the list, or returns null when the list
    /// is null or empty.
    /// </summary>
    private SummonPetData shiftResultData()
    {
        SummonPetData ret = null;
        if (_resultDataList != null && _resultDataList.Count > 0)
        {
            ret = _resultDataList[0];
            _resultDataList.Remove(ret);
        }
        
        return ret;
    }
	#endregion

    #region Show New Summon Result Ani
    private void ShowSummonResult()
    {
        Resources.UnloadUnusedAssets();
        if (_multiResult)
        {
            GameObject multiResultPage = MainSceneController.Instance.GetMultiSummonPage();
            SummonMultiResultPage resultPage = multiResultPage.GetComponent<SummonMultiResultPage>();
            if (resultPage != null)
            {
                // The same list object is handed over, so later changes to it are seen by the
                // multi-summon page.
                resultPage.SetMultiResult(_machineID, _resultDataList);
                MainSceneController.ActivateMainScene(true);
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(resultPage, null, true);

                GameObject.Destroy(gameObject);

            }
        }
        else
        {
            showPetDetail();
        }
    }

    private void showPetDetail(){
        CharacterBaseInfo_v2 newPetData = null;
        
        // IsPetGod selects the god dictionary instead of the pet one. If the ID or its serialized
        // data is missing, no page is pushed.
        if(IsPetGod == false){
            if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(_petID))
            {
                newPetData = ServerSettingManager.Instance.dict_AllPetBaseInfo[_petID];
                PetSerializedData_v2 data = newPetData.SerialPetData;
                if(data != null){
                    MainSceneController.ActivateMainScene(true);
                    GameObject petDetailPage = MainSceneController.Instance.GetPetDetail();
                    PetDetailPage_v2 petDetailUI = petDetailPage.GetComponent<PetDetailPage_v2>();
                    petDetailUI.StartupUIMode = NavBar.NavBarMode._6FullScreen;
                    petDetailUI.changeMode(PetDetailPage_v2.DisplayMode.Summoning);
                    // Closing or skipping the detail page calls onDetailClicked, which ends the
                    // single-result flow.
                    petDetailUI.onSkipToNext = onDetailClicked;
                    petDetailUI.ImportSummonPetData(data, _fragments);

                    MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(petDetailUI);
                    if (_skipAni == false)
                    {
                        // After 0.1 seconds, the white overlay fades out over 0.4 seconds,
                        // revealing the detail page.
                        TweenAlpha alpha = TweenAlpha.Begin(result_white_sprite.gameObject, 0.4F, 0f);
                        alpha.delay = 0.1F;
                    }
                }
            }
        }else{
            if (ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(_petID))
            {
                newPetData = ServerSettingManager.Instance.dict_AllGodBaseInfo[_petID];
                GodSerializedData data = newPetData.SerialGodData;
                if (data != null) {
                    MainSceneController.ActivateMainScene(true);
                    GameObject godDetailPage = MainSceneController.Instance.GetGodDetail();
					// The god branch stores its page in the godDetailUI field, while the pet
					// branch keeps its page in a local variable.
					godDetailUI = godDetailPage.GetComponent<GodDetailPage_v2>();
					godDetailUI.StartupUIMode = NavBar.NavBarMode._6FullScreen;
					godDetailUI.onSkipToNext = onDetailClicked;
					godDetailUI.ImportSummonGodData(data, _fragments);
					
					MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(godDetailUI);
                    if (_skipAni == false)
                    {
                        TweenAlpha alpha = TweenAlpha.Begin(result_white_sprite.gameObject, 0.4F, 0f);
                        alpha.delay = 0.1F;
                    }
					
                }
            }

        }

    }

    private void onDetailClicked()
    {
        // Later runs skip the animation and overlay fades. Only single results end here; multi
        // results have already destroyed this object.
        _skipAni = true;
        if (_multiResult == false)
        {
            endEvolutionResult();
        }
    }

    #endregion
}
