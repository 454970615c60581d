/*
 * Keeps the main scene's page stack: a root page plus pages pushed over it in _navPagesList, and
 * layerList, which mixes pages and popups in opening order so the back button closes whichever is
 * on top. Pushing a root page replaces the whole stack via replaceRootContentLayer; any other push
 * runs pushNewContentLayer, which slides the page in, calls the old and new pages' life-cycle
 * hooks and hides the root. popContentLayer and popToRoot reverse this, and leaving pages are
 * destroyed or parked in the scene's page store per destroyWhenPop. Popups stack sort orders in
 * steps of 10 from 200.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PagesManager : MonoBehaviour
{
    /// <summary>
    /// Read through the running game rather than a static field.
    /// </summary>
    public static PagesManager Instance
    {
        get
        {
            return MainGameController.RunningGame.pageManager;
        }
    }

    /// <summary>
    /// Used only by pushes made with limitedBuffer: once the list holds more than 3 pages, the one
    /// at index 1 is removed, e.g. [root, A, B, C] drops A, because index 0 is the root.
    /// </summary>
    private const int NAV_LIST_MAX_BUFFER_SIZE = 3;
    private const int NAV_LIST_REMOVE_INDEX = 1;

    /// <summary>
    /// Overlay placed between the root and a page pushed over it; setFreezeLayer fades it.
    /// </summary>
    public GameObject freezeLayer;
    private UIPanel freezeLayerPanel;

    /// <summary>
    /// Fade mask used when a root page is replaced with showMask set.
    /// </summary>
    public GameObject pageChangingBlackLayer;

    public PageControllerBase RootContentLayer;
    /// <summary>
    /// Top page now shown; transitions set it before their animations finish, so it already names
    /// the incoming page during a transition.
    /// </summary>
    public PageControllerBase _currentDisplayConetentLayer;
    public delegate void OnDismissNavPageController();
    public OnDismissNavPageController OnNavPageControllerDismissed;

    [SerializeField]
    private UISprite _maskSprite;
    [SerializeField]
    public GameObject _touchBlocker;

    [SerializeField]
    private FingerController _tutorialControl;
    [SerializeField]
    private BlockPageController _pageBlocker;
    /// <summary>
    /// TutorialControl returns the page blocker, not the _tutorialControl finger field.
    /// </summary>
    public BlockPageController TutorialControl { get { return _pageBlocker; }}

    /// <summary>
    /// Turned on when PushNewNavPageLayer starts and off at the end of the push or replace
    /// coroutine.
    /// </summary>
    [SerializeField]
    private GameObject _pageBlocker2;

    /// <summary>
    /// Pages and popups in opening order; OnBackButtonTapped decides what to close from its last
    /// entry.
    /// </summary>
    public List<GameObject> layerList = new List<GameObject>();
    public bool ShouldIgnoreTopBarHeight 
    {
        get
        {
            return NavBar.Instance.ShouldIgnoreTopBarHeight;
        }
        set
        {
            NavBar.Instance.ShouldIgnoreTopBarHeight = value;
        }
    }
    
    /// <summary>
    /// Length in seconds of each slide and fade.
    /// </summary>
    private float _animationDuration =0.1f;

    public bool disableBackButton;

    protected const float _titleBarNextStepDelay = 0f;
    private UITweener _tweener;
    private EventDelegate _moveEndEventDelegate;
    private float _backBtnY;
    private float _screenWidth;
    private float _screenHeight;

    /// <summary>
    /// Index 0 is the root after a replace; later entries are pushed pages in order.
    /// </summary>
    private List<PageControllerBase> _navPagesList = new List<PageControllerBase>();
    public List<PageControllerBase> navPagesList { get { return _navPagesList; } }

    /// <summary>
    /// Nav bar state captured in Start and restored by onDismissed.
    /// </summary>
    private NavBar.NavBarMode _previousNavBarMode = NavBar.NavBarMode._7HiddenTitleOnly;
    private NavBar.TtileBarUIMode _previousTtileBarMode;
    private string _previousTitle = string.Empty;

    #region Utilities
    /// <summary>
    /// Anchors this panel to the UI Root's top and bottom and converts the screen size into UI
    /// units. E.g. activeHeight 1280 on a 1920 × 1080 screen gives a ratio of 1280 / 1080, so
    /// _screenWidth = ceil(2275.6) = 2276 and the off-screen start is 2476.
    /// </summary>
    public void Awake()
    {
        GameObject uiRootObject = GameObject.Find("UI Root");
        if(uiRootObject != null)
        {
            UIRoot uiRoot = uiRootObject.GetComponent<UIRoot>();
            if (uiRoot)
            {
                UIPanel uiRootPanel = uiRoot.GetComponent<UIPanel>();
                UIPanel focusPanel = gameObject.GetComponent<UIPanel>();

                focusPanel.topAnchor.target = uiRootPanel.transform;
                focusPanel.topAnchor.absolute = 0;
                focusPanel.bottomAnchor.target = uiRootPanel.transform;
                focusPanel.bottomAnchor.absolute = 0;

                float ratio = (float)uiRoot.activeHeight / Screen.height;
                _screenWidth = Mathf.Ceil(Screen.width * ratio);
                _screenHeight = Mathf.Ceil(Screen.height * ratio);
            }
        }
    }
    
    /// <summary>
    /// Records the nav bar's title and modes for onDismissed; the later checks only return early.
    /// </summary>
    void Start()
    {
        if (NavBar.Instance != null)
        {
            _previousTitle = NavBar.Instance.TitleLabel.text;
            _previousNavBarMode = NavBar.Instance.UIMode;
            _previousTtileBarMode = NavBar.Instance.TitleBarMode;
        }

        if (!RootContentLayer)
        {
            return;
        }

        if (!_currentDisplayConetentLayer)
        {     
            return;
        }
    }

    /// <summary>
    /// Calls didDisappear, then destroys the page or parks it under the scene's page store for
    /// reuse, depending on destroyWhenPop; a null page is ignored.
    /// </summary>
    private void StoreOrDestroy(PageControllerBase page)
    {
        if (page != null)
        {
            page.didDisappear();
            if (page.destroyWhenPop)
            {
                GameObject.Destroy(page.gameObject);
            }
            else
            {
                page.transform.SetParent(MainSceneController.Instance.pageStore);
            }
        }
    }
    #endregion

    #region NavPageController
    /// <summary>
    /// Root pages are ignored here. Other pages start off-screen only when pageMoveIn is set and
    /// are pushed with limitedBuffer, so the stack is trimmed afterwards.
    /// </summary>
    public void PushNewNavPageWithBuffer(PageControllerBase newPage)
    {
        if (!newPage.IsRootPage)
        {
            if (RootContentLayer != null)
            {
                Utility.ResetRenderOrder(newPage.gameObject, RootContentLayer.GetComponent<UIPanel>().sortingOrder + 2, true);

                //put new nav page to the layer behind current nav page
                Vector3 newNavPageTempPosition = new Vector3(_screenWidth + 200, 0, 0);
                newPage.gameObject.transform.parent = _currentDisplayConetentLayer.transform.parent;
                if (_currentDisplayConetentLayer == RootContentLayer)
                {
                    newPage.gameObject.transform.localScale = Vector3.one;
                    newPage.gameObject.transform.localPosition = newPage.pageMoveIn ? newNavPageTempPosition : Vector3.zero;
                }
                else
                {
                    newPage.gameObject.transform.localScale = Vector3.one;
                    newPage.gameObject.transform.localPosition = newPage.pageMoveIn ? newNavPageTempPosition : Vector3.zero;
                }
            
                // Setup back button
                EventDelegate.Add(NavBar.Instance.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
            }
            StartCoroutine(pushNewContentLayer(newPage, true));
        }
    }

    /// <summary>
    /// Companion and boss detail pages share the playroom music, which keeps playing when moving
    /// between them; each event page starts its own track; leaving any of these pages returns to
    /// the main scene music.
    /// </summary>
    private void HandleMenuBGM(PageControllerBase newpage, PageControllerBase oldPage)
    {
        if (newpage.Signature == PageSignature.Companion || newpage.Signature == PageSignature.BossDetailPage)
        { 
            if (oldPage != null && (oldPage.Signature == PageSignature.Companion || oldPage.Signature == PageSignature.BossDetailPage))
            { }
            else
            {
                SoundManger.StopBackgroundMusic();
                SoundManger.PlayBackgroundMusic(SoundManger.PlayRoomMusic);
            }
        }
        else if (newpage.Signature == PageSignature.EventMoraMainPage)
        {
            SoundManger.StopBackgroundMusic();
            SoundManger.PlayBackgroundMusic("event_Mora_Bgm.mp3");
        }
        else if (newpage.Signature == PageSignature.EventMainPage)
        {
            SoundManger.StopBackgroundMusic();
            SoundManger.PlayBackgroundMusic("event_Click_Bgm.mp3");
        }
        else if (oldPage != null)
        {
            if (oldPage.Signature == PageSignature.EventMainPage || oldPage.Signature == PageSignature.EventMoraMainPage
                || oldPage.Signature == PageSignature.Companion || oldPage.Signature == PageSignature.BossDetailPage)
            {
                SoundManger.StopBackgroundMusic();
                SoundManger.PlayBackgroundMusic(SoundManger.MainSceneBackgroundMusicName);
            }
        }
    }

    /// <summary>
    /// Root pages go under the given container, or the scene's container when none is given, and
    /// replace the whole stack; when the new root has the same type as the current root, the old
    /// root's sort order is reset before the new page gets this manager's order + 2. Other pages
    /// get the root's order + 2 and start off-screen unless isSkipPageAnimation is set.
    /// </summary>
    public void PushNewNavPageLayer(PageControllerBase newPage, Transform controllerContainerTran = null, bool showMask = true)
    {
        _pageBlocker2.SetActive(true);

        HandleMenuBGM(newPage, _currentDisplayConetentLayer);

        // Root content layer animation
        if (newPage.IsRootPage)
        {
            // Add Root Content Layer
            if (controllerContainerTran != null)
            {
                newPage.transform.parent = controllerContainerTran;
            }
            else
            {
                newPage.transform.parent = MainGameController.RunningGame.GetMainScene()._controllerContainer.transform;
            }
            newPage.transform.localPosition = Vector3.zero;
            newPage.transform.localScale = Vector3.one;

            if (RootContentLayer != null && newPage.GetType() == RootContentLayer.GetType())
            {
                UIPanel rootContentUIPanel = RootContentLayer.GetComponent<UIPanel>();
                Utility.ResetRenderOrder(rootContentUIPanel.gameObject, rootContentUIPanel.sortingOrder + 1, true);
            }

            Utility.ResetRenderOrder(newPage.gameObject, GetComponent<UIPanel>().sortingOrder + 2, true);
            StartCoroutine(replaceRootContentLayer(newPage, showMask));
            return;
        }

        if (RootContentLayer != null)
        {
            Utility.ResetRenderOrder(newPage.gameObject, RootContentLayer.GetComponent<UIPanel>().sortingOrder + 2, true);
            // Add new Nav Page
            //put new nav page to the layer behind current nav page
            Vector3 newNavPageTempPosition = newPage.isSkipPageAnimation ? Vector3.zero : new Vector3(_screenWidth + 200, 0, 0);
            newPage.gameObject.transform.parent = _currentDisplayConetentLayer.transform.parent;
            // A push from the root always starts off-screen; deeper pushes start off-screen only
            // when pageMoveIn is set.
            if (_currentDisplayConetentLayer == RootContentLayer)
            {
                newPage.gameObject.transform.localPosition = newNavPageTempPosition;
            }
            else
            {
                newPage.gameObject.transform.localPosition = newPage.pageMoveIn ? newNavPageTempPosition : Vector3.zero;
            }
            newPage.gameObject.transform.localScale = Vector3.one;

            // Setup back button
            EventDelegate.Add(NavBar.Instance.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
        }
        StartCoroutine(pushNewContentLayer(newPage));
    }

    #region "FreezeLayer"
    // The first root content layer should NOT have freeze layer,
    // but if already has a freeze layer,
    // we need to move it outside of the replaced root layer.
    protected IEnumerator replaceRootContentLayer(PageControllerBase newRootContentLayer, bool showMask)
    {
        // Replaces the root: the fields point at the new root at once, every page in the list gets
        // willDisappear, the new root stays invisible (alpha 0) until its willAppear finishes, and
        // popups are removed. The old root then fades out, and the old pages are retired before
        // the new root appears, gets didAppear and becomes the only list entry.
        PageControllerBase oldRootContent = null;
        bool needClearAsset = false;
        if (RootContentLayer != null)
        {
            oldRootContent = RootContentLayer;
        }

        RootContentLayer = newRootContentLayer;
        _currentDisplayConetentLayer = newRootContentLayer;

        //pre_step 
        foreach (PageControllerBase c in _navPagesList)
        {
            c.willDisappear(false, newRootContentLayer);
        }
        
        UIPanel rootContentUIPanel = newRootContentLayer.GetComponent<UIPanel>();
        if(rootContentUIPanel != null)
        {
            rootContentUIPanel.alpha = 0;
        }

        newRootContentLayer.pageManager = this;
        removeAllPopupPage();

        setupTouchBlocker(true);

        NavBar.Instance.SetNavigateMode(NavBar.NavigateMode.RootPage, newRootContentLayer.BackButtonUIMode);
	
		yield return StartCoroutine(newRootContentLayer.willAppear());

        if (!NavBar.Instance.navTitleBar.isShown)
        {
            NavBar.Instance.navTitleBar.SetTitle(newRootContentLayer.Title);
        }

        if (oldRootContent != null)
        {
            UIPanel oldRootContentUIPanel = oldRootContent.GetComponent<UIPanel>();
            
            yield return StartCoroutine(NavBar.Instance.pre_ChangeTitleAnimation(oldRootContent));

            yield return new WaitForSeconds(0f);

            SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
            if (showMask)
            {
                yield return StartCoroutine(setChangingBlackLayer(true));
            }

            oldRootContentUIPanel.alpha = 0;
			StartCoroutine(setFreezeLayer(false));
            yield return new WaitForSeconds(0.2f);
        }
    
		NavBar.Instance.UIMode = newRootContentLayer.StartupUIMode;
        NavBar.Instance.TitleBarMode = newRootContentLayer.StartupTitleUIMode;

        //post_step 
        foreach (PageControllerBase c in _navPagesList)
        {
            // A page that StoreOrDestroy handles below also gets didDisappear a second time there.
            c.didDisappear();
            if (c.needUnLoadUnuseAsset)
            {
                needClearAsset = true;
            }

            // The root put back over its own stack (the main page from the bag pushed on it) stays out.
            if (c != newRootContentLayer)
            {
                StoreOrDestroy(c);
            }
        }
        _navPagesList.Clear();
        // didAppear and the title animation run only when the new root has a UIPanel; the main
        // page keeps its own title.
        if (rootContentUIPanel != null)
        {
            rootContentUIPanel.alpha = 1;
            yield return StartCoroutine(setChangingBlackLayer(false));

            newRootContentLayer.didAppear();
        
            yield return new WaitForSeconds(0f);

            if (!(newRootContentLayer is MainPageController))
            {
                StartCoroutine(NavBar.Instance.pro_ChangeTitleAnimation(newRootContentLayer, newRootContentLayer.Title));
            }
        }

        setupTouchBlocker(false);

        _navPagesList.Add(newRootContentLayer);
        // The restore action runs after the list holds only the new root, so pages it pushes stack
        // on top of it.
        newRootContentLayer.restorePageActionImplementation();
        if (needClearAsset)
        {
            Resources.UnloadUnusedAssets();
        }
        _pageBlocker2.SetActive(false);
        NavBar.Instance.DisableBlocker();
    }

    #endregion

    /// <summary>
    /// Inspector menu entry that adds the back button handler by hand.
    /// </summary>
    [ContextMenu("Back Button")]
    public void ForceSetBackButton()
    {
        EventDelegate.Add(NavBar.Instance.navBackButton.eventTrigger.onClick, OnBackButtonTapped);
    }

    /// <summary>
    /// Ignored while a story plays or the button is disabled. A page's own backButtonHandler wins;
    /// otherwise destroyed entries are trimmed from the end of layerList, which works because Unity
    /// objects compare equal to null once destroyed, and the top popup or page is closed.
    /// </summary>
    public void OnBackButtonTapped()
    {
        // Can't back
        if (StoryPlayer.isShow)
        {
            return;
        }
        if (disableBackButton)
        {
            return;
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
        if (_currentDisplayConetentLayer != null && _currentDisplayConetentLayer.backButtonHandler != null)
        {
            _currentDisplayConetentLayer.backButtonHandler();
        }
        else
        {
            if (layerList.Count > 0)
            {
                while (layerList.Count > 0 && layerList.Last() == null)
                {
                    layerList.RemoveAt(layerList.Count - 1);
                }
                if (layerList.Count == 0)
                {
                    return;
                }
                if (layerList.Last().GetComponent<PopupPageContainer>() != null)
                {
                    removePopupPage(popUpPageList.Last());
                }
                else if (layerList.Last().GetComponent<PageControllerBase>() != null)
                {
                    PopCurrentLayer();
                }
            }
        }
    }

    public void PopAllToRoot()
    {
        StartCoroutine(popToRoot());
    }

    public static void TapBackButton()
    {
        PagesManager pageMng = MainGameController.RunningGame.pageManager;
        if (pageMng != null)
        {
            pageMng.OnBackButtonTapped();
        }
    }

    /// <summary>
    /// Runs only for a non-root page with a root and a current page present. It registers the page,
    /// awaits willAppear, retires the old page (freeze layer and sound over the root; slide out,
    /// didDisappear and deactivate for a pushed page, unless the same instance is pushed again),
    /// slides the new page to zero, calls didAppear and the restore action, trims the buffer and
    /// hides the root.
    /// </summary>
    protected IEnumerator pushNewContentLayer(PageControllerBase newPage, bool limitedBuffer = false)
    {
        if(!newPage.IsRootPage
            && RootContentLayer != null
            && _currentDisplayConetentLayer != null)
        {
            UIPanel newPanel = newPage.GetComponent<UIPanel>();

            PageControllerBase oldPage = _currentDisplayConetentLayer;
            bool isReused = newPage.GetInstanceID() == oldPage.GetInstanceID();
            
            newPage.pageManager = this;
            _navPagesList.Add(newPage);
            layerList.Add(newPage.gameObject);

            _currentDisplayConetentLayer = newPage;

            setupTouchBlocker(true);

            if (!newPage.gameObject.activeSelf)
            {
                newPage.gameObject.SetActive(true);
            }

            yield return StartCoroutine(newPage.willAppear());

            Vector3 newNavPageTempPosition = new Vector3(_screenWidth + 200, 0, 0);

            if (oldPage.IsRootPage)
            {
                oldPage.willDisappear(true, newPage);
                // Detect Back Button
                EventDelegate.Add(NavBar.Instance.navBackButton.eventTrigger.onClick, OnBackButtonTapped);

                // The world map is pushed without the freeze overlay.
                if (!(newPage is WorldMap))
                {
                    StartCoroutine(setFreezeLayer(true));
                }

                yield return StartCoroutine(NavBar.Instance.pre_ChangeTitleAnimation(oldPage));

                NavBar.Instance.UIMode = newPage.StartupUIMode;
                NavBar.Instance.TitleBarMode = newPage.StartupTitleUIMode;
                // The page-change sound is skipped when leaving a summon page that has just
                // summoned.
                bool bNotPlayChangeSound = false;
                // no page change sound right after a summon
                if (oldPage is SummonPageController)
                {
                    SummonPageController summonPage = oldPage as SummonPageController;
                    if (summonPage != null)
                    {
                        if (summonPage.hadSummon)
                        {
                            bNotPlayChangeSound = true;
                        }
                    }
                }
                if (!bNotPlayChangeSound)
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
                }
            }
            //if this is not fisrt child in nav controlelr
            else
            {
                oldPage.willDisappear(true, newPage);
                yield return StartCoroutine(NavBar.Instance.pre_ChangeTitleAnimation(oldPage));

                NavBar.Instance.UIMode = newPage.StartupUIMode;
                NavBar.Instance.TitleBarMode = newPage.StartupTitleUIMode;
                yield return new WaitForSeconds(0f);
                SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);

                if (oldPage.pageMoveIn)
                {
                    CommonMethod.moveTo(oldPage.gameObject, oldPage.isSkipPageAnimation ? Vector3.zero : newNavPageTempPosition, _animationDuration, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
                    yield return new WaitForSeconds(_animationDuration);
                }

                oldPage.didDisappear();
                if (!isReused)
                {
                    oldPage.gameObject.SetActive(false);
                }
            }

            if (!newPage.isSkipPageAnimation)
            {
                CommonMethod.moveTo(newPanel.gameObject, Vector3.zero, _animationDuration, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
            }

            // Full-screen pages skip the nav bar's navigation mode and title animation.
            if (newPage.StartupUIMode != NavBar.NavBarMode._6FullScreen)
            {
                NavBar.Instance.SetNavigateMode(NavBar.NavigateMode.NavigationPage, newPage.BackButtonUIMode);
                yield return new WaitForSeconds(_animationDuration);
                yield return StartCoroutine(NavBar.Instance.pro_ChangeTitleAnimation(newPage, newPage.Title));
            }

            // Update newPage UI
            setupTouchBlocker(false);

            if (newPage != null)
            {
                newPage.didAppear();
                newPage.restorePageActionImplementation();
            }

            NavBar.Instance.DisableBlocker();

            StartCoroutine(setFreezeLayer(false));

            if (limitedBuffer && _navPagesList.Count > NAV_LIST_MAX_BUFFER_SIZE)
            {
                PageControllerBase pageToRemove = _navPagesList[NAV_LIST_REMOVE_INDEX];
                removePageFromList(pageToRemove);
            }

            // Disable first Nav Page when the second Nav Page is shown && It's not RootContentPage
            if (RootContentLayer != null && !(newPage.IsRootPage)
                && this.RootContentLayer.gameObject.activeSelf)
            {
                RootContentLayer.gameObject.SetActive(false);
            }
        }
        _pageBlocker2.SetActive(false);       
    }

    /// <summary>
    /// Drops the page from both lists, then stores or destroys it.
    /// </summary>
    private void removePageFromList(PageControllerBase page)
    {
        if (page != null)
        {
            layerList.Remove(page.gameObject);
            _navPagesList.Remove(page);
            StoreOrDestroy(page);
        }
    }

    /// <summary>
    /// Needs more than the root in the list. It slides the top page out, stores or destroys every
    /// page above index 0 and leaves only the root, then calls didAppear and broadcasts
    /// BackFromPagesBackButton a frame later. Unlike popContentLayer, no WillBeBack or music change
    /// happens here.
    /// </summary>
    protected IEnumerator popToRoot()
    {
        PageControllerBase oldRootContent = null;
        TutorialControl.Hide();
        if (_navPagesList.Count > 1)
        {
            oldRootContent = RootContentLayer;
            PageControllerBase oldPage = _currentDisplayConetentLayer;
            PageControllerBase newPage = RootContentLayer;
            UIPanel currentPageframe = oldPage.GetComponent<UIPanel>();
            _currentDisplayConetentLayer = newPage;

            newPage.gameObject.SetActive(true);

            setupTouchBlocker(true);
            //put new nav page to the layer behind current nav page
            Vector3 newNavPageTempPosition = new Vector3(_screenWidth + 10, 0, 0);

            // get title bar move animation from root page.
            yield return StartCoroutine(NavBar.Instance.pre_ChangeTitleAnimation(oldPage));
            NavBar.Instance.UIMode = oldRootContent.StartupUIMode;
            NavBar.Instance.TitleBarMode = oldRootContent.StartupTitleUIMode;
            
            yield return new WaitForSeconds(0f);

            oldPage.willDisappear(false,oldRootContent);
            SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
            if (oldPage.pageMoveIn)
            {
                CommonMethod.moveTo(currentPageframe.gameObject, newNavPageTempPosition, _animationDuration, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
            }
            // Handle MainScene with Freeze scene change
            if (newPage == RootContentLayer)
            {
                NavBar.Instance.SetNavigateMode(NavBar.NavigateMode.RootPage, newPage.BackButtonUIMode);

                yield return new WaitForSeconds(_animationDuration);

                for(int i =1; i < _navPagesList.Count;i++)
                {
                    layerList.Remove(this._navPagesList[i].gameObject);
                    StoreOrDestroy(this._navPagesList[i]);
                }

                _navPagesList.Clear();
                _navPagesList.Add(RootContentLayer);
                layerList.Add(RootContentLayer.gameObject);
                
				StartCoroutine(setFreezeLayer(false));
                
                newPage.didAppear();

                yield return new WaitForSeconds(0f);

                yield return StartCoroutine(NavBar.Instance.pro_ChangeTitleAnimation(newPage, newPage.Title));
                NavBar.Instance.DisableBlocker();
            }

            setupTouchBlocker(false);

            yield return null;

            newPage.BroadcastMessage("BackFromPagesBackButton", SendMessageOptions.DontRequireReceiver);
        }
        yield return null;
    }

    public void PopCurrentLayer()
    {
        StartCoroutine(popContentLayer());
    }

    /// <summary>
    /// The page below the top is list[Count - 2]; canCloseThisPage may refuse and end the pop. The
    /// top is removed from both lists, the page below is activated, gets WillBeBack and the music
    /// update, the top slides out and is stored or destroyed, and the page below gets didAppear.
    /// Assets are unloaded afterwards when the removed page asked for it.
    /// </summary>
    protected IEnumerator popContentLayer()
    {
        PageControllerBase oldRootContent = null;
        TutorialControl.Hide();
        bool needClearAsset = false;
        if (_navPagesList.Count > 1)
        {
            oldRootContent = _navPagesList[_navPagesList.Count - 2];
            if (_currentDisplayConetentLayer.canCloseThisPage())
            {
                PageControllerBase oldPage = _currentDisplayConetentLayer;
                PageControllerBase newPage = oldRootContent;

                bool isReused = newPage.GetInstanceID() == oldPage.GetInstanceID();

                UIPanel currentPageframe = oldPage.GetComponent<UIPanel>();
            
                _navPagesList.Remove(oldPage);
                layerList.Remove(oldPage.gameObject);

                _currentDisplayConetentLayer = newPage;

                newPage.gameObject.SetActive(true);

                setupTouchBlocker(true);
                //put new nav page to the layer behind current nav page
                Vector3 newNavPageTempPosition = new Vector3(_screenWidth + 10, 0, 0);

                // get title bar move animation from root page.
                yield return StartCoroutine(NavBar.Instance.pre_ChangeTitleAnimation(oldPage));

                yield return new WaitForSeconds(0f);

                oldPage.willDisappear(false,oldRootContent);
                SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
                if (oldPage.pageMoveIn)
                {
                    CommonMethod.moveTo(currentPageframe.gameObject, newNavPageTempPosition, _animationDuration, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
                }

                newPage.WillBeBack();
                HandleMenuBGM(newPage, oldPage);
            
                // Handle MainScene with Freeze scene change
                if (newPage == RootContentLayer)
                {
                    NavBar.Instance.SetNavigateMode(NavBar.NavigateMode.RootPage, newPage.BackButtonUIMode);

                    yield return new WaitForSeconds(_animationDuration);
                    
                    if (!isReused)
                    {
                        needClearAsset = oldPage.needUnLoadUnuseAsset;
                        StoreOrDestroy(oldPage);
                    }
                    StartCoroutine(setFreezeLayer(false));

                    newPage.didAppear();

                    yield return new WaitForSeconds(0f);

                    NavBar.Instance.UIMode = newPage.StartupUIMode;
                    NavBar.Instance.TitleBarMode = newPage.StartupTitleUIMode;
                    yield return StartCoroutine(NavBar.Instance.pro_ChangeTitleAnimation(newPage, newPage.Title));
                }
                else
                {
                    yield return new WaitForSeconds(_animationDuration);

                    if (!isReused)
                    {
                        needClearAsset = oldPage.needUnLoadUnuseAsset;
                        StoreOrDestroy(oldPage);
                    }

                    if (newPage.pageMoveIn)
                    {
                        CommonMethod.moveTo(newPage.gameObject, Vector3.zero, _animationDuration, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
                    }
                
                    yield return new WaitForSeconds(_animationDuration);

                    newPage.didAppear();

                    yield return new WaitForSeconds(0f);

                    NavBar.Instance.UIMode = newPage.StartupUIMode;
                    NavBar.Instance.TitleBarMode = newPage.StartupTitleUIMode;
                    yield return StartCoroutine(NavBar.Instance.pro_ChangeTitleAnimation(newPage, newPage.Title));
                }

                setupTouchBlocker(false);

                yield return null;

                newPage.BroadcastMessage("BackFromPagesBackButton", SendMessageOptions.DontRequireReceiver);
                NavBar.Instance.DisableBlocker();
            }
            else
            {
                yield break;
            }
        }

        if (needClearAsset)
        {
            Resources.UnloadUnusedAssets();
        }

        yield return null;
    }
    #endregion

    #region PopupPageController
    public List<PopupPageContainer> popUpPageList = new List<PopupPageContainer>();
    /// <summary>
    /// Popups stack sort orders in steps of 10: from 200 the first popup gets 210, the second 220,
    /// and so on.
    /// </summary>
    private const int PopupPageSortOrderBase = 200;
    private int currentPopupPageSortOrder = 200;
    public int NextPopupPageSortOrder
    {
        get
        {
            return currentPopupPageSortOrder + 10;
        }
    }
    /// <summary>
    /// With a panel, every render order in the popup is shifted by the same amount so its panel
    /// lands on the next order, e.g. panel at 5 and next order 210 gives +205 and children keep
    /// their offsets; without one, all are set to 210.
    /// </summary>
    public void addPopUpPage(PopupPageContainer popUpPage)
    {
        popUpPageList.Add(popUpPage);
        layerList.Add(popUpPage.gameObject);
        UIPanel uiPanel = popUpPage.GetComponent<UIPanel>();
        if (uiPanel != null)
        {
            int sortOrder = NextPopupPageSortOrder - uiPanel.sortingOrder;
            Utility.AddRenderOrder(popUpPage.gameObject, sortOrder, true);
        }
        else
        {
            Utility.ResetRenderOrder(popUpPage.gameObject, NextPopupPageSortOrder, true);
        }
        currentPopupPageSortOrder = NextPopupPageSortOrder;
    }

    /// <summary>
    /// Removes the given popup and every popup opened after it, lowering the counter by 10 each;
    /// e.g. three popups at 210, 220 and 230, removing the second takes two and leaves the counter
    /// at 210. Only popups with destroyAfterClose are destroyed.
    /// </summary>
    public void removePopupPage(PopupPageContainer popUpPage)
    {
        if (popUpPageList.Contains(popUpPage))
        {
            int popBeginIndex = popUpPageList.IndexOf(popUpPage);
            int popCount = popUpPageList.Count - popBeginIndex;
            for (int index = popBeginIndex; index < popUpPageList.Count; index++)
            {
                PopupPageContainer tmpPopupPage = popUpPageList[index];
                if (tmpPopupPage == null)
                {
                    layerList.Remove(null);
                }
                else
                {
                    layerList.Remove(tmpPopupPage.gameObject);
					if(tmpPopupPage.destroyAfterClose)
					{
						Destroy(tmpPopupPage.gameObject);
					}
                }
                currentPopupPageSortOrder -= 10;
            }
            popUpPageList.RemoveRange(popBeginIndex, popCount);
        }
    }

    /// <summary>
    /// Destroys every popup whatever its destroyAfterClose flag, and resets the counter to 200.
    /// </summary>
    public void removeAllPopupPage()
    {
        foreach (PopupPageContainer popup in popUpPageList)
        {
            if (popup != null)
            {
                layerList.Remove(popup.gameObject);
                GameObject.Destroy(popup.gameObject);
            }
        }
        popUpPageList.Clear();
        currentPopupPageSortOrder = PopupPageSortOrderBase;
    }
    #endregion

    private Coroutine titleCoroutine;

    /// <summary>
    /// Restores the nav bar mode and title captured in Start; the title is cleared afterwards so it
    /// is restored only once.
    /// </summary>
    private void onDismissed()
    {
        if (OnNavPageControllerDismissed != null)
        {
            OnNavPageControllerDismissed();
        }
        if (NavBar.Instance != null)
        {
            Utility.Log("_previousNavBarMode: " + _previousNavBarMode.ToString());
            if (_previousNavBarMode != NavBar.Instance.UIMode)
            {
                NavBar.Instance.SetUIMode(_previousNavBarMode, true);
            }
            
            // set original title
            if ((_previousTitle != null) && (_previousTitle.Length > 0))
            {
                titleCoroutine = StartCoroutine(NavBar.Instance.changeTitle(_currentDisplayConetentLayer, _previousTitle));
                _previousTitle = null;
            }
        }
    }
    
    #region "FreezeLayer"
    /// <summary>
    /// Instant version of the freeze layer switch. On: it moves under the current page's parent
    /// with sort order root + 1 and depth root + 3, e.g. root 10 gives 11 and 13.
    /// </summary>
    public void SetFreezeLayer(bool isOn)
	{
		if (RootContentLayer != null && freezeLayer != null)
		{
            /// 1st Layer
            if (isOn)
            {
                freezeLayer.SetActive(true);
                freezeLayer.transform.parent = _currentDisplayConetentLayer.transform.parent;
                if (freezeLayerPanel == null)
                {
                    freezeLayerPanel = freezeLayer.GetComponent<UIPanel>();
                }
                UIPanel rootContentUIPanel = RootContentLayer.GetComponent<UIPanel>();
                freezeLayerPanel.sortingOrder = rootContentUIPanel.sortingOrder + 1;
                freezeLayerPanel.alpha = 1;
                freezeLayerPanel.depth = rootContentUIPanel.sortingOrder + 3;
            }
            else 
            {
                freezeLayer.transform.parent = this.transform;
                freezeLayerPanel.alpha = 0;
                freezeLayer.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Same placement as SetFreezeLayer, but it fades: in only when nearly transparent (alpha below
	/// 0.1), so repeated on calls do not restart the fade, and out only when visible, before
	/// deactivating.
	/// </summary>
	private IEnumerator setFreezeLayer(bool isOn)
	{
        if (RootContentLayer != null && freezeLayer != null)
        {
			
			/// 1st Layer
			UIPanel rootContentUIPanel = RootContentLayer.GetComponent<UIPanel>();
			if (isOn)
            {
				freezeLayer.SetActive(true);
                freezeLayer.transform.parent = _currentDisplayConetentLayer.transform.parent;

                if (freezeLayerPanel == null)
				{
					freezeLayerPanel = freezeLayer.GetComponent<UIPanel>();
                }

				freezeLayerPanel.sortingOrder = rootContentUIPanel.sortingOrder + 1;
				freezeLayerPanel.depth = rootContentUIPanel.sortingOrder + 3;

				if (freezeLayerPanel.alpha < 0.1f)
				{
					freezeLayerPanel.alpha = 0;
		            CommonMethod.faldInOut(freezeLayer, 1f, _animationDuration);
					yield return new WaitForSeconds(_animationDuration);
				}
            }
            else 
            {
                freezeLayer.transform.parent = this.transform;
                if ((freezeLayerPanel != null) && (freezeLayerPanel.alpha > 0.1f))
                {
                    CommonMethod.faldInOut(freezeLayer, 0f, _animationDuration);
                    yield return new WaitForSeconds(_animationDuration);   
                }
                freezeLayer.SetActive(false);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Colours the mask from the current page's TransitionMaskColor and puts it under the scene's
    /// controller container with sort order and depth 99 so it covers the pages, then fades it in;
    /// turning it off moves it back under this manager, fades it and deactivates it.
    /// </summary>
    private IEnumerator setChangingBlackLayer(bool isOn)
    {
        if (RootContentLayer != null && pageChangingBlackLayer != null)
        {
            if (isOn)
            {
                pageChangingBlackLayer.SetActive(true);
                if (_maskSprite != null)
                {
                    if (_currentDisplayConetentLayer.TransitionMaskColor == PagesManagerLayerMaskColor.White)
                    {
                        _maskSprite.color = Color.white;
                    }
                    else
                    {
                        _maskSprite.color = Color.black;
                    }
                }
                //put to main scene to make sure above current page
                pageChangingBlackLayer.transform.parent = MainSceneController.Instance._controllerContainer.transform;

                UIPanel uiPanel = pageChangingBlackLayer.GetComponent<UIPanel>();
                
                uiPanel.sortingOrder = 99;
                uiPanel.alpha = 0;
                uiPanel.depth = 99;

                CommonMethod.faldInOut(pageChangingBlackLayer, 1f, _animationDuration);
                yield return new WaitForSeconds(_animationDuration);
            }
            else
            {
                pageChangingBlackLayer.transform.parent = this.transform;
                CommonMethod.faldInOut(pageChangingBlackLayer, 0f, _animationDuration);
                yield return new WaitForSeconds(_animationDuration);
                pageChangingBlackLayer.SetActive(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Blocks taps during transitions; a missing blocker is ignored.
    /// </summary>
    public void setupTouchBlocker(bool isShow)
    {
        if (_touchBlocker != null)
        {
            _touchBlocker.SetActive(isShow);
        }
    }

        /// <summary>
        /// Hides the tutorial control; the main page's click handlers call this before opening
        /// pages.
        /// </summary>
        static internal void RecycleFinger()
        {
            PagesManager pagesManager = MainGameController.RunningGame.pageManager;
            if (pagesManager.TutorialControl != null)
            {
                pagesManager.TutorialControl.Hide();
            }
        }
}
