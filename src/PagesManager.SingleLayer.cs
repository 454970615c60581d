using System;
using UnityEngine;
using Nutaku.Unity;
using System.Collections.Generic;
using System.Collections;
using UniRx;

// Older version kept out of the build: the kept PagesManager is in PagesManager.cs.
#if REPEAT_KEPT_OUT
/// <summary>
/// Navigation stack of page controllers. Only the current top and the root are stored; each page
/// links back through previousPage.
/// </summary>
[AddComponentMenu("NUI/PagesManager")]
[ExecuteInEditMode]
public class PagesManager: MonoBehaviour
{
    public GameObject completedVideoPanel;
    public GameObject contentWrapper;
    public PageControllerBase rootContentController;
    [SerializeField]
    public PageControllerBase _currentDisplayConetentLayer;
    public PageControllerBase CurrentDisplayConetentLayer
    {
        get
        {
            return _currentDisplayConetentLayer;
        }

        set
        {
            _currentDisplayConetentLayer = value;
            Debug.Log("_currentDisplayConetentLayer = " + _currentDisplayConetentLayer);
        }
    }

    public BlockPageController BaseTutorialControl;
	public BlockPageController BaseWaitingBlockControl;
	public BlockPageController BaseNotificationControl;
	public BlockPageController BasePagePushConfirmControl;
	public BlockPageController BaseBarrierControl;

	/// <summary>
	/// Reads the manager from the running game, not from a static field.
	/// </summary>
	public static PagesManager Instance
	{
        get
        {
            return MainGameController.RunningGame.pageManager;
        }
	}

	public bool isBackControllerAfterRelogin = false;
	public bool isBackControllerAfterInAppPayment = false;
	public bool isShowMapAfterRelogin = false;

	public void showCompletedVideoPanel()
	{
		PagesManager.Instance.StartCoroutine (showCompletedVideoPanel2 ());
	}

	private IEnumerator showCompletedVideoPanel2()
	{
		completedVideoPanel.SetActive (true);
		TweenAlpha alpha = completedVideoPanel.GetComponent<TweenAlpha> ();
		// Stays visible for three of the fade's durations.
		yield return new WaitForSeconds (alpha.duration * 3);
		completedVideoPanel.SetActive (false);
	}

	public PagesManager()
    {
    }

    public PageControllerBase TopOriginPage
    {
        get
        {
            return rootContentController;
        }
    }

    public PageControllerBase TopPage
    {
        get
        {
            PageControllerBase currentLayer = _currentDisplayConetentLayer;

            return currentLayer;
        }
    }

    public void setContentController(PageControllerBase contentController)
    {
        rootContentController = contentController;
        _currentDisplayConetentLayer = rootContentController;
    }

    public void removeLayerWithoutDestroy()
    {
        _currentDisplayConetentLayer = null;
    }

	private void layerSetting(PageControllerBase controller, Transform _controllerContainer, bool isPageIn)
    {
        RectTransform controllerTransform = controller.transform as RectTransform;

        controllerTransform.parent = _controllerContainer;

        controllerTransform.offsetMax = new Vector2(0, 0);
        controllerTransform.offsetMin = new Vector2(0, 0);
        controllerTransform.anchoredPosition3D = new Vector3(controllerTransform.anchoredPosition.x, controllerTransform.anchoredPosition.y, 0);
        controller.transform.localScale = Vector3.one;
        controller.transform.localRotation = new Quaternion(0f, 0f, 0f, 1f);

        controller.pageManager = this;
        Debug.Log("pageManager= " + controller.pageManager);
        ControllerWasLayeredOnTop(controller, isPageIn);
    }

    /// <summary>
    /// Tells the old top page it will disappear, then makes the new page current and parents it.
    /// The old page is not destroyed and didDisappear is not called here.
    /// </summary>
    public void PushNewNavPageLayer (PageControllerBase controller, Transform _controllerContainer, bool isPageIn = false)
    {
        PageControllerBase preTop = _currentDisplayConetentLayer;
		preTop.willDisappear (isPageIn, controller);
        _currentDisplayConetentLayer = controller;

        layerSetting(controller, _controllerContainer, isPageIn);
    }

