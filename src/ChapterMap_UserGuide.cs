/*
 * Runs the tutorial chapter map: it marks each stage icon as cleared, current or locked from the
 * guide manager's finished-battle count, plays a story for that count, and launches a tutorial
 * battle when a stage is picked. Start closes the loading screen, refreshes the map, and then
 * selects the first battle point. Selecting a stage prepares and starts the battle, logs the step,
 * and runs enterBattleAfterDelay. That coroutine keeps the black mask alive across the scene
 * switch and loads the user-guide level. While that coroutine is stored, further selections are
 * ignored and SkipTitle can shorten the wait.
 */
using UnityEngine;
using System.Collections;
using GameEngine_Battle;
using SimpleJSON;


public class ChapterMap_UserGuide : ChapterMap
{
	[SerializeField] private UILabel _battleNameLabel;
	[SerializeField] private GameObject _firstBattlePoint;
	[SerializeField] private GameObject _blockMaskObj;
	[SerializeField] private UISprite _blackSprite;

	/// <summary>
	/// Holds the running enterBattleAfterDelay coroutine; while it is non-null a new stage
	/// selection does nothing.
	/// </summary>
	private Coroutine coroutine;
    private bool _isChangingScene;
    private Transform MenuPanel;
    private Transform ScrollView;

    public override void pageSignature()
    {
        signature = PageSignature.ChapterMap;
    }
	
	public override void Awake ()
	{
		base.Awake();

		// The passing true includes inactive children, so hidden icons are also collected and
		// later shown by updateMapContent.
		isRootPage = true;
		startupUIMode = NavBar.NavBarMode._6FullScreen;
		ChapterId = "900";

		_stageIcons.AddRange( _stageSelectionPanel.GetComponentsInChildren<StageSelectionIcon>(true) );

        MenuPanel = transform.Find( "MenuPanel");
        ScrollView = transform.Find("Scroll View");
	}

	public override void Start ()
	{
		SceneLoading.Close();
		updateMapContent();
        OnStageIconSelected(_firstBattlePoint);
	}

	public void updateMapContent()
	{
		// Icons before this index are cleared, the one at it is current, and later ones are
		// locked; with a count of 2 and four icons, icons 0 and 1 are cleared, 2 is current and 3
		// is locked.
		int stageIndex = UserGuideManager.CurrentGuideManager.FinishedBattleCount;
        
        int currentIndex = 0;

		foreach ( StageSelectionIcon icon in _stageIcons )
		{
			icon.gameObject.SetActive(true);
			if ( currentIndex < stageIndex )
			{
				icon.Status = StageSelectionStatus.StatusCleared;
			}
			else if (currentIndex == stageIndex)
			{
				icon.Status = StageSelectionStatus.StatusCurrent;

				// The cursor is created only once per icon, so repeated refreshes do not stack
				// cursors.
				if ( icon._currentStageCursorObj == null )
				{
					GameObject starterCursor = this.InsTeamLeader();
					Utility.ResetRenderOrder(starterCursor, 1, true);

					starterCursor.transform.parent = icon.gameObject.transform;

					starterCursor.transform.localScale = Vector3.one;
					starterCursor.transform.localPosition = new Vector2(0, 40);
			
					icon._currentStageCursorObj = starterCursor;

					_tapFinger.SetActive(true);
					_tapFinger.transform.parent = icon.gameObject.transform;
					_tapFinger.transform.localPosition = new Vector3(0, 0, 0);
					// Render order 2 draws the finger above the cursor, which uses order 1.
					Utility.ResetRenderOrder(_tapFinger, 2, true);
				}

			}
			else
			{
				icon.Status = StageSelectionStatus.StatusLocked;
			}
			currentIndex++;
		}		
		StartCoroutine(loadStory());	
	}

