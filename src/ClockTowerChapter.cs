/*
 * Runs the clock tower page, which lists a chapter's event stages on one tab and its daily stages
 * on the other. Choosing a tab calls LoadChapter. It fetches that tab's stage list from the
 * chapter API only when the cached list is empty, then ShowChapter keeps the stages whose timeslot
 * is open, loads their banner textures into bannerDict and hands the list to the pooled scroll
 * module. OnCellUpdate binds each pooled cell to its stage. When a story restore is pending, the
 * restored chapter id picks the tab instead of the default first tab. OnDestroy releases the
 * cached banners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class ClockTowerChapter : PageControllerBase
{
    /// <summary>
    /// These two ids fill the chapter API path and are compared with the restored chapter_id, so
    /// each value picks one tab.
    /// </summary>
    public const string CHAPTER_DAILY_STAGE_ID = "997"; // Fixed by request. So... "Magic number" is here.
    public const string CHAPTER_EVENT_STAGE_ID = "998";
    public ImageFromFile bgLoader;
    public ImageFromFile topLoader;
    public GameObject dailyRemain;
    public GameObject prefabEventCell;

    public UIScrollView scrollView;

    public UIScrollModule scrollModule;

    public Transform grid;

    /// <summary>
    /// Neither LoadChapter nor ShowChapter fills this list; the scroll module's elementPool holds
    /// the live cells.
    /// </summary>
    private List<GameObject> _cellObjs = new List<GameObject>();

    public List<StageObject> stageEvent = new List<StageObject>();

    public List<StageObject> stageDaily = new List<StageObject>();

    /// <summary>
    /// Banner textures keyed by file path; each path is loaded once per page instance and released
    /// in OnDestroy.
    /// </summary>
    public Dictionary<string, JSONNode> chapterJson = new Dictionary<string, JSONNode>();

    /// <summary>
    /// Set by LoadChapter before ShowChapter runs, so every cell bound during that pass gets the
    /// tab's stage type.
    /// </summary>
    public ClockTowerChapterType _chapterType;

    public Dictionary<string, Texture2D> bannerDict = new Dictionary<string, Texture2D>();
    public TabBar buttonBar;
    public UIButton tabEvent;
    public UIButton tabDaily;
    public UIWidget key1;
    public UIWidget key2;
    public UILabel key1Owned;
    public UILabel key2Owned;

    public static bool isRedirent;

    public override void pageSignature()
    {
        signature = PageSignature.FriendSelectionPage;
    }
    protected void Awake()
    {
        base.Awake();

        isRedirent = false;

        // Pool set-up runs as a coroutine, and OnCellUpdate fills a pooled cell each time one is
        // bound to a data item.
        StartCoroutine(scrollModule.initPool(3, OnCellUpdate, 1, 2));

        title = Localization.Get("clockTower");

        UpdateKeyLabel();

        // The tab bar doesn't select a tab by itself; the first tab is clicked only when no
        // restore info is pending, otherwise restorePageActionImplementation picks it.
        buttonBar.isDefaultClick = false;
        buttonBar.OnTabBarSelected = onTabBarSelected;

        if (MainGameController.RunningGame.RestorePageAction.Info == null && !isRedirent)
        {
            buttonBar.ButtonDidClick(buttonBar.TabBtns[0]);
        }
    }

    void OnCellUpdate(GameObject go, object data)
    {
        StageObject stage = (StageObject)data;
        EventStageCell cell = go.GetComponent<EventStageCell>();
        cell.clockTower = this;
        // Both drag areas of the cell are pointed at this page's scroll view, so dragging a cell
        // scrolls the list.
        cell.dragOnBoard.scrollView = cell.dragOnLock.scrollView = scrollView;
        cell.StageType = _chapterType;
        cell.ImportStage(stage);
        // Cell names take the form "index.stage name", for example "2.StageName" for the third
        // item in the data list.
        cell.name = string.Format("{0}.{1}", scrollModule.dataList.IndexOf(data), stage.Name);
    }

    void OnDestroy()
    {
        // Every non-null cached banner texture is destroyed before the dictionary is cleared.
        foreach (KeyValuePair<string, Texture2D> keyValue in bannerDict)
        {
            if (keyValue.Value != null)
            {
                Destroy(keyValue.Value);
            }
        }
        bannerDict.Clear();
    }

    public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story)
        {
            // A missing chapter_id leaves the id empty, which matches neither chapter and falls
            // through to ending the restore.
            string restoreChapterID = string.Empty;
            if (MainGameController.RunningGame.RestorePageAction.Info.Contains("chapter_id"))
            {
                restoreChapterID = (string)MainGameController.RunningGame.RestorePageAction.Info["chapter_id"];
            }
            if (restoreChapterID == CHAPTER_EVENT_STAGE_ID)
            {
                buttonBar.ButtonDidClick(buttonBar.TabBtns[0]);
            }
            else if (restoreChapterID == CHAPTER_DAILY_STAGE_ID)
            {
                buttonBar.ButtonDidClick(buttonBar.TabBtns[1]);
            }
            else
            {
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
    }

    public IEnumerator LoadChapter(ClockTowerChapterType type)
    {
        // Each tab's list is fetched only while it is empty, so later tab switches reuse the
        // cached stages; a failed fetch leaves the list empty and the next selection tries again.
        if ((type == ClockTowerChapterType.EventStage && stageEvent.Count <= 0)
            ||
            (type == ClockTowerChapterType.DailyStage && stageDaily.Count <= 0))
            yield return StartCoroutine(CallApi(type));
        // The page view is logged under the chapter type name, for example
        // "ClockTower_EventStage".
        UserActivityStream.Instance.ViewPage("ClockTower_" + type.ToString());
        _chapterType = type;
        yield return StartCoroutine(ShowChapter(type));
    }

    public IEnumerator CallApi(ClockTowerChapterType type)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        // The %CHAPTER_ID% placeholder in the API path is replaced with the event or daily chapter
        // id, depending on the tab.
        string urlPath = APIPath.Chapter.Replace("%CHAPTER_ID%", type == ClockTowerChapterType.EventStage ? CHAPTER_EVENT_STAGE_ID : CHAPTER_DAILY_STAGE_ID);
        bool wait = true;
        bool error = false;
        JSONNode response = null;
        APIRequest mRequest = new APIRequest(urlPath, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(mRequest, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            response = responseJSONNode;
            wait = false;

        }, delegate(WWW www, APIError apiError)
        {
            wait = false;
            error = true;
        });
        while (wait) yield return null;

        // On error or a null response the cached list is left as it was; the loading indicator is
        // hidden in both cases.
        if (!error && response != null)
        {
            List<StageObject> stages = new List<StageObject>();
            JSONArray stageArray = null;
            if (response["stage_list"] != null)
            {
                stageArray = response["stage_list"].AsArray;
            }
            if (stageArray != null)
            {
                PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
                foreach (JSONNode stageJson in stageArray)
                {
                    StageObject stage = new StageObject(stageJson);
                    stages.Add(stage);
                }
            }
            // The list for the requested type is cleared and refilled from the response; the other
            // tab's list is not touched.
            if (type == ClockTowerChapterType.EventStage)
            {
                stageEvent.Clear();
                stageEvent.AddUnqiue<StageObject>(stages);
            }
            if (type == ClockTowerChapterType.DailyStage)
            {
                stageDaily.Clear();
            stageDaily.AddUnqiue<StageObject>(stages);
            }
        }
        Utility.hideHalfLoadingIndicator();
    }

    IEnumerator ShowChapter(ClockTowerChapterType type)
    {
        WaitForEndOfFrame waitEnd = new WaitForEndOfFrame();
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

        List<StageObject> stages = new List<StageObject>();

        List<object> sListFilter = new List<object>();

        if (type == ClockTowerChapterType.EventStage)
        {
            stages = stageEvent;
        }
        else
        {
            stages = stageDaily;
        }

        foreach (StageObject stage in stages)
        {
            // Stages without a timeslot are always listed; timed stages are listed only while
            // inTime passes.
            if (stage.timeslot != null)
            {
                // Stages found in the event shop content settings get a tolerance of 86400 instead
                // of 0 when checked with inTime.
                int tolerance = ServerSettingManager.Instance.dict_EventShopContentSetting.ContainsKey(stage.StageId) ? 86400 : 0;
                if(!stage.timeslot.inTime(tolerance, false))
                    continue;
            }

            sListFilter.AddUnqiue<object>(stage);
            string bannerFilePath = stage.BannerFilePath;
            // A banner is loaded only for a non-empty path that isn't cached yet, so stages
            // sharing a banner share one texture.
            if (!string.IsNullOrEmpty(bannerFilePath) && !bannerDict.ContainsKey(bannerFilePath))
            {
                bannerDict[bannerFilePath] = AssetsManager.CreateTextureFromDocumentPath(bannerFilePath, TextureWrapMode.Clamp, FilterMode.Bilinear);
            }
        }

        scrollModule.SetDataList(sListFilter);
        // Pooled cell positions are adjusted after SetDataList. On the event tab, each active cell
        // whose board is 360 high moves every later pooled cell up by 50, and on the daily tab
        // each active cell whose board is 460 high moves them down by 50. Its own banner is placed
        // at y 100. Shifts add up; for example, if cells 0 and 2 match, cell 3 moves by 100.
        if (type == ClockTowerChapterType.EventStage)
        {
            for (int i = 0; i < scrollModule.elementPool.Count; i++)
            {
				if (scrollModule.elementPool[i].activeSelf == true && scrollModule.elementPool[i].GetComponent<EventStageCell>().board.height == 360)
                {

                    for (int j = i + 1; j < scrollModule.elementPool.Count; j++)
                    {
                        if (j < scrollModule.elementPool.Count)
                        {
							scrollModule.elementPool[j].transform.localPosition += new Vector3(0, 50, 0);
							scrollModule.elementPool[i].GetComponent<EventStageCell>().BannerImage.transform.localPosition = new Vector3(0, 100, 0);
                        }
                    }
                }
            }
        }
        else if (type == ClockTowerChapterType.DailyStage)
        {       
           
            for (int i = 0; i < scrollModule.elementPool.Count; i++)
            {
				if (scrollModule.elementPool[i].activeSelf == true && scrollModule.elementPool[i].GetComponent<EventStageCell>().board.height == 460)
                {
                    for (int j = i + 1; j < scrollModule.elementPool.Count; j++)
                    {
                        if (j < scrollModule.elementPool.Count)
                        {
							scrollModule.elementPool[j].transform.localPosition -= new Vector3(0, 50, 0);
							scrollModule.elementPool[i].GetComponent<EventStageCell>().BannerImage.transform.localPosition = new Vector3(0, 100, 0);
                        }
                    }
                }
            }
        }

        // Two end-of-frame waits come between the list layout above and the restore handling
        // below.
        yield return waitEnd;
        string restoreStageID = string.Empty;
        EventStageCell e = null;
        // A battle restore reads the stage id out of the stored battle object.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story
            && MainGameController.RunningGame.RestorePageAction.Info.Contains("battle"))
        {
            restoreStageID = ((GameEngine_Battle.BattleObject)MainGameController.RunningGame.RestorePageAction.Info["battle"]).StageId;
        }
        yield return waitEnd;
        if (e == null)
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        else
        {
            e.OnSelected();
        }
    }

    public void UpdateKeyLabel()
    {
        PlayerData PD = MainGameController.RunningGame.playerInfo;

        int k1 = 0;
        int k2 = 0;
        // Each count shows 0 when its item id is missing from the player's item dictionary.
        if (PD.itemDict.ContainsKey("9021004"))
            k1 = PD.itemDict["9021004"].ItemQTY;

        if (PD.itemDict.ContainsKey("9022004"))
            k2 = PD.itemDict["9022004"].ItemQTY;

        key1Owned.text = k1.ToString();
        key2Owned.text = k2.ToString();
    }

    public override IEnumerator willAppear()
    {
        // Both background textures load before the base appear routine runs, and didDisappear
        // unloads them again.
        bgLoader.LoadTex();
        topLoader.LoadTex();
        return base.willAppear();
    }

    public override void didAppear()
    {
        base.didAppear();
        key1.alpha = 1.0f;
        key2.alpha = 1.0f;

        // The clock tower track plays while the page is shown, and didDisappear switches back to
        // the main scene music.
        SoundManger.PlayBackgroundMusic("bgm_clock.mp3");
    }
    public override void didDisappear()
    {
        base.didDisappear();
        bgLoader.Unload();
        topLoader.Unload();
        SoundManger.PlayBackgroundMusic(SoundManger.MainSceneBackgroundMusicName);
    }
    public override void WillBeBack()
    {
        base.WillBeBack();

        UpdateKeyLabel();

        // On return only the textures that aren't loaded are reloaded.
        if (bgLoader.tex == null)
            bgLoader.LoadTex();

        if (topLoader.tex == null)
            topLoader.LoadTex();
    }

    protected void onTabBarSelected(int selectedIndex)
    {
        switch (selectedIndex)
        {
            case 0:
                DoEventClicked();
                break;
            case 1:
                DoDailyClicked();
                break;
            default: break;
        }
    }

    private void DoEventClicked()
    {
        dailyRemain.SetActive(false);
        // The event tab uses a grid item size of 250 and hides the daily remain indicator; the
        // daily tab uses 200 and shows it.
        scrollModule._listGrid.itemSize = 250;
        StartCoroutine(LoadChapter(ClockTowerChapterType.EventStage));
    }

    private void DoDailyClicked()
    {
        dailyRemain.SetActive(true);
        scrollModule._listGrid.itemSize = 200;
        StartCoroutine(LoadChapter(ClockTowerChapterType.DailyStage));
    }

    public void OnClick_TabEvent()
    {
        // Going through the tab bar updates its selection and then reaches onTabBarSelected,
        // rather than loading the chapter directly.
        buttonBar.ButtonDidClick(buttonBar.TabBtns[0]);
    }

    public void OnClick_TabDaily()
    {
        buttonBar.ButtonDidClick(buttonBar.TabBtns[1]);
    }
}