    /// <summary>
    /// Makes a page that is already alive the top page, and fully retires the old top with
    /// didDisappear, without destroying it.
    /// </summary>
    public void RestackToTopWithPage(PageControllerBase controller)
    {
        PageControllerBase preTopController = _currentDisplayConetentLayer;
        preTopController.willDisappear(false);
        _currentDisplayConetentLayer = controller;

        controller.pageManager = this;
        ControllerWasLayeredOnTop(controller);

        preTopController.didDisappear();

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Calls willDisappear on the page being pushed, not on the current top.
    /// </summary>
    public void PagePushByForce(PageControllerBase nextPage)
    {
        nextPage.willDisappear();
        further_action();

        _currentDisplayConetentLayer = nextPage;
        layerSetting(nextPage, MainSceneController.Instance._controllerContainer.transform, true);
    }

    /// <summary>
    /// Returns to the root page and keeps the current page alive.
    /// </summary>
    public void PageBack()
    {
        further_action();

        PageControllerBase parentController;
        parentController = TopOriginPage;

        RestackToTopWithPage(parentController);
    }

    public void PagePopByRemove()
    {
        further_action();

        PageControllerBase parentController;

        parentController = _currentDisplayConetentLayer.previousPage;

        PagePopWithPage(parentController);
    }

    /// <summary>
    /// Returns false when the back press was consumed: confirm dialog open, drawer closed, popup
    /// closed or input deselected. Returns true when it was handled normally; while loading it
    /// returns true without doing anything.
    /// </summary>
    public bool backButtonEvent(bool isPressedBackButton)
    {
        if (Utility.IsLoading)
        {
            return true;
        }

        Debug.Log("#backButtonEvent");
        if (NGUITools.GetActive(BasePagePushConfirmControl.gameObject))
        {
            return false;
        }

        if (NavigationDrawer.Instance.isActive)
        {
            NavigationDrawer.Instance.HideDrawer();
            return false;
        }
        else
        {
            if (isPressedBackButton && CommonMethod.BackStackIsOpen())
            {
                CommonMethod.CloseTopPopUpOnStack();
                return false;
            }
            else
            {
                TopPage.pageSpecialBackAction(isPressedBackButton);
            }
        }

		UIInput[] inputs = MainGameController.RunningGame.GetMainScene().GetComponentsInChildren<UIInput>(true);
		for (int i = 0; i < inputs.Length; i++)
		{
            if (inputs[i].isSelected)
            {
                UICamera.selectedObject = null;
                return false;
            }
		}

        NGUITools.PlaySound(CommonMethod.GetAudioClip("Sounds/tap_answer"), PlayerData.Instance.options.soundEffectMasterVolume);

        return true;
    }

    /// <summary>
    /// Destroys the current page and returns to the root, then collects garbage and unloads assets.
    /// </summary>
    public void popFromMenu(bool isPageIn = false)
    {
        Debug.Log("popFromMenu");
        Debug.Assert(TopOriginPage != null);

        _currentDisplayConetentLayer.willDisappear(isPageIn);
        _currentDisplayConetentLayer.didDisappear();

        destroyCurrentLayer();

        _currentDisplayConetentLayer = TopOriginPage;

        ControllerWasLayeredOnTop(TopOriginPage);
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Destroys the current top before nextPage is shown.
    /// </summary>
    public void PagePopWithPage(PageControllerBase nextPage, bool isPageIn = false)
    {
        isShowMapAfterRelogin = false;
        PageControllerBase preTopPage = _currentDisplayConetentLayer;
        preTopPage.willDisappear(isPageIn);
		further_action ();

        _currentDisplayConetentLayer = nextPage;

        ControllerWasLayeredOnTop(nextPage);

        // By this point the field already holds nextPage, so the page being popped is
        // destroyed directly.
        preTopPage.didDisappear();
        GameObject.DestroyObject(preTopPage.gameObject);

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

	/// <summary>
	/// Runs any action that was waiting for the player to leave the summon or store page: a
	/// relogin, or a recheck of purchases followed by the announcement and sign-in chain.
	/// </summary>
	void further_action()
	{
		/*# Check if need relogin */
        if (isBackControllerAfterRelogin == true && _currentDisplayConetentLayer.signature != PageSignature.SummonPage)
		{
			isBackControllerAfterRelogin = false;
			MainGameController.RunningGame.GetMainScene ().relogin ();
		}
        /*# Check restore transaction */
        else if (isBackControllerAfterInAppPayment == true && _currentDisplayConetentLayer.signature != PageSignature.StorePage)
        {
            isBackControllerAfterInAppPayment = false;

            Debug.Log("- CheckIfHaveIAPNotCollected: PagesManager");
            MainSceneController.GetMails();

            if (TutorialManager.CurrentTutorial.isLearnedTutorial(TutorialStepID.PetStarUpDone))
            {
                if (MenuPageEnum.Main == MainGameController.RunningGame.GetMainScene().currentPage && MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Off)
                {
                    ((MainPageController)MainGameController.RunningGame.GetMainScene().controllerInstance).OnAnnouncementShow(delegate ()
                    {
                        MainPageController.instance.CheckDailySignin();
                    });
                } 
            }
        }
    }

    public new void destroyCurrentLayer()
    {
        if (_currentDisplayConetentLayer != null)
        {
            if (_currentDisplayConetentLayer.gameObject != null)
            {
                GameObject.DestroyObject(_currentDisplayConetentLayer.gameObject);
            }

            _currentDisplayConetentLayer = null;
        }
    }

    /// <summary>
    /// Activates the page, resets its back button and calls WillBeBack. Overlay panels move to y 72
    /// for non-fullscreen pages and to y -125 for fullscreen ones. Appear callbacks run only in
    /// play mode.
    /// </summary>
    public void ControllerWasLayeredOnTop(PageControllerBase controller, bool isPageIn = false)
    {
		controller.gameObject.SetActive (true);

		controller.set_back_button (NavItem.BackButtonType.DEFAULT);
        controller.WillBeBack();

		controller.backButtonNormalEvent = "backButtonEvent";

        if (controller.typeSpecifier != PageControllerStackedAppearenceType.FullScreenType)
        {
            BaseWaitingBlockControl.ContentWrapper.transform.localPosition = new Vector3(0, 72, 0f);
            BasePagePushConfirmControl.ContentWrapper.transform.localPosition = new Vector3(0, 72, 0f);
            BaseTutorialControl.ContentWrapper.transform.localPosition = new Vector3(0, 72, 0f);
            BaseNotificationControl.ContentWrapper.transform.localPosition = new Vector3(0, 72, 0f);
        }
        else
        {
            BaseWaitingBlockControl.ContentWrapper.transform.localPosition = new Vector3(0, -125f, 0f);
            BasePagePushConfirmControl.ContentWrapper.transform.localPosition = new Vector3(0, -125f, 0f);
            BaseTutorialControl.ContentWrapper.transform.localPosition = new Vector3(0, -125f, 0f);
            BaseNotificationControl.ContentWrapper.transform.localPosition = new Vector3(0, -125f, 0f);
        }

        if (Application.isPlaying)
        {
            if (controller != null)
            {
                controller.pageDidRefresh();
                controller.didAppear();
            }
        }
    }
}
#endif