    protected IEnumerator loadStory()
    {
        int finishedStages = UserGuideManager.CurrentGuideManager.FinishedBattleCount;

        // With no finished battles, no story is shown and the block mask is left active.
        if (finishedStages > 0)
        {
            JSONNode story = null;
            string storyNumber = string.Empty;
            switch (finishedStages)
            {
                case 1:
                    storyNumber = "54";
                    break;

                case 2:
                    storyNumber = "55";
                    break;

                case 3:
                    storyNumber = "56";
                    break;
            }
            string destination = string.Format("{0}/Assets/Prologue/story{1}", Application.persistentDataPath, storyNumber);
            System.IO.FileInfo file = new System.IO.FileInfo(destination);
            if (story == null)
            {
                bool wait = true;
                Utility.showLoadingIndicator(false, 0.5f);
                APIRequest apiRequest = new APIRequest("story/" + storyNumber, NetworkHandler.HTTP_METHOD_GET);
                apiRequest.name = storyNumber;
                APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate (JSONNode response)
                {
                    story = response["story"];
                    wait = false;
                }, delegate(WWW www, APIError apiError)
                {
                    wait = false;
                });
                // Polls once per frame until either callback clears the flag; on an error story
                // stays null, so only the mask and indicator are hidden.
                while (wait)
                {
                    yield return null;
                }
            }

            _blockMaskObj.SetActive(false);

            Utility.hideHalfLoadingIndicator();
        
            if (story != null)
            {
                storyPlayer.ConfigForMenu();
                storyPlayer.Show(story, false, null);
            }    
        }
    }

	public void SkipTitle()
	{
		// Returns once the final countdown has begun or a skip was already accepted.
		if(_isChangingScene)
		{
			return;
		}
		
		// Skipping only works after a stage was selected; it restarts the wait with 2.5 seconds
		// instead of 7.5.
		if(coroutine != null)
		{
			StopCoroutine(coroutine);
			coroutine = null;
			_isChangingScene = true;
			coroutine = StartCoroutine(enterBattleAfterDelay( 2.5f) );
		}
	}

	public void OnStageIconSelected( GameObject _g )
	{
		// Proceeds only for an icon in the current state, or for the icon named "990" when it is
		// not cleared; a locked "991" returns here.
		if ( (_g.name != "990" || _g.GetComponent<StageSelectionIcon>().Status == StageSelectionStatus.StatusCleared)
			&& _g.GetComponent<StageSelectionIcon>().Status != StageSelectionStatus.StatusCurrent)
		{
			return;
		}

		if(coroutine == null)
		{
			blackMask.alpha = 1f;
            string battleId = _g.name;

            switch ( _g.name )
			{
			    case "990":
				    UILocalize.Set(_battleNameLabel, "map_prologue_1");
				    break;
			    case "991":
				    UILocalize.Set(_battleNameLabel, "map_prologue_2");
				    break;
			    case "992":
				    UILocalize.Set(_battleNameLabel, "map_prologue_3");
				    break;
			    case "993":
				    UILocalize.Set(_battleNameLabel, "map_prologue_4");
				    break;
                default:
                    break;
		    }

            BattleObject battleObj = new BattleObject(battleId);
            GameEngine_Battle.BattleManager.PrepareBattle(battleObj, null);
            GameEngine_Battle.BattleManager.StartBattle();

            GuildLog(battleId);

            coroutine = StartCoroutine(enterBattleAfterDelay(7.5f));

		}
	}

    /// <summary>
    /// Posts a "tutorial-step" record whose data reads "&lt;battleId&gt;-start"; no callbacks are
    /// passed, so the result is ignored.
    /// </summary>
    private static void GuildLog(string battleId)
    {
        System.Collections.Hashtable data = new System.Collections.Hashtable();
        data["action"] = "tutorial-step";
        data["data"] = string.Format("{0}-start", battleId);
        APIRequest.APICall(APIPath.GuideLog, NetworkHandler.HTTP_METHOD_POST, data, null, null, 10f);
    }
	
	IEnumerator enterBattleAfterDelay( float delay)
	{
		//让黑幕扛住场景切换
		if(blackMask.transform.parent != null)
			blackMask.transform.parent = null;
				
		// Unity only keeps root objects with DontDestroyOnLoad, which is why the mask is
		// unparented first.
		DontDestroyOnLoad(blackMask.gameObject);
		yield return new WaitForSeconds(0.05f);
		
		//将语音动画恢复成播放模式
		UITweener[] voiceFocusAnimationList = blackMask.GetComponentsInChildren<UITweener>();
		for (int i = 0; i < voiceFocusAnimationList.Length ; ++i) {
			UITweener currentTween = voiceFocusAnimationList[i];
			if(currentTween.enabled == false)
				currentTween.enabled = true;
		}

		// With the 7.5 second delay the level load starts about 8.05 seconds after selection,
		// counting the 0.05 and 0.5 second waits.
		yield return new WaitForSeconds(delay);
		
		
		// From here SkipTitle is refused, because the scene switch is already committed.
		_isChangingScene = true;
		
		UITweener[] blackMaskList = blackMask.GetComponentsInChildren<UITweener>();
		for (int i = 0; i < blackMaskList.Length ; ++i) {
			UITweener currentTween = blackMaskList[i];
			if(currentTween.enabled)
				currentTween.enabled = false;
		}
		
		
		TweenAlpha.Begin(_battleNameLabel.gameObject, 0.75f, 0f);
		yield return new WaitForSeconds(0.5f);

        SceneLoading.ShowFullBlack();
        MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_LinkMatch_UserGuide_v2);

		// Cleared last so a new selection cannot start before the level switch has been requested.
		coroutine = null;
	}
    
    public static void RemoveBlackTutorialMask()
    {
        // GameObject.Find only finds active objects, so an inactive mask would not be destroyed
        // here.
        GameObject blMask = GameObject.Find("BlackMask");
        if(blMask != null)
        {
            Destroy(blMask);
        }
    }
}
