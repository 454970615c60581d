/*
 * Hosts three tabbed panels, shown one at a time: friend list, search and suggestions, and
 * incoming requests. Tab bar indexes 0, 1 and 2 go to the three click handlers. Each handler
 * disables its own button, activates its panel, records the current tab and restarts the title
 * animation. Start opens the friends tab and clears firstCreate. After that, each didAppear flags
 * the friend and request lists for reload and refreshes the request panel at once if it is
 * showing. willAppear and didDisappear load and unload the background and parallax textures.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class FriendPagePanel : PageControllerBase
{
	public ImageFromFile bgLoader;
	public ImageFromFile topLoader;
	public ImageFromFile[] parallax;
	public TabBar buttonBar;
	public GameObject FdListBtnObj;
	public GameObject SearchFdBtnObj;
	public GameObject FdRequestBtnObj;
	[SerializeField]
	protected GameObject _fdListPanelObj;
	[SerializeField]
	protected GameObject _searchFdPanelObj;
	[SerializeField]
	protected GameObject _fdRequestPanelObj;

	/// <summary>
	/// Page copy of the nav bar's new-request badge; it is mirrored in willAppear and hidden when
	/// the request tab opens.
	/// </summary>
	[SerializeField]
	private UISprite _newFdRequestIcon;
	public UI2DSprite friendPageBackground;

	/// <summary>
	/// Read by didAppear to decide which panel refreshes right away.
	/// </summary>
	private FriendPageTab _currentTab;
	/// <summary>
	/// Kept so a quick tab switch can stop a running title animation before starting a new one.
	/// </summary>
	private Coroutine coChangeTitle;

	public enum FriendPageTab
	{
		FPT_Friends   = 0,
		FPT_Suggest 	    = 1,
		FPT_Request = 2,
	};

	/// <summary>
	/// Cleared by the first OnFdListBtnClicked, which Start calls, so an earlier didAppear sets no
	/// reload flags.
	/// </summary>
	bool firstCreate = true;

	public override void pageSignature()
	{
		signature = PageSignature.FriendPage;
	}

	// Use this for initialization
	public override void Start ()
	{
		base.Start ();
		// RectOffset order is left, right, top and bottom: -20, 20, 160, 120.
		resizeContentPanel(new RectOffset(-20, 20, 160, 120), contentFitType.fitHeight);
		Utility.Trace ("FriendPagePanel Start");
		// Opens the friends tab before the tab bar callback is hooked, so this first selection
		// skips onTabBarSelected.
		OnFdListBtnClicked ();
		buttonBar.OnTabBarSelected = onTabBarSelected;
	}


	public override IEnumerator willAppear ()
	{
		bgLoader.LoadTex();
		foreach(ImageFromFile parallaxObj in parallax)
		{
			parallaxObj.LoadTex();
		}
		_newFdRequestIcon.gameObject.SetActive (NavBar.Instance.NewFdRequestIcon.gameObject.activeSelf);

		// Returns the base coroutine, so callers wait on it after the texture loads have been
		// started.
		return base.willAppear();
	}

	public override void didAppear()
	{
		if(!firstCreate)
		{
			FdListPanel.RELOAD_FRIEND_LIST = true;
			FdReuestPanel.RELOAD_REQUEST_LIST = true;

			// Only the request tab reloads here; the friend list flag stays set until that panel
			// next reads it.
			switch(_currentTab)
			{
			case FriendPageTab.FPT_Friends:
				break;

			case FriendPageTab.FPT_Request:
				_fdRequestPanelObj.GetComponent<FdReuestPanel>().RefreshList();
				break;

			default:
				break;
			}
		}
	}

	public override void didDisappear()
	{
		base.didDisappear();
		bgLoader.Unload();
		foreach(ImageFromFile parallaxObj in parallax)
		{
			parallaxObj.Unload();
		}
	}

	public IEnumerator ChangeTitle(string title)
	{
		NavTitleBar title_bar = NavBar.Instance.navTitleBar;

		// Title text changes only after the bar has moved out, so the swap isn't seen mid-slide.
		yield return StartCoroutine (title_bar.MoveOut ());

		title_bar.title.text = this.title = title;

		// Wires the instruction button while the bar is off screen, before it slides back in.
		TitleBarAfterIn ();
		yield return StartCoroutine (title_bar.MoveIn ());
	}

	protected void onTabBarSelected(int selectedIndex)
	{
		// Indexes other than 0, 1 and 2 are ignored.
		switch(selectedIndex)
		{
		case 0:
			OnFdListBtnClicked();
			break;

		case 1:
			OnSearchFdBtnClicked();
			break;
		case 2:
			OnFdRequestBtnClicked();
			break;
		}
	}

	public void OnFdListBtnClicked()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		// The current tab's button is disabled so tapping it again does nothing.
		FdListBtnObj.GetComponent<UIButton>().enabled = false;
		SearchFdBtnObj.GetComponent<UIButton>().enabled = true;
		FdRequestBtnObj.GetComponent<UIButton>().enabled = true;

		_fdListPanelObj.SetActive (true);
		_searchFdPanelObj.SetActive (false);
		_fdRequestPanelObj.SetActive (false);

		if (coChangeTitle != null) {
			StopCoroutine (coChangeTitle);
		}

		if (firstCreate) {
			firstCreate = false;
		}

		_currentTab = FriendPageTab.FPT_Friends;
		coChangeTitle = StartCoroutine (ChangeTitle(Localization.Get("friend")));

		_fdListPanelObj.GetComponent<FdListPanel>().RefreshList ();

	}

	public void OnSearchFdBtnClicked()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		FdListBtnObj.GetComponent<UIButton>().enabled = true;
		SearchFdBtnObj.GetComponent<UIButton>().enabled = false;
		FdRequestBtnObj.GetComponent<UIButton>().enabled = true;

		// On its first call this only clears the search panel's first flag, because its Start
		// already loads.
		_searchFdPanelObj.GetComponent<SearchFdPanel> ().RefreshSuggestList ();

		_fdListPanelObj.SetActive (false);
		_searchFdPanelObj.SetActive (true);
		_fdRequestPanelObj.SetActive (false);

		if (coChangeTitle != null) {
			StopCoroutine (coChangeTitle);
		}

		_currentTab = FriendPageTab.FPT_Suggest;
		coChangeTitle = StartCoroutine (ChangeTitle(Localization.Get("searchFrd")));
	}

	public void OnFdRequestBtnClicked()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		_newFdRequestIcon.gameObject.SetActive (false);
		FdListBtnObj.GetComponent<UIButton>().enabled = true;
		SearchFdBtnObj.GetComponent<UIButton>().enabled = true;
		FdRequestBtnObj.GetComponent<UIButton>().enabled = false;

		_fdListPanelObj.SetActive (false);
		_searchFdPanelObj.SetActive (false);
		_fdRequestPanelObj.SetActive (true);

		if (coChangeTitle != null) {
			StopCoroutine (coChangeTitle);
		}

		_currentTab = FriendPageTab.FPT_Request;
		coChangeTitle = StartCoroutine (ChangeTitle(Localization.Get("requestResponse")));

		// If the panel was inactive, SetActive above has already run its OnEnable refresh and
		// cleared the flag, so this call reloads only if the flag was set again.
		_fdRequestPanelObj.GetComponent<FdReuestPanel> ().RefreshList ();
	}

	public override void TitleBarAfterIn()
	{
		base.TitleBarAfterIn ();
		NavTitleBar title_bar = NavBar.Instance.navTitleBar;
		// Removing listeners first keeps repeated title transitions from stacking duplicate
		// handlers.
		title_bar.instructionBtn.onClick.RemoveAllListeners ();
		title_bar.instructionBtn.onClick.AddListener (ShowSystemInstruction);
		title_bar.instructionBtn.SetActive (true);
	}

	void ShowSystemInstruction()
	{
		Utility.ShowScrollAlertMessageBox(Localization.Get("friendSystem"), Localization.Get("friendInstruction"), string.Empty, null,NGUIText.Alignment.Left,false);
	}

	public void FacebookShare()
	{

	}
}
