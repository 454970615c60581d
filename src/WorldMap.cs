/*
 * Runs the world map page of chapter areas. On appear it fades the map in, reveals name tags up to
 * one past the completed chapter, enables the area colliders, and shows the leader pet cursor
 * after 0.25 seconds. On disappear it hides the cursor, cancels pending invokes and disables the
 * colliders. Tapping a chapter tweens the map toward that area, then loads its group map, and
 * isZooming blocks further taps meanwhile. SetMapOpenProgress decides which areas are visible and
 * how far the player may go, and it places the cursor on the last visited area.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldMap : PageControllerBase
{
    public List<WorldMapArea> MapBtns = new List<WorldMapArea>();
    [SerializeField]
    private GameObject _blackMaskObj;

    [SerializeField]
    private TweenPosition _moveToTween;

    [SerializeField]
    private TweenScale _scaleToTween;

    /// <summary>
    /// Zero-based index of the furthest reachable area, set by SetMapOpenProgress and checked in
    /// OnClick_Chapter.
    /// </summary>
    public SecretInt lastMap = 0; //the last reached map (stage) by the player

    public bool isZooming = false;
    public UIWidget world1;
    public ImageFromFile worldLoader;
    public UIScrollView scrollView;

    GameObject _chapterMapPrefab;

    GameObject _currentStageCursorObj;
    /// <summary>
    /// Zero-based chapter index that the back button zooms to, set by SetReturnChapter.
    /// </summary>
    int retrunChapter;

    public override void pageSignature()
    {
        signature = PageSignature.WorldMap;
    }

    public override IEnumerator willAppear()
    {
        world1.alpha = 0;

        startupUIMode = NavBar.NavBarMode._3HiddenAllBar;

        worldLoader.LoadTex();

        // The handler clears itself after one use, so a second back press does not zoom again.
        backButtonHandler = delegate
        {
            OnClick_Chapter(retrunChapter);
            backButtonHandler = null;
        };

        return base.willAppear();
    }

    public override void didAppear()
    {
        NavBar.Instance.ShowChatButton(false);

        base.didAppear();

        // For example, completed_chapter 2 gives 3, so areas with chapterId up to 3 show their
        // real names.
        int finished = MainGameController.RunningGame.playerInfo.MetaNode["completed_chapter"].ToObject<int>() + 1;

        foreach (WorldMapArea area in MapBtns)
        {
            area.ShowNameTag(finished);
        }

        world1.alpha = 0;
        TweenAlpha.Begin(world1.gameObject, 0.25f, 1);

        isZooming = false;
        scrollView.enabled = true;

        EnableMapButton(true);

        // The delay matches the 0.25 second fade-in, and CancelInvoke in willDisappear drops a
        // pending call if the page leaves first.
        Invoke("ShowCursor", 0.25f);

        tutorialCheck();
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);

        HideCursor();
        CancelInvoke();

        EnableMapButton(false);
    }

    public override void didDisappear()
    {
        NavBar.Instance.ShowChatButton(true);
        base.didDisappear();

        worldLoader.Unload();
    }

    void tutorialCheck()
    {
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DifficultModeIntro)
        {
            PagesManager pagesManager = MainGameController.RunningGame.pageManager;
            pagesManager.TutorialControl.ShowFingerOnTarget(MapBtns[0].widget, TutorialManager.TutorialMode.Forcibly, delegate ()
            {
                pagesManager.TutorialControl.Hide();
            });
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    private void ShowCursor()
    {
        if (_currentStageCursorObj != null)
        {
            _currentStageCursorObj.SetActive(true);
            Utility.ResetRenderOrder(_currentStageCursorObj, 5);
        }
    }

    private void HideCursor()
    {
        if (_currentStageCursorObj != null)
        {
            _currentStageCursorObj.SetActive(false);
        }
    }

    public void OnChapterTapped(GameObject sender)
    {
        if (isZooming == false)
        {
            isZooming = true;
            // sender.name is the area's chapterId, set in WorldMapArea.Start, which is what
            // zoomInWithAnimation compares against. isZooming is not cleared here because a new
            // map loads.
            StartCoroutine(zoomInWithAnimation(sender.name, delegate
            {

                MainSceneController.LoadGroupMap(sender.name, ChapterDifficulty.Normal, PagesManagerLayerMaskColor.Black);
            }));
        }
    }

    private void OnClick_Chapter(int i)
    {
        if (isZooming == false)
        {
            // The unlock check applies only when the config flag is on; a chapter index above
            // lastMap then shows the unlock alert instead of zooming.
            if (Config.worldShowLastIfNotReach && (i > lastMap))
            {
                PopupAlert.ShowAlertMessage(Localization.Get("unlock_map_" + i), 2f, "ff0000", 10002);
                return;
            }

            // If map is null, nothing starts and isZooming stays false.
            var map = MapBtns.At(i);
            if (map != null)
            {
                isZooming = true;

                scrollView.enabled = false; 
                StartCoroutine(ZoomToChapter(map));
            }
        }
    }

    /// <summary>
    /// Inspector-bindable handlers that map Chapter1 to Chapter9 onto zero-based indices 0 to 8.
    /// </summary>
    public void OnClick_Chapter1() { OnClick_Chapter(0); }
    public void OnClick_Chapter2() { OnClick_Chapter(1); }
    public void OnClick_Chapter3() { OnClick_Chapter(2); }
    public void OnClick_Chapter4() { OnClick_Chapter(3); }
    public void OnClick_Chapter5() { OnClick_Chapter(4); }
    public void OnClick_Chapter6() { OnClick_Chapter(5); }
    public void OnClick_Chapter7() { OnClick_Chapter(6); }
    public void OnClick_Chapter8() { OnClick_Chapter(7); }
    public void OnClick_Chapter9() { OnClick_Chapter(8); }

    public IEnumerator ZoomToChapter(WorldMapArea map)
    {
        if (map != null)
        {
            float delay = 0.6f;

            // Subtracting the scroll view's offset keeps the area centered however far the map has
            // been scrolled.
            _moveToTween.to = map.zoomPosition - scrollView.transform.localPosition;//中心點
            _moveToTween.duration = delay;
            _moveToTween.PlayForward();

            _scaleToTween.to = map.zoomScale;
            _scaleToTween.duration = delay;
            _scaleToTween.PlayForward();

            TweenAlpha.Begin(world1.gameObject, 0.25f, 0);

            yield return new WaitForSeconds(delay);
            // The chapter loads only after the full 0.6 second tween, and isZooming is cleared
            // once the coroutine ends.
            MainSceneController.LoadGroupMap(map.name, ChapterDifficulty.Normal, PagesManagerLayerMaskColor.White);

        }

        isZooming = false;
    }

    private IEnumerator zoomInWithAnimation(string chapterId, EventDelegate.Callback callback)
    {

        HideCursor();

        float delay = 0.6f;
        Vector3 target = Vector3.zero;
        Vector3 newScale = Vector3.one;
        var testScale = 2.9529f;
        // Fixed targets exist only for chapters 1 to 3; any other id keeps the zero position and
        // unit scale.
        if (chapterId == "1")//Chapter1
        {
            target = new Vector3(-278f, 998f, 0);
            newScale = new Vector3(testScale, testScale, testScale);
        }
        else if (chapterId == "2")//Chapter2
        {
            target = new Vector3(-483f, 322, 0);
            newScale = new Vector3(testScale, testScale, testScale);
        }
        else if (chapterId == "3")//Chapter3
        {
            target = new Vector3(0, -268f, 0);
            newScale = new Vector3(testScale, testScale, testScale);
        }

        _moveToTween.to = target;
        _moveToTween.duration = delay;
        _moveToTween.enabled = true;

        _scaleToTween.to = newScale;
        _scaleToTween.duration = delay;
        _scaleToTween.enabled = true;

        TweenAlpha.Begin(world1.gameObject, 0.25f, 0);
        // The callback fires at 90 percent of the tween (0.54 seconds), so loading starts just
        // before the zoom finishes.
        yield return new WaitForSeconds(delay * 0.9f);
        if (callback != null)
        {
            callback();
        }

    }


    public void SetMapOpenProgress(int progress = 1)
    {
        // A finalChapterId of zero or less opens every area. For example, with 9 areas and
        // finalChapterId 5, only areas 0 to 4 stay active.
        int mapProgress = ServerSettingManager.Instance.finalChapterId <= 0 ? MapBtns.Count : ServerSettingManager.Instance.finalChapterId;

        for (int i = 0; i < MapBtns.Count; i++)
        {
            MapBtns[i].gameObject.SetActive(mapProgress > i);
        }

        // progress is capped at the last open index. For example, progress 7 with 5 open areas
        // becomes 4, and lastMap is then 4.
        if (progress >= mapProgress)
        {
            progress = mapProgress - 1;
        }

        lastMap.Value = Mathf.Min(mapProgress, progress);

        if (_currentStageCursorObj != null)
        {
            Destroy(_currentStageCursorObj);
        }

        // petObject is assigned inside the creation callback, so the cursor exists here only if
        // that callback has run before InsTeamLeader returns.
        _currentStageCursorObj = InsTeamLeader();
        if (_currentStageCursorObj != null)
        {
            // The saved value is one-based and is converted to an index, so a saved "3" selects
            // area 2. Without a saved value, current_chapter_id from the player meta is used
            // unchanged.
            int last_visited_map = (PlayerPrefs.GetString("last_visited_map") == string.Empty) ?
                                    MainGameController.RunningGame.playerInfo.MetaNode["current_chapter_id"].ToObject<int>() :
                                    int.Parse(PlayerPrefs.GetString("last_visited_map")) - 1;
            _currentStageCursorObj.transform.parent = MapBtns[last_visited_map].gameObject.transform;
            _currentStageCursorObj.transform.localScale = Vector3.one;
            _currentStageCursorObj.transform.localPosition = new Vector2(0f, 40f);
            _currentStageCursorObj.SetActive(false);
        }
    }

    protected GameObject InsTeamLeader()
    {
        GameObject petObject = null;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;

        if (playerData.LeaderPetData != null)
        {
            AssetsManager.CreatePetPanelObject(playerData.LeaderPetData, gameObject, (panel) =>
            {
                panel.setIsPlayer(true);
                petObject = panel._petObject;

                Pet pet = panel.PetObj;
                pet.IdlePlay();
            });
        }

        return petObject;
    }

    protected void EnableMapButton(bool active)
    {
        for (int i = 0; i < MapBtns.Count; i++)
        {
            // Each area needs a PolygonCollider2D, and a disabled collider is ignored by
            // WorldMapArea's 2D raycast, so taps stop reaching the areas.
            MapBtns[i].GetComponent<PolygonCollider2D>().enabled = active;
        }
    }

    public void SetReturnChapter(string chapterId)
    {
        // Converts a one-based chapter id to an index; for example, "4" becomes 3.
        retrunChapter = int.Parse(chapterId) - 1;
    }
}
